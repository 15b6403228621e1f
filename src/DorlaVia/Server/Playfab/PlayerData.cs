/*
 * Holds the player's level, which stays 1 until login reads it.
 */
namespace DorlaVia.Server.Playfab
{
    public class PlayerData
    {
        public int Level = 1;
    }
}

using Assets.Scripts.DorlaVia.Utils;

namespace Assets.Scripts.Data
{
    /// <summary>
    /// A game mode's settings (Resources assets FootballSettings, DeathmatchSettings).
    /// </summary>
    public class PrototypeSettings : DataObject<PrototypeSettings>
    {
        public bool UseFixedTurnOrder;
        public int NumOfPlayers = 4;
    }
}

using System;
using Assets.Scripts.Objects.Chests;
using Assets.Scripts.Objects.LeveledCards.Presets;

namespace Assets.Scripts.Playfab.ServerSpecialOfferManager
{
    /// <summary>
    /// A limited-time offer sent by the server: a chest, or an amount of one card.
    /// </summary>
    [Serializable]
    public class ServerSpecialOffer
    {
        public enum ServerSpecialOfferType
        {
            Card,
            TailoredCard,
            Chest
        }

        public string ID;
        public ServerSpecialOfferType Type;
        public ChestID ChestContent;
        public CardID CardContent;
        public int CardAmount;
    }
}

using System;
using Assets.Scripts.Objects.LeveledCards.Presets;

namespace Assets.Scripts.Photon.CustomPhotonTypes
{
    /// <summary>
    /// A hero of a player's team as stored on the server: card and level.
    /// </summary>
    [Serializable]
    public class HeroInfoType
    {
        public CardID CardID;
        public int Level;
    }
}

using System;
using UnityEngine;

namespace Assets.ExternalAssets.DorlaVia.CampaignSystem.MultiplayerSystem
{
    /// <summary>
    /// A multiplayer league: the crowns it starts at, its arena and the crowns range of its matchmaking.
    /// </summary>
    [Serializable]
    public class MultiplayerLeague
    {
        public string Name;
        public int MinCrowns;
        public ArenaSettings ArenaSettings = new ArenaSettings();
        public PhotonManager.SearchRange LobbyThresholdRange = new PhotonManager.SearchRange { Low = 1f, High = 1f };
    }

    [Serializable]
    public class ArenaSettings
    {
        public GameObject Arena;
    }
}

// Stand-in for PUN classic's Room: a room of the in-memory cloud, shared by the local client and remote peers.
using System.Collections.Generic;
using ExitGames.Client.Photon;

public class Room
{
    internal readonly List<PhotonPlayer> Players = new List<PhotonPlayer>();
    internal readonly TypedLobby Lobby;
    internal readonly string[] LobbyProperties;
    internal int MasterClientId;
    private int _lastActor;

    internal Room(string name, RoomOptions options, TypedLobby lobby)
    {
        Name = name;
        Lobby = lobby;
        MaxPlayers = options.MaxPlayers;
        LobbyProperties = options.CustomRoomPropertiesForLobby ?? new string[0];
        if (options.CustomRoomProperties != null)
            foreach (var pair in options.CustomRoomProperties)
                CustomProperties[pair.Key] = pair.Value;
    }

    public string Name { get; }

    public Hashtable CustomProperties { get; } = new Hashtable();

    public int MaxPlayers { get; set; }

    public int PlayerCount => Players.Count;

    /// <summary>Merges the properties (a null value removes the key); the room's clients get OnPhotonCustomRoomPropertiesChanged.</summary>
    public void SetCustomProperties(Hashtable propertiesToSet) => PhotonStandIn.SetRoomProperties(this, propertiesToSet);

    internal void Join(PhotonPlayer player)
    {
        player.ID = ++_lastActor;
        player.Room = this;
        Players.Add(player);
        if (Players.Count == 1)
            MasterClientId = player.ID;
    }

    /// <summary>The next player becomes master when the master leaves; an empty room closes.</summary>
    internal void Leave(PhotonPlayer player)
    {
        Players.Remove(player);
        player.Room = null;
        if (Players.Count == 0)
            PhotonStandIn.Rooms.Remove(this);
        else if (MasterClientId == player.ID)
            MasterClientId = Players[0].ID;
    }
}

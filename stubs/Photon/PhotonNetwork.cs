// Stand-in for PUN classic (Photon Unity Networking v1): the local client's API over the in-memory cloud of PhotonStandIn.
using System;
using System.Linq;
using ExitGames.Client.Photon;
using UnityEngine;

public enum DisconnectCause { Exception, DisconnectByServerTimeout, DisconnectByClientTimeout }

public enum LobbyType { SqlLobby }

public enum MatchmakingMode { FillRoom }

public enum ServerConnection { MasterServer, GameServer }

public enum PhotonTargets { All, Others }

[AttributeUsage(AttributeTargets.Method)]
public class PunRPC : Attribute
{
}

public class TypedLobby
{
    public string Name;
    public LobbyType Type;

    public TypedLobby(string name, LobbyType type)
    {
        Name = name;
        Type = type;
    }
}

public class RoomOptions
{
    public byte MaxPlayers;
    public Hashtable CustomRoomProperties;
    public string[] CustomRoomPropertiesForLobby;
}

public class RaiseEventOptions
{
    public static readonly RaiseEventOptions Default = new RaiseEventOptions();
}

public class PhotonPlayer
{
    public int ID = -1;
    internal Room Room;
}

public static class PhotonNetwork
{
    public delegate void EventCallback(byte eventCode, object content, int senderId);

    /// <summary>Receives the events other clients raise.</summary>
    public static EventCallback OnEventCall;

    public static bool autoJoinLobby { get; set; } = true;

    public static bool automaticallySyncScene { get; set; }

    public static bool connected { get; internal set; }

    /// <summary>The version given to ConnectUsingSettings (clients of other versions do not meet).</summary>
    public static string gameVersion { get; set; }

    /// <summary>In a room the client is on its game server, otherwise on the master server.</summary>
    public static ServerConnection Server => room != null ? ServerConnection.GameServer : ServerConnection.MasterServer;

    public static PhotonPlayer player { get; internal set; } = new PhotonPlayer();

    public static Room room => player.Room;

    /// <summary>The master of the current room, unless the host forces it through PhotonStandIn.IsMasterClient.</summary>
    public static bool isMasterClient => PhotonStandIn.IsMasterClient ?? (room != null && room.MasterClientId == player.ID);

    public static double time => Time.unscaledTime;

    public static bool ConnectUsingSettings(string gameVersion)
    {
        if (connected || PhotonStandIn.Connecting)
            return false;
        PhotonStandIn.Connecting = true;
        PhotonNetwork.gameVersion = gameVersion;
        PhotonStandIn.Later(() =>
        {
            PhotonStandIn.Connecting = false;
            connected = true;
            PhotonStandIn.Send(b => b.OnConnectedToMaster());
        });
        return true;
    }

    public static bool JoinLobby(TypedLobby typedLobby)
    {
        if (!connected || room != null)
            return false;
        PhotonStandIn.Later(() =>
        {
            PhotonStandIn.Lobby = typedLobby;
            PhotonStandIn.Send(b => b.OnJoinedLobby());
        });
        return true;
    }

    /// <summary>Joins the first non-full room of the lobby whose lobby properties pass the SQL filter.</summary>
    public static bool JoinRandomRoom(Hashtable expectedCustomRoomProperties, byte expectedMaxPlayers, MatchmakingMode matchingType,
        TypedLobby typedLobby, string sqlLobbyFilter, string[] expectedUsers = null)
    {
        if (!connected || room != null)
            return false;
        var lobby = typedLobby ?? PhotonStandIn.Lobby;
        PhotonStandIn.SqlFilters.Add(sqlLobbyFilter);
        PhotonStandIn.Later(() =>
        {
            var filterValid = true;
            var match = PhotonStandIn.Rooms.FirstOrDefault(r => (r.MaxPlayers == 0 || r.PlayerCount < r.MaxPlayers)
                && (expectedMaxPlayers == 0 || r.MaxPlayers == expectedMaxPlayers)
                && (r.Lobby == null || lobby != null && r.Lobby.Name == lobby.Name && r.Lobby.Type == lobby.Type)
                && (expectedCustomRoomProperties == null || expectedCustomRoomProperties.All(p => Equals(r.CustomProperties[p.Key], p.Value)))
                && (PhotonStandIn.SqlFilterMatches(sqlLobbyFilter, r) ?? (filterValid = false)));
            if (match != null)
                PhotonStandIn.JoinRoom(match);
            else
                PhotonStandIn.Send(b => b.OnPhotonRandomJoinFailed(filterValid
                    ? new object[] { (short)32760, "No match found" }
                    : new object[] { (short)-2, "Invalid SQL lobby filter: " + sqlLobbyFilter }));
        });
        return true;
    }

    /// <summary>Creates and joins the room (the creator is its master client).</summary>
    public static bool CreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
    {
        if (!connected || room != null)
            return false;
        var lobby = typedLobby ?? PhotonStandIn.Lobby;
        PhotonStandIn.Later(() =>
        {
            if (roomName != null && PhotonStandIn.Rooms.Any(r => r.Name == roomName))
            {
                PhotonStandIn.Send(b => b.OnPhotonCreateRoomFailed(new object[] { (short)32766, "A game with the specified id already exist." }));
                return;
            }
            var created = new Room(roomName ?? Guid.NewGuid().ToString(), roomOptions ?? new RoomOptions(), lobby);
            PhotonStandIn.Rooms.Add(created);
            PhotonStandIn.JoinRoom(created);
        });
        return true;
    }

    /// <summary>Leaves the room (OnLeftRoom); back on the master server the client gets OnConnectedToMaster again, as in PUN.</summary>
    public static bool LeaveRoom()
    {
        var left = room;
        if (left == null)
            return false;
        PhotonStandIn.Later(() =>
        {
            left.Leave(player);
            PhotonStandIn.Send(b => b.OnLeftRoom());
            PhotonStandIn.Later(() => PhotonStandIn.Send(b => b.OnConnectedToMaster()));
        });
        return true;
    }

    /// <summary>Sends the event to the other clients of the room (the Outbox of PhotonStandIn).</summary>
    public static bool RaiseEvent(byte eventCode, object eventContent, bool sendReliable, RaiseEventOptions options)
    {
        if (room == null)
            return false;
        PhotonStandIn.Outbox.Add(new PhotonStandIn.Message { Kind = "Event", Code = eventCode, Content = eventContent });
        return true;
    }

    /// <summary>Instantiates the Resources prefab (recorded in the Outbox).</summary>
    public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, byte group)
    {
        var prefab = Resources.Load<GameObject>(prefabName);
        if (prefab == null)
        {
            Debug.LogError("PhotonNetwork.Instantiate: no prefab in Resources named " + prefabName);
            return null;
        }
        var instance = UnityEngine.Object.Instantiate(prefab, position, rotation) as GameObject;
        PhotonStandIn.Outbox.Add(new PhotonStandIn.Message { Kind = "Instantiate", Content = prefabName });
        return instance;
    }
}

// Stand-in for the other player's device in PUN classic: opens or joins rooms of the in-memory cloud and sends to the local client.
using ExitGames.Client.Photon;
using UnityEngine;

public class PhotonRemotePeer
{
    public readonly PhotonPlayer Player = new PhotonPlayer();

    public Room Room => Player.Room;

    /// <summary>Opens a two-player room with lobby property C0 (lobby null: listed in every lobby) and joins it as master.</summary>
    public Room OpenRoom(string name, object c0, Hashtable props = null, TypedLobby lobby = null)
    {
        var room = new Room(name, new RoomOptions { MaxPlayers = 2, CustomRoomProperties = props, CustomRoomPropertiesForLobby = new[] { "C0" } }, lobby);
        room.CustomProperties["C0"] = c0;
        PhotonStandIn.Rooms.Add(room);
        room.Join(Player);
        return room;
    }

    /// <summary>Joins the local client's room as the next player.</summary>
    public void JoinLocalRoom() => PhotonNetwork.room.Join(Player);

    public void SetRoomProperties(Hashtable props) => PhotonStandIn.SetRoomProperties(Room, props);

    /// <summary>Delivers the event through PhotonNetwork.OnEventCall on a later frame when the local client shares the room.</summary>
    public void RaiseEvent(byte code, object content)
    {
        var sender = Player.ID;
        if (Room != null && Room == PhotonNetwork.room)
            PhotonStandIn.Later(() => PhotonNetwork.OnEventCall?.Invoke(code, content, sender));
    }

    /// <summary>Runs the [PunRPC] method on the local copy of the target on a later frame.</summary>
    public void RPC(GameObject target, string method, params object[] args)
    {
        PhotonStandIn.Later(() => PhotonStandIn.InvokeRpc(target, method, args));
    }
}

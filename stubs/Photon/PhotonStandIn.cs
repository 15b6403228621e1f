// Stand-in for the Photon cloud: rooms, the outbox of what the local client sends, failures and callback delivery, for hosts and tests.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using ExitGames.Client.Photon;
using UnityEngine;

public static class PhotonStandIn
{
    /// <summary>Something the local client sent to the other clients: an "Event" (Code, Content), an "RPC" (Method, Target,
    /// Content = the arguments) or an "Instantiate" (Content = the prefab name).</summary>
    public class Message
    {
        public string Kind;
        public byte Code;
        public object Content;
        public string Method;
        public PhotonTargets Target;
    }

    /// <summary>The lobby the local client joined.</summary>
    public static TypedLobby Lobby;
    internal static bool Connecting;
    private static int _epoch;

    /// <summary>The rooms of the cloud, in the order opened.</summary>
    public static readonly List<Room> Rooms = new List<Room>();

    public static readonly List<Message> Outbox = new List<Message>();

    /// <summary>The SQL lobby filters of the local client's JoinRandomRoom calls, in order.</summary>
    public static readonly List<string> SqlFilters = new List<string>();

    /// <summary>When set, overrides PhotonNetwork.isMasterClient.</summary>
    public static bool? IsMasterClient;

    public static void Reset()
    {
        _epoch++;
        Rooms.Clear();
        Outbox.Clear();
        SqlFilters.Clear();
        IsMasterClient = null;
        Lobby = null;
        Connecting = false;
        PhotonNetwork.connected = false;
        PhotonNetwork.player = new PhotonPlayer();
        PhotonNetwork.gameVersion = null;
        PhotonNetwork.OnEventCall = null;
    }

    /// <summary>The connection drops: OnConnectionFail(cause) while the client is still where it was, then it is disconnected.</summary>
    public static void FailConnection(DisconnectCause cause)
    {
        Send(b => b.OnConnectionFail(cause));
        Disconnect();
    }

    /// <summary>The server refuses the authentication: the client is disconnected and gets OnCustomAuthenticationFailed.</summary>
    public static void FailCustomAuthentication(string debugMessage)
    {
        Disconnect();
        Send(b => b.OnCustomAuthenticationFailed(debugMessage));
    }

    private static void Disconnect()
    {
        _epoch++;
        PhotonNetwork.room?.Leave(PhotonNetwork.player);
        Connecting = false;
        PhotonNetwork.connected = false;
        Lobby = null;
    }

    /// <summary>Runs the action on the next frame unless the client was reset or disconnected meanwhile.</summary>
    internal static void Later(Action action)
    {
        var epoch = _epoch;
        Host.NextFrame(() =>
        {
            if (epoch == _epoch)
                action();
        });
    }

    /// <summary>Delivers a callback to every live PunBehaviour on an active GameObject (as PUN's SendMonoMessage does).</summary>
    internal static void Send(Action<Photon.PunBehaviour> callback)
    {
        foreach (var behaviour in Host.behaviours.OfType<Photon.PunBehaviour>().ToArray())
            if (behaviour != null && behaviour.gameObject.activeInHierarchy)
                callback(behaviour);
    }

    internal static void JoinRoom(Room room)
    {
        room.Join(PhotonNetwork.player);
        Send(b => b.OnJoinedRoom());
    }

    internal static void SetRoomProperties(Room room, Hashtable props)
    {
        var changed = new Hashtable();
        foreach (var pair in props)
        {
            changed[pair.Key] = pair.Value;
            if (pair.Value == null)
                room.CustomProperties.Remove(pair.Key);
            else
                room.CustomProperties[pair.Key] = pair.Value;
        }
        if (room == PhotonNetwork.room)
            Later(() => Send(b => b.OnPhotonCustomRoomPropertiesChanged(changed)));
    }

    /// <summary>Invokes the [PunRPC] methods of that name on the GameObject's components.</summary>
    internal static void InvokeRpc(GameObject target, string methodName, object[] args)
    {
        var found = false;
        foreach (var component in target.GetComponents<MonoBehaviour>())
        {
            var method = component.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (method == null || method.GetCustomAttribute<PunRPC>() == null)
                continue;
            found = true;
            try
            {
                method.Invoke(component, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }
        if (!found)
            Debug.LogError($"PhotonView on {target.name} has no method \"{methodName}\" marked with [PunRPC]");
    }

    /// <summary>Evaluates a SQL lobby filter of comparisons joined by AND (e.g. "500 > C0 AND C0 > 100") against the room's
    /// lobby properties; null when the filter cannot be read.</summary>
    internal static bool? SqlFilterMatches(string filter, Room room)
    {
        if (string.IsNullOrWhiteSpace(filter))
            return true;
        var result = true;
        foreach (var part in Regex.Split(filter.Trim(), @"\s+AND\s+", RegexOptions.IgnoreCase))
        {
            var m = Regex.Match(part, @"^\s*([\w.+-]+?)\s*(>=|<=|<>|!=|=|>|<)\s*([\w.+-]+)\s*$");
            if (!m.Success)
                return null;
            double? left = Operand(m.Groups[1].Value, room), right = Operand(m.Groups[3].Value, room);
            var op = m.Groups[2].Value;
            result &= left != null && right != null && op switch
            {
                ">" => left > right,
                "<" => left < right,
                ">=" => left >= right,
                "<=" => left <= right,
                "=" => left == right,
                _ => left != right,
            };
        }
        return result;
    }

    private static double? Operand(string token, Room room)
    {
        if (double.TryParse(token, NumberStyles.Float, CultureInfo.InvariantCulture, out var number))
            return number;
        var value = room.LobbyProperties.Contains(token) ? room.CustomProperties[token] : null;
        return value is IConvertible c && !(value is string) ? c.ToDouble(CultureInfo.InvariantCulture) : null;
    }
}

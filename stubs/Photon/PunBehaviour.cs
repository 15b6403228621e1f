// Stand-in for PUN classic's Photon.PunBehaviour: the callbacks the Photon stand-in delivers.
using ExitGames.Client.Photon;

namespace Photon
{
    /// <summary>
    /// Derives straight from UnityEngine.MonoBehaviour, so it lacks the photonView property that
    /// PUN's PunBehaviour inherits from Photon.MonoBehaviour.
    /// </summary>
    public class PunBehaviour : UnityEngine.MonoBehaviour
    {
        public virtual void OnConnectedToMaster() { }

        public virtual void OnJoinedLobby() { }

        public virtual void OnJoinedRoom() { }

        public virtual void OnLeftRoom() { }

        public virtual void OnPhotonRandomJoinFailed(object[] codeAndMsg) { }

        public virtual void OnPhotonCreateRoomFailed(object[] codeAndMsg) { }

        public virtual void OnPhotonCustomRoomPropertiesChanged(Hashtable propertiesThatChanged) { }

        public virtual void OnConnectionFail(DisconnectCause cause) { }

        public virtual void OnCustomAuthenticationFailed(string debugMessage) { }
    }
}

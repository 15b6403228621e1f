// Stand-in for PUN classic's PhotonView: network id and RPCs (recorded in the Outbox; All also runs the local [PunRPC] method).
public class PhotonView : Photon.MonoBehaviour
{
    public int viewID;
    public int ownerId;

    public bool isMine => ownerId == 0 ? PhotonNetwork.isMasterClient : ownerId == PhotonNetwork.player.ID;

    public void RPC(string methodName, PhotonTargets target, params object[] parameters)
    {
        PhotonStandIn.Outbox.Add(new PhotonStandIn.Message { Kind = "RPC", View = this, Method = methodName, Target = target, Content = parameters });
        if (target == PhotonTargets.All)
            PhotonStandIn.InvokeRpc(gameObject, methodName, parameters);
        else if (target == PhotonTargets.AllViaServer)
            PhotonStandIn.Later(() => PhotonStandIn.InvokeRpc(gameObject, methodName, parameters));
    }
}

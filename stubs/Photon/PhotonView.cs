// Stand-in for PUN classic's PhotonView: RPCs (recorded in the Outbox; All also runs the local [PunRPC] method).
public class PhotonView : UnityEngine.MonoBehaviour
{
    public void RPC(string methodName, PhotonTargets target, params object[] parameters)
    {
        PhotonStandIn.Outbox.Add(new PhotonStandIn.Message { Kind = "RPC", Method = methodName, Target = target, Content = parameters });
        if (target == PhotonTargets.All)
            PhotonStandIn.InvokeRpc(gameObject, methodName, parameters);
    }
}

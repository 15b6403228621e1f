/*
 * Ball component whose RPC switches on one of two child trails and recolours a child circle,
 * chosen by the goal tag and whether this client is the master.
 */
using UnityEngine;

public class CrushedBallManager : MonoBehaviour
{


    void Start()
    {
    }


    void Update()
    {

    }

    [PunRPC]
    public void UpdateCrushedBallsTrail(string tag)
    {
        // For a playerGoalTrigger hit the master shows Player2Trail in the opponent colour while a
        // non-master client shows Player1Trail in the player colour.
        if (tag == "playerGoalTrigger")
        {
            if (PhotonNetwork.isMasterClient)
            {
                transform.Find("Player2Trail").gameObject.SetActive(true);
                // transform.Find matches direct children by name; a missing child makes the
                // chained member access throw.
                transform.Find("BallColorCircle").gameObject.GetComponent<SpriteRenderer>().color = GlobalGameManager.Instance.OpponentColor;
            }
            else
            {
                transform.Find("Player1Trail").gameObject.SetActive(true);
                transform.Find("BallColorCircle").gameObject.GetComponent<SpriteRenderer>().color = GlobalGameManager.Instance.PlayerColor;
            }
        }
        else
        {
            // Every other tag takes the mirrored mapping.
            if (PhotonNetwork.isMasterClient)
            {
                transform.Find("Player1Trail").gameObject.SetActive(true);
                transform.Find("BallColorCircle").gameObject.GetComponent<SpriteRenderer>().color = GlobalGameManager.Instance.PlayerColor;
            }
            else
            {
                transform.Find("Player2Trail").gameObject.SetActive(true);
                transform.Find("BallColorCircle").gameObject.GetComponent<SpriteRenderer>().color = GlobalGameManager.Instance.OpponentColor;
            }
        }
    }
}

using DorlaVia.Timer;
using DorlaVia.Utils;

namespace Assets.Scripts.Data.Offers
{
    /// <summary>
    /// Owns the special-offer reward timer: the TimerController on its own GameObject.
    /// </summary>
    public class OfferManager : Singleton<OfferManager>
    {
        public static TimerController SpecialOfferTimerRef
        {
            get { return Instance ? Instance.GetComponent<TimerController>() : null; }
        }

        public bool RewardTimerRunning
        {
            get { return SpecialOfferTimerRef.State == TimerController.TimerState.Running; }
        }
    }
}

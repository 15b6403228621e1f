namespace Assets.Scripts.Graphic
{
    /// <summary>
    /// The video offered once a chest is empty; its VideoButton is the Button on this object.
    /// </summary>
    public class OpenChestVideoReward : VideoRewardBehaviour
    {
        protected override void OnRewarded()
        {
            gameObject.SetActive(false);
        }
    }
}

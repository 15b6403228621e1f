using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.UI;

namespace Assets.Scripts.Graphic
{
    /// <summary>
    /// Offers a rewarded video: VideoButton shows only while an ad is ready. A finished video
    /// claims the reward on the server (cloud script GrantVideoReward with the class name), then
    /// OnRewarded runs.
    /// </summary>
    public abstract class VideoRewardBehaviour : MonoBehaviour
    {
        public const string PlacementId = "rewardedVideo";

        public Button VideoButton;

        /// <summary>
        /// While set, the video button shows itself when this object is enabled and an ad is ready.
        /// </summary>
        public bool AutoActivateSelfAllowed = true;

        private void Awake()
        {
            if (VideoButton)
            {
                VideoButton.onClick.AddListener(ShowVideo);
            }
        }

        private void OnEnable()
        {
            if (AutoActivateSelfAllowed)
            {
                ActivateIfReady(true);
            }
        }

        public bool CanBeActivated()
        {
            return AutoActivateSelfAllowed && Advertisement.IsReady(PlacementId);
        }

        /// <summary>
        /// Shows the video button when an ad is ready, hides it otherwise; autoActivateSelf sets
        /// AutoActivateSelfAllowed.
        /// </summary>
        public void ActivateIfReady(bool autoActivateSelf)
        {
            AutoActivateSelfAllowed = autoActivateSelf;
            if (VideoButton)
            {
                VideoButton.gameObject.SetActive(Advertisement.IsReady(PlacementId));
            }
        }

        private void ShowVideo()
        {
            VideoButton.gameObject.SetActive(false);
            Advertisement.Show(PlacementId, new ShowOptions { resultCallback = OnVideoResult });
        }

        private void OnVideoResult(ShowResult result)
        {
            if (result != ShowResult.Finished)
            {
                return;
            }
            PlayFabClientAPI.ExecuteCloudScript(new ExecuteCloudScriptRequest
            {
                FunctionName = "GrantVideoReward",
                FunctionParameter = new { Reward = GetType().Name }
            }, r => OnRewarded(), e => Debug.LogError(e.GenerateErrorReport()));
        }

        /// <summary>
        /// Shows the reward once the server granted it.
        /// </summary>
        protected abstract void OnRewarded();
    }
}

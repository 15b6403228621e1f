/*
 * Shows a prompt that lets the player open the store page for the running platform, after asking
 * the PlayFab manager for an app-update reward. The button listener is added in ShowWindow and
 * removed in HideWindow, so clicks are only handled while the window is shown.
 */
using UnityEngine;
using DorlaVia.Utils;
using TMPro;
using UnityEngine.UI;
using DorlaVia.Server.Playfab;
using Assets.Scripts.Core.View.Window;
using PlayFab;
using PlayFab.ClientModels;
using Assets.Scripts.Data;

namespace Assets.Scripts.WindowsV2
{
    public class UpdateVersionWindowControllerV2 : BaseWindowController
    {
        [Space(10)]
        public Button UpdateAppButton;
        public TextMeshProUGUI Display;
        public string AndroidLink = "market://details?id=com.example.game";
        public string IOSLink;

        /// <summary>
        /// The open context is ignored, so the window always shows the same prompt.
        /// </summary>
        protected internal override void PrepareToOpenWindow(object context)
        {

        }

        protected internal override void ShowWindow()
        {
            base.ShowWindow();
            UpdateAppButton.onClick.AddListener(OnUpdateAppClicked);
        }

        protected internal override void HideWindow()
        {
            base.HideWindow();
            UpdateAppButton.onClick.RemoveListener(OnUpdateAppClicked);
        }

        private void OnUpdateAppClicked()
        {
            // The reward is requested before the store opens: IOSLink on iOS, else AndroidLink (the
            // market scheme by default, which opens the Play Store app).
            SoundManager.PlaySFX(SoundModel.Instance.ButtonClick);
            Singleton<PlayfabManager>.Instance.RequestAppUpdateReward();
            Application.OpenURL(Application.platform == RuntimePlatform.IPhonePlayer ? IOSLink : AndroidLink);
        }
    }
}

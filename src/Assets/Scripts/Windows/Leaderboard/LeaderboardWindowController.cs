/*
 * Wraps the leaderboard display in a window: it wires the close button while shown and rebuilds
 * the display before opening. The scroll view is enabled, and the screen is logged to analytics,
 * only once the window has opened.
 */
using Assets.Scripts.UI;
using Assets.Scripts.WindowsV2;
using DorlaVia.Utils;
using UnityEngine;
using Assets.Scripts.Utils.Analytics;
using UnityEngine.UI;
using Assets.Scripts.Utils;

namespace Assets.Scripts.Windows.Leaderboard
{
    public class LeaderboardWindowController : WindowControllerExtended
    {
        public Button CloseButton;
        public ScrollRect Scroller;
        public LeaderboardDisplayController Display;

        protected internal override void ShowWindow()
        {
            base.ShowWindow();
            if (CloseButton != null)
            {
                CloseButton.onClick.AddListener(OnCloseButtonClicked);
            }
        }

        protected internal override void HideWindow()
        {
            base.HideWindow();
            if (CloseButton != null)
            {
                CloseButton.onClick.RemoveListener(OnCloseButtonClicked);
            }
        }

        protected internal override void PrepareToOpenWindow(object context)
        {
            // Rebuilds the rows for the currently selected board before the window appears.
            Display.UpdateShownLeaderBoard();
        }

        protected internal override void OnWindowOpened()
        {
            if (Scroller)
            {
                // The scroll view is enabled only while the window is open and is disabled again
                // in OnWindowClosed.
                Scroller.enabled = true;
            }
            GlobalAnalytics.LogNewScreen(nameof(LeaderboardWindowController), PuppetScreenClass.Menu);
        }

        protected internal override void OnWindowClosed()
        {

            if (Scroller)
            {
                Scroller.enabled = false;
            }
        }

        void OnCloseButtonClicked()
        {
            CloseWindow();
        }
    }
}

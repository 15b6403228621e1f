/*
 * A UI button that plays a click sound and opens its configured window, passing the close callback
 * on to an inspector-assigned event. The shop window is handled separately: if the free-offer
 * timer has expired or is not running, the player goes to the Coins tab, otherwise to Offers.
 * Either way the chosen tab and the current screen are logged before the shop is shown.
 */
using System;
using Assets.Scripts.Utils.Analytics;
using Assets.ExternalAssets.DorlaVia.View.Window;
using Assets.Scripts.Windows;
using DorlaVia.Timer;
using DorlaVia.Utils;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

using Firebase.Analytics;
using Assets.Scripts.Timers;
using Assets.Scripts.Data;
using Assets.Scripts.Windows.Extensions;
using Assets.Scripts.WindowsV2.ShopWindow;

namespace Assets.Scripts.Core.View.Window
{
    /// <summary>
    /// Unity serializes a generic UnityEvent only through a concrete subclass like this, so it can
    /// be edited in the inspector.
    /// </summary>
    [Serializable]
    public class MyCloseEvent : UnityEvent<WindowDetail, object> { }

    public class OpenWindowButton : MonoBehaviour
    {
        public WindowID WindowID;
        public MyCloseEvent ClosedWindow;
        private Button _button;

        void Awake()
        {
            _button = GetComponent<Button>();
        }

		void OnEnable()
        {
            // Paired with the removal in OnDisable so re-enabling does not stack duplicate
            // listeners; _button is cached in Awake.
            _button.onClick.AddListener(OnClickListener);
        }

        void OnDisable()
        {
            _button.onClick.RemoveListener(OnClickListener);
        }

        private void OnClickListener()
        {
            SoundManager.PlaySFX(SoundModel.Instance.ButtonClick);

            if (WindowID == WindowID.ShopWindow)
            {
                if (Singleton<TimerManager>.Instance.tm.IsTimerExpired(FreeOfferTimerController.FreeOfferTimerID)
                    || !Singleton<TimerManager>.Instance.tm.IsTimerRunning(FreeOfferTimerController.FreeOfferTimerID))
                {
                    GlobalAnalytics.LogShopScreenShow(ShopWindowController.Tab.Coins.ToString(), Game.ScreenMgr.CurrentScreenID);
                    Game.WindowExt.ShowShop(ShopWindowController.Tab.Coins);
                }
                else
                {
                    GlobalAnalytics.LogShopScreenShow(ShopWindowController.Tab.Offers.ToString(), Game.ScreenMgr.CurrentScreenID);
                    Game.WindowExt.ShowShop(ShopWindowController.Tab.Offers);
                }
                // Returning here skips the generic OpenWindow path, so opening the shop never
                // raises ClosedWindow.
                return;
            }
            
            // ClosedWindow fires with the window's detail and result when this window closes.
            Singleton<WindowManager>.Instance.OpenWindow(WindowID, null, null, OnCloseWindow);
        }

        private void OnCloseWindow(WindowDetail detail, object result)
        {
            if (ClosedWindow != null)
            {
                ClosedWindow.Invoke(detail, result);
            }
        }
    }
}

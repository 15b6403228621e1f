/*
 * Tests NotificationsManager around the app's pause and resume. On pause it queues a local
 * notification for each base entry and for the free-chest and chest-opening timers that are
 * running and enabled, with translated texts and per-entry options. On start and resume it cancels
 * everything pending and reads the notification that launched the app, choosing its click reward
 * and logging the open. Sent reads NotificationManager.Pending, so every assertion sees the queue
 * as it stands.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Core.Dough;
using Assets.Scripts.Data;
using Assets.Scripts.Data.ConditionalReward;
using Assets.Scripts.Mobile;
using Assets.Scripts.Utils.I2Utils;
using Assets.SimpleAndroidNotifications;
using DorlaVia.Timer;
using Firebase.Analytics;
using UnityEngine;
using Xunit;

public class NotificationsTests : EngineTest
{
    private readonly TimerManagerCore timers;
    private List<NotificationParams> Sent => NotificationManager.Pending;

    public NotificationsTests()
    {
        GlobalData.Load();
        // Timer core behind TimerManager, used to start the chest timers by id.
        timers = new GameObject("TimerManager").AddComponent<TimerManager>().tm;
    }

    private static I2TermSelector Term(string term) => new I2TermSelector { Term = "Notifications/" + term };

    private static MultiReward Coins(long n) => new MultiReward { Currencies = new List<CurrencyAmount> { new CurrencyAmount(CurrencyID.Coins, n) } };

    /// <summary>
    /// Base entries wait 60 s per id, so Base(2) asks for a 120 s delay.
    /// </summary>
    private static BaseNotification Base(int id, MultiReward reward = null) => new BaseNotification
        { UniqueID = id, UniqueStringID = "b" + id, DelayInSeconds = 60 * id, ClickReward = reward, TitleTerm = Term("ComeBackTitle"), MessageTerm = Term("ComeBackMessage") };

    /// <summary>
    /// Dynamic entries carry no delay of their own; the tests expect theirs to follow the remaining
    /// time of their timer.
    /// </summary>
    private static DynamicNotification Dynamic(int id, MultiReward reward = null) => new DynamicNotification
        { UniqueID = id, UniqueStringID = "d" + id, ClickReward = reward, TitleTerm = Term("FreeChestTitle"), MessageTerm = Term("FreeChestMessage") };

    // The app starts (from the notification `from`, or normally when null) with the scene's NotificationsManager.
    private static NotificationsManager Launch(NotificationCallback from, params BaseNotification[] baseNotifications)
    {
        // Set before the object activates, because the manager reads the launching notification as
        // it starts.
        NotificationManager.LaunchCallback = from;
        var go = new GameObject("Notifications");
        // Kept inactive until every field is filled, so the manager wakes with a complete setup.
        go.SetActive(false);
        var m = go.AddComponent<NotificationsManager>();
        m.BaseNotifications = baseNotifications;
        // The daily reward uses id 10 and 50 coins, which the fallback test relies on.
        m.DailyRewardNotification = Dynamic(10, Coins(50));
        m.FreeChestFirstTimerID = "Free";
        m.FreeChestFirstNotification = Dynamic(20);
        m.ChestOpeningTimerID = "Open";
        m.ChestOpeningNotification = Dynamic(21);
        go.SetActive(true);
        return m;
    }

    [Fact]
    public void PauseSchedulesBaseNotificationsAndRunningChestTimersTranslated()
    {
        var m = Launch(null, Base(1), Base(2));
        var b = m.BaseNotifications[1];
        var d = m.ChestOpeningNotification;
        b.Sound = d.Vibrate = b.Light = false;
        b.LightColor = d.LightColor = Color.green;
        b.LargeIcon = d.LargeIcon = "big";
        b.ExecuteMode = d.ExecuteMode = NotificationExecuteMode.Inexact;
        timers.StartTimer("Free", 100);
        timers.StartTimer("Open", 500);
        // After 10 s the free-chest timer has 90 s left and the opening timer 490 s, the delays
        // expected for ids 20 and 21.
        Host.RunFor(10f);

        Host.Pause(true);

        // Base entries come first in list order, then the free chest and the chest opening, each
        // with its UniqueStringID as callback data.
        Assert.Equal(new[] { 1, 2, 20, 21 }, Sent.Select(n => n.Id));
        Assert.Equal(new[] { "b1", "b2", "d20", "d21" }, Sent.Select(n => n.CallbackData));
        Assert.Equal(120, Sent[1].Delay.TotalSeconds);
        Assert.Equal(90, Sent[2].Delay.TotalSeconds, 0.1);
        Assert.Equal(490, Sent[3].Delay.TotalSeconds, 0.1);
        Assert.Equal(("The pitch is waiting", "Your team is ready for the next match."), (Sent[0].Title, Sent[0].Message));
        Assert.Equal(("Free chest ready", "Your free chest is ready to open."), (Sent[3].Title, Sent[3].Message));
        // Options set on an entry pass through unchanged; SmallIcon comes out as Dollar without
        // being set here.
        Assert.Equal((false, true, false, Color.green, NotificationIcon.Dollar, "big", NotificationExecuteMode.Inexact),
            (Sent[1].Sound, Sent[1].Vibrate, Sent[1].Light, Sent[1].LightColor, Sent[1].SmallIcon, Sent[1].LargeIcon, Sent[1].ExecuteMode));
        Assert.Equal((true, false, true, Color.green, "big", NotificationExecuteMode.Inexact),
            (Sent[3].Sound, Sent[3].Vibrate, Sent[3].Light, Sent[3].LightColor, Sent[3].LargeIcon, Sent[3].ExecuteMode));
        // An entry left as built gets a red light, "app_icon" and exact timing.
        Assert.Equal((Color.red, "app_icon", NotificationExecuteMode.Exact), (Sent[0].LightColor, Sent[0].LargeIcon, Sent[0].ExecuteMode));
    }

    [Fact]
    public void ChestNotificationNeedsItsFlagAndARunningTimer()
    {
        var m = Launch(null);
        // With the free-chest flag off and the opening timer already run out, nothing is queued.
        GlobalData.ApplicationData.FreeChestNotifEnabled = false;
        timers.StartTimer("Free", 100);
        timers.StartTimer("Open", 5);
        Host.RunFor(10f);
        Host.Pause(true);
        Assert.Empty(Sent);

        GlobalData.ApplicationData.FreeChestNotifEnabled = true;
        GlobalData.ApplicationData.ChestOpeningNotifEnabled = false;
        // A free-chest id whose timer never started and a disabled opening notification also queue
        // nothing.
        m.FreeChestFirstTimerID = "NeverStarted";
        timers.StartTimer("Open", 100);
        Host.Pause(true);
        Assert.Empty(Sent);
    }

    [Fact]
    public void StartAndReturnCancelEveryPendingNotificationAndReadTheLaunchingOne()
    {
        // A notification pending before start is cancelled when the manager starts.
        NotificationManager.SendCustom(new NotificationParams()); // left by the last run
        var m = Launch(null, Base(1));
        Assert.Empty(Sent);
        Assert.Null(m.NotificationCallback);
        Host.Pause(true);
        Assert.Single(Sent);

        // Resuming cancels what the pause queued and stores the launching notification.
        NotificationManager.LaunchCallback = new NotificationCallback { Id = 1, Data = "b1" };
        Host.Pause(false);

        Assert.Empty(Sent);
        Assert.Equal("b1", m.NotificationCallback.Data);
    }

    [Fact]
    public void LaunchFromBaseNotificationGivesTheFirstMatchingRewardAndLogsIt()
    {
        // Two entries share id 2; the reward comes from the first of them, b[1].
        var b = new[] { Base(1, Coins(1)), Base(2, Coins(2)), Base(2, Coins(3)) };

        var m = Launch(new NotificationCallback { Id = 2, Data = "b2" }, b);

        Assert.Same(b[1].ClickReward, m.ClickReward);
        Assert.Equal("notification_open data=b2", FirebaseAnalytics.Logged.Single());
    }

    [Fact]
    public void DailyRewardIsTheFallbackAndAnUnknownIdGivesNoReward()
    {
        // Id 10 matches no base entry here, so the daily-reward notification supplies the reward.
        var daily = Launch(new NotificationCallback { Id = 10, Data = "d10" }, Base(1, Coins(1)));
        Assert.Same(daily.DailyRewardNotification.ClickReward, daily.ClickReward);

        // When a base entry has id 10, it wins over the daily reward.
        var shared = Base(10, Coins(7));
        Assert.Same(shared.ClickReward, Launch(new NotificationCallback { Id = 10, Data = "b10" }, shared).ClickReward);

        // An id matched by nothing gives no reward, though the open is still logged with its data.
        Assert.Null(Launch(new NotificationCallback { Id = 99, Data = "x" }, Base(1, Coins(1))).ClickReward);
        Assert.Equal(new[] { "d10", "b10", "x" }, FirebaseAnalytics.Logged.Select(e => e.Split('=')[1]));
    }
}

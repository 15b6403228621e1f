/*
 * Shows NotificationsManager across simulated app launches. The scene prefab is configured once
 * with two base notifications and three timer-paired ones. Launch instantiates a fresh copy for
 * each launch after setting the launch callback. Pausing schedules notifications and resuming
 * cancels them, while a launch from a tapped notification prints its ClickReward and the last
 * analytics event. Saved data is reloaded between launches, so it shows what persists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Core.Dough;
using Assets.Scripts.Data;
using Assets.Scripts.Data.ConditionalReward;
using Assets.Scripts.Mobile;
using Assets.Scripts.Utils.I2Utils;
using Assets.SimpleAndroidNotifications;
using DorlaVia.Timer;
using DorlaVia.Utils;
using Firebase.Analytics;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>Scene notifications: NotificationsManager schedules on pause, cancels on return and rewards the notification tapped.</summary>
public static class NotificationsScene
{
    public static void Run()
    {
        GlobalData.Load();
        // The chest opening notification is switched off, while its timer is still started below.
        GlobalData.ApplicationData.ChestOpeningNotifEnabled = false;
        // Left pending by the last run of the app.
        NotificationManager.SendCustom(new NotificationParams { Id = 1, Title = "old" });

        // The scene's NotificationsManager as the inspector holds it; each launch of the app instantiates it.
        GameObject scene = Host.CreatePrefab("Notifications", null, typeof(NotificationsManager));
        NotificationsManager setup = scene.GetComponent<NotificationsManager>();
        // The delays are 86400 and 259200 seconds, one and three days, as the data strings' 1d and
        // 3d say.
        setup.BaseNotifications = new[]
        {
            Base(1, "comeback_1d", 86400, "ComeBack", Reward(CurrencyID.Coins, 100)),
            Base(2, "missyou_3d", 259200, "MissYou", Reward(CurrencyID.Diamonds, 10)),
        };
        setup.DailyRewardNotification = Dynamic(10, "daily_reward", "DailyReward", Reward(CurrencyID.Coins, 50));
        setup.FreeChestFirstTimerID = "FreeChestFirst";
        // No delay is set on these three entries; the free chest and chest opening ones are paired
        // with the timer IDs set beside them.
        setup.FreeChestFirstNotification = Dynamic(20, "free_chest", "FreeChest", null);
        setup.ChestOpeningTimerID = "ChestOpening";
        setup.ChestOpeningNotification = Dynamic(21, "chest_opened", "ChestOpened", null);

        new GameObject("TimerManager").AddComponent<TimerManager>();
        TimerManagerCore timers = Singleton<TimerManager>.Instance.tm;
        // These timer IDs match the IDs given to the manager above.
        timers.StartTimer("FreeChestFirst", 120);
        timers.StartTimer("ChestOpening", 600);
        Console.WriteLine("free chest timer 120 s, chest opening timer 600 s (its notification disabled in ApplicationData)");

        Console.WriteLine($"before the start: {Pending()}");
        // There is no launch callback, so this is a normal start and NotificationCallback stays
        // null.
        NotificationsManager manager = Launch(scene, null);
        Console.WriteLine($"start: {Pending()}, launched from a notification: {manager.NotificationCallback != null}");
        Host.RunFor(30f);
        Console.WriteLine($"after 30 s of play the free chest timer has {timers.GetTimerExpirationDuration(timers.GetRunningTimerInfo("FreeChestFirst")):0.#} s left");

        // Pausing is when pending notifications get scheduled, and each one's delay and settings
        // are printed.
        Host.Pause(true);
        Console.WriteLine($"pause: {Pending()}");
        foreach (NotificationParams n in NotificationManager.Pending)
            Console.WriteLine(FormattableString.Invariant(
                $"  #{n.Id} in {n.Delay.TotalSeconds:0.#} s \"{n.Title}\" / \"{n.Message}\" sound {n.Sound} vibrate {n.Vibrate} light {n.Light} {n.LightColor} icons {n.SmallIcon}/{n.LargeIcon} {n.ExecuteMode} data {n.CallbackData}"));

        Host.Pause(false);
        Console.WriteLine($"resume: {Pending()}, launched from a notification: {manager.NotificationCallback != null}");

        // A fixed UTC time is saved before leaving, and the line after the restart shows the value
        // read back from the saved data.
        manager.DailyRewardOpenedTicks = new DateTime(2024, 5, 1, 12, 0, 0, DateTimeKind.Utc).Ticks;
        GlobalData.ApplicationDS.Save();
        // The player leaves the app (it goes to the background, then is closed), later taps the second base notification
        // and the device starts the app from it.
        Host.Pause(true);
        Console.WriteLine($"leave: {Pending()}");
        // The manager is destroyed, and a step lets the destruction happen before saved data is
        // reloaded, as it would be for a closed app.
        Object.Destroy(manager.gameObject);
        Host.Step();
        GlobalData.Load();

        // Index 1 is the second pending entry, so the list must hold at least two entries or the
        // index throws.
        NotificationParams tapped = NotificationManager.Pending[1];
        manager = Launch(scene, new NotificationCallback { Id = tapped.Id, Data = tapped.CallbackData });
        Console.WriteLine($"launched from #{tapped.Id}: {Pending()}; ClickReward {Show(manager.ClickReward)}; analytics {FirebaseAnalytics.Logged.LastOrDefault()}");
        Console.WriteLine($"DailyRewardOpenedTicks after the restart: {new DateTime(manager.DailyRewardOpenedTicks, DateTimeKind.Utc):u}");
        Object.Destroy(manager.gameObject);
        Host.Step();

        // Id 99 matches no configured notification, and the line prints what ClickReward becomes
        // for it.
        manager = Launch(scene, new NotificationCallback { Id = 99, Data = "old_campaign" });
        Console.WriteLine($"launched from #99 (matches nothing): ClickReward {Show(manager.ClickReward)}; analytics {FirebaseAnalytics.Logged.LastOrDefault()}");
    }

    private static NotificationsManager Launch(GameObject scene, NotificationCallback launchedFrom)
    {
        // The callback is set before instantiating, so the new manager sees it when it starts
        // during the step below.
        NotificationManager.LaunchCallback = launchedFrom;
        NotificationsManager manager = Object.Instantiate(scene).GetComponent<NotificationsManager>();
        Host.Step();
        return manager;
    }

    private static string Pending() =>
        $"pending [{string.Join(", ", NotificationManager.Pending.Select(n => $"#{n.Id} \"{n.Title}\""))}]";

    /// <summary>
    /// Title and message terms are built from the term name; for example, "ComeBack" gives
    /// Notifications/ComeBackTitle and Notifications/ComeBackMessage.
    /// </summary>
    private static BaseNotification Base(int id, string data, int delay, string term, MultiReward reward) => new BaseNotification
    {
        UniqueID = id, UniqueStringID = data, DelayInSeconds = delay, ClickReward = reward,
        TitleTerm = new I2TermSelector { Term = $"Notifications/{term}Title" },
        MessageTerm = new I2TermSelector { Term = $"Notifications/{term}Message" },
    };

    /// <summary>
    /// Uses the same term scheme as Base, with vibration off, a green light and inexact execution;
    /// no delay is set.
    /// </summary>
    private static DynamicNotification Dynamic(int id, string data, string term, MultiReward reward) => new DynamicNotification
    {
        UniqueID = id, UniqueStringID = data, ClickReward = reward, Vibrate = false, LightColor = Color.green,
        ExecuteMode = NotificationExecuteMode.Inexact,
        TitleTerm = new I2TermSelector { Term = $"Notifications/{term}Title" },
        MessageTerm = new I2TermSelector { Term = $"Notifications/{term}Message" },
    };

    private static MultiReward Reward(CurrencyID id, long value) =>
        new MultiReward { Currencies = new List<CurrencyAmount> { new CurrencyAmount(id, value) } };

    /// <summary>
    /// A null reward prints as none; otherwise each currency prints as its value and ID, for
    /// example "100 Coins".
    /// </summary>
    private static string Show(MultiReward reward) =>
        reward == null ? "none" : string.Join(", ", reward.Currencies.Select(c => $"{c.Value} {c.ID}"));
}

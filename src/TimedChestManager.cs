/*
 * Gates a chest reward behind a fixed wait after the last claim, tracking the claim both by device
 * clock and by server time and storing both as strings through SaveManager. Load restores the
 * stored times; CanGetReward and UpdateRemainingSeconds compare them with the current time.
 * SetGetReward records a claim, restarts the one-second countdown and schedules a notification. On
 * resume from pause the remaining time is recomputed and, in town, the chest button is shown once
 * a reward is due. GetRandomReward draws from rewards by weighted chance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TimedChestManager : MonoBehaviour
{
    private DateTime timeGotRewardServer;
    private DateTime timeGotRewardLocal;
    private static TimedChestManager instance;
    /// <summary>
    /// probability values are weights summing to 100 (30+20+15+5+20+5+2+2+1), read as percent
    /// chances by GetRandomReward.
    /// </summary>
    public static Reward[] rewards = new Reward[] {
                                                        new Reward(RewardType.Coins, 20, 30),
                                                        new Reward(RewardType.Coins, 30, 20),
                                                        new Reward(RewardType.Coins, 40, 15),
                                                        new Reward(RewardType.Coins, 50, 5),
                                                        new Reward(RewardType.Gems, 1, 20),
                                                        new Reward(RewardType.Gems, 2, 5),
                                                        new Reward(RewardType.Gems, 3, 2),
                                                        new Reward(RewardType.Gems, 4, 2),
                                                        new Reward(RewardType.Gems, 5, 1)
                                                    };

    /// <summary>
    /// Set only at the end of Load, so OnApplicationPause does nothing before the stored times are
    /// loaded.
    /// </summary>
    public bool canCheckApplicationPause;

    public enum RewardType { Coins, Gems}
    public struct Reward
    {
        public RewardType type;
        public int qty;
        public int probability;

        public Reward(RewardType type, int qty, int probability)
        {
            this.type = type;
            this.qty = qty;
            this.probability = probability;
        }
    }

    public static TimedChestManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType<TimedChestManager>();
            }

            return instance;
        }
    }

    private void Awake()
    {
        instance = this;
    }

    public void Load()
    {
        // A missing stored time is replaced by a fixed past date and saved, so the wait has long
        // passed and a reward is due at once.
        if (string.IsNullOrEmpty(SaveManager.Instance.ServerTimeGotTimedChest))
        {
            timeGotRewardServer = DateTime.Parse("01/01/1990 12:00:00");
            SaveManager.Instance.ServerTimeGotTimedChest = timeGotRewardServer.ToString();
        }

        else timeGotRewardServer = DateTime.Parse(SaveManager.Instance.ServerTimeGotTimedChest);

        if (string.IsNullOrEmpty(SaveManager.Instance.LocalTimeGotTimedChest))
        {
            timeGotRewardLocal = DateTime.Parse("01/01/1990 12:00:00");
            SaveManager.Instance.LocalTimeGotTimedChest = timeGotRewardLocal.ToString();
        }

        else timeGotRewardLocal = DateTime.Parse(SaveManager.Instance.LocalTimeGotTimedChest);

        if (string.IsNullOrEmpty(SaveManager.Instance.LocalTimeGotTimedChest))
        {
            SetFirstReward();
        }

        canCheckApplicationPause = true;
    }

    public void SetFirstReward()
    {
        // Back-dates the local claim by exactly the wait, so the device-clock check in
        // CanGetReward passes immediately.
        timeGotRewardLocal = DateTime.Now.AddHours(-hoursToNextReward);
        SaveManager.Instance.LocalTimeGotTimedChest = timeGotRewardLocal.ToString();
    }

    public Reward GetRandomReward()
    {
        // The int overload excludes the upper bound, giving 1 to 100. Weights add up until they
        // reach the roll, e.g. 55 passes 30 and 50 and stops at 65, giving 40 coins.
        var rdn = UnityEngine.Random.Range(1, 101);
        var counter = 0;
        for (int i = 0; i < rewards.Length; i++)
        {
            counter += rewards[i].probability;
            if (rdn <= counter)
                return rewards[i];
        }

        return rewards[0];
    }

    public bool CanGetReward()
    {
        if(ServerManager.Instance.receivedServerTime)
        {
            // With server time known, both the device clock and server time must be at least
            // hoursToNextReward past their claim times; without it only the device clock is
            // checked.
            if (DateTime.Now >= this.timeGotRewardLocal.AddHours(this.hoursToNextReward) && ServerManager.Instance.GetUpdatedServerTime() >= this.timeGotRewardServer.AddHours(this.hoursToNextReward))
                return true;
        }

        else if (DateTime.Now >= this.timeGotRewardLocal.AddHours(this.hoursToNextReward))
            return true;

        return false;
    }

    public void ReceiveCurrentReward()
    {
    }

    /// <summary>
    /// Wait between rewards, shared by every time check, the countdown and the notification.
    /// </summary>
    private int hoursToNextReward = 3;
    public void SetGetReward()
    {
        // The server claim time changes only when server time is known; otherwise the previous one
        // stays stored.
        if(ServerManager.Instance.receivedServerTime)
        {
            timeGotRewardServer = ServerManager.Instance.GetUpdatedServerTime();
            SaveManager.Instance.ServerTimeGotTimedChest = timeGotRewardServer.ToString();
        }

        timeGotRewardLocal = DateTime.Now;
        SaveManager.Instance.LocalTimeGotTimedChest = timeGotRewardLocal.ToString();
        StartCountdown();
        ScreenManager.Instance.screenIngame.ShowTimedChestButton(false);

        NotificationManager.Instance.Schedule(NotificationManager.NotificationType.TimedChest, timeGotRewardLocal.AddHours(hoursToNextReward));
    }

    private void OnApplicationPause(bool paused)
    {
        // Acts on resume only (paused false): the countdown value is recomputed from the clocks,
        // since the coroutine's per-second decrements do not account for time spent in the
        // background.
        if(canCheckApplicationPause && !paused)
        {
            UpdateRemainingSeconds();

            if(LocationManager.Instance.currentLocation == LocationManager.Instance.town && CanGetReward())
            {
                StopCountdown();
                ScreenManager.Instance.screenIngame.ShowTimedChestButton(true);
            }
        }
    }

    #region CountDowns

    public int remainingSecondsToNextReward;
    private Coroutine routineCountdown;

    public void StartCountdown()
    {
        UpdateRemainingSeconds();

        if (routineCountdown != null) StopCoroutine(routineCountdown);
        routineCountdown = StartCoroutine(Countdown());
    }

    public void StopCountdown()
    {
        if (routineCountdown != null) StopCoroutine(routineCountdown);
    }

    private void UpdateRemainingSeconds()
    {
        // Server time is preferred when received; the result is truncated to whole seconds and
        // negative if the reward is already due.
        if (ServerManager.Instance.receivedServerTime)
            this.remainingSecondsToNextReward = (int)(this.timeGotRewardServer.AddHours(this.hoursToNextReward) - ServerManager.Instance.GetUpdatedServerTime()).TotalSeconds;

        else
            this.remainingSecondsToNextReward = (int)(this.timeGotRewardLocal.AddHours(this.hoursToNextReward) - DateTime.Now).TotalSeconds;
    }

    /// <summary>
    /// Each pass decrements and shows the value, waits one real-time second, then schedules the
    /// next pass as a new coroutine; e.g. starting at 2 it shows 1, then 0, and stops.
    /// </summary>
    private IEnumerator Countdown()
    {
        remainingSecondsToNextReward--;
        ScreenManager.Instance.screenIngame.UpdateTimeToNextTimedChest(remainingSecondsToNextReward);

        yield return new WaitForSecondsRealtime(1);

        if (remainingSecondsToNextReward <= 0)
        {
            if (routineCountdown != null) StopCoroutine(routineCountdown);
        }
        else
            routineCountdown = StartCoroutine(Countdown());
    }

    #endregion
}

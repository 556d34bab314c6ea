/*
 * Runs a seven-step daily reward cycle whose current day and last-claim times are stored through
 * SaveManager. Load restores the day and both claim stamps. CanGetReward measures elapsed time on
 * the local clock and, once ServerManager has supplied one, on the server clock as well.
 * ReceiveCurrentReward plays the earn animation for the current day's reward, and AdvanceDay moves
 * the cycle forward and re-stamps the claim time. A coroutine that restarts itself each second
 * counts down the time shown on the daily reward screen.
 */
using System;
using System.Collections;
using UnityEngine;
public class DailyRewardManager : MonoBehaviour
{
    public struct Reward
    {
        public RewardType type;
        public int qtyCoins;
        public int qtyGems;

        public Reward(RewardType type, int qtyCoins = 0, int qtyGems = 0)
        {
            this.type = type;
            this.qtyCoins = qtyCoins;
            this.qtyGems = qtyGems;
        }
    }

    public enum RewardType
    {
        Coins, Gems, CoinsAndGems
    }

    /// <summary>
    /// Indexed by currentDay - 1, so its seven entries line up with maxDays: day 1 gives 50 coins
    /// and day 7 gives 450 coins plus 50 gems.
    /// </summary>
    public static Reward[] rewards = new Reward[]
    {
        new Reward(RewardType.Coins, 50),
        new Reward(RewardType.Coins, 80),
        new Reward(RewardType.Gems, qtyGems: 10),
        new Reward(RewardType.Coins, 200),
        new Reward(RewardType.Coins, 300),
        new Reward(RewardType.Gems, qtyGems: 20),
        new Reward(RewardType.CoinsAndGems, 450, 50)
    };

    /// <summary>
    /// Claim stamp on the server clock, compared only against ServerManager's updated server time
    /// and never against DateTime.Now.
    /// </summary>
    private DateTime timeGotRewardServer;
    private DateTime timeGotRewardLocal;
    public int currentDay;
    public int maxDays = 7;
    static DailyRewardManager instance;
    /// <summary>
    /// Falls back to a scene search when it is read before Awake has assigned the field.
    /// </summary>
    public static DailyRewardManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType<DailyRewardManager>();
            }

            return instance;
        }
    }

    /// <summary>
    /// Stays false until Load has read the saved state, so resume events before then do nothing.
    /// </summary>
    bool canCheckApplicationPause;
    private Coroutine routineCountdown;
    public int remainingSecondsToNextReward;

    /// <summary>
    /// Hours that must pass after a claim stamp before the next reward opens.
    /// </summary>
    int hoursToNextReward = 21;

    private void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// Must run before OnApplicationPause can show anything. A saved day of 0 means no cycle has
    /// started yet.
    /// </summary>
    public void Load()
    {
        currentDay = SaveManager.Instance.CurrentDailyRewardDay;

        if (currentDay == 0)
        {
            SetFirstReward();
        }

        if (String.IsNullOrEmpty(SaveManager.Instance.ServerTimeGotDailyReward))
        {
            // A missing stamp becomes a date far in the past, so the elapsed-time checks pass at
            // once.
            timeGotRewardServer = DateTime.Parse("01/01/1990 12:00:00");
            SaveManager.Instance.ServerTimeGotDailyReward = timeGotRewardServer.ToString();
        }
        else
        {
            timeGotRewardServer = DateTime.Parse(SaveManager.Instance.ServerTimeGotDailyReward);
        }
        
        if (String.IsNullOrEmpty(SaveManager.Instance.LocalTimeGotDailyReward))
        {
            timeGotRewardLocal = DateTime.Parse("01/01/1990 12:00:00");
            SaveManager.Instance.LocalTimeGotDailyReward = timeGotRewardLocal.ToString();
        }
        else
        {
            timeGotRewardLocal = DateTime.Parse(SaveManager.Instance.LocalTimeGotDailyReward);
        }

        canCheckApplicationPause = true;
    }

    public void SetFirstReward()
    {
        currentDay = 1;
        SaveManager.Instance.CurrentDailyRewardDay = currentDay;
        // Backdates the local stamp by exactly 21 hours, so the local check in CanGetReward
        // already passes.
        timeGotRewardLocal = DateTime.Now.AddHours(-hoursToNextReward);
        SaveManager.Instance.LocalTimeGotDailyReward = timeGotRewardLocal.ToString();
    }

    /// <summary>
    /// With server time available, both clocks must show 21 hours since their stamps; otherwise
    /// only the local clock is checked. A true result can also reset the cycle to day 1 as a side
    /// effect.
    /// </summary>
    public bool CanGetReward()
    {
        if (ServerManager.Instance.receivedServerTime)
        {
            if (DateTime.Now >= timeGotRewardLocal.AddHours(hoursToNextReward) && ServerManager.Instance.GetUpdatedServerTime() >= timeGotRewardServer.AddHours(hoursToNextReward))
            {
                // This holds once now is at least 48 hours past the local stamp. With a stamp at
                // 03:00 Monday, the reward opens at midnight that night, but the reset only
                // applies from 03:00 Wednesday.
                if ((DateTime.Now - timeGotRewardLocal.AddHours(24)).TotalHours >= 24)
                {
                    currentDay = 1; // User hasn't entered the game for two consequentive days, will go to the first day reward
                    SaveManager.Instance.CurrentDailyRewardDay = currentDay;
                }

                return true;
            }
        }
        else if (DateTime.Now >= timeGotRewardLocal.AddHours(hoursToNextReward))
        {
            if ((DateTime.Now - timeGotRewardLocal.AddHours(24)).TotalHours >= 24)
            {
                currentDay = 1; // User hasn't entered the game for two consequentive days, will go to the first day reward
                SaveManager.Instance.CurrentDailyRewardDay = currentDay;
            }

            return true;
        }

        return false;
    }

    public void ReceiveCurrentReward()
    {
        // Requires currentDay between 1 and 7 so the index stays inside the seven-entry array.
        Reward r = rewards[currentDay - 1];

        switch (r.type)
        {
            case RewardType.Coins:
                ScreenManager.Instance.screenInfoAboveUI.AnimateEarnCoins(r.qtyCoins, 1.5f);
                break;
            case RewardType.Gems:
                ScreenManager.Instance.screenInfoAboveUI.AnimateEarnGems(r.qtyGems, 1.5f);
                break;
            case RewardType.CoinsAndGems:
                ScreenManager.Instance.screenInfoAboveUI.AnimateEarnCoins(r.qtyCoins, 1.5f);
                ScreenManager.Instance.screenInfoAboveUI.AnimateEarnGems(r.qtyGems, 1.5f);
                break;
        }
    }

    public void AdvanceDay()
    {
        currentDay++;

        // Wraps after the last day: day 7 advances to 8, which becomes 1.
        if (currentDay == maxDays + 1)
        {
            currentDay = 1;
        }

        SaveManager.Instance.CurrentDailyRewardDay = currentDay;

        DateTime now = DateTime.Now;
        // The stamp is 03:00 today, not the moment of the claim, so the next reward opens 21 hours
        // later at midnight whenever in the day it was claimed.
        timeGotRewardLocal = new DateTime(now.Year, now.Month, now.Day, 3, 0, 0);

        if (ServerManager.Instance.receivedServerTime)
        {
            // Subtracts the local time elapsed since that 03:00 from the current server time,
            // giving the server-clock moment that matches the local stamp.
            timeGotRewardServer = ServerManager.Instance.GetUpdatedServerTime() - (DateTime.Now - timeGotRewardLocal);
            SaveManager.Instance.ServerTimeGotDailyReward = timeGotRewardServer.ToString();
        }

        SaveManager.Instance.LocalTimeGotDailyReward = timeGotRewardLocal.ToString();

        // 03:00 plus 33 hours schedules the reminder for noon the next day, twelve hours after the
        // reward opens.
        NotificationManager.Instance.Schedule(NotificationManager.NotificationType.DailyReward, timeGotRewardLocal.AddHours(hoursToNextReward + 12));
    }

    private void OnApplicationPause(bool paused)
    {
        // Acts only when the app resumes, not when it pauses.
        if (canCheckApplicationPause && !paused)
        {
            // Relies on the declaration order of Tutorial: tutorials up to and including EndAccessories
            // suppress the popup.
            if (TutorialManager.Instance.activeTutorial != TutorialManager.TutorialName.None && TutorialManager.Instance.activeTutorial <= TutorialManager.TutorialName.EndAccessories)
            {
                return;
            }

            if (CanGetReward())
            {
                // Opens the screen only in town; if the screen is already open, its countdown is
                // resynced to the clock instead.
                if (LocationManager.Instance.currentLocation == LocationManager.Instance.town && !ScreenManager.Instance.IsScreenOpen(ScreenManager.Instance.screenDailyReward))
                {
                    ScreenManager.Instance.ShowUpon(ScreenManager.Instance.screenDailyReward, 0, true);
                }
                else if (ScreenManager.Instance.IsScreenOpen(ScreenManager.Instance.screenDailyReward))
                {
                    UpdateRemainingSeconds();
                }
            }
        }
    }

    /// <summary>
    /// Recalculates from the clock first, then stops any running chain so that only one countdown
    /// ticks at a time.
    /// </summary>
    public void StartCountdown()
    {
        UpdateRemainingSeconds();

        if (routineCountdown != null)
        {
            StopCoroutine(routineCountdown);
        }

        routineCountdown = StartCoroutine(Countdown());
    }

    public void StopCountdown()
    {
        if (routineCountdown != null)
        {
            StopCoroutine(routineCountdown);
        }
    }

    private void UpdateRemainingSeconds()
    {
        if (ServerManager.Instance.receivedServerTime)
        {
            // Example: a stamp at 03:00 with the clock at 20:00 gives 03:00 + 21h = 00:00, four
            // hours away, so 14400 seconds. The value turns negative once the reward is open.
            remainingSecondsToNextReward = (int)(timeGotRewardServer.AddHours(hoursToNextReward) - ServerManager.Instance.GetUpdatedServerTime()).TotalSeconds;
        }
        else
        {
            remainingSecondsToNextReward = (int)(timeGotRewardLocal.AddHours(hoursToNextReward) - DateTime.Now).TotalSeconds;
        }
    }

    /// <summary>
    /// Ticks once per real second, unaffected by time scale. Each tick decrements, updates the
    /// screen and waits, then either stops at zero or starts a fresh instance and stores its handle
    /// so StopCountdown reaches the current one.
    /// </summary>
    private IEnumerator Countdown()
    {
        remainingSecondsToNextReward--;
        ScreenManager.Instance.screenDailyReward.UpdateTimeToNextReward(remainingSecondsToNextReward);
        yield return new WaitForSecondsRealtime(1);

        if (remainingSecondsToNextReward <= 0)
        {
            if (routineCountdown != null)
            {
                StopCoroutine(routineCountdown);
            }
        }
        else
        {
            routineCountdown = StartCoroutine(Countdown());
        }
    }
}

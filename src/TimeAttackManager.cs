/*
 * Runs a timed stage event: it times the player's run, keeps the event's ranking, prize table and
 * last result parsed from server strings, and counts down to the event's end. SetTimeAttackInfo
 * loads the stage sequence, rewards and result, then RefreshTimeAttack derives the seconds left
 * from server time. SetRanking fills the ranking and the player's own entry. A run goes through
 * StartTimeAttack, the clock in Update and FinishTimeAttack, which compares against playerPosition
 * to decide on a new record; Reset clears the run state. Screens are updated through
 * ScreenManager, and one instance is reached through Instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class TimeAttackManager : MonoBehaviour
{
    /// <summary>
    /// Parsed in SetTimeAttackInfo; together with eventDurationInHours it gives the expiry that
    /// RefreshTimeAttack measures against.
    /// </summary>
    private DateTime dateStartTimeAttack;
    private int eventDurationInHours;
    /// <summary>
    /// Used one-based: SetTimeAttackInfo picks the stage sequence at index currentTimeAttack - 1.
    /// </summary>
    public int currentTimeAttack;
    public Transform[] timeAttackStagesSequences;
    public int currentStageId;

	/// <summary>
	/// Kept in the order received, so position is one-based by order of entries in SetRanking.
	/// </summary>
	public List<TARankingPosition> ranking;
    public TimeAttackResult timeAttackResult;
    public List<TimeAttackReward> timeAttackRewards;

    public struct TARankingPosition
	{
		public int position;
		public int userId;
		public string username;
		public TimeSpan time;

		public TARankingPosition(int position, int userId, string username, TimeSpan time)
		{
			this.position = position;
			this.userId = userId;
			this.username = username;
			this.time = time;
		}
	}

    public struct TimeAttackResult
    {
		public int position;
		public TimeSpan time;
		public bool canClaimReward;
        public TimeAttackReward reward;

		/// <summary>
		/// miliseconds is the run time in milliseconds. canClaimReward is set true for every result
		/// built here, while the default struct made in Awake leaves it false, so HaveReward stays
		/// false until SetTimeAttackInfo receives a result.
		/// </summary>
		public TimeAttackResult(int position, int miliseconds, TimeAttackReward reward)
		{
            this.position = position;
            this.time = new TimeSpan(0, 0, 0, 0, miliseconds);
            this.canClaimReward = true;
            this.reward = reward;
		}
	}

    public struct TimeAttackReward
    {
        /// <summary>
        /// Inclusive upper bound of the ranking positions this reward covers; GetRewardByPosition
        /// takes the first entry whose maxPosition is at least the position.
        /// </summary>
        public int maxPosition;
        public int qtyCoins;
        public int qtyGems;
        public DecorationItem decoration;

		public TimeAttackReward(int maxPosition, int qtyCoins, int qtyGems, DecorationItem decoration)
        {
            this.maxPosition = maxPosition;
            this.qtyCoins = qtyCoins;
            this.qtyGems = qtyGems;
            this.decoration = decoration;
        }
    }

    /// <summary>
    /// userId 0 means no entry was found for the player, which FinishTimeAttack and SetRanking
    /// treat as having no previous time.
    /// </summary>
    public TARankingPosition playerPosition;
    private static TimeAttackManager instance;

    /// <summary>
    /// Returns the instance set in Awake, or searches the scene if none has been set yet.
    /// </summary>
    public static TimeAttackManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType<TimeAttackManager>();
            }

            return instance;
        }
    }

    /// <summary>
    /// playing stops StartTimeAttack from restarting a run before Reset; updateTime gates Update so
    /// the clock advances only between StartTimer and PauseTimer.
    /// </summary>
    private bool playing;
    private bool updateTime;

    public TimeSpan bestTime;
    public TimeSpan currentTime;
    /// <summary>
    /// timer holds the run's elapsed seconds; timerToUpdateLabel starts at 1 so the first Update
    /// after a start refreshes the label at once.
    /// </summary>
    private float timer;
    private float timerToUpdateLabel = 1;

    private void Awake()
    {
        instance = this;

        this.timeAttackResult = new TimeAttackResult();
        this.bestTime = new TimeSpan(0, 0, 0);
        this.currentTime = new TimeSpan(0, 0, 0);
    }

    private void Update()
    {
        if (!updateTime)
            return;

        timer += Time.deltaTime;
        timerToUpdateLabel += Time.deltaTime;

        // Converts seconds to whole milliseconds, e.g. timer 12.3456 gives RoundToInt(12345.6) =
        // 12346 ms.
        currentTime = new TimeSpan(0, 0, 0, 0, Mathf.RoundToInt(timer * 1000));

        // Refreshes the label at most every 0.04 seconds instead of every frame; setting it to 0
        // drops any overshoot.
        if (timerToUpdateLabel >= 0.04f)
        {
            timerToUpdateLabel = 0;
            ScreenManager.Instance.screenTimeAttack.UpdateLabelTimeElapsed(FormatTime(currentTime));
        }
    }

    public string FormatTime(TimeSpan time)
    {
        // Minutes, two-digit seconds and three-digit milliseconds, e.g. 83045 ms gives 1' 23''045.
        // Minutes is only the minutes component, so a run of 61 minutes shows 1'.
        return string.Format("{0}' {1:00}''{2:000}", time.Minutes, time.Seconds, time.Milliseconds);
    }

    public void Load()
    {
        Reset();
    }

    /// <summary>
    /// Only the first call after Reset starts a run: it zeroes the clock, primes the label refresh,
    /// wakes the current stage's enemies, then enables the clock.
    /// </summary>
    public void StartTimeAttack()
    {
        if (!playing)
        {
            playing = true;
            timer = 0;
            timerToUpdateLabel = 1;
            LocationManager.Instance.currentStage.WakeEnemies();
            StartTimer();
        }
    }

    public void StartTimer()
    {
        if(!updateTime) updateTime = true;
    }

    public void PauseTimer()
    {
        // Stopping also pushes the final value to the label, because the 0.04 s throttle in Update
        // may have skipped the last frames.
        if (updateTime)
        {
            updateTime = false;
            ScreenManager.Instance.screenTimeAttack.UpdateLabelTimeElapsed(FormatTime(currentTime));
        }
            
    }

    public void FinishTimeAttack()
    {
        PauseTimer();

        bool newRecord = false;

        // A record is set when the player has no entry yet or this run is faster; bestTime and
        // playerPosition are then updated locally and the time is sent as whole milliseconds.
        // Otherwise bestTime keeps its earlier value for the finish animation.
        if (playerPosition.userId == 0 || currentTime.TotalMilliseconds < playerPosition.time.TotalMilliseconds)
        {
			newRecord = true;
            bestTime = currentTime;
            playerPosition.time = bestTime;
            playerPosition.userId = AccountManager.Instance.UserId;
            InternetChecker.Instance.CheckInternetAndExecuteOnServer("SaveTimeAttackScore", new object[] { (int)currentTime.TotalMilliseconds }, false);
        }

        ScreenManager.Instance.screenTimeAttack.StartCoroutine(
            ScreenManager.Instance.screenTimeAttack.FinishAnimation(currentTime, bestTime, newRecord));
    }

	public void SetRanking(string stringRanking, string playerScore)
	{
		this.ranking = new List<TARankingPosition>();

		// Entries are separated by '/', each as userId,username,milliseconds; e.g.
		// 5,x,61000/9,y,65000 gives x at position 1 with 61 s and y at 2. Empty entries are
		// skipped; one with fewer than three comma fields throws.
		var ps = stringRanking.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);

		var i = 1;
        foreach (var p in ps)
		{
			var info = p.Split(',');

			this.ranking.Add(new TARankingPosition(i, int.Parse(info[0]), info[1], new TimeSpan(0, 0, 0, 0, int.Parse(info[2]))));
			i++;
		}

		// Find returns the default struct, with userId 0, when the player is not listed.
		this.playerPosition = this.ranking.Find(x => x.userId == AccountManager.Instance.UserId);

		// For a player outside the listed ranking, playerScore is read as
		// position,username,milliseconds and the userId is taken from AccountManager.
		if(this.playerPosition.userId == 0 && !string.IsNullOrEmpty(playerScore))
		{
			var info = playerScore.Split(',');
			this.playerPosition = new TARankingPosition(int.Parse(info[0]), AccountManager.Instance.UserId, info[1], new TimeSpan(0, 0,0, 0, int.Parse(info[2])));
		}

		// Only a found entry overwrites bestTime; otherwise it keeps its previous value.
		if(this.playerPosition.userId > 0)
		{
			this.bestTime = this.playerPosition.time;
		}
	}

    public bool UpdatePlayerPositionInRanking(double totalMiliseconds)
    {
        print(totalMiliseconds + "/" + playerPosition.time.TotalMilliseconds);
        print(playerPosition.userId + "/" + playerPosition.userId);


        // Returns false when the player already has a time and the given one is not faster; true
        // otherwise, including when the player has no entry.
        if (playerPosition.userId > 0 && totalMiliseconds >= this.playerPosition.time.TotalMilliseconds)
            return false;

        ranking.OrderBy(x => x.time);

        return true;
    }

    /// <summary>
    /// Clears run state so StartTimeAttack can begin again, restores the player's HP, resets the
    /// player and returns to the first stage.
    /// </summary>
    public void Reset()
    {
        timer = 0;
        playing = false;
        currentTime = new TimeSpan(0, 0, 0);
        updateTime = false;

        GameManager.Instance.player.RecoverHP();
        GameManager.Instance.player.Reset();
        TimeAttackManager.Instance.currentStageId = 0;
    }

    /// <summary>
    /// prizes holds entries separated by '$', each as maxPosition,coins,gems,decoration, where
    /// decoration is empty or category/itemId; stringResult is position,milliseconds.
    /// </summary>
    public void SetTimeAttackInfo(string stringResult, int currentTimeAttack, string startDate, int eventDuration, string prizes)
    {
        this.eventDurationInHours = eventDuration;
        this.currentTimeAttack = currentTimeAttack;
        this.dateStartTimeAttack = DateTime.Parse(startDate);
        // true includes inactive children, so every Stage under the chosen sequence is collected.
        LocationManager.Instance.timeAttackStages =  this.timeAttackStagesSequences[currentTimeAttack - 1].GetComponentsInChildren<Stage>(true);
        this.timeAttackRewards = new List<TimeAttackReward>();

        var prizez = prizes.Split('$');
        for (int i = 0; i < prizez.Length; i++)
        {
            var prize = prizez[i].Split(',');
            // A prize with an empty decoration field keeps this item with id -1.
            var decoration = new DecorationItem(-1);
            if(!string.IsNullOrEmpty(prize[3]))
            {
                var infoDeco = prize[3].Split('/');
                decoration = HouseEditorManager.Instance.GetItemById((DecorationItem.Category)int.Parse(infoDeco[0]), int.Parse(infoDeco[1]));
            }
            this.timeAttackRewards.Add(new TimeAttackReward(int.Parse(prize[0]), int.Parse(prize[1]), int.Parse(prize[2]), decoration));
           
        }

        // An empty result string leaves the previous timeAttackResult in place.
        if (!string.IsNullOrEmpty(stringResult))
        {
            var resultInfo = stringResult.Split(',');
            this.timeAttackResult = new TimeAttackResult(int.Parse(resultInfo[0]), int.Parse(resultInfo[1]), GetRewardByPosition(int.Parse(resultInfo[0])));
        }

        // Runs before scheduling so the notification uses the current
        // remainingSecondsToNextTimeAttack.
        RefreshTimeAttack();

        // Scheduled only when bestTime exceeds one second, that is when a best time came from
        // SetRanking or a finished run.
        if(bestTime.TotalSeconds > 1)
            NotificationManager.Instance.Schedule(NotificationManager.NotificationType.TimeAttack, System.DateTime.Now.AddSeconds(remainingSecondsToNextTimeAttack));
    }

	/// <summary>
	/// E.g. maxPositions 1, 10, 100: position 7 gets the second reward and position 150 matches
	/// none, so the last is used. An empty list leaves the index at -1 and the lookup throws.
	/// </summary>
	private TimeAttackReward GetRewardByPosition(int position)
	{
		int rewardIndex = -1;

		for (int i = 0; i < this.timeAttackRewards.Count; i++)
		{
			if (position <= this.timeAttackRewards[i].maxPosition)
			{
				rewardIndex = i;
				break;
			}
		}

		if (rewardIndex == -1)
			rewardIndex = this.timeAttackRewards.Count - 1;

        return this.timeAttackRewards[rewardIndex];
    }

	public bool HaveReward
	{
		get
        {
            return this.timeAttackResult.canClaimReward;
        }
	}

	public void RefreshTimeAttack()
	{
		var currentTime = ServerManager.Instance.GetUpdatedServerTime();
        var expireTime = this.dateStartTimeAttack.AddHours(eventDurationInHours);
        // Truncated to whole seconds and negative once the event has expired; the local
        // currentTime hides the field of the same name.
        remainingSecondsToNextTimeAttack = (int)(expireTime - currentTime).TotalSeconds;
    }

    public void CheckTimeAttackTime()
    {
        RefreshTimeAttack();
        // The ranking screen is told the time only once the event has expired.
        if(remainingSecondsToNextTimeAttack <= 0)
        {
            ScreenManager.Instance.screenRankingTimeAttack.UpdateTimeToNextTimeAttack(remainingSecondsToNextTimeAttack);
        }
    }

    public int remainingSecondsToNextTimeAttack;
    private Coroutine routineCountdown;

    public void StartCountdown()
    {
        // Stopping any running countdown first keeps a single coroutine decrementing the value.
        if (routineCountdown != null) StopCoroutine(routineCountdown);
        routineCountdown = StartCoroutine(Countdown());
    }

    public void StopCountdown()
    {
        if (routineCountdown != null) StopCoroutine(routineCountdown);
    }

    /// <summary>
    /// Each pass decrements and shows the value, waits one real-time second unaffected by
    /// Time.timeScale, then starts a fresh coroutine for the next tick while the value is positive,
    /// and clamps it at 0 otherwise.
    /// </summary>
    private IEnumerator Countdown()
    {
        remainingSecondsToNextTimeAttack--;
        ScreenManager.Instance.screenRankingTimeAttack.UpdateTimeToNextTimeAttack(remainingSecondsToNextTimeAttack);
        

        yield return new WaitForSecondsRealtime(1);

        if (remainingSecondsToNextTimeAttack > 0) routineCountdown = StartCoroutine(Countdown());

        if (remainingSecondsToNextTimeAttack <= 0) remainingSecondsToNextTimeAttack = 0;
    }

    public void OnTimeAttackEventEnd()
    {
        // Leaves whichever event screen is open: back to town if the level-complete view shows,
        // otherwise give up; from the entry screen it goes back.
        if (ScreenManager.Instance.IsScreenOpen(ScreenManager.Instance.screenTimeAttack))
        {
            if (ScreenManager.Instance.screenTimeAttack.showingLevelComplete) ScreenManager.Instance.screenTimeAttack.ButtonBackToTown();
            else ScreenManager.Instance.screenTimeAttack.ButtonGiveUp();
        }
            
        else if (ScreenManager.Instance.IsScreenOpen(ScreenManager.Instance.screenEnterTimeAttack))
            ScreenManager.Instance.screenEnterTimeAttack.ButtonBack();
    }
}

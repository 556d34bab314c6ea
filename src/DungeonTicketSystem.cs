/*
 * Tracks a daily allowance of dungeon tickets kept in SaveManager, refilling them to the maximum
 * once more than 24 hours of server time have passed since a stored refill stamp. The stamp is the
 * server time that matches the latest local midnight, so refills line up with the player's local
 * day. Load must run first: it reads the stamp, runs the first check and enables the resume check.
 * A one-second realtime coroutine counts remainingSecondsToNextRefill down and drives the screen
 * timer.
 */
using System;
using System.Collections;
using UnityEngine;
public class DungeonTicketSystem : MonoBehaviour
{
	public const int maximumTickets = 2;
	private const int refillHour = 16;

	public int remainingSecondsToNextRefill = 0;

	/// <summary>
	/// Server time that matches local midnight on the day of the last refill; persisted as a string
	/// in SaveManager.
	/// </summary>
	private DateTime serverTimeRefilledTicket;

	private int qtyTickets = 0;

	private Coroutine routineCountdown;
	private static DungeonTicketSystem instance;
	public static DungeonTicketSystem Instance
	{
		get
		{
			if (instance == null)
			{
				instance = FindObjectOfType<DungeonTicketSystem>();
			}
			return DungeonTicketSystem.instance;
		}
	}
	private void Awake()
	{
		instance = this;
	} 
	
	public void Load()
	{
		qtyTickets = SaveManager.Instance.DungeonTickets; 

		if (string.IsNullOrEmpty (SaveManager.Instance.ServerTimeRefilledDungeonTicket)) {
			SetTimeRefilledTicket ();
		} else {
			serverTimeRefilledTicket = DateTime.Parse (SaveManager.Instance.ServerTimeRefilledDungeonTicket);
		}

		if (qtyTickets < maximumTickets)
			CheckTickets ();
		else
			ScreenManager.Instance.UpdateTimeToNextDungeonTicketRefill (0);
		ScreenManager.Instance.UpdateQtyDungeonTicket (SaveManager.Instance.DungeonTickets, maximumTickets);

		canCheckApplicationPause = true;
	}
	
	public bool CanSpendTicket()
	{
		// Reads the saved count rather than qtyTickets, which only Load sets.
		if (SaveManager.Instance.DungeonTickets > 0) {
			return true;
		} else {
			return false;
		}
	}

	public bool TrySpendTicket()
	{	
		if (SaveManager.Instance.DungeonTickets > 0) {
				SaveManager.Instance.DungeonTickets--;
				ScreenManager.Instance.UpdateQtyDungeonTicket (SaveManager.Instance.DungeonTickets, maximumTickets);
				// Re-checks the clock after the decrement, so if a day has already passed the
				// count returns to maximum at once.
				CheckTickets ();
			return true;
		} else {
			return false;
		}
	}

	public void AddTicket(int qty)
	{
		// Clamped to 0..maximumTickets, so a negative qty removes tickets and any above the
		// maximum are dropped.
		SaveManager.Instance.DungeonTickets = Mathf.Clamp (SaveManager.Instance.DungeonTickets + qty, 0, maximumTickets);
		ScreenManager.Instance.UpdateQtyDungeonTicket (SaveManager.Instance.DungeonTickets, maximumTickets);
		AccountManager.Instance.TrySaveGameOnServer ();
	}

	public void SetTimeRefilledTicket()
	{
		DateTime currentDateTime = DateTime.Now;
		DateTime localTimeLastRefill = new DateTime (currentDateTime.Year, currentDateTime.Month, currentDateTime.Day, 0, 0, 0);

		if (ServerManager.Instance.receivedServerTime) {
			// Subtracts the time since local midnight from server time; at local 14:30 the stamp
			// is server time minus 14.5 hours. Without a received server time the stamp and the
			// save stay unchanged.
			serverTimeRefilledTicket = ServerManager.Instance.GetUpdatedServerTime () - (DateTime.Now - localTimeLastRefill);
			SaveManager.Instance.ServerTimeRefilledDungeonTicket = serverTimeRefilledTicket.ToString();
		}
	}

	public void CheckTickets()
	{
		// Needs strictly more than 24 hours: with a stamp at the midnight starting day one and
		// server time 01:00 on day two, tickets refill, the stamp moves to the midnight starting
		// day two and 23 hours (82800 s) remain.
		if (ServerManager.Instance.GetUpdatedServerTime () > serverTimeRefilledTicket.AddHours(24)) {
			SaveManager.Instance.DungeonTickets = maximumTickets;
			SetTimeRefilledTicket ();
			UpdateRemainingSeconds ();
			ScreenManager.Instance.UpdateQtyDungeonTicket (SaveManager.Instance.DungeonTickets, maximumTickets);
			ScreenManager.Instance.UpdateTimeToNextDungeonTicketRefill (remainingSecondsToNextRefill);
			DateTime time = DateTime.Now;
			NotificationManager.Instance.Schedule(NotificationManager.NotificationType.DungeonTicket, time.AddHours(24));
		} else {
			UpdateRemainingSeconds ();
		}
	}

	public void StartCountdown()
	{
		UpdateRemainingSeconds ();
		// Stops the previous chain so only one countdown ticks.
		if (routineCountdown != null)
			StopCoroutine(routineCountdown);
		routineCountdown = StartCoroutine(Countdown());
	}

	public void StopCountdown()
	{
		if (routineCountdown != null)
			StopCoroutine(routineCountdown);
	}

	private void UpdateRemainingSeconds()
	{
		remainingSecondsToNextRefill = (int)(serverTimeRefilledTicket.AddHours(24) - ServerManager.Instance.GetUpdatedServerTime ()).TotalSeconds;
	}

	private IEnumerator Countdown()
	{
		// Decrements before the one-second wait, so the screen shows the new value at once.
		remainingSecondsToNextRefill--;

		ScreenManager.Instance.UpdateTimeToNextDungeonTicketRefill(remainingSecondsToNextRefill);

		yield return new WaitForSecondsRealtime (1);

		// At zero with tickets already full, the chain ends without restarting.
		if (remainingSecondsToNextRefill <= 0) {
			if (SaveManager.Instance.DungeonTickets < maximumTickets) {
				SaveManager.Instance.DungeonTickets = maximumTickets;
				SetTimeRefilledTicket ();
				remainingSecondsToNextRefill = 0;
				ScreenManager.Instance.UpdateQtyDungeonTicket (SaveManager.Instance.DungeonTickets, maximumTickets);
			}
		} else {
			// Each tick starts a fresh coroutine and stores its handle, so StopCountdown stops the
			// newest link.
			routineCountdown = StartCoroutine (Countdown ());
		}
	}
		

	private bool canCheckApplicationPause = false;
	private void OnApplicationPause(bool pauseStatus)
	{
		// A pauseStatus of false means the app is resuming; the check runs only after Load and
		// while the dungeon content screen is active.
		if (canCheckApplicationPause && !pauseStatus) {
			if (SaveManager.Instance.DungeonTickets < maximumTickets && ScreenManager.Instance.screenWorldSelection.contentScreenDungeon.gameObject.activeSelf)
				CheckTickets ();
		}
	}
}

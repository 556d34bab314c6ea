using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Tickets to play community stages: at most 10. Once 24 hours of server time pass since the last
/// refill (anchored at local midnight), the count is set back to the maximum. The tickets screen
/// shows the countdown to that refill.
/// </summary>
public class WorkshopTicketSystem : MonoBehaviour
{
	public const int maximumTickets = 10;

	public int remainingSecondsToNextRefill = 0;

	private DateTime serverTimeRefilledTicket;

	private Coroutine routineCountdown;
	private static WorkshopTicketSystem instance;
	public static WorkshopTicketSystem Instance
	{
		get
		{
			if (instance == null)
			{
				instance = FindObjectOfType<WorkshopTicketSystem>();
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
		if (string.IsNullOrEmpty(SaveManager.Instance.ServerTimeRefilledWorkshopTicket))
			SetTimeRefilledTicket();
		else
			serverTimeRefilledTicket = DateTime.Parse(SaveManager.Instance.ServerTimeRefilledWorkshopTicket);

		CheckTickets();
	}

	public bool TrySpendTicket()
	{
		// Without a ticket, the tickets screen offers more.
		if (SaveManager.Instance.WorkshopTickets <= 0)
		{
			if (!ScreenManager.Instance.IsScreenOpen(ScreenManager.Instance.screenBuyWorkshopTicket))
				ScreenManager.Instance.ShowUpon(ScreenManager.Instance.screenBuyWorkshopTicket);
			return false;
		}

		SaveManager.Instance.WorkshopTickets--;
		ScreenManager.Instance.screenInfoAboveUI.AnimateSpendTicket();
		CheckTickets();
		return true;
	}

	public void AddTicket(int qty)
	{
		SaveManager.Instance.WorkshopTickets = Mathf.Clamp(SaveManager.Instance.WorkshopTickets + qty, 0, maximumTickets);
		ScreenManager.Instance.UpdateQtyWorkshopTicket(SaveManager.Instance.WorkshopTickets, maximumTickets);
		AccountManager.Instance.TrySaveGameOnServer();
	}

	/// <summary>
	/// The refill anchor is today's local midnight, in server time when it is known.
	/// </summary>
	private void SetTimeRefilledTicket()
	{
		serverTimeRefilledTicket = ServerManager.Instance.GetUpdatedServerTime() - (DateTime.Now - DateTime.Today);
		SaveManager.Instance.ServerTimeRefilledWorkshopTicket = serverTimeRefilledTicket.ToString();
	}

	public void CheckTickets()
	{
		if (ServerManager.Instance.GetUpdatedServerTime() > serverTimeRefilledTicket.AddHours(24))
		{
			SaveManager.Instance.WorkshopTickets = maximumTickets;
			SetTimeRefilledTicket();
		}
		UpdateRemainingSeconds();
		ScreenManager.Instance.UpdateQtyWorkshopTicket(SaveManager.Instance.WorkshopTickets, maximumTickets);
		ScreenManager.Instance.UpdateTimeToNextWorkshopTicketRefill(remainingSecondsToNextRefill);
	}

	public void StartCountdown()
	{
		UpdateRemainingSeconds();
		StopCountdown();
		routineCountdown = StartCoroutine(Countdown());
	}

	public void StopCountdown()
	{
		if (routineCountdown != null)
			StopCoroutine(routineCountdown);
	}

	private void UpdateRemainingSeconds()
	{
		remainingSecondsToNextRefill = (int)(serverTimeRefilledTicket.AddHours(24) - ServerManager.Instance.GetUpdatedServerTime()).TotalSeconds;
	}

	private IEnumerator Countdown()
	{
		while (true)
		{
			ScreenManager.Instance.UpdateTimeToNextWorkshopTicketRefill(remainingSecondsToNextRefill);
			yield return new WaitForSecondsRealtime(1);
			remainingSecondsToNextRefill--;
			if (remainingSecondsToNextRefill <= 0)
				CheckTickets();
		}
	}
}

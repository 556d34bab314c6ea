/*
 * Regenerates energy up to five units, one every 1800 seconds, keeping the count in SaveManager.
 * Two refill stamps are kept, one in device time and one in server time. Elapsed time is measured
 * against server time once it has been received and against the device clock otherwise.
 * CheckEnergy credits whole intervals, moves the stamps back by the remainder, schedules or
 * cancels the full-recharge notification and restarts the Countdown coroutine, which calls
 * CheckEnergy again whenever a unit is earned. Load must run before the resume check is enabled.
 */
using System;
using System.Collections;
using UnityEngine;
using Firebase.Analytics;

public class EnergySystem : MonoBehaviour
{
	private int qtyEnergy;
	public const int maximumEnergy = 5;
	public bool infinityEnergy = false;
	private const int secondsToNextRefill = 1800;

	public int remainingSecondsToNextRefill = 0;

	/// <summary>
	/// Start of the current 1800-second interval by the device clock.
	/// </summary>
	private DateTime localTimeRefilledEnergy;
	/// <summary>
	/// Start of the current interval by server time; used whenever server time has been received.
	/// </summary>
	private DateTime serverTimeRefilledEnergy;

	private Coroutine routineCountdown;
	private static EnergySystem instance;
	public static EnergySystem Instance
	{
		get
		{
			if (instance == null)
			{
				instance = FindObjectOfType<EnergySystem>();
			}
			return EnergySystem.instance;
		}
	}
	private void Awake()
	{
		instance = this;
	} 
	
	public void Load()
	{
		qtyEnergy = SaveManager.Instance.Energy;
		
		if (string.IsNullOrEmpty (SaveManager.Instance.LocalTimeRefilledEnergy)) {
			SetLocalTimeRefilledEnergy ();
		} else {
			localTimeRefilledEnergy = DateTime.Parse (SaveManager.Instance.LocalTimeRefilledEnergy);
		}

		if (string.IsNullOrEmpty (SaveManager.Instance.ServerTimeRefilledEnergy)) {
			SetServerTimeRefilledEnergy ();
		} else {
			serverTimeRefilledEnergy = DateTime.Parse (SaveManager.Instance.ServerTimeRefilledEnergy);
		}

		if (qtyEnergy < maximumEnergy)
			CheckEnergy ();
		else
			ScreenManager.Instance.UpdateTimeToNextEnergyRefill (0);
		ScreenManager.Instance.UpdateQtyEnergy (SaveManager.Instance.Energy, maximumEnergy);

		canCheckApplicationPause = true;
	}
	
	public void SpendEnergy()
	{
		SaveManager.Instance.Energy--;
		ScreenManager.Instance.UpdateQtyEnergy (SaveManager.Instance.Energy, maximumEnergy);

		// Reaching 4 means energy was full before this spend, so the refill interval starts now;
		// spends below that keep the running interval.
		if (SaveManager.Instance.Energy == 4) {
			SetLocalTimeRefilledEnergy ();
			SetServerTimeRefilledEnergy ();
		}
		CheckEnergy ();
	}

	public void AddEnergy(int qty)
	{
		SaveManager.Instance.Energy = Mathf.Clamp (SaveManager.Instance.Energy + qty, 0, maximumEnergy);
		ScreenManager.Instance.UpdateQtyEnergy (SaveManager.Instance.Energy, maximumEnergy);
		// Once full, the timer is stopped and zeroed and the pending notification is cancelled.
		if (SaveManager.Instance.Energy == maximumEnergy) {
			if (routineCountdown != null)
				StopCoroutine (routineCountdown);
			ScreenManager.Instance.UpdateTimeToNextEnergyRefill (0);
			NotificationManager.Instance.CancelLocalNotification (NotificationManager.NotificationType.Energy);
		}
		AccountManager.Instance.TrySaveGameOnServer ();
	}

	public void SetLocalTimeRefilledEnergy()
	{
		localTimeRefilledEnergy = DateTime.Now;
		SaveManager.Instance.LocalTimeRefilledEnergy = localTimeRefilledEnergy.ToString();
	}

	public void SetServerTimeRefilledEnergy()
	{
		if (ServerManager.Instance.receivedServerTime) {
			serverTimeRefilledEnergy = ServerManager.Instance.GetUpdatedServerTime ();
		} else {
			//Uma hora qualquer para forçar update de energy na primeira vez em que ficar online
			serverTimeRefilledEnergy = new DateTime(1990, 1, 1, 1, 1, 1);
		}
		SaveManager.Instance.ServerTimeRefilledEnergy = serverTimeRefilledEnergy.ToString();
	}

	public void CheckEnergy()
	{
		int elapsedSeconds = 0;

		if (ServerManager.Instance.receivedServerTime) {
			elapsedSeconds = (int)(ServerManager.Instance.GetUpdatedServerTime() - serverTimeRefilledEnergy).TotalSeconds;
		} else {
			// Falls back to the device clock while no server time has arrived.
			elapsedSeconds = (int)(DateTime.Now - localTimeRefilledEnergy).TotalSeconds;
		}

		if (elapsedSeconds >= secondsToNextRefill) {
			// Counts whole intervals earned: 4000 elapsed seconds give qty 2 and a remainder of
			// 400, the stamps are set 400 s back, and 1400 s remain until the next unit.
			int qty = elapsedSeconds / secondsToNextRefill;
			SaveManager.Instance.Energy = Mathf.Clamp (SaveManager.Instance.Energy + qty, 0, maximumEnergy);
			elapsedSeconds = elapsedSeconds - (qty * secondsToNextRefill);
			localTimeRefilledEnergy = DateTime.Now.AddSeconds (-elapsedSeconds);
			SaveManager.Instance.LocalTimeRefilledEnergy = localTimeRefilledEnergy.ToString ();

			if (ServerManager.Instance.receivedServerTime) {
				serverTimeRefilledEnergy = ServerManager.Instance.GetUpdatedServerTime ().AddSeconds (-elapsedSeconds);
				SaveManager.Instance.ServerTimeRefilledEnergy = serverTimeRefilledEnergy.ToString ();
			}
			AccountManager.Instance.TrySaveGameOnServer ();
		}
			
		if (SaveManager.Instance.Energy < maximumEnergy) {
			// A negative elapsed time, from a clock earlier than the stamp, falls back to a full
			// interval.
			if (elapsedSeconds > 0) {
				remainingSecondsToNextRefill = secondsToNextRefill - elapsedSeconds;
			} else {
				remainingSecondsToNextRefill = secondsToNextRefill;
			}

			if (remainingSecondsToNextRefill >= 0) {
				int fullRechargeSeconds = remainingSecondsToNextRefill;
				// Adds one interval for each missing unit after the next one; at energy 1 with
				// 1400 s left this gives 1400 + 3 × 1800 = 6800 s to full.
				for (int i = SaveManager.Instance.Energy + 1; i < maximumEnergy; i++) {
					fullRechargeSeconds += secondsToNextRefill;
				}

				// The notification is scheduled only when energy is 1 or less.
				if (SaveManager.Instance.Energy <= 1)
					NotificationManager.Instance.Schedule (NotificationManager.NotificationType.Energy, DateTime.Now.AddSeconds (fullRechargeSeconds));

				if (routineCountdown != null)
					StopCoroutine (routineCountdown);

				routineCountdown = StartCoroutine (Countdown ());

				ScreenManager.Instance.UpdateQtyEnergy (SaveManager.Instance.Energy, maximumEnergy);
				ScreenManager.Instance.UpdateTimeToNextEnergyRefill (remainingSecondsToNextRefill);
			}
		} else {
			remainingSecondsToNextRefill = 0;
			
			if (routineCountdown != null)
				StopCoroutine (routineCountdown);
			
			// A countdown starts even when energy is full; its first tick drops below zero and
			// ends the chain because energy is at maximum.
			routineCountdown = StartCoroutine (Countdown ());
			
			ScreenManager.Instance.UpdateQtyEnergy (SaveManager.Instance.Energy, maximumEnergy);
			ScreenManager.Instance.UpdateTimeToNextEnergyRefill (remainingSecondsToNextRefill);
			NotificationManager.Instance.CancelLocalNotification (NotificationManager.NotificationType.Energy);
		}
	}

	private IEnumerator Countdown()
	{
		yield return new WaitForSecondsRealtime (1);

		remainingSecondsToNextRefill--;

		// Earning a unit stamps both clocks to now, then CheckEnergy recomputes the timer and
		// replaces routineCountdown with a new chain.
		if (remainingSecondsToNextRefill <= 0) {
			if (SaveManager.Instance.Energy < maximumEnergy) {
				SaveManager.Instance.Energy++;
				localTimeRefilledEnergy = DateTime.Now;
				SaveManager.Instance.LocalTimeRefilledEnergy = localTimeRefilledEnergy.ToString ();

				if (ServerManager.Instance.receivedServerTime) {
					serverTimeRefilledEnergy = ServerManager.Instance.GetUpdatedServerTime ();
					SaveManager.Instance.ServerTimeRefilledEnergy = serverTimeRefilledEnergy.ToString ();
				}

				CheckEnergy ();

				if (SaveManager.Instance.Energy >= maximumEnergy) {
					remainingSecondsToNextRefill = 0;
				}
			}
		} else {
			routineCountdown = StartCoroutine (Countdown ());
		}

		// Runs on every tick, after the decision to stop or restart.
		ScreenManager.Instance.UpdateTimeToNextEnergyRefill(remainingSecondsToNextRefill);
	}

	private bool canCheckApplicationPause = false;
	private void OnApplicationPause(bool pauseStatus)
	{
			// On resume the time spent away is credited, but only after Load and only while energy
			// is below maximum.
			if (canCheckApplicationPause && !pauseStatus) {
				if (SaveManager.Instance.Energy < maximumEnergy)
					CheckEnergy ();
			}
	}
}

/*
 * Decides which special shop offer is on sale and how long it lasts, and runs a three-hour
 * cooldown for free gems. Offer data arrives as a list of strings through SetOfferInfo.
 * RefreshOffers turns that list, or the welcome pack start time, into the current offer index and
 * the seconds left. StartCountdown runs a one-second real-time loop that ticks both timers down
 * and updates the shop screen. The free-gem time is saved as text through SaveManager and parsed
 * back by LoadFreeGemsOffer and CanGetFreeGems.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ShopOffersSystem : MonoBehaviour
{
	public int remainingSecondsToNextOffer;

	public int currenOfferIndex;

	private int hoursToFreeGem = 3;

	private Coroutine routineCountdown;

	/// <summary>
	/// Element 0 is the rotation start date. Each later element is the offer index for one day of
	/// the repeating cycle.
	/// </summary>
	public string[] offersInfo;

	public bool offersLoaded;

	/// <summary>
	/// Catalogue of purchasable offers: product id, coins, gems and an avatar id, where 0 means no
	/// avatar.
	/// </summary>
	public static List<ShopOffersSystem.Offer> offers = new List<ShopOffersSystem.Offer>
	{
		new ShopOffersSystem.Offer("starterpack", 3500, 150, 0),
		new ShopOffersSystem.Offer("specialoffer1", 0, 2100, 3),
		new ShopOffersSystem.Offer("specialoffer2", 0, 2100, 4),
		new ShopOffersSystem.Offer("specialoffer3", 0, 2400, 0),
		new ShopOffersSystem.Offer("specialoffer4", 50000, 1200, 0),
		new ShopOffersSystem.Offer("specialoffer5", 15000, 480, 0),
		new ShopOffersSystem.Offer("specialoffer6", 5000, 200, 0),
		new ShopOffersSystem.Offer("specialoffer7", 0, 960, 0)
	};

	private static ShopOffersSystem instance;

	private int remainingSecondsToNextFreeGem;

	private DateTime timeGotFreeGems;

	private bool canCheckApplicationPause;

	public static ShopOffersSystem Instance
	{
		get
		{
			if (instance == null)
			{
				instance = FindObjectOfType<ShopOffersSystem>();
			}
			return instance;
		}
	}

	private void Awake()
	{
		instance = this;
	}

	public int GetCurrentOffer()
	{
		return currenOfferIndex;
	}

	public void RefreshOffers()
	{
		// While the welcome pack is available, the countdown runs to 24 hours after the pack's
		// start by local time, and the offer index is left unchanged.
		if (SaveManager.Instance.WelcomePackAvailable())
		{
			this.remainingSecondsToNextOffer = (int)(DateTime.Parse(SaveManager.Instance.WelcomePackStartTime).AddHours(24.0) - DateTime.Now).TotalSeconds;
		}
		else
		{
			// offersInfo needs at least two entries; otherwise the cycle length is 0 and the
			// modulo below divides by zero.
			DateTime rotationStart = DateTime.Parse(this.offersInfo[0]);
			DateTime now = ServerManager.Instance.GetUpdatedServerTime();
			List<int> dailyOffers = new List<int>();
			int cycleLength = this.offersInfo.Length - 1;
			for (int i = 1; i < this.offersInfo.Length; i++)
			{
				dailyOffers.Add(int.Parse(this.offersInfo[i]));
			}
			// Whole days since the rotation start pick the slot, and following slots that hold the
			// same offer extend its end. With entries 3, 3, 5 and 3 days elapsed, slot 0 shows
			// offer 3 until day 5 because slot 1 repeats it. The scan stops at the end of the list
			// and does not wrap.
			int daysElapsed = (int)(now - rotationStart).TotalDays;
			int slot = daysElapsed % cycleLength;
			int daysToOfferEnd = daysElapsed + 1;
			for (int j = slot + 1; j < cycleLength; j++)
			{
				if (dailyOffers[slot] != dailyOffers[j])
				{
					break;
				}
				daysToOfferEnd++;
			}
			DateTime offerEnd = rotationStart.AddDays(daysToOfferEnd);
			this.remainingSecondsToNextOffer = (int)(offerEnd - now).TotalSeconds;
			this.currenOfferIndex = dailyOffers[slot];
		}
	}

	/// <summary>
	/// The first call asks the server for the offer list; later calls recompute and show the
	/// current offer. The free-gem state is refreshed either way.
	/// </summary>
	public void TryLoadOffers()
	{
		if (!this.offersLoaded)
		{
			InternetChecker.Instance.CheckInternetAndExecuteOnServer("GetShopOffers", false);
		}
		else
		{
			this.RefreshOffers();
			ScreenManager.Instance.screenShop.ShowOffer(this.currenOfferIndex);
		}
		this.LoadFreeGemsOffer();
	}

	public void SetOfferInfo(string[] offerInfo)
	{
		this.offersInfo = offerInfo;
		this.offersLoaded = true;
		this.RefreshOffers();
		// Pause checks are enabled only from here, so resuming before any offer data has arrived
		// skips the recheck.
		this.canCheckApplicationPause = true;
	}

	public void CheckOfferTime()
	{
		this.RefreshOffers();
		if (this.remainingSecondsToNextOffer <= 0)
		{
			ScreenManager.Instance.screenShop.UpdateTimeToNextOffer(this.remainingSecondsToNextOffer);
		}
	}

	public void StartCountdown()
	{
		this.UpdateFreemGemRemainingSeconds();
		if (this.routineCountdown != null)
		{
			StopCoroutine(this.routineCountdown);
		}
		this.routineCountdown = StartCoroutine(Countdown());
	}

	public void StopCountdown()
	{
		if (this.routineCountdown != null)
		{
			StopCoroutine(this.routineCountdown);
		}
	}

	/// <summary>
	/// Each run ticks both timers once, waits one real second, then starts a fresh run while either
	/// timer is still positive. It stores the new run's handle so StopCountdown stops the newest
	/// one.
	/// </summary>
	private IEnumerator Countdown()
	{
		this.remainingSecondsToNextOffer--;
		ScreenManager.Instance.screenShop.UpdateTimeToNextOffer(this.remainingSecondsToNextOffer);
		this.remainingSecondsToNextFreeGem--;
		ScreenManager.Instance.screenShop.UpdateTimeToNextFreeGems(this.remainingSecondsToNextFreeGem);
		yield return new WaitForSecondsRealtime(1f);
		if (this.remainingSecondsToNextOffer > 0 || this.remainingSecondsToNextFreeGem > 0)
		{
			this.routineCountdown = StartCoroutine(Countdown());
		}
		// Clamps the offer timer at 0 once it expires; the free-gem timer is not clamped.
		if (this.remainingSecondsToNextOffer <= 0)
		{
			this.remainingSecondsToNextOffer = 0;
		}
		// Re-enables the free-gem button only when that timer reaches exactly 0 here.
		if (this.remainingSecondsToNextFreeGem == 0)
		{
			ScreenManager.Instance.screenShop.buttonFreeGem.interactable = true;
			ScreenManager.Instance.screenShop.canvasButtonFreeGem.alpha = 1f;
			ScreenManager.Instance.screenShop.contentTimeRemainingFreeGem.SetActive(false);
		}
		yield break;
	}

	private void UpdateFreemGemRemainingSeconds()
	{
		// Seconds left in the cooldown. Gems taken at 10:00 and checked at 11:30 leave 10800 -
		// 5400 = 5400.
		this.remainingSecondsToNextFreeGem = (int)(this.timeGotFreeGems.AddHours(this.hoursToFreeGem) - DateTime.Now).TotalSeconds;
	}

	/// <summary>
	/// Starts a new cooldown from now, saves its start time, and greys out the free-gem button at
	/// 40% opacity.
	/// </summary>
	public void SetGetFreeGems()
	{
		this.timeGotFreeGems = DateTime.Now;
		SaveManager.Instance.TimeGotFreeGems = this.timeGotFreeGems.ToString();
		this.StartCountdown();
		ScreenManager.Instance.screenShop.buttonFreeGem.interactable = false;
		ScreenManager.Instance.screenShop.canvasButtonFreeGem.alpha = 0.4f;
		ScreenManager.Instance.screenShop.contentTimeRemainingFreeGem.SetActive(true);
	}

	/// <summary>
	/// Returns true once more than three hours have passed since the saved time. It also reloads
	/// timeGotFreeGems from the save.
	/// </summary>
	public bool CanGetFreeGems()
	{
		this.timeGotFreeGems = DateTime.Parse(SaveManager.Instance.TimeGotFreeGems);
		return (DateTime.Now - this.timeGotFreeGems).TotalHours > this.hoursToFreeGem;
	}

	public void LoadFreeGemsOffer()
	{
		this.timeGotFreeGems = DateTime.Parse(SaveManager.Instance.TimeGotFreeGems);
		if ((DateTime.Now - this.timeGotFreeGems).TotalHours > this.hoursToFreeGem)
		{
			SaveManager.Instance.TimeGotFreeGems = this.timeGotFreeGems.ToString();
			ScreenManager.Instance.screenShop.buttonFreeGem.interactable = true;
			ScreenManager.Instance.screenShop.canvasButtonFreeGem.alpha = 1f;
			ScreenManager.Instance.screenShop.contentTimeRemainingFreeGem.SetActive(false);
		}
		else
		{
			ScreenManager.Instance.screenShop.buttonFreeGem.interactable = false;
			ScreenManager.Instance.screenShop.canvasButtonFreeGem.alpha = 0.4f;
			ScreenManager.Instance.screenShop.contentTimeRemainingFreeGem.SetActive(true);
			this.StartCountdown();
		}
	}

	private void OnApplicationPause(bool pauseStatus)
	{
		// On resume, rechecks offers and free gems only after offer data has arrived and while the
		// shop screen is open.
		if (this.canCheckApplicationPause && !pauseStatus && ScreenManager.Instance.IsScreenOpen(ScreenManager.Instance.screenShop))
		{
			this.CheckOfferTime();
			this.LoadFreeGemsOffer();
		}
	}

	public struct Offer
	{
		public string productIdentifier;

		public int qtyCoins;

		public int qtyGems;

		public int avatarId;

		public Offer(string productIdentifier, int qtyCoins, int qtyGems, int avatarId = 0)
		{
			this.productIdentifier = productIdentifier;
			this.qtyCoins = qtyCoins;
			this.qtyGems = qtyGems;
			this.avatarId = avatarId;
		}
	}
}

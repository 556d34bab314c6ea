/*
 * Shows a popup for refilling workshop tickets, up to a cap of 10. Tickets come either from a
 * rewarded video or from a full refill paid in gems. Show starts the ticket countdown and requests
 * a rewarded video if none is loaded, and EndHide stops the countdown only after the close
 * animation ends. Rewards go through WorkshopTicketSystem.AddTicket, then a popup whose callback
 * names OnTicketsAdded closes the screen.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ScreenBuyWorkshopTicket : MonoBehaviour, IScreen
{
	public Transform contentScreen;
	public Image imageBlackMask;
	public TextMeshProUGUI textPriceFullTickets;
	public TextMeshProUGUI textCurrentTickets;
	public TextMeshProUGUI textQtyTicketsToRefill;
	public TextMeshProUGUI textTimeRemaining;

	private void Start()
	{
		textPriceFullTickets.text = Prices.priceRefillAllWorkshopTickets.ToString();
		// Shows the video reward amount with a leading plus sign.
		textQtyTicketsToRefill.text = "+" + Rewards.qtyWorkshopTicketsRewardedVideo;
	}

	public void Show(float delay = 0f)
	{
		WorkshopTicketSystem.Instance.StartCountdown();
		// The cap of 10 is a literal here and in the video, purchase and display checks below.
		textCurrentTickets.text = $"{SaveManager.Instance.WorkshopTickets}/{10}";
		InputManager.Instance.detectionEnabled = false;
		if (delay > 0f)
		{
			Invoke("AnimateOpen", delay);
		}
		else
		{
			AnimateOpen();
		}
		// Starts loading a rewarded video so one is ready if the player asks to watch it.
		if (!AdsManager.Instance.HasRewardedVideo())
		{
			AdsManager.Instance.RequestRewardedVideo();
		}
	}

	public void Hide()
	{
		InputManager.Instance.detectionEnabled = true;
		AnimateHide();
		// The money bar stays visible when the workshop screen is still open underneath.
		if (!ScreenManager.Instance.IsScreenOpen(ScreenManager.Instance.screenWorkshop))
		{
			ScreenManager.Instance.screenInfoAboveUI.HideMoney();
		}
	}

	public void Confirm()
	{
		ButtonClose();
	}

	public void Back()
	{
		ButtonClose();
	}

	private void EndShow()
	{
		ScreenManager.Instance.Animating = false;
		ScreenManager.Instance.screenInfoAboveUI.ShowMoney();
	}

	private void EndHide()
	{
		WorkshopTicketSystem.Instance.StopCountdown();
		ScreenManager.Instance.Animating = false;
		gameObject.SetActive(false);
	}

	private void AnimateOpen()
	{
		gameObject.SetActive(true);
		imageBlackMask.SetAlpha(0f);
		contentScreen.SetScale(0f);
		ScreenManager.Instance.Animating = true;
		contentScreen.DOScale(1f, 0.35f).SetEase(Ease.OutBack).SetUpdate(true).OnComplete(EndShow);
		imageBlackMask.DOFade(1f, 0.2f).SetUpdate(true);
	}

	private void AnimateHide()
	{
		ScreenManager.Instance.Animating = true;
		imageBlackMask.DOFade(0f, 0.2f).SetUpdate(true);
		contentScreen.DOScale(0f, 0.2f).SetEase(Ease.InBack).SetUpdate(true).OnComplete(EndHide);
	}

	public void ButtonClose()
	{
		if (!ScreenManager.Instance.Animating)
		{
			ScreenManager.Instance.Hide(this);
		}
	}

	public void ButtonWatchVideoForTicket()
	{
		// A video is offered only while the tickets are below the cap.
		if (SaveManager.Instance.WorkshopTickets != 10)
		{
			AdsManager.Instance.TryShowRewardedVideo(AdsManager.RewardedVideoReward.WorkshopTickets);
		}
	}

	/// <summary>
	/// Grants the video reward, passing the reward amount as an extra argument to the popup.
	/// </summary>
	public void OnConfirmAddTicket()
	{
		WorkshopTicketSystem.Instance.AddTicket(Rewards.qtyWorkshopTicketsRewardedVideo);
		ScreenPopup.Instance.ShowPopupOk(gameObject, "Message", "TicketsAdded", "OnTicketsAdded", Rewards.qtyWorkshopTicketsRewardedVideo.ToString());
	}

	public void ButtonBuyFullTickets()
	{
		// Gems are charged only when the tickets are below the cap, and 10 tickets are added only
		// if the spend succeeded.
		if (SaveManager.Instance.WorkshopTickets != 10 && SaveManager.Instance.TrySpendGems(Prices.priceRefillAllWorkshopTickets))
		{
			WorkshopTicketSystem.Instance.AddTicket(10);
			ScreenPopup.Instance.ShowPopupOk(gameObject, "Message", "AllTicketsRefilled", "OnTicketsAdded");
			AnalyticsManager.LogSpendVirtualCurrency(AnalyticsManager.SpendCurrencyCategory.Others, AnalyticsManager.SpendCurrencyItemName.FullWorkshopTicket, AnalyticsManager.CurrencyName.Gems, Prices.priceRefillAllWorkshopTickets);
		}
	}

	/// <summary>
	/// This method is private but is reached by name from the popup callback strings above, so
	/// those strings must match its name.
	/// </summary>
	private void OnTicketsAdded()
	{
		ScreenManager.Instance.Hide(this);
	}

	public void UpdateTimeToNextRefill(string value)
	{
		textTimeRemaining.text = value;
	}

	public void UpdateQtyTicket(string qtyFormated)
	{
		if (SaveManager.Instance.WorkshopTickets == 10)
		{
			textCurrentTickets.text = Localization.Get("Full");
			textTimeRemaining.gameObject.SetActive(value: false);
		}
		else
		{
			textTimeRemaining.gameObject.SetActive(value: true);
			textCurrentTickets.text = qtyFormated;
		}
	}
}

using DG.Tweening;
using DarkTonic.MasterAudio;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Timed chest, opened from the HUD button every few hours. Opening draws a random reward from
/// TimedChestManager, restarts its timer and credits it through the count-up above the UI. A
/// rewarded video then opens one more chest (AdsManager calls OnConfirmOpenAnother).
/// ScreenManager shows either imageBlur or imageBlackMask by device quality.
/// </summary>
public class ScreenTimedChest : MonoBehaviour, IScreen
{
	public Transform contentScreen;
	public GameObject imageBlur;
	public Image imageBlackMask;
	public GameObject contentReward;
	public GameObject iconCoins;
	public GameObject iconGems;
	public TextMeshProUGUI textQtyReward;
	public GameObject buttonOpen;
	public GameObject buttonOpenAnother;

	public void Show(float delay = 0f)
	{
		InputManager.Instance.detectionEnabled = false;
		buttonOpen.SetActive(true);
		buttonOpenAnother.SetActive(false);
		contentReward.SetActive(false);
		if (!AdsManager.Instance.HasRewardedVideo())
		{
			AdsManager.Instance.RequestRewardedVideo();
		}
		gameObject.SetActive(true);
		imageBlackMask.SetAlpha(0f);
		contentScreen.SetScale(0f);
		ScreenManager.Instance.Animating = true;
		contentScreen.DOScale(1f, 0.35f).SetEase(Ease.OutBack).SetUpdate(true).OnComplete(EndShow);
		imageBlackMask.DOFade(1f, 0.2f).SetUpdate(true);
	}

	public void Hide()
	{
		InputManager.Instance.detectionEnabled = true;
		ScreenManager.Instance.screenInfoAboveUI.HideMoney();
		ScreenManager.Instance.Animating = true;
		imageBlackMask.DOFade(0f, 0.2f).SetUpdate(true);
		contentScreen.DOScale(0f, 0.2f).SetEase(Ease.InBack).SetUpdate(true).OnComplete(EndHide);
	}

	public void Confirm()
	{
		if (buttonOpen.activeSelf)
		{
			ButtonOpen();
		}
		else
		{
			ButtonClose();
		}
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
		ScreenManager.Instance.Animating = false;
		gameObject.SetActive(false);
	}

	public void ButtonClose()
	{
		if (!ScreenManager.Instance.Animating)
		{
			ScreenManager.Instance.Hide(this);
		}
	}

	/// <summary>
	/// Opens the chest only while TimedChestManager says it is due.
	/// </summary>
	public void ButtonOpen()
	{
		if (!ScreenManager.Instance.Animating && buttonOpen.activeSelf && TimedChestManager.Instance.CanGetReward())
		{
			TimedChestManager.Instance.SetGetReward();
			GiveReward();
			buttonOpen.SetActive(false);
			buttonOpenAnother.SetActive(true);
		}
	}

	public void ButtonOpenAnother()
	{
		if (!ScreenManager.Instance.Animating && buttonOpenAnother.activeSelf)
		{
			AdsManager.Instance.TryShowRewardedVideo(AdsManager.RewardedVideoReward.OpenAnotherTimedChest);
		}
	}

	/// <summary>
	/// Called by AdsManager once the rewarded video has been watched; one extra chest per opening.
	/// </summary>
	public void OnConfirmOpenAnother()
	{
		if (buttonOpenAnother.activeSelf)
		{
			buttonOpenAnother.SetActive(false);
			GiveReward();
		}
	}

	private void GiveReward()
	{
		TimedChestManager.Reward reward = TimedChestManager.Instance.GetRandomReward();
		bool coins = reward.type == TimedChestManager.RewardType.Coins;
		iconCoins.SetActive(coins);
		iconGems.SetActive(!coins);
		textQtyReward.text = reward.qty.ToString();
		contentReward.SetActive(true);
		contentReward.transform.SetScale(0f);
		contentReward.transform.DOScale(1f, 0.35f).SetEase(Ease.OutBack).SetUpdate(true);
		MasterAudio.PlaySoundAndForget("ui_dailyreward_get");
		if (coins)
		{
			ScreenManager.Instance.screenInfoAboveUI.AnimateEarnCoins(reward.qty, 0.5f);
		}
		else
		{
			ScreenManager.Instance.screenInfoAboveUI.AnimateEarnGems(reward.qty, 0.5f);
		}
	}
}

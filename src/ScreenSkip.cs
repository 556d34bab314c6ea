using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Popup that skips the current stage for Prices.skipStagePrice gems. ScreenIngame pauses the game
/// (timeScale 0) before opening it; closing restores it. A paid skip records the stage as skipped
/// (later skips of it are free) and hands over to LocationManager.SkipStage.
/// </summary>
public class ScreenSkip : MonoBehaviour, IScreen
{
	public Transform contentScreen;
	public Image imageBlackMask;
	public TextMeshProUGUI textPrice;

	public void Show(float delay = 0f)
	{
		textPrice.text = Prices.skipStagePrice.ToString();
		InputManager.Instance.detectionEnabled = false;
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
		Time.timeScale = 1f;
		ScreenManager.Instance.screenInfoAboveUI.HideMoney();
		ScreenManager.Instance.Animating = true;
		imageBlackMask.DOFade(0f, 0.2f).SetUpdate(true);
		contentScreen.DOScale(0f, 0.2f).SetEase(Ease.InBack).SetUpdate(true).OnComplete(EndHide);
	}

	public void Confirm()
	{
		ButtonSkip();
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
	/// The skip happens only when the gems are spent.
	/// </summary>
	public void ButtonSkip()
	{
		if (!ScreenManager.Instance.Animating && SaveManager.Instance.TrySpendGems(Prices.skipStagePrice))
		{
			SaveManager.Instance.SetStageSkipped(LocationManager.Instance.currentPlayingWorldId, LocationManager.Instance.currentPlayingStageId);
			ScreenManager.Instance.Hide(this);
			LocationManager.Instance.StartCoroutine(LocationManager.Instance.SkipStage());
			AnalyticsManager.LogSpendVirtualCurrency(AnalyticsManager.SpendCurrencyCategory.Others, AnalyticsManager.SpendCurrencyItemName.Skip, AnalyticsManager.CurrencyName.Gems, Prices.skipStagePrice);
		}
	}
}

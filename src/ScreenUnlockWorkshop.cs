using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Popup selling the workshop unlock (every badge and world in the workshop) as the in-app
/// product "workshop". The price comes from the store through InAppPurchaseManager; the grant
/// happens in InAppPurchaseManager's transaction handler, which calls OnUnlockWorkshop.
/// </summary>
public class ScreenUnlockWorkshop : MonoBehaviour, IScreen
{
	public Transform contentScreen;
	public Image imageBlackMask;
	public TextMeshProUGUI textPrice;

	public void Show(float delay = 0f)
	{
		// Fetches the products once, so the price label gets filled.
		InAppPurchaseManager.Instance.RequestBillingProducts();
		gameObject.SetActive(true);
		imageBlackMask.SetAlpha(0f);
		contentScreen.SetScale(0f);
		ScreenManager.Instance.Animating = true;
		contentScreen.DOScale(1f, 0.35f).SetEase(Ease.OutBack).SetUpdate(true).OnComplete(EndShow);
		imageBlackMask.DOFade(1f, 0.2f).SetUpdate(true);
	}

	public void Hide()
	{
		ScreenManager.Instance.Animating = true;
		imageBlackMask.DOFade(0f, 0.2f).SetUpdate(true);
		contentScreen.DOScale(0f, 0.2f).SetEase(Ease.InBack).SetUpdate(true).OnComplete(EndHide);
	}

	public void Confirm()
	{
		ButtonBuy();
	}

	public void Back()
	{
		ButtonClose();
	}

	private void EndShow()
	{
		ScreenManager.Instance.Animating = false;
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

	public void ButtonBuy()
	{
		if (!ScreenManager.Instance.Animating && !SaveManager.Instance.WorkshopUnlocked)
		{
			InAppPurchaseManager.Instance.BuyItem("workshop");
		}
	}

	public void SetInAppPurchasePrice(string price)
	{
		textPrice.text = price;
	}

	/// <summary>
	/// Called after the workshop purchase or its restore; closes the popup if it is open.
	/// </summary>
	public void OnUnlockWorkshop()
	{
		if (ScreenManager.Instance.IsScreenOpen(this))
		{
			ScreenManager.Instance.Hide(this);
		}
	}
}

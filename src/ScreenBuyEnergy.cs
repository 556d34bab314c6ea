/*
 * Shows a popup that refills energy with gems, either one unit or a full refill, up to a hard cap
 * of 5. Show turns off input detection and can delay the opening through Invoke, and Hide turns
 * input back on. Its public setters receive the countdown text and the current amount from
 * outside. After a purchase, the OK popup refers back to CloseScreen by name.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ScreenBuyEnergy : MonoBehaviour, IScreen
{
	public Transform contentScreen;
	public Image imageBlackMask;
	public TextMeshProUGUI textPrice1Energy;
	public TextMeshProUGUI textPriceFullEnergy;
	public TextMeshProUGUI textCurrentEnergy;
	public TextMeshProUGUI textTimeRemaining;
	public Image imageIconAvatar;
	public Image imageIconAvatar2;

	private void Start()
	{
		textPrice1Energy.text = Prices.priceRefill1Energy.ToString();
		textPriceFullEnergy.text = Prices.priceRefillAllEnergy.ToString();
	}

	public void Show(float delay = 0f)
	{
		// The cap of 5 appears as a literal here, in both purchase checks and in UpdateQtyEnergy,
		// so all of them must change together.
		textCurrentEnergy.text = $"{SaveManager.Instance.Energy}/{5}";
		InputManager.Instance.detectionEnabled = false;
		if (delay > 0f)
		{
			// Invoke calls the method by its name, so renaming AnimateOpen silently breaks delayed
			// opening. The screen stays inactive until AnimateOpen activates it.
			Invoke("AnimateOpen", delay);
		}
		else
		{
			AnimateOpen();
		}
	}

	public void Hide()
	{
		InputManager.Instance.detectionEnabled = true;
		AnimateHide();
		ScreenManager.Instance.screenInfoAboveUI.HideMoney();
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

	public void ButtonBuy1Energy()
	{
		// A purchase is refused at the cap before any gems are charged. Energy is added only when
		// TrySpendGems reports success.
		if (SaveManager.Instance.Energy != 5 && SaveManager.Instance.TrySpendGems(Prices.priceRefill1Energy))
		{
			EnergySystem.Instance.AddEnergy(1);
			// The last argument names CloseScreen on this object, so renaming that method requires
			// updating this string.
			ScreenPopup.Instance.ShowPopupOk(gameObject, "Message", "PurchaseSuccessful", "CloseScreen");
			AnalyticsManager.LogSpendVirtualCurrency(AnalyticsManager.SpendCurrencyCategory.Others, AnalyticsManager.SpendCurrencyItemName.OneEnergy, AnalyticsManager.CurrencyName.Gems, Prices.priceRefill1Energy);
		}
	}

	public void ButtonBuyFullEnergy()
	{
		if (SaveManager.Instance.Energy != 5 && SaveManager.Instance.TrySpendGems(Prices.priceRefillAllEnergy))
		{
			// Adds the full cap of 5 regardless of the current energy.
			EnergySystem.Instance.AddEnergy(5);
			ScreenPopup.Instance.ShowPopupOk(gameObject, "Message", "AllEnergyRestored", "CloseScreen");
			AnalyticsManager.LogSpendVirtualCurrency(AnalyticsManager.SpendCurrencyCategory.Others, AnalyticsManager.SpendCurrencyItemName.FullEnergy, AnalyticsManager.CurrencyName.Gems, Prices.priceRefillAllEnergy);
		}
	}

	public void UpdateTimeToNextRefill(string value)
	{
		textTimeRemaining.text = value;
	}

	public void UpdateQtyEnergy(string qtyFormated)
	{
		// At the cap, the localized "Full" text replaces the count and the countdown is hidden.
		if (SaveManager.Instance.Energy == 5)
		{
			textCurrentEnergy.text = Localization.Get("Full");
			textTimeRemaining.gameObject.SetActive(value: false);
		}
		else
		{
			textTimeRemaining.gameObject.SetActive(value: true);
			textCurrentEnergy.text = qtyFormated;
		}
	}

	public void CloseScreen()
	{
		ScreenManager.Instance.Hide(this);
	}
}

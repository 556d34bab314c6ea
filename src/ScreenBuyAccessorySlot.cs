/*
 * Popup for buying accessory slots with gems, either one slot or two at once. Show hides the
 * two-slot offer when the player already has one slot, and it can delay the opening. Each buy
 * method checks the slot count again, spends gems through SaveManager, logs the spend and shows a
 * success popup that is told to call CloseScreen. Money is shown or hidden only while the
 * inventory screen is open, and ScreenManager.Animating stays set during the tweens so ButtonClose
 * is blocked.
 */
using DarkTonic.MasterAudio;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ScreenBuyAccessorySlot : MonoBehaviour, IScreen
{
    public Transform contentScreen;
    public Image imageBlackMask;
    public TextMeshProUGUI textPrice1Slot;
    public TextMeshProUGUI textPrice2Slots;
    public Image imageIconAvatar;
    public Image imageIconAvatar2;
    public GameObject buttonBuy2Slots;

    void Start()
    {
        // The price labels are filled once, when the object first starts.
        textPrice1Slot.text = Prices.price1AccessorySlot.ToString();
        textPrice2Slots.text = Prices.price2AccessoriesSlots.ToString();
    }

    /// <summary>
    /// Show the screen.
    /// </summary>
    public void Show(float delay = 0)
    {
        if (SaveManager.Instance.AccessorySlots == 1)
        {
            buttonBuy2Slots.SetActive(false);
        }

        if (delay > 0)
        {
            // Invoke calls the method by its name, so renaming AnimateOpen breaks the delayed
            // open.
            Invoke("AnimateOpen", delay);
        }
        else
        {
            AnimateOpen();
        }
    }

    /// <summary>
    /// Hide the screen.
    /// </summary>
    public void Hide()
    {
        AnimateHide();

        // Money is hidden only while the inventory screen is open, the same condition under which
        // EndShow shows it.
        if (ScreenManager.Instance.IsScreenOpen(ScreenManager.Instance.screenInventory))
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

    /// <summary>
    /// End method for when the screen shows.
    /// </summary>
    void EndShow()
    {
        ScreenManager.Instance.Animating = false;

        if (ScreenManager.Instance.IsScreenOpen(ScreenManager.Instance.screenInventory))
        {
            ScreenManager.Instance.screenInfoAboveUI.ShowMoney();
        }
    }

    /// <summary>
    /// End method for when the screen hides.
    /// </summary>
    void EndHide()
    {
        ScreenManager.Instance.Animating = false;
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Animate open screen.
    /// </summary>
    void AnimateOpen()
    {
        gameObject.SetActive(true);
        imageBlackMask.SetAlpha(0);
        contentScreen.SetScale(0);

        ScreenManager.Instance.Animating = true;
        contentScreen.DOScale(1, 0.35f).SetEase(Ease.OutBack).SetUpdate(true)
            .OnComplete(new TweenCallback(EndShow));
        imageBlackMask.DOFade(1, 0.2f).SetUpdate(true);
    }

    /// <summary>
    /// Animate close screen.
    /// </summary>
    void AnimateHide()
    {
        ScreenManager.Instance.Animating = true;
        imageBlackMask.DOFade(0, 0.2f).SetUpdate(true);
        contentScreen.DOScale(0, 0.2f).SetUpdate(true).SetEase(Ease.InOutQuad)
            .OnComplete(new TweenCallback(EndHide));
    }

    /// <summary>
    /// Click on the close button.
    /// </summary>
    public void ButtonClose()
    {
        if (!ScreenManager.Instance.Animating)
        {
            ScreenManager.Instance.Hide(this);
        }
    }

    public void ButtonBuy1Slot()
    {
        // A single slot can be bought until the player has two.
        if (SaveManager.Instance.AccessorySlots >= 2)
        {
            return;
        }

        if (SaveManager.Instance.TrySpendGems(Prices.price1AccessorySlot))
        {
            SaveManager.Instance.AccessorySlots++;
            // The popup is given this object and the method name CloseScreen to call.
            ScreenPopup.Instance.ShowPopupOk(gameObject, "Message", "PurchaseSuccessful", "CloseScreen");

            AnalyticsManager.LogSpendVirtualCurrency(AnalyticsManager.SpendCurrencyCategory.Others, AnalyticsManager.SpendCurrencyItemName.OneAccessorySlot, AnalyticsManager.CurrencyName.Gems,
                Prices.price1AccessorySlot);
        }
    }

    public void ButtonBuy2Slots()
    {
        // The two-slot pack is offered only to a player with no slots, and a purchase sets the
        // count straight to 2.
        if (SaveManager.Instance.AccessorySlots >= 1)
        {
            return;
        }

        if (SaveManager.Instance.TrySpendGems(Prices.price2AccessoriesSlots))
        {
            SaveManager.Instance.AccessorySlots = 2;

            ScreenPopup.Instance.ShowPopupOk(gameObject, "Message", "PurchaseSuccessful", "CloseScreen");
            MasterAudio.PlaySoundAndForget("ui_spendMoney");

            AnalyticsManager.LogSpendVirtualCurrency(AnalyticsManager.SpendCurrencyCategory.Others, AnalyticsManager.SpendCurrencyItemName.TwoAccessorySlot, AnalyticsManager.CurrencyName.Gems,
            Prices.price2AccessoriesSlots);
        }
    }

    public void CloseScreen()
    {
        // Unlike ButtonClose, this hides the screen without checking ScreenManager.Animating.
        ScreenManager.Instance.Hide(this);
    }
}

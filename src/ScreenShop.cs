/*
 * Runs the shop popup, which holds gem packs, coin packs, timed special offers and a free-gem
 * reward video. Show asks the store for products and selects the first tab. If the house screen is
 * open, it also saves the house-editor flags and turns them off. It then turns off input
 * detection, hides the in-game HUD and animates in. Hide restores those flags and animates out. It
 * also hides the money display unless a screen that needs the display is still up. Store prices
 * arrive later through SetInAppPurchasePrices. ShowOffer and the two UpdateTime methods fill the
 * offer and countdown UI. EndHide stops the offer countdown.
 */
using System;
using System.Linq;

using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

using VoxelBusters.NativePlugins;
using DarkTonic.MasterAudio;

public class ScreenShop : MonoBehaviour, IScreen {

	public Transform contentScreen; 
	public Image imageBlackMask; 
	public ScrollRect scrollRect;
    public GameObject lionOffer;
    public GameObject pugOffer;

    public TextMeshProUGUI[] textsGemPackPrice;
    public TextMeshProUGUI[] textsGemPackQty;
    public TextMeshProUGUI[] textsCoinPackPrice;
    public TextMeshProUGUI[] textsCoinPackQty;
    public TextMeshProUGUI[] textsSpecialOfferPrice;
    public TextMeshProUGUI textStarterPackPrice;
    public TextMeshProUGUI textTimeRemaining;
    public TextMeshProUGUI[] textsTimeRemaining;
    public CanvasGroup timeRemaining;
    public CanvasGroup[] offers;

    public TextMeshProUGUI textTimeRemainingFreeGem;
    public Button buttonFreeGem;
    public CanvasGroup canvasButtonFreeGem;
    public GameObject contentTimeRemainingFreeGem;
    public GameObject notificationFreeGem;

    //tabs
    [Header("Tabs")]
    public Transform tabsParent;
    public RectTransform firstTab;
    public Transform currentTab;
    public Sprite spriteTabNormal;
    public Sprite spriteTabSelected;
    public Color colorTextNormal;
    public Color colorTextSelected;
    /// <summary>
    /// -1 means no tab is selected yet. This makes the first ButtonTab(0) call pass the inequality
    /// check and apply the selected styling.
    /// </summary>
    int currentTabIndex = -1;

    /// <summary>
    /// These flags hold the input and house-editor state. Show writes them only when the house
    /// screen is open, and Hide reads them back in that same case.
    /// </summary>
    bool detectionWasEnabled;
    bool houseEditWasEnabled;
    bool houseMoveWasEnabled;

    /// <summary>
    /// Set when the shop closes while the free-gem badge is showing. After that, Show stops
    /// re-checking the badge until ButtonFreeGems clears the flag.
    /// </summary>
    public bool alreadyDismissFreeGemNotification;
    int currentIndexOffer;


    void Start() {
        // Labels are filled by index. InAppPurchaseManager.gemPacks, coinPacks and
        // Prices.priceCoinPacks must each have at least as many entries as their label array.
        for (int i = 0; i < textsGemPackQty.Length; i++)
        {
            textsGemPackQty[i].text = InAppPurchaseManager.gemPacks[i].ToString();
        }

        for (int i = 0; i < textsCoinPackQty.Length; i++)
        {
            textsCoinPackQty[i].text = InAppPurchaseManager.coinPacks[i].ToString();
        }

        for (int i = 0; i < textsCoinPackPrice.Length; i++)
        {
            // Coin pack prices come from Prices, not from the store. ButtonBuyCoins spends the
            // same values in gems.
            textsCoinPackPrice[i].text = Prices.priceCoinPacks[i].ToString();
        }
    }


    public void Show (float delay= 0f) {
        InAppPurchaseManager.Instance.RequestBillingProducts();
        // Resets to the first tab on each open. If tab 0 is still the current tab, this does
        // nothing, and EndShow snaps the scroll to the top instead.
        ButtonTab(0);

        if (ScreenManager.Instance.IsScreenOpen(ScreenManager.Instance.screenHouse))
        {
            // The current states are saved before they are switched off, so Hide can put back
            // exactly what was there.
            detectionWasEnabled = InputManager.Instance.detectionEnabled;
            houseEditWasEnabled = HouseEditorManager.Instance.houseEditEnabled;
            houseMoveWasEnabled = HouseEditorManager.Instance.houseMoveEnabled;

            HouseEditorManager.Instance.houseEditEnabled = false;
            HouseEditorManager.Instance.houseMoveEnabled = false;
        }

        InputManager.Instance.detectionEnabled = false;
        ScreenManager.Instance.screenIngame.SetVisible(false);

        if(alreadyDismissFreeGemNotification == false)
        {
            // The badge follows the offers system's CanGetFreeGems only while the player has not
            // dismissed it.
            notificationFreeGem.SetActive(ShopOffersSystem.Instance.CanGetFreeGems());
        }

        ShopOffersSystem.Instance.TryLoadOffers();

        gameObject.SetActive(true);
        AnimateOpen();

        if(AdsManager.Instance.HasRewardedVideo() == false)
        {
            AdsManager.Instance.RequestRewardedVideo();
        }
    }

	public void Hide () {
        if(notificationFreeGem.activeSelf)
        {
            alreadyDismissFreeGemNotification = true;
            notificationFreeGem.SetActive(false);
        }

        if (ScreenManager.Instance.IsScreenOpen(ScreenManager.Instance.screenHouse))
        {
            // After a failed purchase attempt from the house screen, editing and moving are
            // switched straight on and the flag is cleared. The saved values are not used in that
            // case.
            if(ScreenManager.Instance.screenHouse.tryPurchaseFail)
            {
                HouseEditorManager.Instance.houseEditEnabled = true;
                HouseEditorManager.Instance.houseMoveEnabled = true;

                ScreenManager.Instance.screenHouse.tryPurchaseFail = false;
            }
            else
            {
                InputManager.Instance.detectionEnabled = detectionWasEnabled;
                HouseEditorManager.Instance.houseEditEnabled = houseEditWasEnabled;
                HouseEditorManager.Instance.houseMoveEnabled = houseMoveWasEnabled;
            }
            
        }

        else
        {
            InputManager.Instance.detectionEnabled = true;
        }

        AnimateHide ();

        // If any of these screens, or the house upgrade panel, is still active, the method returns
        // early and the money display stays visible. In every other case HideMoney runs.
        if (ScreenManager.Instance.screenRevive.gameObject.activeSelf || ScreenManager.Instance.screenBuyWorkshopTicket.gameObject.activeSelf
            || ScreenManager.Instance.screenBuyEnergy.gameObject.activeSelf || ScreenManager.Instance.screenBuyAvatar.gameObject.activeSelf
            || ScreenManager.Instance.screenBuyWorkshopTicket.gameObject.activeSelf || ScreenManager.Instance.screenClothesShop.gameObject.activeSelf
            || ScreenManager.Instance.screenAccessoriesShop.gameObject.activeSelf || ScreenManager.Instance.screenHouse.contentUpgradeHouse.gameObject.activeInHierarchy)
        {
            return;
        }

        ScreenManager.Instance.screenInfoAboveUI.HideMoney();

    }

	public void Confirm () {
        ButtonClose();
    }

	public void Back () {
        ButtonClose();
    }

	void EndShow () {
        // The scroll snaps to the top once the content has fully scaled in. The money display
        // appears only at this point.
        scrollRect.verticalNormalizedPosition = 1f;
        ScreenManager.Instance.Animating = false;
        ScreenManager.Instance.screenInfoAboveUI.ShowMoney();
    }

	void EndHide () {
		ScreenManager.Instance.Animating = false;
		gameObject.SetActive (false);

        // The HUD comes back only when the screen underneath is one of these gameplay screens. Any
        // other screen leaves it hidden, as Show set it.
        if (ScreenManager.Instance.currentScreen == ScreenManager.Instance.screenIngame || ScreenManager.Instance.currentScreen == ScreenManager.Instance.screenHouse
            || ScreenManager.Instance.currentScreen == ScreenManager.Instance.screenFirstTutorial || ScreenManager.Instance.currentScreen == ScreenManager.Instance.screenSecondTutorial
            || ScreenManager.Instance.currentScreen == ScreenManager.Instance.screenEnterTimeAttack || ScreenManager.Instance.currentScreen == ScreenManager.Instance.screenRankingTimeAttack)
            ScreenManager.Instance.screenIngame.SetVisible(true);

        ShopOffersSystem.Instance.StopCountdown();
    }

	void AnimateOpen () {
		imageBlackMask.SetAlpha (0f);
		contentScreen.SetScale (0f);

		ScreenManager.Instance.Animating = true;
		// Ease.OutBack overshoots slightly past full size before settling at 1.
		contentScreen.DOScale (1f, 0.35f).SetEase (Ease.OutBack).SetUpdate (true).OnComplete (EndShow);
		imageBlackMask.DOFade (1f, 0.2f).SetUpdate (true);
	}

	void AnimateHide () {
		ScreenManager.Instance.Animating = true;
		imageBlackMask.DOFade (0f, 0.2f).SetUpdate (true);
		contentScreen.DOScale (0f, 0.2f).SetEase (Ease.InOutQuad).SetUpdate (true).OnComplete (EndHide);
	}

    public void ButtonTab(int tabIndex)
    {
        if(tabIndex != currentTabIndex) 
        {
            currentTabIndex = tabIndex;
    
            if (currentTab != null)
            {
                // Tab children are looked up by the names "Bg" and "Text". If they are renamed,
                // Find returns null and GetComponent throws.
                var image = currentTab.Find("Bg").GetComponent<Image>();
                currentTab.Find("Text").GetComponent<TextMeshProUGUI>().color = colorTextNormal;
                image.sprite = spriteTabNormal;
                image.color = colorTextNormal;
            }
    
            // Tabs under tabsParent must be named "Tab (n)". For example, index 2 looks up "Tab
            // (2)".
            currentTab = tabsParent.Find(string.Format("Tab ({0})", tabIndex));
            var image2 = currentTab.Find("Bg").GetComponent<Image>();
            currentTab.Find("Text").GetComponent<TextMeshProUGUI>().color = colorTextSelected;
            image2.sprite = spriteTabSelected;
            image2.color = Color.white;

            float scrollNormalizedPosition = 0;

            // Maps the tab index to a scroll target, where 1 is the top and 0 is the bottom. Tab 1
            // scrolls to 0.545, and any index other than 0, 1 or 2 keeps the default of 0.
            switch(currentTabIndex)
            {
                case 0:
                    scrollNormalizedPosition = 1;
                break;

                case 1:
                    scrollNormalizedPosition = 0.545f;
                break;

                case 2:
                    scrollNormalizedPosition = 0f;
                break;
            }

            scrollRect.DOVerticalNormalizedPos(scrollNormalizedPosition, 0.25f).SetEase(Ease.InOutQuad).SetUpdate(true);
        }
    }

    public void SetInAppPurchasePrices(BillingProduct[] productsList)
    {
        // Products are grouped by a substring of their identifier, so the list keeps the order of
        // productsList.
        var gemProducts = productsList.Where(x => x.ProductIdentifier.Contains("gempack")).ToList();
        var specialOfferProducts = productsList.Where(x => x.ProductIdentifier.Contains("specialoffer")).ToList();
        // Array.Find returns null if no product matches. The starter pack label below needs this
        // product to be present.
        var starterPackProduct = Array.Find(productsList, x => x.ProductIdentifier == "com.fennotix.hoppiatale.starterpack");

        for (int i = 0; i < textsGemPackPrice.Length; i++)
        {
            textsGemPackPrice[i].text = productsList[i].LocalizedPrice;
        }

        for (int i = 0; i < textsSpecialOfferPrice.Length; i++)
        {
            // specialOfferProducts must hold at least as many entries as there are special offer
            // labels.
            textsSpecialOfferPrice[i].text = specialOfferProducts[i].LocalizedPrice;
        }

        textStarterPackPrice.text = starterPackProduct.LocalizedPrice;
    }

    public void ButtonBuyCoins(int index)
    {
        // The purchase goes ahead only if TrySpendGems succeeds. If it returns false, no reward
        // animation, popup, sound or analytics event happens.
        if (SaveManager.Instance.TrySpendGems(Prices.priceCoinPacks[index]))
        {
            ScreenManager.Instance.screenInfoAboveUI.AnimateEarnCoins(InAppPurchaseManager.coinPacks[index], 1f);
            ScreenPopup.Instance.ShowPopupOk("Message", "BuyCoinSuccess", new string[] { InAppPurchaseManager.coinPacks[index].ToString() });
            MasterAudio.PlaySoundAndForget("ui_spendMoney");

            AnalyticsManager.LogSpendVirtualCurrency(AnalyticsManager.SpendCurrencyCategory.Others, AnalyticsManager.SpendCurrencyItemName.Coins, AnalyticsManager.CurrencyName.Gems, Prices.priceCoinPacks[index]);
        }
    }

    public void ButtonBuyGems(int index)
    {
        // Store ids are 1-based, so index 0 buys "gempack1".
        InAppPurchaseManager.Instance.BuyItem("gempack" + (index+1));
    }

    public void ButtonBuyOffer(int index)
    {
        // Index 0 is the starter pack. Index n from 1 upward buys "specialoffer" + n with no
        // offset, so index 1 buys "specialoffer1".
        if(index == 0)
        {
            InAppPurchaseManager.Instance.BuyItem("starterpack");
        }
        else
        {
            InAppPurchaseManager.Instance.BuyItem("specialoffer" + index);
        }
    }


    public void ButtonFreeGems()
    {
        AdsManager.Instance.TryShowRewardedVideo(AdsManager.RewardedVideoReward.Gems);
        // Clears the dismissal flag both here and on the in-game screen, so the free-gem badge can
        // appear again later.
        ScreenManager.Instance.screenIngame.alreadyDismissFreeGemNotification = false;
        alreadyDismissFreeGemNotification = false;
    }

    public void ButtonClose()
    {
        // The save attempt follows only an accepted close, not one ignored during an animation.
        if(ScreenManager.Instance.Animating == false)
        {
            ScreenManager.Instance.Hide(this);
            AccountManager.Instance.TrySaveGameOnServer();
        }
    }

    public void ShowOffer(int index)
    {
        for (int i = 0; i < offers.Length; i++)
        {
            if(i == index)
            {
                // Only the chosen offer fades in, from transparent to opaque over 1 s on unscaled
                // time. Every other offer is deactivated.
                offers[i].alpha = 0f;
                offers[i].DOFade(1f, 1f).SetUpdate(true);
            }

            offers[i].gameObject.SetActive(i == index);
        }

        ShopOffersSystem.Instance.StartCountdown();
    }

    public void UpdateTimeToNextOffer(int seconds)
    {
        string timeText = string.Empty;
        if (seconds > 0)
        {
            TimeSpan time = TimeSpan.FromSeconds(seconds);
            // Days are folded into hours. For example, 90061 s is 1 day, 1 h, 1 min and 1 s, shown
            // as "25h 01m 01s". Zero or negative seconds produce empty text, which clears every
            // label.
            timeText = string.Format("{0:D2}h {1:D2}m {2:D2}s", time.Hours + (time.Days * 24), time.Minutes, time.Seconds);
        }

        for (int i = 0; i < textsTimeRemaining.Length; i++)
        {
            textsTimeRemaining[i].text = timeText;
        }
    }

    public void UpdateTimeToNextFreeGems(int seconds)
    {
        string timeText = string.Empty;
        if (seconds > 0)
        {
            TimeSpan time = TimeSpan.FromSeconds(seconds);
            // Uses the same format as the offer countdown. When seconds is zero or less, the
            // free-gem label is cleared.
            timeText = string.Format("{0:D2}h {1:D2}m {2:D2}s", time.Hours + (time.Days * 24), time.Minutes, time.Seconds);
        }

        textTimeRemainingFreeGem.text = timeText;
    }

}

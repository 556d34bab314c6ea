/*
 * Acts as the scene-wide hub for the game's UI. It holds references to every screen, keeps a stack
 * of open screens whose last entry becomes the current screen, and routes confirm/cancel input to
 * that screen. At startup it picks a quality level and blur-versus-mask backgrounds from device
 * memory, and settles the saved language. It also drives one shared full-screen image for fades
 * and blinks, and pushes formatted timers, counters and avatar icons to the screens that display
 * them.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using System;
using UnityEngine.UI;

public class ScreenManager : MonoBehaviour {
    /// <summary>
    /// The screen that receives PressConfirm and PressCancel; after a hide it becomes the last
    /// entry of openScreens.
    /// </summary>
    public IScreen currentScreen;
    public IScreen lastScreen;
    /// <summary>
    /// Ordered stack of open screens: Show and ShowUpon append to it, and the Hide methods remove
    /// from it and take the new top as currentScreen.
    /// </summary>
    public List<IScreen> openScreens = new List<IScreen> ();

    //Screens
    public ScreenIngame screenIngame;

    public ScreenMainMenu screenMainMenu;
    public ScreenInventory screenInventory;
    public ScreenBuyAvatar screenBuyAvatar;
    public ScreenShop screenShop;

    public ScreenOptions screenOptions;
    public ScreenMap screenMap;
    public ScreenWarp screenWarp;
    public ScreenMinigameMinecart screenMinigameMinecart;

    public ScreenTimeAttack screenTimeAttack;
    public ScreenEnterTimeAttack screenEnterTimeAttack;
    public ScreenRankingTimeAttack screenRankingTimeAttack;

    public ScreenHouse screenHouse;
    public ScreenNotifications screenNotifications;
    public ScreenRevive screenRevive;
    public ScreenReviveWorkshop screenReviveWorkshop;
    public ScreenReviveDungeon screenReviveDungeon;
    public ScreenFirstTutorial screenFirstTutorial;

    public ScreenGamepadLandscape screenGamepadLandscape;

    public ScreenWorkshopCreateMode screenWorkshopCreateMode;
    public ScreenUnlockWorkshop screenUnlockWorkshop;
    public ScreenWorkshop screenWorkshop;
    public ScreenWorkshopStageCompleted screenWorkshopStageCompleted;

    public ScreenClothesShop screenClothesShop;

    public ScreenSecondTutorial screenSecondTutorial;

    public ScreenCharacterSelect screenCharacterSelect;
    public ScreenWorldSelection screenWorldSelection;
    public ScreenItemEarned screenItemEarned;
    public ScreenSkip screenSkip;
    public ScreenCreateUsername screenCreateUsername;
    public ScreenBuyEnergy screenBuyEnergy;
    public ScreenBuyAccessorySlot screenBuyAccessorySlot;
    public ScreenAccessoriesShop screenAccessoriesShop;

    public ScreenTimedChest screenTimedChest;
    public ScreenDailyReward screenDailyReward;
    public ScreenBuyWorkshopTicket screenBuyWorkshopTicket;
    public ScreenInfoAboveUI screenInfoAboveUI;

    public ScreenLoading screenLoading;
    public ScreenSaveOverrideChecker screenSaveOverrideChecker;
    public ScreenSharer screenSharer;
    public ScreenControls screenControls;
    public ScreenDialogue screenDialogue;
    public ScreenTutorialHighlight screenTutorialHighlight;

    public Image spriteFadeScreen;
    public GameObject canvas;

    /// <summary>
    /// Counter behind Animating, so overlapping animations can each claim and release it
    /// independently.
    /// </summary>
    public int qtyAnimations;
    public float screenAspect;

    public RectTransform panelRect;
    public GameObject imageBlackIPhoneX;

    int indexMedium = 7;
    int indexHigh = 6;
    /// <summary>
    /// Never assigned, so it holds the int default of 0 when passed to SetQualityLevel.
    /// </summary>
    int indexLow;

    public static bool isHighEndDevice = false;
    private static ScreenManager instance;
    /// <summary>
    /// Returns the cached instance, or else searches the scene once; Awake overwrites the cache
    /// with this component.
    /// </summary>
    public static ScreenManager Instance {
        get {
            if (instance == null) {
                instance = FindObjectOfType<ScreenManager> ();
            }
            return instance;
        }
    }

    /// <summary>
    /// Setting true increments and setting false decrements, so Animating stays true until every
    /// started animation has reported false. For example, two trues and one false still give true.
    /// </summary>
    public bool Animating {
        get => qtyAnimations > 0;
        set {
            if (value) {
                qtyAnimations++;
            } else {
                qtyAnimations--;
            }
        }
    }

    private void Awake () {
        // Runs before the quality checks below.
        screenWorkshop.InitObjects ();

        //set Iphone X offsets
        if (IsIphoneX ()) {
            panelRect.offsetMin = new Vector2 (panelRect.offsetMin.x, 30);
            panelRect.offsetMax = new Vector2 (panelRect.offsetMax.x, -30);

            imageBlackIPhoneX.SetActive (true);
        } else {
            imageBlackIPhoneX.SetActive (false);
        }

        //Check what quality should be used
        isHighEndDevice = SystemInfo.systemMemorySize > 4000;
        // Low-end devices get the indexLow quality level and flat masks instead of blur images
        // behind the chest and revive popups; high-end devices get the reverse.
        if (!isHighEndDevice) {
            QualitySettings.SetQualityLevel (indexLow);
            screenTimedChest.imageBlur.SetActive (false);
            screenRevive.imageBlur.SetActive (false);
            screenReviveWorkshop.imageBlur.SetActive (false);
            screenReviveDungeon.imageBlur.SetActive (false);

            screenTimedChest.imageBlackMask.gameObject.SetActive (true);
            screenRevive.imageBackgroundMask.gameObject.SetActive (true);
            screenRevive.imageBackgroundMask.gameObject.SetActive (true);

        } else {
            QualitySettings.SetQualityLevel (indexHigh);
            screenTimedChest.imageBlur.SetActive (true);
            screenRevive.imageBlur.SetActive (true);
            screenReviveWorkshop.imageBlur.SetActive (true);
            screenReviveDungeon.imageBlur.SetActive (true);

            screenTimedChest.imageBlackMask.gameObject.SetActive (false);
            screenRevive.imageBackgroundMask.gameObject.SetActive (false);
            screenRevive.imageBackgroundMask.gameObject.SetActive (false);

        }

        // Only English, Portuguese and Spanish are taken from the system language; any other, such
        // as French, falls back to "English".
        string language = "English";
        if (Application.systemLanguage == SystemLanguage.English || Application.systemLanguage == SystemLanguage.Portuguese || Application.systemLanguage == SystemLanguage.Spanish) {
            language = Application.systemLanguage.ToString ();
        } else {
            language = "English";
        }

        // A language already saved in PlayerPrefs wins over the system default. Writing it back
        // stores the default on first launch, so later runs keep it.
        Localization.language = PlayerPrefs.GetString ("Language", language);
        Debug.Log ("LANGUAGE:" + Localization.language);

        PlayerPrefs.SetString ("Language", Localization.language);

        DOTween.Init ();
        instance = this;

        // Height over width, for example 1920/1080 ≈ 1.78 on a portrait 16:9 display.
        screenAspect = Screen.height / (float) Screen.width;
    }

    public void PressConfirm () {

        if (currentScreen != null) {
            currentScreen.Confirm ();
        }
    }

    public void PressCancel () {
        if (currentScreen != null) {
            currentScreen.Back ();
        }
    }

    /// <summary>
    /// Replaces rather than stacks: the new screen is shown, then only the first entry of
    /// openScreens is hidden, and the new screen is appended.
    /// </summary>
    public void Show (IScreen screen) {
        lastScreen = currentScreen;

        currentScreen = screen;
        currentScreen.Show ();

        if (openScreens.Count > 0) {
            Hide (openScreens[0]);
        }

        // Hide(IScreen) has just set currentScreen to the old top of the list (the new screen is
        // not added yet), so it must be set again here.
        currentScreen = screen;
        openScreens.Add (screen);
    }

    /// <summary>
    /// Stacks the screen over those already open without hiding them, so Hide() later returns to
    /// the screen below. With logScreen set, the screen's ToString() is sent to analytics.
    /// </summary>
    public void ShowUpon (IScreen screen, float delay = 0.0f, bool logScreen = true) {
        lastScreen = currentScreen;

        currentScreen = screen;
        currentScreen.Show (delay);

        openScreens.Add (currentScreen);
        if (logScreen) {
            AnalyticsManager.LogScreen (currentScreen.ToString ());
        }
    }

    /// <summary>
    /// Needs a non-null currentScreen. If the list ends up empty, currentScreen still refers to the
    /// hidden screen.
    /// </summary>
    public void Hide () {
        currentScreen.Hide ();
        openScreens.Remove (currentScreen);

        if (openScreens.Count > 0) {
            currentScreen = openScreens[openScreens.Count - 1];
        }
    }

    public void Hide (IScreen screen, bool logScreen = true) {
        screen.Hide ();
        openScreens.Remove (screen);

        if (openScreens.Count > 0) {
            currentScreen = openScreens[openScreens.Count - 1];
        }
    }

    /// <summary>
    /// Only updates the bookkeeping; unlike the Hide overloads it does not call Hide on the popup.
    /// </summary>
    public void HidePopup (ScreenPopup screenPopup) {
        openScreens.Remove (screenPopup);

        if (openScreens.Count > 0) {
            currentScreen = openScreens[openScreens.Count - 1];
        }
    }

    public bool IsScreenOpen (IScreen screen) {
        // Compares references, because == on the IScreen interface type is reference equality.
        for (int i = 0; i < openScreens.Count; i++) {
            if (openScreens[i] == screen)
                return true;
        }

        return false;
    }

    public bool IsIphoneX () {
        return false;
    }

    /// <summary>
    /// Starts fully transparent white and enables the image at once, so it blocks input from the
    /// first frame unless disableRaycastTarget is true.
    /// </summary>
    public void FadeInScreenToWhite (float duration = 0.5f, float delay = 0.0f, bool disableRaycastTarget = false) {
        spriteFadeScreen.raycastTarget = !disableRaycastTarget;
        spriteFadeScreen.color = new Color (1f, 1f, 1f, 0f);
        spriteFadeScreen.enabled = true;

        if (delay > 0) {
            // SetUpdate(true) makes the tween ignore Time.timeScale, so fades still run while the
            // game is paused.
            spriteFadeScreen.DOFade (1f, duration).SetUpdate (true).SetDelay (delay).OnStart (() => spriteFadeScreen.enabled = true);
        } else {
            spriteFadeScreen.DOFade (1f, duration).SetUpdate (true).OnStart (() => spriteFadeScreen.enabled = true);
        }
    }

    /// <summary>
    /// Unlike the overload above, the image is only enabled in OnStart, that is, after any delay,
    /// and onCompleteAction runs once the image is fully opaque.
    /// </summary>
    public void FadeInScreenToWhite (float duration, float delay, TweenCallback onCompleteAction) {
        spriteFadeScreen.raycastTarget = true;
        spriteFadeScreen.color = new Color (1f, 1f, 1f, 0f);

        if (delay > 0) {
            spriteFadeScreen.DOFade (1f, duration).SetUpdate (true).SetDelay (delay).OnStart (() => spriteFadeScreen.enabled = true).OnComplete (onCompleteAction);
        } else {
            spriteFadeScreen.DOFade (1f, duration).SetUpdate (true).OnStart (() => spriteFadeScreen.enabled = true).OnComplete (onCompleteAction);
        }
    }

    public void FadeInScreenToBlack (float duration = 0.5f, float delay = 0.0f) {
        spriteFadeScreen.raycastTarget = true;
        spriteFadeScreen.color = new Color (1f, 1f, 1f, 0f);

        if (delay > 0) {
            spriteFadeScreen.DOFade (1f, duration).SetUpdate (true).SetDelay (delay).OnStart (() => spriteFadeScreen.enabled = true);
        } else {
            spriteFadeScreen.DOFade (1f, duration).SetUpdate (true).OnStart (() => spriteFadeScreen.enabled = true);
        }
    }

    /// <summary>
    /// Disabling the image on complete is what stops it from blocking raycasts after the fade.
    /// </summary>
    public void FadeOutScreen (float duration = 0.2f, float delay = 0.0f) {
        if (delay > 0) {
            spriteFadeScreen.DOFade (0f, duration).SetUpdate (true).OnComplete (() => spriteFadeScreen.enabled = false).SetDelay (delay);
        } else {
            spriteFadeScreen.DOFade (0f, duration).SetUpdate (true).OnComplete (() => spriteFadeScreen.enabled = false);
        }
    }

    public void FadeOutScreen (float duration, TweenCallback onCompleteAction) {
        // The image is disabled before the callback runs, so the callback can start a new fade on
        // the same image.
        spriteFadeScreen.DOFade (0f, duration).SetUpdate (true).OnComplete (() => {
            spriteFadeScreen.enabled = false;
            onCompleteAction?.Invoke ();
        });
    }

    /// <summary>
    /// Each half of a blink takes timeEachBlink/2, and the Yoyo loop count is qty*2. With the
    /// defaults that is 4 loops of 0.05 s, giving two white flashes in 0.2 s. Without
    /// SetUpdate(true) this tween follows Time.timeScale.
    /// </summary>
    public void BlinkScreen (float timeEachBlink = 0.1f, int qty = 2) {
        spriteFadeScreen.color = new Color (1f, 1f, 1f, 0f);
        spriteFadeScreen.enabled = true;

        spriteFadeScreen.DOFade (1f, timeEachBlink / 2).SetLoops (qty * 2, LoopType.Yoyo).SetEase (Ease.Linear).OnComplete (() => {
            spriteFadeScreen.enabled = false;
        });
    }

    public void OpenShopScreen () {
        ShowUpon (screenShop);
    }

    public void DenyOpenShop () {
        // Only acts while the house screen is active: it cancels the pending purchase and clears
        // tryPurchaseFail.
        if (screenHouse.gameObject.activeSelf) {
            screenHouse.CancelBuy ();
            screenHouse.tryPurchaseFail = false;
        }
    }

    public void UpdateTimeToNextEnergyRefill (int time) {
        string sTime = string.Empty;
        // Formats as m:ss with the minutes unbounded, for example 125 → "2:05" and 3700 → "61:40".
        // A value of zero or less gives an empty string.
        if (time > 0) {
            string s = time % 60 < 10 ? ":0" : ":";
            sTime = (time / 60) + s + (time % 60);

        }
        screenIngame.UpdateTimeToNextRefill (sTime);
        screenBuyEnergy.UpdateTimeToNextRefill (sTime);
    }

    public void UpdateTimeToNextWorkshopTicketRefill (int seconds) {
        string sTime = string.Empty;
        if (seconds > 0) {
            TimeSpan t = TimeSpan.FromSeconds (seconds);
            // Only the Hours component is used, so days are dropped: 90000 s (25 h) shows "01h 00m
            // 00s".
            sTime = string.Format ("{0:D2}h {1:D2}m {2:D2}s", t.Hours, t.Minutes, t.Seconds);
        }
        screenBuyWorkshopTicket.UpdateTimeToNextRefill (sTime);
    }

    public void UpdateTimeToNextDungeonTicketRefill (int seconds) {
        string sTime = string.Empty;
        if (seconds > 0) {
            TimeSpan t = TimeSpan.FromSeconds (seconds);
            sTime = string.Format ("{0:D2}h {1:D2}m {2:D2}s", t.Hours, t.Minutes, t.Seconds);
        }
        screenReviveDungeon.UpdateTimeToNextDungeonRefill (sTime);
        screenWorldSelection.UpdateTimeToNextDungeonRefill (sTime);
    }

    /// <summary>
    /// Reads the current avatar from PlayerAvatarManager to decide whether the four icon images are
    /// recolored.
    /// </summary>
    public void UpdateAvatarIcons (Sprite spriteIcon) {
        var playerAvatar = PlayerAvatarManager.Instance.currentAvatar;

        //Update Icon sprite
        screenIngame.imageIconAvatar.sprite = spriteIcon;
        screenBuyEnergy.imageIconAvatar.sprite = spriteIcon;
        screenBuyEnergy.imageIconAvatar2.sprite = spriteIcon;
        screenRevive.imageIconAvatar.sprite = spriteIcon;

        // Custom-colored avatars get their swap colors applied to each icon. Otherwise the
        // material is cleared so the icon returns to the default material.
        if (playerAvatar.customColor) {
            ColorSwapTool.Instance.ChangeToTargetColors (screenIngame.imageIconAvatar, playerAvatar.listColorSwap);
            ColorSwapTool.Instance.ChangeToTargetColors (screenBuyEnergy.imageIconAvatar, playerAvatar.listColorSwap);
            ColorSwapTool.Instance.ChangeToTargetColors (screenBuyEnergy.imageIconAvatar2, playerAvatar.listColorSwap);
            ColorSwapTool.Instance.ChangeToTargetColors (screenRevive.imageIconAvatar, playerAvatar.listColorSwap);

        } else {
            screenIngame.imageIconAvatar.material = null;
            screenBuyEnergy.imageIconAvatar.material = null;
            screenBuyEnergy.imageIconAvatar2.material = null;
            screenRevive.imageIconAvatar.material = null;
        }
    }

    public void UpdateQtyEnergy (int qty, int max) {
        string sQty = string.Format ("{0}/{1}", qty, max);
        screenIngame.UpdateQtyEnergy (sQty);
        screenBuyEnergy.UpdateQtyEnergy (sQty);
    }

    public void UpdateQtyWorkshopTicket (int qty, int max) {
        string sQty = string.Format ("{0}/{1}", qty, max);
        screenBuyWorkshopTicket.UpdateQtyTicket (sQty);
        screenInfoAboveUI.UpdateQtyTicket (sQty);
    }

    public void UpdateQtyDungeonTicket (int qty, int max) {
        // Uses rich-text markup to draw the maximum smaller, for example qty 3 and max 5 give
        // "3<size=10>/5</size>".
        string sQty = string.Format ("{0}<size=10>/{1}</size>", qty, max);
        screenWorldSelection.UpdateQtyTicket (sQty);
        screenReviveDungeon.UpdateQtyTicket (sQty);
    }

    /// <summary>
    /// Takes an already formatted string and copies it unchanged to the three coin labels.
    /// </summary>
    public void UpdateCoins (string qty) {
        screenIngame.textCoins.text = qty;
        screenGamepadLandscape.textCoins.text = qty;
        screenInfoAboveUI.textCoins.text = qty;
    }

    public void UpdateGems (string qty) {
        screenIngame.textGems.text = qty;
        screenGamepadLandscape.textDiamonds.text = qty;
        screenInfoAboveUI.textGems.text = qty;
    }
}

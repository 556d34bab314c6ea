/*
 * Runs the in-game HUD: it picks which top-bar pieces and which bottom bar are visible, sends HUD
 * button presses to ScreenManager overlays (most are ignored while ScreenManager.Animating is
 * true), and animates short-lived elements such as the location banner, floating reward buttons,
 * heart pulses and the progress-saved badge. Gem and coin gains are added to queued counters, and
 * a coroutine counts the shown totals up before writing the queued amount to SaveManager at the
 * end, so a restarted count keeps earlier gains. Start must run before SetBottomBar or
 * HideBottomBar, because it seeds currentBottomBar. Several timed steps use Invoke and
 * CancelInvoke with method names as strings, so renaming those methods breaks them without a
 * compile error.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Firebase.Analytics;
using DG.Tweening;
using UnityEngine.SceneManagement;
using DarkTonic.MasterAudio;
using System.Collections;
using System.Text;
using TMPro;
using System.Collections.Generic;

public class ScreenIngame : MonoBehaviour, IScreen
{
    /// <summary>
    /// Each value's integer is used as an index into bottomBars in SetBottomBar, so this order must
    /// match the bottomBars array. Compact (3) is also hardcoded as index 3 in
    /// Hide/ShowCompactBottomBar. Hidden (6) is never used as an index because SetBottomBar returns
    /// before indexing.
    /// </summary>
    public enum BottomBarTypes
    {
        CompleteWithTown,
        CompleteWithMap,
        OptionsShopAndBag,
        Compact,
        Workshop,
        OptionsOnly,
        Hidden
    }

    /// <summary>
    /// Each value maps to one fixed on/off pattern of the six top-bar elements in SetTopBar.
    /// </summary>
    public enum TopBarTypes
    {
        None,
        Complete,
        CompleteWithoutRestartAndSkip,
        HeartsCoinsAndGems,
        CoinsAndGems,
        OnlyHearts,
        HeartsAndRestart
    }

    /// <summary>
    /// Set when the shop is opened while the free-gem badge is showing. After that, SetBottomBar no
    /// longer turns the badge back on for the life of this component.
    /// </summary>
    public bool alreadyDismissFreeGemNotification;
    public CanvasGroup canvasGroupContent;
    [Header("Bottom Bar")]
    public GameObject buttonTown;
    public GameObject buttonMap;
    public Button buttonBag;
    /// <summary>
    /// The bottom bar now shown. Start seeds it with bottomBars[0] and SetBottomBar replaces it;
    /// hiding deactivates it but keeps the reference.
    /// </summary>
    private GameObject currentBottomBar;
    public GameObject[] bottomBars;
    public Transform changeControlsBalloon;
    public BossHealthBar bossHealthBar;


    // Top Bar
    [Header("Top Bar")]
    public TextMeshProUGUI textCurrentLocation;
    public RectTransform transformCurrentLocation;
    public Image imageIconAvatar;
    public Image[] hearts;
    public Transform heartsParent;
    public TextMeshProUGUI textCoins;
    public TextMeshProUGUI textGems;
    public TextMeshProUGUI textAddedGems, textAddedCoins;
    public TextMeshProUGUI textEnergyFace, textEnergyBack, textTimeToRefillEnergyFace, textTimeToRefillEnergyBack;
    public GameObject buttonRestart;
    public GameObject buttonSkip;
    public GameObject contentEnergy;
    public GameObject contentHearts;
    public GameObject contentCoins;
    public GameObject contentGems;
    public GameObject buttonBuyEnergy;
    [Header("Skip and Restart Tutorial")]
    public GameObject skipAndRestartTutorial;
    public Image imageBlackMaskSkipTutorial;
    public RectTransform skipButtonTutorial;
    public RectTransform restartButtonTutorial;
    public RectTransform textSkipTutorial;
    public RectTransform textRestartTutorial;

    [Header("General")]
    public GameObject progressSaved;
    public Animator animatorProgressSaved;
    public GameObject contentTop;
    public GameObject contentBottom;
    public RectTransform rectTransformTop;
    public RectTransform rectTransformBottom;

    [Header("Floating buttons")]
    public Image buttonDailyReward;
    public Image buttonTimedChest;
    public TextMeshProUGUI textTimeRemainingTimedChestFace;
    public TextMeshProUGUI textTimeRemainingTimedChestBack;
    public GameObject notificationDailyReward;
    public GameObject notificationTimedChest;
    public GameObject notificationShop;
    /// <summary>
    /// Limits ShowTutorialRestart to one run per instance of this component.
    /// </summary>
    bool alreadyShowTutorialRestart;

    private void Start()
    {
        // Every bar switch first deactivates currentBottomBar, so it needs a non-null value before
        // the first SetBottomBar or HideBottomBar call.
        currentBottomBar = bottomBars [0];
        // Floating buttons start hidden. Their Show methods zero the scale only when the button
        // was inactive, which gives the pop-in its starting point.
        buttonDailyReward.gameObject.SetActive(false);
        buttonTimedChest.gameObject.SetActive(false);
        // The "+N" labels start invisible; the earn coroutines fade them in and out.
        textAddedCoins.alpha = 0f;
        textAddedGems.alpha = 0f;
    }

    public GameObject buttonNextStage;
   
    /// <summary>
    /// Opens the first tutorial overlay only when GameManager.swipeTutorial is set, and marks the
    /// first stage as a tutorial stage.
    /// </summary>
    public void LoadFirstTutorial()
    {
        if (GameManager.Instance.swipeTutorial)
        {
            ScreenManager.Instance.ShowUpon(ScreenManager.Instance.screenFirstTutorial);
            GameManager.Instance.firstStageTutorial = true;
        }
    }

    /// <summary>
    /// The delay parameter is not used; showing is plain activation with no animation.
    /// </summary>
    public void Show(float delay = 0)
    {
        gameObject.SetActive(true);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    public void Confirm()
    {
    }

    /// <summary>
    /// The back action opens the options screen instead of leaving the game, and is ignored while a
    /// screen transition is running.
    /// </summary>
    public void Back()
    {
        if (!ScreenManager.Instance.Animating)
        {
            ButtonBack();
        }
    }

    private void EndShow()
    {
    }

    private void EndHide()
    {
        gameObject.SetActive(false);
    }

    private void AnimateOpen()
    {
    } 

    private void AnimateHide()
    {
    }

    public void ButtonBack()
    {
        ButtonOptions();
    }

    /// <summary>
    /// SetUpdate(true) runs the fades on unscaled time, so they still play while Time.timeScale is
    /// 0 (ButtonSkip sets it to 0). Raycasts come back on only after the fade-in ends, but go off
    /// at once when hiding, so a fading HUD can't take taps.
    /// </summary>
    public void SetVisible(bool visible)
    {
        if (visible)
        {
            canvasGroupContent.DOFade(1f, 0.2f).SetUpdate(true).OnComplete(delegate
            {
                canvasGroupContent.blocksRaycasts = true;
            });
        }
        else
        {
            canvasGroupContent.blocksRaycasts = false;
            canvasGroupContent.DOFade(0, 0.1f).SetUpdate(true);
        }
    }

    public void ButtonInventory()
    {
        if (!ScreenManager.Instance.Animating)
        {
            ScreenManager.Instance.ShowUpon(ScreenManager.Instance.screenInventory);
        }
    }

    public void ButtonShop()
    {
        if (!ScreenManager.Instance.Animating)
        {
            // Block shop while in the tutorial
            if (!LocationManager.Instance.playingHardStage && LocationManager.Instance.currentPlayingWorldId == 0 && LocationManager.Instance.currentPlayingStageId<3)
            {
                // Normal-difficulty world 0 blocks the shop for stage ids 0 to 2. For example,
                // stage id 2 returns here while stage id 3 opens the shop. Hard stages are never
                // blocked.
                return;
            }

            // Avoids stacking a second shop on top of an open one.
            if (ScreenManager.Instance.currentScreen != ScreenManager.Instance.screenShop)
            {
                ScreenManager.Instance.ShowUpon(ScreenManager.Instance.screenShop);
                // Opening the shop while the badge shows dismisses it for good through
                // alreadyDismissFreeGemNotification.
                if (notificationShop.activeSelf)
                {
                    alreadyDismissFreeGemNotification = true;
                    notificationShop.SetActive(false);
                }
            }
        }
    }

    public void ButtonOptions()
    {
        if (!ScreenManager.Instance.Animating)
        {
            ScreenManager.Instance.ShowUpon(ScreenManager.Instance.screenOptions);
        }
    }

    public void ButtonMap()
    {
        if (!ScreenManager.Instance.Animating)
        {
            ScreenManager.Instance.ShowUpon(ScreenManager.Instance.screenMap);
        }
    }

    public void ButtonTown()
    {
        if (!ScreenManager.Instance.Animating)
        {
            ScreenManager.Instance.ShowUpon(ScreenManager.Instance.screenWarp);
        }
    }

    /// <summary>
    /// Works on a fixed pool of heart images: hearts past maxHp are disabled, and hearts below hp
    /// show the full sprite. Example: hp 2, maxHp 3 and 5 images gives hearts 0 and 1 full, heart 2
    /// empty, and hearts 3 and 4 hidden.
    /// </summary>
    public void UpdateHp(int hp, int maxHp)
    {
        for (int i = 0; i < hearts.Length; i++)
        {
            hearts[i].enabled = maxHp > i;

            if (hp > i)
            {
                hearts[i].sprite = SpritesLibrary.Instance.spriteHeartFull;
            }
            else
            {
                hearts[i].sprite = SpritesLibrary.Instance.spriteHeartEmpty;
            }
        }

        // Killing running tweens and resetting the scale before the pulse stops quick hits from
        // stacking scale. The Yoyo loop with 2 loops grows to 1.4 and returns to 1 in 0.26 s.
        heartsParent.DOKill();
        heartsParent.SetScale(1f);
        heartsParent.DOScale(1.4f, 0.13f).SetLoops(2, LoopType.Yoyo).SetEase(Ease.InOutQuad);
    }

    public void ButtonRestart()
    {
        // Ignored while restart is locked or the player is dead.
        if (!LocationManager.Instance.canRestart || GameManager.Instance.player.dead)
        {
            return;
        }

        switch (LocationManager.Instance.currentLocation.type)
        {
            case Location.Type.Stage:
                LocationManager.Instance.RestartStage();
                // The label joins the world name, the hard-mode string and the stage number
                // counted from 1. For example, stage id 4 ends in "-5".
                AnalyticsManager.LogEventFirebase("level_restart_campaign", new Parameter("level", $"{(LocationManager.Instance.CurrentPlayingWorldName() + LocationManager.Instance.PlayingHardIncrementString())}-{LocationManager.Instance.currentPlayingStageId + 1}"));
                AnalyticsManager.LogEventUnity("level_restart_campaign", new Dictionary<string, object>()
                    {
                        {"world_name", LocationManager.Instance.CurrentPlayingWorldName() + LocationManager.Instance.PlayingHardIncrementString() },
                        {"level_id", LocationManager.Instance.currentPlayingStageId + 1}
                    }
                );
                break;
            case Location.Type.TimeAttackStage:
                // Time-attack and workshop restarts lock restarting, then LocationManager's
                // EnableRestart, called by name, unlocks it 2 s later, which throttles repeated
                // taps. Campaign stages and create mode don't lock.
                LocationManager.Instance.canRestart = false;
                LocationManager.Instance.Invoke("EnableRestart", 2f);
                ScreenManager.Instance.screenTimeAttack.ButtonRestart();
                break;
            case Location.Type.WorkshopStage:
                LocationManager.Instance.canRestart = false;
                LocationManager.Instance.Invoke("EnableRestart", 2f);
                WorkshopManager.Instance.RestartCurrentStage();
                break;
            case Location.Type.WorkshopStageCreate:
                WorkshopManager.Instance.RestartStageCreateMode();
                break;
        }
    }

    public void ConfirmRestartWorkshopStage()
    {
        WorkshopManager.Instance.RestartCurrentStage();
    }

    public void ButtonSkip()
    {
        // A completed stage can't be skipped.
        if (LocationManager.Instance.currentStage.completed)
        {
            return;
        }

        // A stage skipped before is skipped again at once through LocationManager's coroutine;
        // otherwise the skip screen asks first.
        if (SaveManager.Instance.StageAlreadySkipped(LocationManager.Instance.currentPlayingWorldId, LocationManager.Instance.currentPlayingStageId))
        {
            LocationManager.Instance.StartCoroutine(LocationManager.Instance.SkipStage());
        }
        else
        {
            ScreenManager.Instance.ShowUpon(ScreenManager.Instance.screenSkip);           
        }

        // Pauses the game in both branches. Nothing in this class sets Time.timeScale back.
        Time.timeScale = 0f;
    }

    public void SetRestartPuzzleButton(bool enabled)
    {
    }

    public void AnimateProgressSaved()
    {
        progressSaved.SetActive(true);
        animatorProgressSaved.SetTrigger("Show");
        // DisableProgressSaved is called by name, so the badge hides 4.5 s after the trigger.
        Invoke("DisableProgressSaved", 4.5f);
    }

    private void DisableProgressSaved()
    {
        progressSaved.SetActive(false);
    }

    /// <summary>
    /// Each case sets all six elements, so the result never depends on the previous bar type.
    /// </summary>
    public void SetTopBar(TopBarTypes type)
    {
        switch (type)
        {
            case TopBarTypes.Complete:
                contentHearts.SetActive(true);
                contentEnergy.SetActive(true);
                contentCoins.SetActive(true);
                contentGems.SetActive(true);
                buttonRestart.SetActive(true);
                buttonSkip.SetActive(true);
                break;

            case TopBarTypes.CompleteWithoutRestartAndSkip:
                contentHearts.SetActive(true);
                contentEnergy.SetActive(true);
                contentCoins.SetActive(true);
                contentGems.SetActive(true);
                buttonRestart.SetActive(false);
                buttonSkip.SetActive(false);
                break;

            case TopBarTypes.HeartsCoinsAndGems:
                contentHearts.SetActive(true);
                contentEnergy.SetActive(false);
                contentCoins.SetActive(true);
                contentGems.SetActive(true);
                buttonRestart.SetActive(false);
                buttonSkip.SetActive(false);
                break;

            case TopBarTypes.OnlyHearts:
                contentHearts.SetActive(true);
                contentEnergy.SetActive(false);
                contentCoins.SetActive(false);
                contentGems.SetActive(false);
                buttonRestart.SetActive(false);
                buttonSkip.SetActive(false);
                break;

            case TopBarTypes.CoinsAndGems:
                contentHearts.SetActive(false);
                contentEnergy.SetActive(false);
                contentCoins.SetActive(true);
                contentGems.SetActive(true);
                buttonRestart.SetActive(false);
                buttonSkip.SetActive(false);
                break;

            case TopBarTypes.HeartsAndRestart:
                contentHearts.SetActive(true);
                contentEnergy.SetActive(false);
                contentCoins.SetActive(false);
                contentGems.SetActive(false);
                buttonRestart.SetActive(true);
                buttonSkip.SetActive(false);
                break;

            case TopBarTypes.None:
                contentHearts.SetActive(false);
                contentEnergy.SetActive(false);
                contentCoins.SetActive(false);
                contentGems.SetActive(false);
                buttonRestart.SetActive(false);
                buttonSkip.SetActive(false);
                break;
        }
    }

    public void HideBottomBar()
    {
        // Keeps currentBottomBar as it is, so the next SetBottomBar still deactivates it before
        // activating the new bar.
        currentBottomBar.SetActive(false);
    }

    public void SetBottomBar(BottomBarTypes type)
    {
        // Hidden keeps the current bar reference rather than indexing bottomBars[6].
        if (type == BottomBarTypes.Hidden)
        {
            currentBottomBar.SetActive(false);
            return;
        }


        currentBottomBar.SetActive(false);
        // The enum value picks the array slot. For example, Workshop (4) selects bottomBars[4].
        currentBottomBar = bottomBars[(int)type];
        currentBottomBar.SetActive(true);

        switch (type)
        {
            case BottomBarTypes.CompleteWithMap:
                buttonMap.SetActive(true);
                buttonTown.SetActive(false);
                // The badge is checked again against ShopOffersSystem only until it is dismissed.
                // Compact and Workshop leave the badge and the town/map buttons as they were.
                if (!alreadyDismissFreeGemNotification)
                {
                    notificationShop.SetActive(ShopOffersSystem.Instance.CanGetFreeGems());
                }
                break;

            case BottomBarTypes.CompleteWithTown:
                buttonMap.SetActive(false);
                buttonTown.SetActive(true);
                if (!alreadyDismissFreeGemNotification)
                {
                    notificationShop.SetActive(ShopOffersSystem.Instance.CanGetFreeGems());
                }
                break;

            case BottomBarTypes.OptionsShopAndBag:
                buttonMap.SetActive(false);
                buttonTown.SetActive(false);
                if (!alreadyDismissFreeGemNotification)
                {
                    notificationShop.SetActive(ShopOffersSystem.Instance.CanGetFreeGems());
                }
                break;

            case BottomBarTypes.OptionsOnly:
                // The OptionsOnly bar must have a CanvasGroup; it fades in from 0 over 1 s each
                // time it is selected.
                var cg = currentBottomBar.GetComponent<CanvasGroup>();
                cg.alpha = 0f;
                cg.DOFade(1f, 1f);
                break;
        }
    }

    public void HideCompactBottomBar()
    {
        // Index 3 is the Compact bar. It slides to x -125 to hide and back to x 0 to show, over
        // 0.2 s each way.
        bottomBars[3].GetComponent<RectTransform>().DOAnchorPosX(-125f, 0.2f);
    }

    public void ShowCompactBottomBar()
    {
        bottomBars[3].GetComponent<RectTransform>().DOAnchorPosX(0f, 0.2f);
    }

    #region Daily Reward Button
    /// <summary>
    /// The scale drops to 0 only when the button was inactive, so calling this again while the
    /// button is visible doesn't replay the pop. With no reward, the button is dimmed to alpha
    /// 0.75.
    /// </summary>
    public void ShowDailyRewardButton(bool rewardAvailable)
    {
        if (!buttonDailyReward.gameObject.activeSelf)
        {
            buttonDailyReward.transform.SetScale(0f);
        }

        buttonDailyReward.gameObject.SetActive(true);
        notificationDailyReward.SetActive(rewardAvailable);
        buttonDailyReward.SetAlpha(rewardAvailable ? 1f : 0.75f);
        buttonDailyReward.transform.DOScale(1f, 0.35f).SetEase(Ease.OutBack);
    }

    public void HideDailyRewardButton()
    {
        buttonDailyReward.gameObject.SetActive(false);
    }
    #endregion

    #region Timed chest
    public void ShowTimedChestButton(bool rewardAvailable)
    {
        if (!buttonTimedChest.gameObject.activeSelf)
        {
            buttonTimedChest.transform.SetScale(0f);
        }
        // Clears the countdown until UpdateTimeToNextTimedChest fills it.
        textTimeRemainingTimedChestFace.text = string.Empty;
        textTimeRemainingTimedChestBack.text = string.Empty;
        buttonTimedChest.gameObject.SetActive(true);
        notificationTimedChest.SetActive(rewardAvailable);
        // Cancels any pending pulse and kills scale tweens before rescheduling, so repeated calls
        // don't stack pulse loops.
        CancelInvoke("AnimateTimedChest");
        buttonTimedChest.transform.DOKill();
        buttonTimedChest.transform.SetScale(1f);
        if (rewardAvailable)
        {
            Invoke("AnimateTimedChest", 1f);
        }
        buttonTimedChest.SetAlpha(rewardAvailable ? 1f : 0.75f);
        buttonTimedChest.transform.DOScale(1f, 0.35f).SetEase(Ease.OutBack);
    }

    /// <summary>
    /// Scales to 1.3 and back twice (4 Yoyo loops of 0.22 s, about 0.88 s), then schedules itself
    /// again 3 s later. This repeats until Show or HideTimedChestButton cancels it by name.
    /// </summary>
    void AnimateTimedChest()
    {
        buttonTimedChest.transform.DOScale(1.3f, 0.22f).SetEase(Ease.OutQuad).SetLoops(4, LoopType.Yoyo);
        Invoke("AnimateTimedChest", 3f);
    }

    public void HideTimedChestButton()
    {
        buttonTimedChest.gameObject.SetActive(false);
        CancelInvoke("AnimateTimedChest");
        buttonTimedChest.transform.DOKill();
        buttonTimedChest.transform.SetScale(1f);
    }

    /// <summary>
    /// Zero or negative seconds clear the text. For example, 3725 seconds shows "01h 02m 05s".
    /// TimeSpan.Hours leaves out whole days, so 90000 seconds shows "01h 00m 00s".
    /// </summary>
    public void UpdateTimeToNextTimedChest(int seconds)
    {
        string stringInterval = string.Empty;
        if (seconds > 0)
        {
            var t = TimeSpan.FromSeconds(seconds);
            stringInterval = string.Format("{0:D2}h {1:D2}m {2:D2}s", t.Hours, t.Minutes, t.Seconds);
        }
        textTimeRemainingTimedChestBack.text = stringInterval;
        textTimeRemainingTimedChestFace.text = stringInterval;
    }
    #endregion

    /// <summary>
    /// Runs at most once and never in landscape mode. It stops player movement, hides the real skip
    /// and restart icons, and pops enlarged copies over a black mask with staggered delays from 0.2
    /// to 0.5 s. It holds for 3 s, then shrinks the copies and flies them onto the real icons.
    /// After 1.1 s it swaps back to the real icons and turns input detection on, and 0.2 s later it
    /// shows the stage banner. The waits use scaled time, so the sequence stalls while
    /// Time.timeScale is 0.
    /// </summary>
    public IEnumerator ShowTutorialRestart()
    {
        if(alreadyShowTutorialRestart || InputManager.Instance.landscapeMode)
        {
            yield break;
        }
        InputManager.Instance.StopPlayerMovement();
        alreadyShowTutorialRestart = true;


        buttonSkip.transform.GetChild(0).gameObject.SetActive(false);
        buttonRestart.transform.GetChild(0).gameObject.SetActive(false);        

        imageBlackMaskSkipTutorial.SetAlpha(0f);
        restartButtonTutorial.SetScale(0f);
        skipButtonTutorial.SetScale(0f);
        textSkipTutorial.SetScale(0f);
        textRestartTutorial.SetScale(0f);
        skipAndRestartTutorial.SetActive(true);
        imageBlackMaskSkipTutorial.DOFade(1f, 0.3f);

        // The buttons grow to 2x with their captions following 0.1 s later, skip first and then
        // restart.
        skipButtonTutorial.DOScale(2f, 0.2f).SetEase(Ease.OutBack).SetDelay(0.2f);
        textSkipTutorial.DOScale(1f, 0.2f).SetEase(Ease.OutBack).SetDelay(0.3f);

        restartButtonTutorial.DOScale(2f, 0.2f).SetEase(Ease.OutBack).SetDelay(0.4f);
        textRestartTutorial.DOScale(1f, 0.2f).SetEase(Ease.OutBack).SetDelay(0.5f);

        yield return new WaitForSeconds(3f);
        
        imageBlackMaskSkipTutorial.DOFade(0f, 1f);
        textSkipTutorial.DOScale(0f, 0.1f);
        textRestartTutorial.DOScale(0f, 0.2f);
        skipButtonTutorial.DOScale(1f, 0.1f).SetDelay(0.1f);
        restartButtonTutorial.DOScale(1f, 0.2f).SetDelay(0.1f);
        // The targets are the real icons' world positions at this moment, so the copies land
        // exactly where the icons reappear.
        skipButtonTutorial.DOMove(buttonSkip.transform.GetChild(0).position, 0.8f).SetEase(Ease.InOutQuad).SetDelay(0.1f);
        restartButtonTutorial.DOMove(buttonRestart.transform.GetChild(0).position, 0.8f).SetEase(Ease.InOutQuad).SetDelay(0.1f);
        yield return new WaitForSeconds(1.1f);

        skipAndRestartTutorial.SetActive(false);

        buttonSkip.transform.GetChild(0).gameObject.SetActive(true);
        buttonRestart.transform.GetChild(0).gameObject.SetActive(true);

        // Input detection comes back only after the overlay is gone, so the player can't act
        // during the tutorial.
        InputManager.Instance.detectionEnabled = true;
        yield return new WaitForSeconds(0.2f);

        ScreenManager.Instance.screenIngame.ShowCurrentStageLocation(LocationManager.Instance.currentPlayingWorldId, LocationManager.Instance.currentPlayingStageId);
    }

    public void ButtonMenuWorkshop()
    {
        // Hides the workshop bottom bar before aborting play.
        HideBottomBar();

        WorkshopManager.Instance.AbortStagePlay();
    }

    public void ButtonNextWorkshop()
    {
        WorkshopManager.Instance.PlayNextStage();
    }

    public void ButtonShareWorkshop()
    {
        // Player-made local stages and community stages go through different share calls on the
        // same loaded data.
        if(WorkshopManager.Instance.loadedStageData.stageType == WorkshopStageData.StageType.LocalCreation)
        {
            Sharer.Instance.ShareMyStage(WorkshopManager.Instance.loadedStageData);
        }
        else
        {
            Sharer.Instance.ShareCommunityStage(WorkshopManager.Instance.loadedStageData);
        }
    }

    public void ButtonDailyReward()
    {
        ScreenManager.Instance.ShowUpon(ScreenManager.Instance.screenDailyReward);
    }

    public void ButtonTimedChest()
    {
        // Taps are ignored until a timed chest reward can be claimed.
        if (TimedChestManager.Instance.CanGetReward())
        {
            ScreenManager.Instance.ShowUpon(ScreenManager.Instance.screenTimedChest);
        }
    }

    public void SetWorkshopNextButton(bool isEnabled)
    {
        buttonNextStage.SetActive(isEnabled);
    }

    public void AnimateHideBottomContent()
    {
        // Hidden and shown Y positions are fixed anchor offsets: bottom 75 when hidden, 161 when
        // shown.
        rectTransformBottom.DOAnchorPosY(75f, 0.4f);
    }

    public void AnimateShowBottomContent()
    {
        rectTransformBottom.DOAnchorPosY(161f, 0.2f);
    }

    public void AnimateHideTopContent()
    {
        rectTransformTop.DOAnchorPosY(60f, 0.4f);
    }

    public void AnimateShowTopContent()
    {
        // The top bar sits lower (-45 instead of -27) while the boss bar is active, to make room
        // for it.
        rectTransformTop.DOAnchorPosY(bossHealthBar.gameObject.activeSelf ? -45f : -27f, 0.2f);
    }

    public void ShowBossBar()
    {
        // The boss bar is activated first, because Unity can't start a coroutine on an inactive
        // GameObject, and the coroutine runs on the bar itself.
        bossHealthBar.gameObject.SetActive(true);
        bossHealthBar.StartCoroutine(bossHealthBar.Show());
    }

    public void HideBossBar()
    {
        bossHealthBar.Hide();
        // Moves the top bar back to the no-boss position used by AnimateShowTopContent.
        rectTransformTop.DOAnchorPosY(-27f, 0.2f);
    }

    public void HideInterface()
    {
        AnimateHideTopContent();
        AnimateHideBottomContent();
    }

    public void ShowInterface()
    {
        AnimateShowTopContent();
        AnimateShowBottomContent();
    }

    public void SetTownButton(bool enabled)
    {
        // The town and map buttons are mutually exclusive.
        buttonTown.SetActive(enabled);
        buttonMap.SetActive(!enabled);

    }

    public void ShowCurrentStageLocation(int worldId, int stageId)
    {
        String stageLocation = string.Empty;
        
        // Stage ids are 0-based but shown 1-based. For example, world 1 stage 0 shows the
        // localized "WorldName1" text followed by " 1".
        stageLocation = string.Format("{0} {1}", Localization.Get("WorldName" + worldId), stageId + 1);

        ShowCurrentLocation(stageLocation);
    }

    /// <summary>
    /// Lets HideCurrentLocation run only once for each show, whether the scheduled hide or a direct
    /// call comes first.
    /// </summary>
    private bool currentLocationIsOpen = false;
    public void ShowCurrentLocation(string stringLocation)
    {
        currentLocationIsOpen = true;
        // Kills the tagged tweens of a hide that is still running, so its OnComplete can't
        // deactivate the banner while it reopens.
        DOTween.Kill("CurLocation");
        textCurrentLocation.DOKill();
        textCurrentLocation.alpha = 0f;
        // The banner restarts from zero width with invisible text; the text fades in only after
        // the 0.8 s width animation ends.
        transformCurrentLocation.sizeDelta = new Vector2(0f, 28f);
        textCurrentLocation.text = stringLocation;
        transformCurrentLocation.gameObject.SetActive(true);
        transformCurrentLocation.DOScaleWidth(143f, 0.8f).SetEase(Ease.OutBack);
        textCurrentLocation.DOFade(1f, 0.3f).SetDelay(0.8f);

        // Automatic hide after 2.5 s, called by name.
        Invoke("HideCurrentLocation", 2.5f);
    }

    public void HideCurrentLocation()
    {
        if (currentLocationIsOpen)
        {
            // Cancels every pending scheduled hide, so a direct call leaves no later automatic
            // hide.
            CancelInvoke("HideCurrentLocation");
            currentLocationIsOpen = false;
            // Both hide tweens carry the "CurLocation" id so ShowCurrentLocation can kill them.
            textCurrentLocation.DOFade(0f, 0.15f).SetId("CurLocation");
            transformCurrentLocation.DOScaleWidth(0f, 0.3f).SetDelay(0.1f).OnComplete(delegate
            {
                transformCurrentLocation.gameObject.SetActive(false);
            }).SetId("CurLocation");
        }
    }

    public void UpdateQtyEnergy(string qtyFormated)
    {
        textEnergyFace.text = qtyFormated;
        textEnergyBack.text = qtyFormated;
        // The buy-energy button shows while saved energy is below 5.
        buttonBuyEnergy.SetActive(SaveManager.Instance.Energy < 5);
    }

    public void UpdateTimeToNextRefill(string value)
    {
        textTimeToRefillEnergyFace.text = value;
        textTimeToRefillEnergyBack.text = value;
    }

    public void ButtonBuyEnergy()
    {
        ScreenManager.Instance.ShowUpon(ScreenManager.Instance.screenBuyEnergy);
    }

    /// <summary>
    /// Gems waiting to be credited. The count grows across calls while the animation restarts.
    /// </summary>
    int qtyGemsInQueue;
    bool animatinEarningGems;
    Coroutine coroutineAnimateEarnGems;
    /// <summary>
    /// Restarting drops the old run's partial display but not its queued amount, because saving
    /// happens only at the end. For example, earning 5 and then 8 before the first count finishes
    /// shows "+13" and credits 13 once.
    /// </summary>
    public void AnimateEarnGems(int qtyEarned)
    {
        qtyGemsInQueue += qtyEarned;

        if (animatinEarningGems)
        {
            // A stopped run leaves animatinEarningGems true, but the new run sets it again and
            // clears it when it finishes.
            StopCoroutine(coroutineAnimateEarnGems);
        }
        coroutineAnimateEarnGems = StartCoroutine(CoroutineAnimateEarnGems());
    }

    IEnumerator CoroutineAnimateEarnGems()
    {
        animatinEarningGems = true;

        StringBuilder strGems = new StringBuilder();

        // The base is read from SaveManager at each start, which is valid because earlier gains
        // aren't saved until a run ends.
        int currentMoney = SaveManager.Instance.Gems;

        strGems.Append("+");
        strGems.Append(qtyGemsInQueue);

        textGems.text = currentMoney.ToString();
        textAddedGems.text = strGems.ToString();
        textAddedGems.transform.DOKill();
        textAddedGems.transform.SetScale(1);
        // The label scale tweens run on unscaled time, but the count-up loop below uses scaled
        // Time.deltaTime and stalls while the game is paused.
        textAddedGems.transform.DOScale(1.1f, 0.2f).SetUpdate(true).SetEase(Ease.OutBack).OnComplete(delegate
        {
            textAddedGems.transform.DOScale(1f, 0.1f).SetEase(Ease.Linear);

        });

        textAddedGems.enabled = true;

        textAddedGems.DOFade(1, 0.15f).SetUpdate(true);

        yield return new WaitForSecondsRealtime(1.5f);

        float time = 0;
        float start = 0;
        int incrementValue = 0;
        int lastValue = 0;
        // More than 10 gems take about 1 s to count. Smaller amounts count faster, at a rate of
        // 10/qty. For example, 5 gems use a multiplier of 2 and finish in about 0.5 s, and 1 gem
        // finishes in about 0.1 s.
        float timeMultiplier = qtyGemsInQueue > 10 ? 1f : 10f / qtyGemsInQueue;

        float end = qtyGemsInQueue;

        do
        {
            time += Time.deltaTime * timeMultiplier;

            // Lerp clamps time to 1, so the last frame lands exactly on the full amount. For
            // example, 20 gems halfway through shows "+10" and the base plus 10.
            incrementValue = Mathf.RoundToInt(Mathf.Lerp(start, end, time));

            strGems.Length = 0;
            strGems.Append("+");
            strGems.Append(qtyGemsInQueue - incrementValue);
            textAddedGems.text = strGems.ToString();

            strGems.Length = 0;
            strGems.Append(currentMoney + incrementValue);
            textGems.text = strGems.ToString();

            // The tick plays once for each frame in which the shown value changed, not once per
            // gem.
            if (lastValue != incrementValue)
            {
                MasterAudio.PlaySoundAndForget("ui_gem_increment");
            }

            lastValue = incrementValue;

            yield return null;
        } while (time <= 1);

        yield return new WaitForSecondsRealtime(0.2f);
        textAddedGems.DOFade(0, 0.1f).SetUpdate(true);

        // The saved balance changes only here, after the display already shows it. A stopped run
        // credits nothing itself.
        SaveManager.Instance.Gems += qtyGemsInQueue;
        qtyGemsInQueue = 0;
        animatinEarningGems = false;
    }

    /// <summary>
    /// Coins waiting to be credited. The counter works like the gem queue.
    /// </summary>
    int qtyCoinsInQueue;
    bool animatinEarningCoins;
    Coroutine coroutineAnimateEarnCoins;
    /// <summary>
    /// Same restart-and-merge rule as AnimateEarnGems, applied to coins.
    /// </summary>
    public void AnimateEarnCoins(int qtyEarned)
    {
        qtyCoinsInQueue += qtyEarned;

        if (animatinEarningCoins)
        {
            StopCoroutine(coroutineAnimateEarnCoins);
        }
        coroutineAnimateEarnCoins = StartCoroutine(CoroutineAnimateEarnCoins());
    }

    IEnumerator CoroutineAnimateEarnCoins()
    {
        animatinEarningCoins = true;

        StringBuilder strCoins = new StringBuilder();

        // The saved coin balance is the base for the count. Queued coins are added only at the
        // end.
        int currentMoney = SaveManager.Instance.Coins;

        strCoins.Append("+");
        strCoins.Append(qtyCoinsInQueue);

        textCoins.text = currentMoney.ToString();
        textAddedCoins.text = strCoins.ToString();
        textAddedCoins.transform.DOKill();
        textAddedCoins.transform.SetScale(1);
        textAddedCoins.transform.DOScale(1.1f, 0.2f).SetUpdate(true).SetEase(Ease.OutBack).OnComplete(delegate
        {
            textAddedCoins.transform.DOScale(1f, 0.1f).SetEase(Ease.Linear);

        });

        textAddedCoins.enabled = true;

        textAddedCoins.DOFade(1, 0.15f).SetUpdate(true);

        // Decided before the wait, from the full queued batch. Batches of 20 coins or fewer count
        // silently, unlike gems, which always tick.
        bool playSound = qtyCoinsInQueue > 20;

        yield return new WaitForSecondsRealtime(1.5f);

        float time = 0;
        float start = 0;
        int incrementValue = 0;
        int lastValue = 0;
        // Same speed rule as gems: more than 10 coins take about 1 s, and smaller amounts run
        // faster by 10/qty.
        float timeMultiplier = qtyCoinsInQueue > 10 ? 1f : 10f / qtyCoinsInQueue;

        float end = qtyCoinsInQueue; 

        do
        {
            time += Time.deltaTime * timeMultiplier;

            // Clamped Lerp makes the last frame show exactly the full batch on top of the base
            // balance.
            incrementValue = Mathf.RoundToInt(Mathf.Lerp(start, end, time));

            strCoins.Length = 0;
            strCoins.Append("+");
            strCoins.Append(qtyCoinsInQueue - incrementValue);
            textAddedCoins.text = strCoins.ToString();

            strCoins.Length = 0;
            strCoins.Append(currentMoney + incrementValue);
            textCoins.text = strCoins.ToString();

            if (playSound && lastValue != incrementValue)
            {
                MasterAudio.PlaySoundAndForget("ui_coin_increment");
            }

            lastValue = incrementValue;

            yield return null;
        } while (time <= 1);

        yield return new WaitForSecondsRealtime(0.2f);
        textAddedCoins.DOFade(0, 0.1f).SetUpdate(true);

        // Coins are credited only after the count finishes, and the queue is then reset.
        SaveManager.Instance.Coins += qtyCoinsInQueue;
        qtyCoinsInQueue = 0;
        animatinEarningCoins = false;
    }


    /// <summary>
    /// The balloon closes by itself after 7 s. Tapping can close it only after CanCloseBalloon runs
    /// 1 s after showing, which blocks an accidental close right away.
    /// </summary>
    public void ShowChangeControlsBalloon()
    {
        changeControlsBalloon.gameObject.SetActive(true);
        changeControlsBalloon.SetScale(0f);
        changeControlsBalloon.DOScale(1f, 0.4f).SetEase(Ease.OutBack);
        Invoke("CloseBalloon", 7);
        Invoke("CanCloseBalloon", 1);
    }

    bool canCloseBalloon;
    void CanCloseBalloon()
    {
        canCloseBalloon = true;
    }

    public void ButtonHideControlsBalloon()
    {
        if (canCloseBalloon)
        {
            CloseBalloon();
        }
    }

    /// <summary>
    /// Shrinks the balloon over 0.2 s and deactivates it when the tween completes.
    /// </summary>
    void CloseBalloon()
    {
        changeControlsBalloon.DOScale(0f, 0.2f).OnComplete(delegate {
            changeControlsBalloon.gameObject.SetActive(false);
        });
    }
}

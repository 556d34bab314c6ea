/*
 * Shows the dungeon revive offer and, when it is skipped or times out, swaps to an end panel with
 * chest progress, a ticket-based restart and a way back to town. Show starts the ticket countdown
 * and schedules AnimateOpen, which starts the seven-second skip timer, pops in the revive panel
 * and starts a looping shine spin. Hide stops the countdown and shrinks whichever panel is active,
 * and EndHide resets the end panel and the shine. The skip timer drives a numeric label through a
 * repeating Invoke and a fill tween; both stop in SkipRevive, which skipedRevive limits to one run
 * per showing.
 */
using DG.Tweening;
using Firebase.Analytics;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Analytics;

public class ScreenReviveDungeon : MonoBehaviour, IScreen
{
    public Image imageBackgroundMask;
    public GameObject imageBlur;
    public Transform contentRevive;
    public Transform contentEnd;

    public TextMeshProUGUI textDiamond;
    public GameObject buttonReviveWithVideo;

    public Slider sliderProgress;

    public Image imageTimeToAutoSkip;
    public Image[] imagesStageFilled;
    public GameObject[] emptyOblects;
    public TextMeshProUGUI textTimeToSkip;

    public TextMeshProUGUI textProgress;
    public Image imageChest;
    public Image imageShine;
    public TextMeshProUGUI textTimeRemainingDungeon;
    public TextMeshProUGUI textRemainingDungeonTickets;
    public TextMeshProUGUI textStageReached;

    public GameObject buttonRestart;
    public GameObject timeRemaining;

    bool skipedRevive;
    /// <summary>
    /// Seconds left on the skip label, lowered once per second by Countdown.
    /// </summary>
    int skipTimeReamining;
    int autoSkipTime = 7;

    public void Show(float delay = 0)
    {
        buttonReviveWithVideo.SetActive(GameManager.Instance.canReviveWithVideo);
        skipedRevive = false;
        textDiamond.text = Prices.reviveWithDiamond[Mathf.RoundToInt( Mathf.Clamp(GameManager.Instance.qtyRevivesInSequence, 0, Prices.reviveWithDiamond.Length - 1))].ToString();
        ScreenManager.Instance.screenIngame.SetVisible(false);
        // Paired with StopCountdown in Hide, so the ticket countdown runs only while this screen
        // is up.
        DungeonTicketSystem.Instance.StartCountdown();
        Invoke("AnimateOpen", 0.2f);
    }

    public void Hide()
    {
        AnimateHide();
        ScreenManager.Instance.screenInfoAboveUI.HideMoney();
        DungeonTicketSystem.Instance.StopCountdown();
    }

    public void Confirm()
    {
     
    }

    public void Back()
    {
        if(!ScreenManager.Instance.Animating)
        {
            ButtonMenu();
        }
    }

    void EndShow()
    {
        ScreenManager.Instance.Animating = false;      
        ScreenManager.Instance.screenInfoAboveUI.ShowMoney();
    }

    void EndHide()
    {
        ScreenManager.Instance.Animating = false;
        // Reset so the next showing starts from the revive panel.
        contentEnd.gameObject.SetActive(false);
        gameObject.SetActive(false);
        ScreenManager.Instance.screenIngame.SetVisible(true);

        // The shine rotation loops forever, so it has to be killed when the screen closes.
        imageShine.transform.DOKill(false);
    }

    void AnimateOpen()
    {
        gameObject.SetActive(true);

        // Starts before the open tween, so the skip timer counts from the moment the screen
        // appears.
        StartSliderSkip();

        ScreenManager.Instance.Animating = true;
        imageBackgroundMask.DOFade(1, 0.20f);

        contentRevive.SetScale(0);
        // Both panels start collapsed, and only the revive panel is activated here; SkipRevive
        // later grows the end panel from this zero scale.
        contentEnd.SetScale(0);

        contentRevive.gameObject.SetActive(true);

        contentRevive.DOScale(Vector3.one, 0.38f).SetEase(Ease.OutBack).OnComplete(EndShow);

        imageShine.SetAlpha(0);
        imageShine.transform.DOKill(false);
        imageShine.transform.localEulerAngles = Vector3.zero;
        // The shine fades to 0.65 alpha and turns -180 degrees every 0.6 s; Incremental looping
        // adds each turn to the last, which gives a steady spin after a 0.5 s delay.
        imageShine.DOFade(0.65f, 0.6f).SetDelay(0.5f);
        imageShine.transform.DOLocalRotate(new Vector3(0, 0, -180), 0.6f, RotateMode.Fast).SetEase(Ease.Linear).SetLoops(-1, LoopType.Incremental).SetDelay(0.5f);
    }

    void AnimateHide()
    {
        ScreenManager.Instance.Animating = true;
        imageBackgroundMask.DOFade(0f, 0.18f);
        // Shrinks whichever panel is showing; after a skip the revive panel has been deactivated,
        // so the end panel gets the tween that ends in EndHide.
        if (contentRevive.gameObject.activeSelf)
        {
            contentRevive.DOScale(0, 0.25f).SetEase(Ease.InBack).OnComplete(EndHide);
        }
        else if (contentEnd.gameObject.activeSelf)
        {
            contentEnd.DOScale(0, 0.25f).SetEase(Ease.InBack).OnComplete(EndHide);
        }
    }

    void StartSliderSkip()
    {
        skipTimeReamining = autoSkipTime;
        textTimeToSkip.text = skipTimeReamining.ToString();
        // The first tick comes after one second, then one every second, so with 7 seconds the
        // label reads 7, then 6, and 4 after three ticks.
        InvokeRepeating("Countdown", 1, 1);
        imageTimeToAutoSkip.fillAmount = 1;
        // Set also starts a fill tween on this image that ends in ButtonSkip, which calls
        // SkipRevive as well; skipedRevive lets only the first completion act.
        imageTimeToAutoSkip.DOFillAmount(0, autoSkipTime).SetEase(Ease.Linear).OnComplete(SkipRevive);
    }

    void Countdown()
    {
        skipTimeReamining--;
        textTimeToSkip.text = skipTimeReamining.ToString();
    }

    public void Set()
    {
        int progressToChest = DungeonManager.Instance.ProgressBetweenChestRooms();

        // The stage number is completed stages plus one plus chest rooms reached, clamped to 1..16
        // and shown over 20 in smaller type; e.g. 4 stages and 1 chest room give 6/20.
        textStageReached.text = string.Format("{0}<size=10>/{1}</size>", Mathf.Clamp(DungeonManager.Instance.qtyStagesCompleted + 1 + DungeonManager.Instance.qtyChestRoomsReached, 1, 16), 20);

        // The levels left before the chest choose a singular text or a formatted plural one; e.g.
        // if qtyStagesBetweenChestRooms were 4 and progress 1, the plural string gets 3.
        if ((DungeonManager.qtyStagesBetweenChestRooms - progressToChest) == 1)
        {
            textProgress.text = Localization.Get("OneLevelToDungeonChest", true);
        }
        else
        {
            textProgress.text = string.Format(Localization.Get("RemainingLevelsToDungeonChest", true), (DungeonManager.qtyStagesBetweenChestRooms - progressToChest));
        }

        // The arrays must hold at least qtyStagesBetweenChestRooms entries.
        for (int i = 0; i < DungeonManager.qtyStagesBetweenChestRooms; i++)
        {
            // Slots up to and including the current progress show filled.
            imagesStageFilled[i].enabled =i <= progressToChest;
            emptyOblects[i].SetActive(i < DungeonManager.qtyStagesBetweenChestRooms);
            imagesStageFilled[i].gameObject.SetActive(i < DungeonManager.qtyStagesBetweenChestRooms);
        }
        imageTimeToAutoSkip.fillAmount = 1;
        imageTimeToAutoSkip.DOFillAmount(0, autoSkipTime).SetEase(Ease.Linear).OnComplete(ButtonSkip);

        float increment = 1 / ((float)DungeonManager.qtyStagesBetweenChestRooms * 2);
        // Places the marker in the middle of the current stage segment: with 4 stages and progress
        // 1, the increment is 0.125 and the value is 0.125 + 0.25 = 0.375.
        sliderProgress.value = increment + (progressToChest * 2 * increment);
    }

    void SkipRevive()
    {
        if (!skipedRevive)
        {
            skipedRevive = true;
            // The end panel shows no money, so money is hidden here and both timer sources are
            // stopped.
            ScreenManager.Instance.screenInfoAboveUI.HideMoney();
            CancelInvoke("Countdown");
            imageTimeToAutoSkip.DOKill();

            contentEnd.gameObject.SetActive(true);

            // The revive panel shrinks for 0.15 s and is then deactivated, while the end panel
            // starts growing after the same 0.15 s delay so the two do not overlap.
            contentRevive.DOScale(0, 0.15f).SetEase(Ease.InBack).OnComplete(() => contentRevive.gameObject.SetActive(false));
            contentEnd.DOScale(1, 0.30f).SetEase(Ease.OutBack).SetDelay(0.15f);

            // Logs the game over with the level reached as completed stages plus one.
            AnalyticsManager.LogEventFirebase("game_over_dungeon", new Parameter("level_reached", DungeonManager.Instance.qtyStagesCompleted + 1));
        }
    }

    public void ButtonBack()
    {
        if(!ScreenManager.Instance.Animating)
        {
            ScreenManager.Instance.Hide(this);
        }
    }

    public void ButtonReviveWithVideo()
    {
        if(!ScreenManager.Instance.Animating)
        {
            CancelInvoke("Countdown");
            imageTimeToAutoSkip.DOKill();
            AdsManager.Instance.TryShowRewardedVideo(AdsManager.RewardedVideoReward.ReviveDungeon);
        }
    }

    public void ButtonReviveWithDiamond()
    {
        if (!ScreenManager.Instance.Animating)
        {
            CancelInvoke("Countdown");
            imageTimeToAutoSkip.DOKill();
            int price = Prices.reviveWithDiamond[Mathf.RoundToInt(Mathf.Clamp(GameManager.Instance.qtyRevivesInSequence, 0, Prices.reviveWithDiamond.Length - 1))];
            // Gems are spent and analytics logged only if the spend succeeds; on failure the skip
            // timer stays stopped.
            if (SaveManager.Instance.TrySpendGems(price))
            {
                OnConfirmRevive();
                AnalyticsManager.LogSpendVirtualCurrency(AnalyticsManager.SpendCurrencyCategory.Others, AnalyticsManager.SpendCurrencyItemName.ReviveDungeon, AnalyticsManager.CurrencyName.Gems, price);
            }
        }
    }


    public void ButtonSkip()
    {
        SkipRevive();
    }

    public void ButtonRestart()
    {
        // A restart costs a ticket; without one nothing happens.
        if(DungeonTicketSystem.Instance.TrySpendTicket())
        {
            ScreenManager.Instance.Hide(this);
            DungeonManager.Instance.InitDungeon();
            // The coroutine runs on LocationManager because EndHide deactivates this screen's
            // GameObject, which would stop a coroutine started here.
            LocationManager.Instance.StartCoroutine(LocationManager.Instance.MoveToFirstDungeonRoom());
        }   
    }

    public void ButtonMenu()
    {
        if(!ScreenManager.Instance.Animating)
        {
            CancelInvoke("Countdown");
            imageTimeToAutoSkip.DOKill();
            ScreenManager.Instance.Hide(this);
            // Leaving resets video-revive availability before returning to town.
            GameManager.Instance.canReviveWithVideo = true;
            LocationManager.Instance.StartCoroutine(LocationManager.Instance.MoveToTown(true, false, 0.25f));
            GameManager.Instance.player.Reset();       
        }
    }
    
    public void ButtonConfirmRevive()
    {
        if (!ScreenManager.Instance.Animating)
        {
            OnConfirmRevive();
        }
    }

    public void OnConfirmRevive()
    {
        ScreenManager.Instance.Hide(this);
        GameManager.Instance.ConfirmRevive();
    }


    public void UpdateTimeToNextDungeonRefill(string value)
    {
        textTimeRemainingDungeon.text = value;
    }

    /// <summary>
    /// Shows the restart button when a ticket can be spent; otherwise it shows the time until the
    /// next refill.
    /// </summary>
    public void UpdateQtyTicket(string qtyFormated)
    {
        if(DungeonTicketSystem.Instance.CanSpendTicket())
        {
            buttonRestart.SetActive(true);
            timeRemaining.SetActive(false);
        }
        else
        {
            buttonRestart.SetActive(false);
            timeRemaining.SetActive(true);
        }
        textRemainingDungeonTickets.text = qtyFormated;
    }
}

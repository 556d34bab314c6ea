/*
 * Shows the workshop revive offer with a five-second skip timer, letting the player revive with
 * gems or a rewarded video, restart the stage, share it or leave. Show fills in the gem price from
 * the workshop price table, asks for a rewarded video if none is ready and schedules AnimateOpen,
 * which starts the timer and pops in the revive panel. When the timer ends or Skip is pressed,
 * SkipRevive swaps to the end panel and replaces the money display with workshop tickets; Hide
 * shrinks whichever panel is active. OnConfirmRevive records whether the revive came from a video
 * before the game resumes.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ScreenReviveWorkshop : MonoBehaviour, IScreen
{
    public Image imageBackgroundMask;
    public GameObject imageBlur;
    public Transform contentRevive;
    public Transform contentEnd;
    public Transform popupVideo;

    public GameObject buttonReviveWithVideo;
    public TextMeshProUGUI textDiamond;

    public Image imageTimeToAutoSkip;
    public TextMeshProUGUI textTimeToSkip;

    int skipTimeReamining;
    bool skipedRevive;

    /// <summary>
    /// Overwritten on every confirm; a gem revive leaves it false because the parameter defaults to
    /// false.
    /// </summary>
    public bool revivedWithVideo;

    /// <summary>
    /// Shorter than the seven seconds used by the campaign and dungeon revive screens.
    /// </summary>
    int autoSkipTime = 5;

    private void Awake()
    {
        popupVideo.SetScale(0);
    }

    public void Show(float delay = 0)
    {
        buttonReviveWithVideo.SetActive(GameManager.Instance.canReviveWithVideo);
        // Clamped like the other revive screens but read from the workshop price table; e.g. with
        // a four-entry table and six revives in a row, the last price is shown.
        textDiamond.text = Prices.reviveWithDiamondInWorkshop[Mathf.RoundToInt(Mathf.Clamp(GameManager.Instance.qtyRevivesInSequence, 0, Prices.reviveWithDiamondInWorkshop.Length - 1))].ToString();
        ScreenManager.Instance.screenIngame.SetVisible(false);
        skipedRevive = false;
        Invoke("AnimateOpen", 0.2f);

        // Starts loading a rewarded video only when none is ready.
        if(!AdsManager.Instance.HasRewardedVideo())
        {
            AdsManager.Instance.RequestRewardedVideo();
        }
    }

    public void Hide()
    {
        AnimateHide();
        ScreenManager.Instance.screenInfoAboveUI.HideMoney();
    }

    public void Confirm()
    {
        // The confirm input revives with gems.
        ButtonReviveWithDiamond();
    }

    public void Back()
    {
        if (!ScreenManager.Instance.Animating && !popupVideo.gameObject.activeSelf)
        {
            ButtonMenu();
        }
    }

    void EndShow()
    {
        ScreenManager.Instance.Animating = false;
        // Workshop tickets are hidden and money is shown while the offer is up; SkipRevive swaps
        // them back.
        ScreenManager.Instance.screenInfoAboveUI.HideWorkshopTickets();
        ScreenManager.Instance.screenInfoAboveUI.ShowMoney();
    }

    void EndHide()
    {
        ScreenManager.Instance.Animating = false;
        contentEnd.gameObject.SetActive(false);
        gameObject.SetActive(false);
        ScreenManager.Instance.screenIngame.SetVisible(true);
    }

    void AnimateOpen()
    {
        gameObject.SetActive(true);

        StartSliderSkip();

        ScreenManager.Instance.Animating = true;
        imageBackgroundMask.DOFade(1, 0.20f);

        contentEnd.SetScale(0);
        contentRevive.SetScale(0);

        contentRevive.gameObject.SetActive(true);

        contentRevive.DOScale(Vector3.one, 0.38f).SetEase(Ease.OutBack).OnComplete(EndShow);
    }

    void AnimateHide()
    {
        ScreenManager.Instance.Animating = true;
        imageBackgroundMask.DOFade(0f, 0.18f);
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
        // Counts the label down each second (5, 4, ...) until SkipRevive cancels it when the fill
        // drains.
        InvokeRepeating("Countdown", 1, 1);
        imageTimeToAutoSkip.fillAmount = 1;
        imageTimeToAutoSkip.DOFillAmount(0, autoSkipTime).SetEase(Ease.Linear).OnComplete(SkipRevive);
    }

    void Countdown()
    {
        skipTimeReamining--;
        textTimeToSkip.text = skipTimeReamining.ToString();
    }

    void SkipRevive()
    {
        if (!skipedRevive)
        {
            skipedRevive = true;
            ScreenManager.Instance.screenInfoAboveUI.ShowWorkshopTickets(false, false, 0);
            ScreenManager.Instance.screenInfoAboveUI.HideMoney();
            CancelInvoke("Countdown");
            imageTimeToAutoSkip.DOKill();

            // Activated before the grow tween, so the end panel is visible as it grows from the
            // zero scale set in AnimateOpen.
            contentEnd.gameObject.SetActive(true);

            // The revive panel is deactivated once it has shrunk, which makes AnimateHide pick the
            // end panel.
            contentRevive.DOScale(0, 0.15f).SetEase(Ease.InBack).OnComplete(() => contentRevive.gameObject.SetActive(false));
            contentEnd.DOScale(1, 0.30f).SetEase(Ease.OutBack).SetDelay(0.15f);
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
            AdsManager.Instance.TryShowRewardedVideo(AdsManager.RewardedVideoReward.ReviveWorkshop);
        }
    }

    public void ButtonReviveWithDiamond()
    {
        if (!ScreenManager.Instance.Animating)
        {
            CancelInvoke("Countdown");
            imageTimeToAutoSkip.DOKill();
            int price = Prices.reviveWithDiamondInWorkshop[Mathf.RoundToInt(Mathf.Clamp(GameManager.Instance.qtyRevivesInSequence, 0, Prices.reviveWithDiamondInWorkshop.Length - 1))];
            // Only a successful spend revives and logs the purchase; otherwise the timer stays
            // stopped and the offer stays open.
            if (SaveManager.Instance.TrySpendGems(price))
            {
                OnConfirmRevive();
                AnalyticsManager.LogSpendVirtualCurrency(AnalyticsManager.SpendCurrencyCategory.Others, AnalyticsManager.SpendCurrencyItemName.ReviveWorkshop, AnalyticsManager.CurrencyName.Gems, price);
            }
        }
    }

    /// <summary>
    /// Not gated by Animating; it hides the screen, restarts the stage and brings back the ticket
    /// display.
    /// </summary>
    public void ButtonRestart()
    {
        ScreenManager.Instance.Hide(this);
        WorkshopManager.Instance.RestartCurrentStage();
        ScreenManager.Instance.screenInfoAboveUI.ShowWorkshopTickets(true, WorkshopManager.Instance.loadedStageData.isPuzzle, 0);
    }

    public void ButtonSkip()
    {
        SkipRevive();
    }

    public void ButtonMenu()
    {
        if(!ScreenManager.Instance.Animating)
        {
            CancelInvoke("Countdown");
            imageTimeToAutoSkip.DOKill();
            ScreenManager.Instance.Hide(this);
            // Leaving resets video-revive availability and aborts the stage.
            GameManager.Instance.canReviveWithVideo = true;
            WorkshopManager.Instance.AbortStagePlay();
        }
    }

    public void OnConfirmRevive(bool revivedWithVideo = false)
    {
        // Stored before hiding, so it is already set when ConfirmRevive runs.
        this.revivedWithVideo = revivedWithVideo;
        ScreenManager.Instance.Hide(this);
        GameManager.Instance.ConfirmRevive();
    }

    public void ButtonShareStage()
    {
        Sharer.Instance.ShareMyStage(WorkshopManager.Instance.loadedStageData);
    }
}

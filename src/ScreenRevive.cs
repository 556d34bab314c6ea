/*
 * Shows the campaign revive offer, which lets the player revive with a rewarded video or gems, or
 * skip. Show hides the in-game screen, fills in the gem price and schedules AnimateOpen, whose
 * scale tween ends in EndShow; Hide runs the reverse, and EndHide brings the in-game screen back.
 * Set draws the stage progress between checkpoints and starts a seven-second fill tween whose
 * completion calls ButtonSkip. The shared ScreenManager.Animating flag is raised while tweens run
 * and gates most button handlers, and skipedRevive makes skipping act at most once per showing.
 */
using DG.Tweening;
using Firebase.Analytics;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Analytics;

public class ScreenRevive : MonoBehaviour, IScreen
{
    public Image imageBackgroundMask;
    public GameObject imageBlur;
    public Transform contentRevive;
    public Transform contentEnd;
    public Transform popupVideo;

    public TextMeshProUGUI textDiamond;
    public GameObject buttonReviveWithVideo;

    public Slider sliderProgress;

    public Image imageTimeToAutoSkip;
    public Image[] imagesStageFilled;
    public GameObject[] emptyOblects;
    public GameObject[] filledObjects;
    public Image imageIconAvatar;
        
    /// <summary>
    /// Set when a skip has run and cleared in Show, so the timer ending and a manual skip cancel
    /// the revive at most once per showing.
    /// </summary>
    bool skipedRevive;

    /// <summary>
    /// Seconds the auto-skip fill in Set takes to drain from full to empty.
    /// </summary>
    int autoSkipTime = 7;

    private void Awake()
    {
        // The video popup starts collapsed; Confirm and Back check whether it is active to decide
        // what to do.
        popupVideo.SetScale(0);
    }

    public void Show(float delay = 0)
    {
        buttonReviveWithVideo.SetActive(GameManager.Instance.canReviveWithVideo);
        skipedRevive = false;
        // The price index is the count of revives in a row clamped to the table, so later revives
        // reuse the last price; e.g. with a three-entry table and five revives in sequence, index
        // 2 is shown.
        textDiamond.text = Prices.reviveWithDiamond[Mathf.RoundToInt( Mathf.Clamp(GameManager.Instance.qtyRevivesInSequence, 0, Prices.reviveWithDiamond.Length - 1))].ToString();
        ScreenManager.Instance.screenIngame.SetVisible(false);
        // Opening is deferred 0.2 s through Invoke by method name, so renaming AnimateOpen breaks
        // it without a compile error.
        Invoke("AnimateOpen", 0.2f);
    }

    public void Hide()
    {
        AnimateHide();
        ScreenManager.Instance.screenInfoAboveUI.HideMoney();
    }

    public void Confirm()
    {
        // While the video popup is open, Confirm acts as its accept button; otherwise it starts
        // the video revive.
        if(popupVideo.gameObject.activeSelf)
        {
            ButtonConfirmRevive();
        }
        else
        {
            ButtonReviveWithVideo();
        }
    }

    public void Back()
    {
        // Back is ignored during tweens and while the video popup is open; otherwise it goes
        // through ButtonMenu to the skip path.
        if(!ScreenManager.Instance.Animating && !popupVideo.gameObject.activeSelf)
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
        gameObject.SetActive(false);
        ScreenManager.Instance.screenIngame.SetVisible(true);
    }

    void AnimateOpen()
    {
        gameObject.SetActive(true);
        // Raised here and lowered in EndShow, so button handlers ignore input during the open
        // tween.
        ScreenManager.Instance.Animating = true;
        imageBackgroundMask.DOFade(1, 0.20f);

        contentRevive.SetScale(0);
        contentRevive.gameObject.SetActive(true);

        contentRevive.DOScale(Vector3.one, 0.38f).SetEase(Ease.OutBack).OnComplete(EndShow);
    }

    void AnimateHide()
    {
        ScreenManager.Instance.Animating = true;
        imageBackgroundMask.DOFade(0f, 0.18f);
        contentRevive.DOScale(0, 0.25f).SetEase(Ease.InBack).OnComplete(EndHide);
    }


    public void Set()
    {
        int[] qtyStages = LocationManager.Instance.GetQtyStagesBetweenCheckpoints();
        int qtyTotalStages = qtyStages[0];
        int qtyCurrentStage = qtyStages[1];

        for (int i = 0; i < 3; i++)
        {
            // Three stage slots are drawn: slots up to and including the current stage show
            // filled, and slots past the stage total are hidden.
            imagesStageFilled[i].enabled = i <= qtyCurrentStage;
            emptyOblects[i].SetActive(i < qtyTotalStages);
            filledObjects[i].SetActive(i < qtyTotalStages);
        }
        imageTimeToAutoSkip.fillAmount = 1;
        // If the drain finishes with no input, ButtonSkip cancels the revive; the revive buttons
        // kill this tween first.
        imageTimeToAutoSkip.DOFillAmount(0, autoSkipTime).SetEase(Ease.Linear).OnComplete(ButtonSkip);

        // Each stage spans two increments, so the value lands in the middle of the current stage's
        // segment: with 3 stages and current stage 1, increment is 1/6 and the value is 1/6 + 2/6
        // = 0.5.
        float increment = 1 / ((float)qtyTotalStages * 2);
        sliderProgress.value = increment + (qtyCurrentStage * 2 * increment);
    }

    void SkipRevive()
    {
        contentRevive.DOScale(0, 0.15f).SetEase(Ease.InBack);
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
            AdsManager.Instance.TryShowRewardedVideo(AdsManager.RewardedVideoReward.ReviveCampaign);
        }
    }

    public void ButtonReviveWithDiamond()
    {
        if(!ScreenManager.Instance.Animating)
        {
            imageTimeToAutoSkip.DOKill();
            // Uses the same clamped price lookup as Show; the revive and the analytics log happen
            // only when TrySpendGems succeeds, and on failure the timer stays stopped.
            int price = Prices.reviveWithDiamond[Mathf.RoundToInt(Mathf.Clamp(GameManager.Instance.qtyRevivesInSequence, 0, Prices.reviveWithDiamond.Length - 1))];
            if (SaveManager.Instance.TrySpendGems(price))
            {
                OnConfirmRevive();
                AnalyticsManager.LogSpendVirtualCurrency(AnalyticsManager.SpendCurrencyCategory.Others, AnalyticsManager.SpendCurrencyItemName.ReviveCampaign, AnalyticsManager.CurrencyName.Gems, price);
            }
        }
    }

    public void ButtonSkip()
    {
        if(!skipedRevive)
        {
            // The timer is killed so a manual skip does not run ButtonSkip again when the fill
            // ends.
            skipedRevive = true;
            imageTimeToAutoSkip.DOKill();

            // In stage-testing mode the screen stays open once the skip is marked.
            if(LocationManager.Instance.testSpecificStage)
            {
                return;
            }
            contentRevive.DOScale(0, 0.15f).SetEase(Ease.InBack);
            ScreenManager.Instance.Hide(this);
            GameManager.Instance.CancelRevive();
        }       
    }

    public void ButtonMenu()
    {
        if(!ScreenManager.Instance.Animating)
        {
            ButtonSkip();
        }
    }

    public void ButtonConfirmRevive()
    {
        if(!ScreenManager.Instance.Animating)
        {
            OnConfirmRevive();
        }
    }

    /// <summary>
    /// Not gated by Animating, unlike ButtonConfirmRevive; the screen is hidden before the game
    /// restores the player.
    /// </summary>
    public void OnConfirmRevive()
    {
        ScreenManager.Instance.Hide(this);
        GameManager.Instance.ConfirmRevive();
    }
}

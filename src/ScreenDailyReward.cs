/*
 * The daily reward calendar. Show fills the day containers from DailyRewardManager and then either
 * offers today's claim or starts the manager's countdown; UpdateTimeToNextReward turns a seconds
 * value into the countdown text. While the panel is open, input detection is off, the in-game HUD
 * is hidden and the music playlist fades to 0.3. Hide reverses all three. When the hide animation
 * ends, EndHide kills the "CurrentDailyReward" tweens, stops the countdown, shows the HUD again
 * and asks AccountManager to save to the server. ButtonClaim animates the claim, grants the
 * reward, moves the manager to the next day and hides the HUD's reward button.
 */
using System;
using System.Collections.Generic;
using TMPro;
using DG.Tweening;
using DarkTonic.MasterAudio;
using UnityEngine;
using UnityEngine.UI;

public class ScreenDailyReward : MonoBehaviour, IScreen
{
    public List<ContainerDailyReward> containersDailyReward;

    public RectTransform rewardsLine1;
    public RectTransform rewardsLine2;
    public Transform contentScreen;
    public Image imageBlackMask;
    public GameObject buttonClaim;
    public TextMeshProUGUI textMessageAfterClaim;
    public TextMeshProUGUI textTimeRemaining;
    public TextMeshProUGUI textTimeRemainingTitle;

    // TEST
    public bool enableClaim;
    bool canClaimTest;

    private void Start()
    {
        textTimeRemaining.gameObject.SetActive(true);
        textTimeRemainingTitle.gameObject.SetActive(true);
    }

    public void Show(float delay = 0f)
    {
        // Set runs before the object is activated, so the containers already show the right state
        // in the first frame.
        Set();

        // The flag is raised before any delay, so ButtonClose is blocked for the whole wait plus
        // the 0.35s open; EndShow clears it.
        ScreenManager.Instance.Animating = true;

        imageBlackMask.SetAlpha(0f);
        contentScreen.SetScale(0f);
        InputManager.Instance.detectionEnabled = false;
        gameObject.SetActive(true);
        ScreenManager.Instance.screenIngame.SetVisible(false);

        MasterAudio.FadePlaylistToVolume(0.3f, 0.5f);

        if (delay > 0f)
        {
            // Invoke counts its delay in scaled time, while the tweens it starts run unscaled.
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

        MasterAudio.FadePlaylistToVolume(1f, 0.5f);
    }

    public void Confirm()
    {
        ButtonClose();
    }

    public void Back()
    {
        ButtonClose();
    }

    void EndShow()
    {
        ScreenManager.Instance.Animating = false;
    }

    void EndHide()
    {
        // Any tween tagged "CurrentDailyReward" is stopped, so nothing keeps animating on the
        // hidden panel.
        DOTween.Kill("CurrentDailyReward");
        ScreenManager.Instance.Animating = false;
        gameObject.SetActive(false);
        DailyRewardManager.Instance.StopCountdown();
        ScreenManager.Instance.screenIngame.SetVisible(true);
        AccountManager.Instance.TrySaveGameOnServer();
    }

    void AnimateOpen()
    {
        contentScreen.DOScale(1f, 0.35f).SetUpdate(true).SetEase(Ease.OutBack).OnComplete(EndShow);
        imageBlackMask.DOFade(1f, 0.2f).SetUpdate(true);
    }

    void AnimateHide()
    {
        ScreenManager.Instance.Animating = true;

        imageBlackMask.DOFade(0f, 0.2f).SetUpdate(true);
        contentScreen.DOScale(0f, 0.2f).SetUpdate(true).SetEase(Ease.InBack).OnComplete(EndHide);
    }

    void Set()
    {
        textMessageAfterClaim.alpha = 0f;

        // Containers are gathered only once: first the children of row 1, then those of row 2,
        // which gives day order. A non-empty list set in the Inspector is kept as it is.
        if (containersDailyReward == null || containersDailyReward.Count == 0)
        {
            containersDailyReward = new List<ContainerDailyReward>();
            containersDailyReward.AddRange(rewardsLine1.GetComponentsInChildren<ContainerDailyReward>());
            containersDailyReward.AddRange(rewardsLine2.GetComponentsInChildren<ContainerDailyReward>());
        }

        for (int i = 0; i < containersDailyReward.Count; i++)
        {
            // Day n sits at index n-1 and counts as claimed when currentDay > n. For example, with
            // currentDay 3, days 1 and 2 are claimed and index 2 is today. rewards needs at least
            // as many entries as there are containers.
            containersDailyReward[i].Set(DailyRewardManager.Instance.currentDay > i + 1, i + 1, DailyRewardManager.rewards[i]);
        }

        if (DailyRewardManager.Instance.CanGetReward())
        {
            buttonClaim.SetActive(true);
            textTimeRemaining.enabled = false;
            textTimeRemainingTitle.enabled = false;
            // currentDay starts at 1, so currentDay - 1 is today's container; it must be between 1
            // and the container count.
            containersDailyReward[DailyRewardManager.Instance.currentDay - 1].AnimateCurrentDay();
        }
        else
        {
            buttonClaim.SetActive(false);
            textTimeRemaining.enabled = true;
            textTimeRemainingTitle.enabled = true;
            // The countdown started here is stopped in EndHide when the panel closes.
            DailyRewardManager.Instance.StartCountdown();
            containersDailyReward[DailyRewardManager.Instance.currentDay - 1].SetCurrentDay();
        }
    }

    public void ButtonClaim()
    {
        if (DailyRewardManager.Instance.CanGetReward() || canClaimTest)
        {
            MasterAudio.PlaySoundAndForget("ui_dailyreward_get");

            // The claim animation uses today's index before AdvanceDay changes currentDay;
            // swapping the order would animate the next day instead.
            containersDailyReward[DailyRewardManager.Instance.currentDay - 1].AnimateClaim();

            DailyRewardManager.Instance.ReceiveCurrentReward();
            DailyRewardManager.Instance.AdvanceDay();
            ScreenManager.Instance.screenIngame.ShowDailyRewardButton(false);
        }

        // This runs whether or not anything was claimed: the button always disappears, and the
        // message fades in over 0.6s after a 1s delay.
        buttonClaim.SetActive(false);
        textMessageAfterClaim.gameObject.SetActive(true);
        ((Graphic)textMessageAfterClaim).DOFade(1f, 0.6f).SetDelay(1f);
    }

    public void ButtonClose()
    {
        if (!ScreenManager.Instance.Animating)
        {
            ScreenManager.Instance.Hide(this);
        }
    }

    public void UpdateTimeToNextReward(int seconds)
    {
        string timeStr = string.Empty;
        // For example, 3725 seconds becomes "01h 02m 05s".
        if (seconds > 0)
        {
            TimeSpan t = TimeSpan.FromSeconds(seconds);
            timeStr = string.Format("{0:D2}h {1:D2}m {2:D2}s", t.Hours, t.Minutes, t.Seconds);
        }
        else
        {
            // At zero or less, both countdown texts are hidden and the text is set to an empty
            // string.
            textTimeRemaining.enabled = false;
            textTimeRemainingTitle.enabled = false;
        }
        textTimeRemaining.text = timeStr;
    }
}

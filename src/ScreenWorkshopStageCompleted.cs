/*
 * Shows the screen that follows a finished workshop stage. If the player has not voted yet, a vote
 * panel slides in. Otherwise, or once they vote or skip, a stats panel pops in with vote counts,
 * plays, completion rate and likes. SetScreen has to run before Show, because AnimateOpen reads
 * the loaded stage's reward. Opening and hiding fade a black mask and keep ScreenManager's
 * Animating flag set until the fade ends, so Back is ignored meanwhile. SetScreen also finds the
 * next playable stage in the manager's list and fills the next-stage card.
 */
using DarkTonic.MasterAudio;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ScreenWorkshopStageCompleted : MonoBehaviour, IScreen
{
    public Transform content;
    public RectTransform contentVote;
    public Transform contentCompleted;
    public Image imageBlackMask;

    public ContainerLabelVote[] containersLabelVote;

    public GameObject containerVote;
    public GameObject containerResults;
    public GameObject buttonLike;
    public GameObject liked;

    public TextMeshProUGUI textStageId;
    public TextMeshProUGUI textStageIdBack;

    public TextMeshProUGUI textUsername;

    public TextMeshProUGUI textChallengingVotes;
    public TextMeshProUGUI textBoringVotes;
    public TextMeshProUGUI textChaoticVotes;
    public TextMeshProUGUI textFunVotes;

    public TextMeshProUGUI textQtyPlays;
    public TextMeshProUGUI textQtyCompleted;
    public TextMeshProUGUI textCompletionRate;
    public TextMeshProUGUI textLikes;

    public ContainerWorkshopNextStageInfo containerNextStage;

    private WorkshopStageData currentLoadedStageData;

    private void Awake()
    {
        // The vote panel starts at y 380, the same spot HideContentVote sends it back to. The
        // completed panel starts at scale 0 so ShowContentCompleted can grow it. Both stay active
        // so their tweens are visible.
        contentVote.SetAnchoredPositionY(380);
        contentCompleted.SetScale(0);

        contentVote.gameObject.SetActive(true);
        contentCompleted.gameObject.SetActive(true);
    }

    public void Show(float delay = 0)
    {
        gameObject.SetActive(true);
        AnimateOpen();
        MasterAudio.FadePlaylistToVolume(0.3f, 1f);
    }

    public void Hide()
    {
        // If Hide runs before SetScreen has loaded a stage, nothing is submitted.
        if (currentLoadedStageData != null)
        {
            SaveManager.Instance.SubmitStageInteractionToServer(currentLoadedStageData.stageID);
        }
        AnimateHide();
    }

    public void Confirm()
    {
    }

    public void Back()
    {
        // This blocks a second close while an open or hide fade is still running.
        if (!ScreenManager.Instance.Animating)
        {
            ButtonBack();
        }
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

    #region Animations

    void AnimateOpen()
    {
        imageBlackMask.SetAlpha(0f);
        content.gameObject.SetActive(true);

        ScreenManager.Instance.Animating = true;
        // Animating stays true for the 0.2 s fade, and EndShow clears it.
        imageBlackMask.DOFade(1f, 0.2f).OnComplete(EndShow);

        ScreenManager.Instance.screenInfoAboveUI.HideWorkshopTickets();

        // This line throws unless SetScreen ran first. The coin animation plays only for a
        // positive reward.
        if (currentLoadedStageData.StageReward > 0)
        {
            ScreenManager.Instance.screenInfoAboveUI.AnimateEarnCoins(currentLoadedStageData.StageReward, 0.3f);
        }
    }

    void AnimateHide()
    {
        content.gameObject.SetActive(false);

        ScreenManager.Instance.Animating = true;
        // The GameObject is turned off in EndHide, only after the fade ends.
        imageBlackMask.DOFade(0f, 0.2f).OnComplete(EndHide);

        HideContentCompleted();
    }

    #endregion

    public void ButtonBack()
    {
        ButtonClose();
    }

    public void ButtonClose()
    {
        // The playing stage is removed before the workshop screen is shown over this one. The
        // music then fades to 0 over 1 s.
        WorkshopManager.Instance.DestroyPlayingStage();

        ScreenManager.Instance.Hide(this);
        ScreenManager.Instance.ShowUpon(ScreenManager.Instance.screenWorkshop, 0, true);

        MasterAudio.FadePlaylistToVolume(0, 1);
    }

    public void ButtonRestart()
    {
        bool isAvailable = false;
        // Search don't need tickets
        if (WorkshopManager.Instance.loadedStageData.stageType == WorkshopStageData.StageType.Custom || WorkshopManager.Instance.loadedStageData.stageType == WorkshopStageData.StageType.Search)
        {
            isAvailable = true;
        }
        else
        {
            // For every other stage type a ticket must be spent. If TrySpendTicket returns false,
            // the screen stays open and no restart happens.
            isAvailable = WorkshopTicketSystem.Instance.TrySpendTicket();
        }

        if (isAvailable)
        {
            ScreenManager.Instance.Hide(this);
            WorkshopManager.Instance.RestartCurrentStage();

            MasterAudio.FadePlaylistToVolume(1, 0.3f);
        }
    }

    public void ButtonLike()
    {
        SaveManager.Instance.LogLikedStage(currentLoadedStageData);

        buttonLike.SetActive(false);
        liked.SetActive(true);

        // The count is read after LogLikedStage, so it shows whatever that call left in qtyLikes.
        textLikes.text = currentLoadedStageData.qtyLikes.ToString();
    }

    public void ButtonVote(int voteID)
    {
        // The vote is applied to the stage data first, so OnCompleteVote displays counts that
        // include it.
        currentLoadedStageData.AddLabelVote(voteID);
        SaveManager.Instance.LogVotedStage(currentLoadedStageData, voteID);

        OnCompleteVote(currentLoadedStageData);
    }

    public void SetScreen(WorkshopStageData stageData)
    {
        currentLoadedStageData = stageData;
        // An earlier vote skips the panel and goes straight to the stats.
        if (!stageData.alreadyVoted)
        {
            ShowContentVote();
        }
        else
        {
            OnCompleteVote(currentLoadedStageData);
        }

        buttonLike.SetActive(!stageData.alreadyLiked);
        liked.SetActive(stageData.alreadyLiked);

        // The search runs only when at least one stage comes after the current index. For example,
        // with a count of 5 and index 2, the loop tests stages 3 and 4.
        if (WorkshopManager.Instance.currentStageList != null && WorkshopManager.Instance.currenLoadedStageIndex < WorkshopManager.Instance.currentStageList.Count - 1)
        {
            WorkshopStageData nextStage = null;
            int index = WorkshopManager.Instance.currenLoadedStageIndex;

            for (int i = WorkshopManager.Instance.currenLoadedStageIndex; i < WorkshopManager.Instance.currentStageList.Count - 1; i++)
            {
                // The first later stage whose content level is within the player's level and
                // available in this version is chosen.
                if (WorkshopManager.Instance.currentStageList[i + 1].contentLevel <= WorkshopManager.Instance.CurrentWorkshopContentLevel()
                    && WorkshopManager.Instance.IsContentAvailableInThisVersion(WorkshopManager.Instance.currentStageList[i + 1].contentLevel)) 
                {
                    nextStage = WorkshopManager.Instance.currentStageList[i + 1];
                    index = i + 1;
                    break;
                }
            }

            if (nextStage != null)
            {
                // The manager's index is set to the slot just before the chosen stage. For
                // example, with current 2, stage 3 skipped and stage 4 chosen, it becomes 3.
                WorkshopManager.Instance.currenLoadedStageIndex = index - 1;
                containerNextStage.Set(nextStage, index);

                // Generate the thumbnail texture
                if (nextStage.thumbnail != null)
                {
                    containerNextStage.imageThumbnail.texture = nextStage.thumbnail;
                }
                else
                {
                    // A new CoroutineQueue replaces the manager's queue before the thumbnail
                    // request is queued and the loop started.
                    WorkshopManager.Instance.queueGenerateThumbnails = new CoroutineQueue(WorkshopManager.Instance);
                    WorkshopManager.Instance.RequestStageThumbnail(containerNextStage.imageThumbnail, nextStage, false);
                    WorkshopManager.Instance.queueGenerateThumbnails.StartLoop();
                }

                containerNextStage.gameObject.SetActive(true);
            }
            else
            {
                containerNextStage.gameObject.SetActive(false);
            }
        }
        else
        {
            containerNextStage.gameObject.SetActive(false);
        }
    }

    public void ShowContentVote()
    {
        // The panel drops to -100 over 0.4 s. Near the end, at 0.39 s, it squashes to 1.2 by 0.8,
        // then springs back to 1 with OutBack.
        contentVote.DOAnchorPosY(-100, 0.4f, false).SetEase(Ease.Linear);
        contentVote.DOScale(new Vector2(1.2f, 0.8f), 0.13f).SetDelay(0.39f).OnComplete(() =>
        {
            contentVote.DOScale(new Vector2(1, 1f), 0.15f).SetEase(Ease.OutBack);
        });
    }

    public void HideContentVote()
    {
        contentVote.DOAnchorPosY(380, 0.22f).SetEase(Ease.InOutQuad);
    }

    public void ShowContentCompleted()
    {
        contentCompleted.DOScale(1f, 0.3f).SetEase(Ease.OutBack).SetDelay(0.1f);
    }

    public void HideContentCompleted()
    {
        contentCompleted.DOScale(0, 0.15f);
    }

    public void OnCompleteVote(WorkshopStageData stageData)
    {
        textStageId.text = stageData.StageIDBase36;
        textStageIdBack.text = textStageId.text;

        textUsername.text = stageData.username;

        // labelsVotes needs at least four entries. Slots 0 to 3 fill the challenging, boring,
        // chaotic and fun texts.
        textChallengingVotes.text = stageData.labelsVotes[0].qtyVotes.ToString();
        textBoringVotes.text = stageData.labelsVotes[1].qtyVotes.ToString();
        textChaoticVotes.text = stageData.labelsVotes[2].qtyVotes.ToString();
        textFunVotes.text = stageData.labelsVotes[3].qtyVotes.ToString();

        textQtyPlays.text = stageData.qtyPlays.ToString();
        // The float cast avoids integer division. For example, 3 completed out of 12 plays gives
        // 25%. The value is not rounded, so 1 of 3 shows many decimals.
        textCompletionRate.text = $"{(float)stageData.qtyCompleted / stageData.qtyPlays * 100f}%";
        textQtyCompleted.text = stageData.qtyCompleted.ToString();
        textLikes.text = stageData.qtyLikes.ToString();

        // On the already-voted path the vote panel never left y 380, so this tween keeps it there.
        HideContentVote();
        ShowContentCompleted();
        ScreenManager.Instance.screenInfoAboveUI.ShowWorkshopTickets(true, false, 1f);

        // An interstitial is requested every time the stats appear, whether the player voted,
        // skipped or had voted before.
        AdsManager.Instance.ShowInterstitial();
    }

    public void ButtonSkipVote()
    {
        OnCompleteVote(currentLoadedStageData);
    }

    public void ButtonShareStage()
    {
        // The share uses the manager's loadedStageData, not the stage set by SetScreen.
        Sharer.Instance.ShareMyStage(WorkshopManager.Instance.loadedStageData);
    }
}

/*
 * Runs the dialog that opens after a time-attack run. It either shows the player's result and
 * rewards or, when HaveReward is false, opens the ranking screen on top after 0.4 s. Show stops
 * player movement, hides the in-game HUD and scales in one of two panels. The shared
 * ScreenManager.Animating flag is set while tweens run, and the back, play and continue buttons do
 * nothing until EndShow, EndHide or DelayShowRanking clears it. ButtonGetReward only asks for a
 * server call named GetTimeAttackReward. OnCompleteGetReward animates the earned currencies, moves
 * on to the decoration claim and swaps the claim button for a continue button.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using TMPro;

public class ScreenEnterTimeAttack : MonoBehaviour, IScreen
{
    public Transform mainContentTransform;
    public Transform rewardContentTransform;
    public Image imageBackgroundMask;
    public GameObject buttonGetReward;
    public GameObject buttonContinueAfterGetReward;
    public GameObject contentCoinReward;
    public GameObject contentGemReward;
    public GameObject contentTrophyReward;
    public TextMeshProUGUI textPosition;
    public TextMeshProUGUI textName;
    public TextMeshProUGUI textTime;
    public TextMeshProUGUI textCoinReward;
    public TextMeshProUGUI textGemReward;
    public Image imageTrophyReward;
    public CanvasGroup canvasMainContent;
   
    /// <summary>
    /// Both panels start at zero scale and only then are activated, so the first AnimateOpen grows
    /// either panel from nothing rather than flashing it at full size.
    /// </summary>
    void Start()
    {
        mainContentTransform.SetScale(0);
        rewardContentTransform.SetScale(0);
        mainContentTransform.gameObject.SetActive(true);
        rewardContentTransform.gameObject.SetActive(true);
    }

    /// <summary>
    /// SetUpdate(true) runs these fades on unscaled time, so they still play while Time.timeScale
    /// is zero. Raycasts come back only after the fade-in completes but are blocked at once on
    /// fade-out, so a half-faded panel takes no clicks.
    /// </summary>
    public void SetVisible(bool visible)
    {
        if (visible)
            canvasMainContent.DOFade(1f, 0.2f).SetUpdate(true).OnComplete(() => canvasMainContent.blocksRaycasts = true);
        else
        {
            canvasMainContent.blocksRaycasts = false;
            canvasMainContent.DOFade(0f, 0.1f).SetUpdate(true);
        }
    }

    /// <summary>
    /// AnimateOpen reads the same HaveReward flag to pick which panel to scale in, so the panel
    /// shown and the branch below always agree.
    /// </summary>
    public void Show(float delay = 0f)
    {
        InputManager.Instance.StopPlayerMovement();
        AnimateOpen();
        gameObject.SetActive(true);
        ScreenManager.Instance.screenIngame.SetVisible(false);

        if (TimeAttackManager.Instance.HaveReward)
            SetRewards();
        else
        {
            // Invoke finds the method by its name string, so renaming DelayShowRanking breaks this
            // call without a compile error.
            Invoke("DelayShowRanking", 0.4f);
            ScreenManager.Instance.Animating = true;
        }

        AdsManager.Instance.ShowInterstitial();
    }

    /// <summary>
    /// The CreateRanking coroutine is started on the ranking screen itself, so it keeps running
    /// after this screen is deactivated and stops only with that screen.
    /// </summary>
    void DelayShowRanking()
    {
        ScreenManager.Instance.Animating = false;
        ScreenManager.Instance.ShowUpon(ScreenManager.Instance.screenRankingTimeAttack, 0f, false);
        ScreenManager.Instance.screenRankingTimeAttack.StartCoroutine(ScreenManager.Instance.screenRankingTimeAttack.CreateRanking());
    }

    /// <summary>
    /// Input detection comes back at once, but the HUD only reappears in EndHide after the shrink
    /// tweens finish.
    /// </summary>
    public void Hide()
    {
        InputManager.Instance.detectionEnabled = true;
        AnimateHide();
    }

    public void Confirm()
    {
        ButtonPlayTimeAttack();
    }

    public void Back()
    {
        if (!ScreenManager.Instance.Animating)
            ButtonBack();
    }

    void EndShow()
    {
        ScreenManager.Instance.Animating = false;
    }

    /// <summary>
    /// Both scale tweens in AnimateHide use this as their completion callback, so it runs twice per
    /// hide and leaves the same end state each time.
    /// </summary>
    void EndHide()
    {
        ScreenManager.Instance.Animating = false;
        gameObject.SetActive(false);
        ScreenManager.Instance.screenIngame.SetVisible(true);
    }

    /// <summary>
    /// Only one panel grows here. The other keeps the zero scale it got in Start or in the last
    /// hide. Ease.OutBack overshoots full size slightly before settling.
    /// </summary>
    void AnimateOpen()
    {
        ScreenManager.Instance.Animating = true;
        imageBackgroundMask.DOFade(1f, 0.2f);

        if (TimeAttackManager.Instance.HaveReward)
        {
            // Every opening with a reward starts on the claim button, which undoes the swap that
            // OnCompleteGetReward makes.
            buttonGetReward.SetActive(true);
            buttonContinueAfterGetReward.SetActive(false);

            rewardContentTransform.DOScale(Vector3.one, 0.2f).SetEase(Ease.OutBack).OnComplete(EndShow);
        }
        else
            mainContentTransform.DOScale(Vector3.one, 0.2f).SetEase(Ease.OutBack).OnComplete(EndShow);
    }

    /// <summary>
    /// Both panels shrink because either one may be showing, and after ButtonContinueAfterGetReward
    /// it is the main one.
    /// </summary>
    void AnimateHide()
    {
        ScreenManager.Instance.Animating = true;
        imageBackgroundMask.DOFade(0f, 0.2f);
        mainContentTransform.DOScale(Vector3.zero, 0.25f).SetEase(Ease.InBack).OnComplete(EndHide);
        rewardContentTransform.DOScale(Vector3.zero, 0.25f).SetEase(Ease.InBack).OnComplete(EndHide);
    }

    /// <summary>
    /// The ranking screen is hidden too, because Show or the continue button may have layered it
    /// over this one.
    /// </summary>
    public void ButtonBack()
    {
        if (!ScreenManager.Instance.Animating)
        {
            ScreenManager.Instance.Hide(ScreenManager.Instance.screenRankingTimeAttack);
            ScreenManager.Instance.Hide(this);
        }
    }

    /// <summary>
    /// When nothing is animating there are three outcomes: time left and a username set starts the
    /// run; time left with no username opens username creation on top; no time left shows a
    /// TimeAttackEnded popup that is given the TimeAttackManager object and the name
    /// OnTimeAttackEventEnd.
    /// </summary>
    public void ButtonPlayTimeAttack()
    {
        if (!ScreenManager.Instance.Animating)
        {
            if (TimeAttackManager.Instance.remainingSecondsToNextTimeAttack > 0)
            {
                if (AccountManager.Instance.UsernameAlreadySet)
                    PlayTimeAttack();
                else
                    ScreenManager.Instance.ShowUpon(ScreenManager.Instance.screenCreateUsername, 0f, true);
            }
            else
                ScreenPopup.Instance.ShowPopupOk(TimeAttackManager.Instance.gameObject, "Message", "TimeAttackEnded", "OnTimeAttackEventEnd");
        }
    }

    /// <summary>
    /// The move coroutine is started on LocationManager because EndHide deactivates this object,
    /// and that would stop any coroutine started here.
    /// </summary>
    public void PlayTimeAttack()
    {
        ScreenManager.Instance.Hide(this);
        ScreenManager.Instance.Hide(ScreenManager.Instance.screenRankingTimeAttack);
        LocationManager.Instance.StartCoroutine(LocationManager.Instance.MoveToTimeAttack());
        InputManager.Instance.detectionEnabled = true;
    }

    public void ButtonGetReward()
    {
        InternetChecker.Instance.CheckInternetAndExecuteOnServer("GetTimeAttackReward", true);
    }

    /// <summary>
    /// A reward row is shown only for a quantity above zero, and the trophy row only for a
    /// decoration id above zero. For example, 50 coins, 0 gems and id 0 shows only the coin row,
    /// with the text 50.
    /// </summary>
    void SetRewards()
    {
        TimeAttackManager.TimeAttackResult timeAttackResult = TimeAttackManager.Instance.timeAttackResult;

        textPosition.text = timeAttackResult.position.ToString();
        textName.text = AccountManager.Instance.Username;
        textTime.text = TimeAttackManager.Instance.FormatTime(timeAttackResult.time);

        if (timeAttackResult.reward.qtyCoins > 0)
        {
            contentCoinReward.SetActive(true);
            textCoinReward.text = timeAttackResult.reward.qtyCoins.ToString();
        }
        else
            contentCoinReward.SetActive(false);

        if (timeAttackResult.reward.qtyGems > 0)
        {
            contentGemReward.SetActive(true);
            textGemReward.text = timeAttackResult.reward.qtyGems.ToString();
        }
        else
            contentGemReward.SetActive(false);

        if (timeAttackResult.reward.decoration.id > 0)
        {
            contentTrophyReward.SetActive(true);
            imageTrophyReward.sprite = timeAttackResult.reward.decoration.iconSprite;

            // With no custom colour, the material is set to null so the image falls back to the
            // default UI material.
            if (timeAttackResult.reward.decoration.customColor)
                ColorSwapTool.Instance.ChangeToTargetColors(imageTrophyReward, timeAttackResult.reward.decoration.listColorSwap);
            else
                imageTrophyReward.material = null;
        }
        else
            contentTrophyReward.SetActive(false);
    }

    /// <summary>
    /// The popup is chosen by which currencies are positive. For example, 0 coins and 30 gems takes
    /// the GemsAdded branch with the single argument 30. Each popup is given this object and the
    /// name TryClaimDecorationReward, and that method is called directly when neither currency is
    /// positive.
    /// </summary>
    public void OnCompleteGetReward()
    {
        TimeAttackManager.TimeAttackResult timeAttackResult = TimeAttackManager.Instance.timeAttackResult;

        if (timeAttackResult.reward.qtyCoins > 0 && timeAttackResult.reward.qtyGems > 0)
        {
            ScreenManager.Instance.screenInfoAboveUI.AnimateEarnCoins(timeAttackResult.reward.qtyCoins, 1f);
            ScreenManager.Instance.screenInfoAboveUI.AnimateEarnGems(timeAttackResult.reward.qtyGems, 1f);
            ScreenPopup.Instance.ShowPopupOk(gameObject, "Message", "CoinsAndGemsAdded", "TryClaimDecorationReward", new string[] { timeAttackResult.reward.qtyCoins.ToString(), timeAttackResult.reward.qtyGems.ToString() });
        }
        else if (timeAttackResult.reward.qtyCoins > 0)
        {
            ScreenManager.Instance.screenInfoAboveUI.AnimateEarnCoins(timeAttackResult.reward.qtyCoins, 1f);
            ScreenPopup.Instance.ShowPopupOk(gameObject, "Message", "CoinsAdded", "TryClaimDecorationReward", new string[] { timeAttackResult.reward.qtyCoins.ToString() });
        }
        else if (timeAttackResult.reward.qtyGems > 0)
        {
            ScreenManager.Instance.screenInfoAboveUI.AnimateEarnGems(timeAttackResult.reward.qtyGems, 1f);
            ScreenPopup.Instance.ShowPopupOk(gameObject, "Message", "GemsAdded", "TryClaimDecorationReward", new string[] { timeAttackResult.reward.qtyGems.ToString() });
        }
        else
            TryClaimDecorationReward();

        // These steps run whichever branch was taken above, so the claim flag and the button swap
        // do not depend on the popup.
        TimeAttackManager.Instance.timeAttackResult.canClaimReward = false;
        buttonGetReward.SetActive(false);
        buttonContinueAfterGetReward.SetActive(true);
    }

    void TryClaimDecorationReward()
    {
        // An id of zero or less means no decoration. Otherwise one copy is added and the inventory
        // is saved before the earned-item screen is opened and filled.
        if (TimeAttackManager.Instance.timeAttackResult.reward.decoration.id > 0)
        {
            HouseEditorManager.Instance.AddDecorationToInventory(TimeAttackManager.Instance.timeAttackResult.reward.decoration, 1);
            HouseEditorManager.Instance.SaveInventory();

            ScreenManager.Instance.ShowUpon(ScreenManager.Instance.screenItemEarned, 0f, true);
            ScreenManager.Instance.screenItemEarned.Set(TimeAttackManager.Instance.timeAttackResult.reward.decoration);
        }
    }

    /// <summary>
    /// The panels swap in place: the reward panel shrinks while the main panel grows. No tween
    /// callback clears Animating here; DelayShowRanking does that 0.2 s later when it opens the
    /// ranking.
    /// </summary>
    public void ButtonContinueAfterGetReward()
    {
        if (!ScreenManager.Instance.Animating)
        {
            rewardContentTransform.DOScale(Vector3.zero, 0.25f).SetEase(Ease.InBack);
            mainContentTransform.DOScale(Vector3.one, 0.2f).SetEase(Ease.OutBack);
            ScreenManager.Instance.Animating = true;
            Invoke("DelayShowRanking", 0.2f);
        }
    }
}

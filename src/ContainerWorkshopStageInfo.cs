/*
 * Shows one workshop stage card with ID, author, badge, vote counts, play and clear statistics,
 * and a thumbnail requested only when its content level is available in this version. While
 * enabled, the card swaps its clears and clear-rate groups every five seconds through a
 * self-rescheduling Invoke, and Set resets it to clears. The play button checks world unlock, then
 * content level, showing a popup tied to OpenUnlockWorkshopScreen when either fails; stage types
 * that are not free must spend a ticket before the location manager moves to the stage.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using TMPro;

public class ContainerWorkshopStageInfo : MonoBehaviour
{
    [HideInInspector]
    public WorkshopStageData workshopStageData;
    public TextMeshProUGUI textStageId;
    public TextMeshProUGUI textStageIdBack;
    public TextMeshProUGUI textUsername;

    public Image imageBadge;
    public Sprite[] spritesBadges;

    public RawImage imageThumbnail;
    public TextMeshProUGUI textChallengingVotes;
    public TextMeshProUGUI textBoringVotes;
    public TextMeshProUGUI textChaoticVotes;
    public TextMeshProUGUI textFunVotes;
    public TextMeshProUGUI textQtyPlays;
    public TextMeshProUGUI textQtyCompleted;
    public TextMeshProUGUI textCompletionRate;
    public TextMeshProUGUI textQtyLikes;
    public CanvasGroup clearRateObjects;
    public CanvasGroup clearsObjects;
    
    public GameObject stageCompleted;

    public GameObject contentUnavailableContent;
    private bool unavailable = false;
    int index;

    public void Set(WorkshopStageData workshopStageData, int index)
    {

        this.workshopStageData = workshopStageData;
        this.index = index;

        textStageId.text = workshopStageData.StageIDBase36;
        textStageIdBack.text = textStageId.text;

        clearsObjects.alpha = 1f;
        clearRateObjects.alpha = 0f;

        textUsername.text = workshopStageData.username;

        // contentLevel indexes the badge sprites; a level past the array end leaves the badge
        // empty.
        if (workshopStageData.contentLevel < spritesBadges.Length)
        {
            imageBadge.sprite = spritesBadges[workshopStageData.contentLevel];
        }
        else
        {
            imageBadge.sprite = null;
        }
        transform.SetScale(1f);
        // Both groups stay active; only their alpha decides which one shows.
        clearsObjects.gameObject.SetActive(true);
        clearRateObjects.gameObject.SetActive(true);
        RefreshInfo();

        if (WorkshopManager.Instance.IsContentAvailableInThisVersion(workshopStageData.contentLevel))
        {
            WorkshopManager.Instance.RequestStageThumbnail(imageThumbnail, workshopStageData, false);
            contentUnavailableContent.SetActive(false);
            unavailable = false;
        }
        else
        {
            unavailable = true;
            contentUnavailableContent.SetActive(true);
        }
    }

	void OnEnable()
	{
        // Cancelling first keeps re-enabling from starting a second alternation chain.
        CancelInvoke("AlternateClearRateAndClears");
        Invoke("AlternateClearRateAndClears", 5f);
	}

    void AlternateClearRateAndClears()
    {
        // When the card is no longer active the chain stops rescheduling; OnEnable starts it
        // again.
        if (gameObject.activeInHierarchy)
        {
            // Each call flips both groups between alpha 0 and 1 in 0.15 s; since Set starts them
            // at opposite values, one is visible at a time.
            clearRateObjects.DOFade(clearRateObjects.alpha == 1f ? 0 : 1, 0.15f);
            clearsObjects.DOFade(clearsObjects.alpha == 1f ? 0 : 1, 0.15f);
            Invoke("AlternateClearRateAndClears", 5f);
        }
    }

    public void RefreshInfo()
    {
        // Vote slots are read by fixed position (0 challenging, 1 boring, 2 chaotic, 3 fun), so
        // labelsVotes needs at least four entries.
        textChallengingVotes.text = workshopStageData.labelsVotes[0].qtyVotes.ToString();
        textBoringVotes.text = workshopStageData.labelsVotes[1].qtyVotes.ToString();
        textChaoticVotes.text = workshopStageData.labelsVotes[2].qtyVotes.ToString();
        textFunVotes.text = workshopStageData.labelsVotes[3].qtyVotes.ToString();
        textQtyPlays.text = workshopStageData.qtyPlays.ToString();
        // Zero plays shows 0.0% instead of dividing by zero; e.g. 3 clears of 8 plays shows 37.5%.
        textCompletionRate.text = string.Format("{0:F1}%", (workshopStageData.qtyPlays == 0) ? 0f : ((float)workshopStageData.qtyCompleted / workshopStageData.qtyPlays) * 100f);
        textQtyCompleted.text = workshopStageData.qtyCompleted.ToString();
        textQtyLikes.text = workshopStageData.qtyLikes.ToString();
        stageCompleted.SetActive(workshopStageData.alreadyCompleted);
    }

    public void ButtonPlayStage()
    {

        if (!WorkshopManager.Instance.IsWorkshopWorldUnlocked(workshopStageData.world))
        {
            // The theme index is the world value minus one and the name key subtracts two; e.g. a
            // world value of 3 reads themes[2] and "WorldName1".
            WorkshopTheme w = WorkshopManager.Instance.themes[(int)workshopStageData.world - 1];
            print("WORLD BLOCKED");
            ScreenPopup.Instance.ShowPopupYesNo(gameObject, "Message", "NeedWorkshopBadge", "OpenUnlockWorkshopScreen", new string[] { Localization.Get("WorldName" + ((int)w.world - 2)), w.minimumStageToUnlock.ToString(), Localization.Get("WorldName" + ((int)w.world - 2)) });
            return;
        }
            

        if (workshopStageData.contentLevel > WorkshopManager.Instance.CurrentWorkshopContentLevel())
        {
            // Here the theme index is contentLevel plus one and the name key uses contentLevel
            // directly; e.g. level 1 reads themes[2] and "WorldName1".
            WorkshopTheme w = WorkshopManager.Instance.themes[workshopStageData.contentLevel + 1];
            print("CONTENT BLOCKED");
            ScreenPopup.Instance.ShowPopupYesNo(gameObject, "Message", "NeedWorkshopBadge", "OpenUnlockWorkshopScreen", new string[] { Localization.Get("WorldName" + workshopStageData.contentLevel), w.minimumStageToUnlock.ToString(), Localization.Get("WorldName" + workshopStageData.contentLevel)});
            return;
        }

        bool canPlay = false;

        // Stage type 0 and Search play for free; every other type plays only if a ticket can be
        // spent.
        if (workshopStageData.stageType == 0 || workshopStageData.stageType == WorkshopStageData.StageType.Search)
        {
            canPlay = true;
        }
        else
        {
            canPlay = WorkshopTicketSystem.Instance.TrySpendTicket();
        }

        if (canPlay)
        {
            LocationManager.Instance.StartCoroutine(LocationManager.Instance.MoveToWorkshopStage(workshopStageData, index));
        }
    }

    /// <summary>
    /// Referred to by name in the popups from ButtonPlayStage.
    /// </summary>
    void OpenUnlockWorkshopScreen()
    {
        ScreenManager.Instance.ShowUpon(ScreenManager.Instance.screenUnlockWorkshop);
    }

    public void ButtonShare()
    {

        // The player's own local stages use a separate share path from community stages.
        if (workshopStageData.stageType == WorkshopStageData.StageType.LocalCreation)
        {
            Sharer.Instance.ShareMyStage(workshopStageData);
        }
        else
        {
            Sharer.Instance.ShareCommunityStage(workshopStageData);
        }
    }
}

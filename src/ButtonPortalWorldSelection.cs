/*
 * Sets up one stage button on the world selection screen. Set decides from saved progress whether
 * the stage can be played, colours the number or boss icon to match, and in normal mode may move
 * the screen's shared badge image onto itself. ButtonPortal then spends the stored world and stage
 * ids: it hides the selection screen, writes them into LocationManager and starts the move to the
 * checkpoint. If no energy is left, it opens the buy-energy screen instead.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using DG.Tweening;

public class ButtonPortalWorldSelection : MonoBehaviour
{
    public Button button;
    public TextMeshProUGUI textStage;
    public int stageToLoad;
    public Image imageIcoBoss;

    /// <summary>
    /// Kept from Set so that ButtonPortal knows which stage to start.
    /// </summary>
    private int worldId;
    private int stageId;

    /// <summary>
    /// This flag picks the save data that decides unlocking: currentHardStageIds per world, or the
    /// normal world and stage progress.
    /// </summary>
    public bool hardStage;

    public void Set(int stageId, int worldId, bool isBoss)
    {
        bool enabled = false;

        this.worldId = worldId;
        this.stageId = stageId;

        stageToLoad = stageId;

        textStage.enabled = !isBoss;
        imageIcoBoss.enabled = isBoss;

        if(hardStage)
        {
            // A saved hard stage id of -1 unlocks every stage of that world. Otherwise stages up
            // to that id are open; with a saved id of 3, stages 0 to 3 are enabled and stage 4 is
            // not.
            enabled = (SaveManager.Instance.currentHardStageIds[worldId] == -1 || 
                      (SaveManager.Instance.currentHardStageIds[worldId] != -1 && stageId <= SaveManager.Instance.currentHardStageIds[worldId]));

            textStage.text = (stageId + 1).ToString();

            if (isBoss)
            {
                imageIcoBoss.color = enabled ? new Color(111/255f, 52/255f, 77/255f) : new Color(133/255f, 116/255f, 104/255f);
            }
            else
            {
                textStage.color = enabled ? new Color(111/255f, 52/255f, 77/255f) : new Color(133/255f, 116/255f, 104/255f);
            }
        }
        else
        {
            // Earlier worlds are fully open, and the current world is open up to the saved stage.
            // For example, with current world 1 and stage 4, world 0 stage 9 and world 1 stage 4
            // are enabled, and world 1 stage 5 is not.
            enabled = worldId < SaveManager.Instance.currentWorldId ||
                        (worldId == SaveManager.Instance.currentWorldId && stageId <= SaveManager.Instance.currentStageId);

            // World 0 shows its labels shifted down by two, so stageId 5 there reads "3", while
            // other worlds show stageId + 1.
            textStage.text = worldId > 0 ? (stageId + 1).ToString() : (stageId - 2).ToString();


            // Unlock placeholders
            if(WorkshopManager.Instance.themes.Count > worldId + 1 && WorkshopManager.Instance.themes[worldId + 1].MinimumStageToUnlockFixed == stageId)
            {
                 // Place badge
                Image badgeImage = ScreenManager.Instance.screenWorldSelection.imageBadge;
                // There is only one badge image, reparented into this button's "Content" child. If
                // more than one button matches, the last one set keeps it.
                badgeImage.rectTransform.SetParent(transform.Find("Content"));
                badgeImage.transform.SetScale(1);
                badgeImage.rectTransform.anchoredPosition = new Vector2(17.5f, 19);
                // The sprite lists are indexed by this world's id, while the matching check looks
                // at the next theme, worldId + 1.
                badgeImage.sprite = enabled ? ScreenManager.Instance.screenWorldSelection.spritesBadgeUnlocked[worldId] : ScreenManager.Instance.screenWorldSelection.spritesBadgeLocked[worldId];
                badgeImage.gameObject.SetActive(true);
            }

            if(isBoss)
            {
                imageIcoBoss.color = enabled ? new Color(37/255f, 131/255f, 188/255f) : new Color(79/255f, 71/255f, 67/255f);
            }
            else
            {
               textStage.color = enabled ? new Color(37/255f, 131/255f, 188/255f) : new Color(79/255f, 71/255f, 67/255f);
            }
        }

        // A locked stage stays visible but cannot be pressed.
        button.interactable = enabled;
        gameObject.SetActive(true);
    }
    public void ButtonPortal()
    {
        // Energy must be above zero; zero or a negative value opens the buy-energy screen and
        // changes nothing else.
        if (SaveManager.Instance.Energy > 0)
        {
            ScreenManager.Instance.Hide(ScreenManager.Instance.screenWorldSelection, true);
            GameManager.Instance.player.PlayTeleportAnimation();

            LocationManager.Instance.currentPlayingWorldId = worldId;
            LocationManager.Instance.currentPlayingStageId = stageId;
            // The checkpoint stage is reset to the chosen stage, so the move starts from this
            // stage and not from a checkpoint reached earlier.
            LocationManager.Instance.stageIdWhenReachCheckpoint = stageId;

            // StartCoroutine runs MoveToCheckpoint up to its first yield at once, so any code
            // before that yield still sees the previous playingHardStage value set below.
            LocationManager.Instance.StartCoroutine(LocationManager.Instance.MoveToCheckpoint(true));

            LocationManager.Instance.playingHardStage = hardStage;
        }
        else
        {
            ScreenManager.Instance.ShowUpon(ScreenManager.Instance.screenBuyEnergy, 0.25f);
        }
    }
}

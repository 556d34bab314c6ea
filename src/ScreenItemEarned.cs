/*
 * Shows a reward popup for a newly earned decoration, piece of equipment or world badge. Show
 * stops player movement, activates the object and hides the black mask. One of the public Set
 * overloads then fills in the title, subtitle and icon, and starts a coroutine that waits the
 * delay given to Show before fading in the mask and triggering the animator's "Show" state. Show
 * must therefore run before Set, or the previous delay is used. Confirm, Back and ButtonSkip hide
 * the screen through ScreenManager, which ends in the animator's "Hide" trigger, a mask fade and
 * deactivation.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;
using DarkTonic.MasterAudio;

public class ScreenItemEarned : MonoBehaviour, IScreen {

    public RectTransform contentScreen;
    public Image imageBlackMask;
    public Image imageIcon;
    public TextMeshProUGUI textTitle;
    public TextMeshProUGUI textSubtitle;
    public Animator animatorItemEarned;

    /// <summary>
    /// False from Show until the mask fade started by the Set coroutine completes, so early taps
    /// cannot close the popup before it is visible.
    /// </summary>
    private bool canSkip;
    /// <summary>
    /// Seconds the Set coroutine waits before revealing the popup. Show stores it, and the
    /// coroutine reads it when it starts.
    /// </summary>
    private float delayShow;

    public void Show(float delay = 0f) {
        delayShow = delay;
        canSkip = false;
        InputManager.Instance.StopPlayerMovement();
        gameObject.SetActive(true);
        // The mask stays disabled and transparent until the coroutine enables it and fades it to
        // full alpha.
        imageBlackMask.enabled = false;
        imageBlackMask.SetAlpha(0f);
    }

    public void Hide() {
        // Restores input detection for when the popup closes.
        InputManager.Instance.detectionEnabled = true;
        AnimateHide();
    }

    public void Confirm() {
        ButtonSkip();
    }

    public void Back() {
        ButtonSkip();
    }

    private void EndShow() {
        ScreenManager.Instance.Animating = false;
    }

    private void EndHide() {
        ScreenManager.Instance.Animating = false;
        gameObject.SetActive(false);
    }

    private void AnimateOpen() {
        imageBlackMask.SetAlpha(0f);
        contentScreen.SetScale(0f);
        ScreenManager.Instance.Animating = true;
        contentScreen.DOScale(1f, 0.35f).SetEase(Ease.OutBack).OnComplete(EndShow);
        imageBlackMask.DOFade(1f, 0.2f);
    }

    private void AnimateHide() {
        ScreenManager.Instance.Animating = true;
        animatorItemEarned.SetTrigger("Hide");
        // The mask fades out 0.1 s after the "Hide" trigger. EndHide then clears the Animating
        // flag and deactivates the object.
        imageBlackMask.DOFade(0f, 0.2f).SetDelay(0.1f).OnComplete(EndHide);
    }

    // Set what item earned
    public void Set(DecorationItem decorationItem) {
        // The coroutine runs synchronously up to its wait, so the texts and sprite are already set
        // when this call returns.
        StartCoroutine(Set(Localization.Get("GotNewHouseDecoration"), Localization.Get("AddedToHouse"), decorationItem.iconSprite));
        // Items with a custom colour get their swap list applied to the icon. Otherwise the
        // material is cleared, so the icon does not keep a swap material from an earlier item.
        if (decorationItem.customColor) {
            ColorSwapTool.Instance.ChangeToTargetColors(imageIcon, decorationItem.listColorSwap);
        }

        else {
            imageIcon.material = null;
        }
    }

    // Set what item earned
    public void Set(PlayerEquipment playerEquipment) {
        StartCoroutine(Set(Localization.Get("GotNewItem"), Localization.Get("AddedToBag"), playerEquipment.iconSprite));
        if (playerEquipment.customColor) {
            ColorSwapTool.Instance.ChangeToTargetColors(imageIcon, playerEquipment.listColorSwap);
        }

        else {
            imageIcon.material = null;
        }
    }

    // Set which badge item earned
    public void Set(LocationManager.World badgeWorld) {
        // Both the world name key and the badge lookup use the world's enum value minus 2. For
        // example, a value of 3 gives "WorldName1" and buttonsBadges[1].spritesBadgesUnlocked[1].
        // The subtitle key embeds the enum's name.
        StartCoroutine(Set(
            string.Format(Localization.Get("GotNewBadge"), string.Format(Localization.Get("BadgeName"), Localization.Get("WorldName" + ((int)badgeWorld - 2)))),
            Localization.Get("ContentUnlocked" + badgeWorld + "Badge"),
            ScreenManager.Instance.screenWorkshop.buttonsBadges[(int)badgeWorld - 2].spritesBadgesUnlocked[(int)badgeWorld - 2]));
        imageIcon.material = null;
    }

    private IEnumerator Set(string stringTitle, string stringSubtitle, Sprite sprite) {
        textTitle.text = stringTitle;
        textSubtitle.text = stringSubtitle;
        imageIcon.sprite = sprite;

        yield return new WaitForSeconds(delayShow);

        // The sprite is sized to its native pixels only after the wait, then drawn at double
        // scale.
        imageIcon.SetNativeSize();
        imageIcon.transform.SetScale(2f);
        imageBlackMask.enabled = true;
        // Skipping becomes possible only once this 0.3 s fade finishes.
        imageBlackMask.DOFade(1f, 0.3f).OnComplete(() => {
            canSkip = true;
        });
        animatorItemEarned.SetTrigger("Show");

        MasterAudio.PlaySoundAndForget("ui_earnItem");
    }

    public void ButtonBackToTown() {
        // Inside a stage, the player confirms through a yes/no popup that receives this object and
        // the "ConfirmBackToTown" method name. Elsewhere the move happens at once.
        if (LocationManager.Instance.currentLocation.type == Location.Type.Stage) {
            ScreenPopup.Instance.ShowPopupYesNo(this.gameObject, "Message", "MessageBackToTown", "ConfirmBackToTown");
        }

        else {
            ConfirmBackToTown();
        }
    }

    private void ConfirmBackToTown() {
        LocationManager.Instance.StartCoroutine(LocationManager.Instance.MoveToTown(true, false));
        ScreenManager.Instance.Hide(this);
    }

    public void ButtonSkip() {
        // Both guards must pass: no screen transition may be running, and the reveal fade must be
        // done.
        if (!ScreenManager.Instance.Animating && canSkip) {
            // Either store tutorial moves on to the bag tutorial before the popup closes.
            if (TutorialManager.Instance.activeTutorial == TutorialManager.TutorialName.VisitClothesStore) {
                TutorialManager.Instance.StartBagTutorial();
            }

            else if (TutorialManager.Instance.activeTutorial == TutorialManager.TutorialName.VisitAccessories) {
                TutorialManager.Instance.StartBagTutorial();
            }

            ScreenManager.Instance.Hide(this);
        }
    }

    public void ShowTest() {
        // Random.Range with ints excludes the upper bound, so the chosen list and entry are always
        // valid indices.
        int equipmentListId = Random.Range(0, PlayerEquipmentManager.Instance.equipmentLists.Length);
        Show();
        Set(PlayerEquipmentManager.Instance.equipmentLists[equipmentListId].equipmentList[Random.Range(0, PlayerEquipmentManager.Instance.equipmentLists[equipmentListId].equipmentList.Count)]);
    }
}

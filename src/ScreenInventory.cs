/*
 * Drives the inventory screen, where the player equips shirt, pants, shoes, up to three
 * accessories and a mount on a preview avatar. Show pauses the game and starts AnimateOpen, which
 * calls Initialize to build one tab of item buttons per category from PlayerEquipmentManager's
 * inventory and to pre-select what is already equipped. Button clicks go through
 * TrySelectEquipment, which calls SelectEquipment or DeselectEquipment; these keep the
 * selected-button fields, the slot icons, the preview animators and the equipment manager in step.
 * Closing plays the hide tween, and EndHide destroys the built tabs, restores time and mounts or
 * dismounts the player. Changes are saved only if any were made.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static Define;

public class ScreenInventory : MonoBehaviour, IScreen
{
    /// <summary>
    /// Shown or hidden by ButtonMount, opposite to whether the player is currently mounted.
    /// </summary>
    public GameObject mountEnabled;
    public Transform contentScreen;
    /// <summary>
    /// Faded out and made non-clickable by SetVisible(false) while another screen is shown on top
    /// of this one.
    /// </summary>
    public CanvasGroup canvasGroupContent;
    public Image imageBlackMask;
    /// <summary>
    /// Kept active but scaled to zero in Awake, so it starts out invisible.
    /// </summary>
    public ContainerEquipmentInfo containerEquipmentInfo;


    [Header("Player")]
    public Animator playerHeadAnimator;
    public Animator playerBodyAnimator;
    public Animator shirtAnimator;
    public Animator pantsAnimator;
    public Animator shoesAnimator;
    public Animator mountAnimator;
    public Image imageHead;
    public Image imageBody;
    public Image imageShirt;
    public Image imagePants;
    public Image imageShoes;
    public Image imageMount;


    [Header("Stats")]
    public Image[] hearts;
    public TextMeshProUGUI textLucky;
    public TextMeshProUGUI textEvade;
    public TextMeshProUGUI textCritical;

    [Header("Equipments Slots")]
    public GameObject slotShirt;
    public GameObject slotPants;
    public GameObject slotShoes;
    /// <summary>
    /// Slot objects used as occupancy markers: an active slot holds an accessory. SelectEquipment
    /// picks the first inactive one, and DeselectEquipment deactivates it again.
    /// </summary>
    public GameObject[] slotsAccessories;
    public GameObject slotMount;
    public Image iconSlotShirt;
    public Image iconSlotPants;
    public Image iconSlotShoes;
    public Image[] iconsSlotsAccessories;
    public Image iconSlotMount;

    [Header("Tabs")]

    public Transform tabsParent;
    public RectTransform firstTab;
    /// <summary>
    /// Tab that is raised and coloured as selected; ButtonTab lowers it again when another tab is
    /// picked.
    /// </summary>
    public RectTransform currentTab;

    [Header("Items List")]

    public ScrollRect scrollRectObjects;
    public ScrollRect[] scrollRects;
    /// <summary>
    /// Built content objects, one per category in the order Shirt, Pants, Shoes, Accessory, Mount,
    /// indexed by tab number. Filled by Initialize and emptied by RecycleObjectsList.
    /// </summary>
    public List<GameObject> itemsTabsContent;
    public GameObject tabsContentPrefab;
    public Transform tabsContentParent;
    /// <summary>
    /// Content object of the tab on display, which scrollRectObjects scrolls.
    /// </summary>
    GameObject currentTabContent;
    public ButtonPlayerEquipmentInventory prefabButtonPlayerEquipmentInventory;
    public Transform parentTabs;

    [Header("Colors")]
    public Color colorTabNormal;
    public Color colorTabSelected;

    [Header("Info")]
    public Transform contentInfo;
    public Image imageBlackMaskInfo;

    [Header("Selected Buttons")]
    public ButtonPlayerEquipmentInventory selectedButtonShirt = null;
    public ButtonPlayerEquipmentInventory selectedButtonPants = null;
    public ButtonPlayerEquipmentInventory selectedButtonShoes = null;
    /// <summary>
    /// Buttons of the equipped accessories; each button's slot field tells which accessory slot it
    /// occupies.
    /// </summary>
    public List<ButtonPlayerEquipmentInventory> selectedButtonsAccessories = new List<ButtonPlayerEquipmentInventory>();
    public ButtonPlayerEquipmentInventory selectedButtonMount = null;

    /// <summary>
    /// -1 means no tab is chosen, so the next ButtonTab call always switches, including to tab 0.
    /// </summary>
    int currentTabIndex = -1;
    /// <summary>
    /// Set by every select or deselect; ButtonClose saves locally and on the server only when it is
    /// true.
    /// </summary>
    bool haveMadeChanges = false;
    /// <summary>
    /// Set by ButtonClose when a tutorial step follows, so EndHide leaves the ingame HUD hidden;
    /// EndHide clears it afterwards.
    /// </summary>
    bool dontMakeScreenIngameVisible = false;

    void Awake()
    {
        // Puts the screen in its closed state: the mask is transparent and the content scaled to
        // zero, ready for the open tween.
        currentTab = firstTab;

        imageBlackMask.SetAlpha(0);
        contentScreen.SetScale(0);
        containerEquipmentInfo.transform.localScale = new Vector3(0, 0, 1);
        containerEquipmentInfo.gameObject.SetActive(true);
    }

    #region IScreen

    public void Show(float delay = 0)
    {
        print("Open Invent");
        // Stops game input and freezes Time.timeScale while the screen is open. This is why every
        // tween in this class calls SetUpdate(true), which makes it run on unscaled time.
        InputManager.Instance.detectionEnabled = false;
        Time.timeScale = 0f;

        haveMadeChanges = false;

        // The object must be active before StartCoroutine, because Unity cannot start coroutines
        // on an inactive object.
        gameObject.SetActive(true);

        StartCoroutine(AnimateOpen());
        ScreenManager.Instance.screenIngame.SetVisible(false);

        // AccessorySlots counts unlocked slots beyond the first; see UnlockSlots.
        UnlockSlots(SaveManager.Instance.AccessorySlots);
    }

    public void Hide()
    {
        // Input comes back at once, while time is restored only in EndHide when the close tween
        // ends.
        InputManager.Instance.detectionEnabled = true;
        AnimateHide();
    }

    public void Confirm()
    {
        ButtonClose();
    }

    public void Back()
    {
        ButtonClose();
    }

    /// <summary>
    /// Tween callback of AnimateOpen; clears the Animating flag that blocks ButtonClose and
    /// ButtonAvatar.
    /// </summary>
    private void EndShow()
    {
        ScreenManager.Instance.Animating = false;
    }

    /// <summary>
    /// Runs when the close tween completes. It deactivates the screen, destroys the built item
    /// lists and restores Time.timeScale to 1. The ingame HUD is shown again only if the avatar
    /// shop is not the current screen and no tutorial step asked to keep it hidden. Then the mount
    /// state is applied: an equipped mount with an id above 0 is entered; otherwise a mounted
    /// player leaves the mount.
    /// </summary>
    private void EndHide()
    {
        ScreenManager.Instance.Animating = false;
        gameObject.SetActive(false);
        GameManager.Instance.player.ResetAnimators();
        RecycleObjectsList();
        Time.timeScale = 1;

        if (ScreenManager.Instance.currentScreen != ScreenManager.Instance.screenBuyAvatar)
        {
            if (!dontMakeScreenIngameVisible)
            {
                ScreenManager.Instance.screenIngame.SetVisible(true);
            }
        }
        dontMakeScreenIngameVisible = false;
        

        if (PlayerEquipmentManager.Instance.equipedMount != null && PlayerEquipmentManager.Instance.equipedMount.id > 0)
        {
            GameManager.Instance.player.StartCoroutine(GameManager.Instance.player.EnterMount(PlayerEquipmentManager.Instance.equipedMount));
        }
        else
        {
            if (GameManager.Instance.player.mountEnabled)
            {
                if (PlayerEquipmentManager.Instance.equipedMount == null || PlayerEquipmentManager.Instance.equipedMount.id < 1)
                {
                    GameManager.Instance.player.StartCoroutine(GameManager.Instance.player.LeaveMount());
                }
            }
        }


    }

    /// <summary>
    /// Initialize runs synchronously when the coroutine starts, before the first yield.
    /// WaitForEndOfFrame is not slowed by timeScale 0, so the scale tween starts on the same frame,
    /// after the lists are built.
    /// </summary>
    IEnumerator AnimateOpen()
    {
        ScreenManager.Instance.Animating = true;
        imageBlackMask.DOFade(1, 0.2f).SetUpdate(true);
        Initialize();
        yield return new WaitForEndOfFrame();
        MasterAudio.PlaySoundAndForget("ui_window_open_scale");
        contentScreen.DOScale(1, 0.35f).SetEase(Ease.OutBack).SetUpdate(true).OnComplete(EndShow);
    }

    /// <summary>
    /// Sets Animating until EndHide runs, so ButtonClose and ButtonAvatar ignore clicks during the
    /// close tween.
    /// </summary>
    private void AnimateHide()
    {
        ScreenManager.Instance.Animating = true;
        imageBlackMask.DOFade(0, 0.2f).SetUpdate(true);
        contentScreen.DOScale(0, 0.2f).SetEase(Ease.InBack).SetUpdate(true).OnComplete(EndHide);
        MasterAudio.PlaySoundAndForget("ui_window_close_scale");
    }

    /// <summary>
    /// Hiding blocks raycasts at once, while showing re-enables them only after the fade ends, so
    /// the content takes no clicks while it is partly transparent.
    /// </summary>
    public void SetVisible(bool visible)
    {
        if (visible)
        {
            canvasGroupContent.DOFade(1, 0.2f).SetUpdate(true).OnComplete(() => canvasGroupContent.blocksRaycasts = true);
        }
        else
        {
            canvasGroupContent.blocksRaycasts = false;
            canvasGroupContent.DOFade(0, 0.1f).SetUpdate(true);
        }
    }
    #endregion

    /// <summary>
    /// Resets all selections and slots, rebuilds every tab from the current inventory, then shows
    /// tab 0. Selecting already equipped items through UpdateObjectsList turns their slots back on.
    /// Scale is set to 1 while building and back to 0 at the end, so the open tween in AnimateOpen
    /// starts from zero.
    /// </summary>
    void Initialize()
    {
        contentScreen.SetScale(1);
        currentTabIndex = -1;

        // Images of the clothing layers stay hidden until SelectEquipment gives their animator a
        // controller.
        shirtAnimator.GetComponent<Image>().enabled = false;
        pantsAnimator.GetComponent<Image>().enabled = false;
        shoesAnimator.GetComponent<Image>().enabled = false;

        selectedButtonShirt = null;
        selectedButtonPants = null;
        selectedButtonShoes = null;
        selectedButtonMount = null;
        selectedButtonsAccessories.Clear();

        slotShirt.SetActive(false);
        slotPants.SetActive(false);
        slotShoes.SetActive(false);
        slotMount.SetActive(false);

        // Fixed count of 3, so slotsAccessories needs at least three entries.
        for (int i = 0; i < 3; i++)
        {
            slotsAccessories[i].SetActive(false);
        }

        UpdateAvatarAnimator();

        // The array order must match the category enum numbering, because each index is cast to a
        // Category below.
        List<PlayerEquipment>[] lists = new List<PlayerEquipment>[]{PlayerEquipmentManager.Instance.inventoryPlayerEquipments.FindAll(e=>e.category == PlayerEquipment.Category.Shirt),
        PlayerEquipmentManager.Instance.inventoryPlayerEquipments.FindAll(e => e.category == PlayerEquipment.Category.Pants),
        PlayerEquipmentManager.Instance.inventoryPlayerEquipments.FindAll(e => e.category == PlayerEquipment.Category.Shoes),
        PlayerEquipmentManager.Instance.inventoryPlayerEquipments.FindAll(e => e.category == PlayerEquipment.Category.Accessory),
        PlayerEquipmentManager.Instance.inventoryPlayerEquipments.FindAll(e => e.category == PlayerEquipment.Category.Mount)};

        for(int i = 0; i < lists.Length; i++)
        {
            GameObject contentTab = Instantiate(tabsContentPrefab, tabsContentParent);
            itemsTabsContent.Add(contentTab);
            UpdateObjectsList(lists[i], contentTab.transform, (PlayerEquipment.Category)i);
            contentTab.gameObject.SetActive(false);
            // New tabs start hidden and left-aligned; ButtonTab(0) below activates the first.
            contentTab.GetComponent<RectTransform>().SetAnchoredPositionX(0);
        }

        // Works because currentTabIndex was reset to -1 above. currentTabContent may still point
        // to a tab destroyed by the last close; Unity's null comparison treats a destroyed object
        // as null, so ButtonTab skips it.
        ButtonTab(0);

        scrollRectObjects.content = currentTabContent.GetComponent<RectTransform>();
        scrollRectObjects.verticalNormalizedPosition = 0;

        contentScreen.SetScale(0);
    }

    /// <summary>
    /// Creates a button for each item in the list under the given tab content. Equipped shirt,
    /// pants, shoes or mount are re-selected through SelectEquipment, which also calls the
    /// equipment manager again. Accessories are matched against the manager's equipped array.
    /// slotsInUse lets each slot index be claimed by only one button, and each button takes the
    /// first unclaimed slot holding its item. Example: with the same item in slots 0 and 2 and two
    /// buttons for it, the first button gets slot 0 and the second gets slot 2.
    /// </summary>
    void UpdateObjectsList(List<PlayerEquipment> playerEquipmentList, Transform parent, PlayerEquipment.Category category)
    {
        List<int> slotsInUse = new List<int>();
        foreach (PlayerEquipment playerEquipment in playerEquipmentList)
        {
            ButtonPlayerEquipmentInventory button = Instantiate(prefabButtonPlayerEquipmentInventory, parent);
            button.Set(playerEquipment);
            button.gameObject.SetActive(true);

            if(playerEquipment == PlayerEquipmentManager.Instance.equipedShirt || playerEquipment == PlayerEquipmentManager.Instance.equipedPants ||
                playerEquipment == PlayerEquipmentManager.Instance.equipedShoes 
                || playerEquipment == PlayerEquipmentManager.Instance.equipedMount)
            {
                SelectEquipment(button);
            }
            if(category == PlayerEquipment.Category.Accessory)
            {
                for(int i = 0; i < PlayerEquipmentManager.Instance.equippedAccessories.Length; i++)
                {
                    if(!slotsInUse.Contains(i))
                    {
                        if(PlayerEquipmentManager.Instance.equippedAccessories[i] == playerEquipment)
                        {
                            // The manager already holds this accessory, so it is not equipped
                            // again; overrideSlot puts it in its saved slot instead of the first
                            // free one.
                            SelectEquipment(button, true, i);
                            button.slot = i;
                            slotsInUse.Add(i);
                            break;
                        }
                    }
                    
                }
            }
        }
    }

    /// <summary>
    /// Called from EndHide; clearing the list makes the next Initialize build fresh tabs from index
    /// 0.
    /// </summary>
    void RecycleObjectsList()
    {
        itemsTabsContent.Clear();
        NGUITools.DestroyChildren(tabsContentParent);
    }

    public void ButtonClose()
    {
        // Ignored while any screen animation runs, which avoids a second hide or save during a
        // tween.
        if (!ScreenManager.Instance.Animating)
        {
            ScreenManager.Instance.Hide(this);
            if (haveMadeChanges)
            {
                PlayerEquipmentManager.Instance.SaveEquipments();
                AccountManager.Instance.TrySaveGameOnServer();

            }

            if (TutorialManager.Instance.activeTutorial == TutorialManager.TutorialName.BagPantsStep2)
            {
                // Set right after Hide is requested, before the close tween can complete, so
                // EndHide sees it and keeps the HUD hidden for the next tutorial step.
                dontMakeScreenIngameVisible = true;
                TutorialManager.Instance.StartTutorial(TutorialManager.TutorialName.BuyShoesStep1);
            }
            else if(TutorialManager.Instance.activeTutorial == TutorialManager.TutorialName.EndAccessories)
            {
                dontMakeScreenIngameVisible = true;
                ScreenManager.Instance.screenDialogue.StartDialogue(ScreenDialogue.NpcName.Accessories, "DialogueAfterGetSword");
                TutorialManager.Instance.AdvanceTutorial();
            }
        }
    }

    /// <summary>
    /// Outside time-attack stages, flips the mountEnabled indicator, closes the screen and starts
    /// the player's EnterMount coroutine with the equipped mount. In a time-attack stage it only
    /// shows a popup with the message keys given.
    /// </summary>
    public void ButtonMount()
    {
        Location.Type type = LocationManager.Instance.currentLocation.type;
        if (type != Location.Type.TimeAttackStage)
        {
            mountEnabled.SetActive(!GameManager.Instance.player.mountEnabled);

            ScreenManager.Instance.Hide(this);


            GameManager.Instance.player.StartCoroutine(GameManager.Instance.player.EnterMount(PlayerEquipmentManager.Instance.equipedMount));
        } else
        {
            ScreenPopup.Instance.ShowPopupOk("Message", "CantUseMount");
        }
    }
    /// <summary>
    /// Shows the content of the given tab and hides the previous one, points the scroll view at it
    /// and resets the scroll. It also lowers the old tab header to y -25 and raises the new one to
    /// -19 with the selected colour. Tab headers are found by the names "Tab (n)" under tabsParent,
    /// with children "Bg" and "Text New"; the "Text New" marker is hidden once the tab is opened.
    /// Picking the current tab does nothing.
    /// </summary>
    public void ButtonTab(int tabIndex)
    {
        if (tabIndex != currentTabIndex)
        {
            currentTabIndex = tabIndex;
            if (currentTabContent != null)
            {
                currentTabContent.SetActive(false);
            }
            itemsTabsContent[tabIndex].SetActive(true);
            currentTabContent = itemsTabsContent[tabIndex];

            scrollRectObjects.content = currentTabContent.GetComponent<RectTransform>();
            scrollRectObjects.verticalNormalizedPosition = 0;

            if (currentTab != null)
            {
                currentTab.DOAnchorPosY(-25, 0.1f).SetUpdate(true);
                currentTab.Find("Bg").GetComponent<Image>().color = colorTabNormal;
            }
            currentTab = tabsParent.Find(string.Format("Tab ({0})", tabIndex)).GetComponent<RectTransform>();
            currentTab.Find("Text New").gameObject.SetActive(false);


            currentTab.DOAnchorPosY(-19, 0.1f).SetUpdate(true);
            currentTab.Find("Bg").GetComponent<Image>().color = colorTabSelected;


        }
    }

    public void ButtonRemoveShirt()
    {
        if (selectedButtonShirt != null)
        {
            MasterAudio.PlaySoundAndForget("ui_button_clothes_remove");
            DeselectEquipment(selectedButtonShirt);
        }
    }


    public void ButtonRemovePants()
    {
        if (selectedButtonPants != null)
        {
            MasterAudio.PlaySoundAndForget("ui_button_clothes_remove");
            DeselectEquipment(selectedButtonPants);
        }
    }

    public void ButtonRemoveShoes()
    {
        if (selectedButtonShoes != null)
        {
            MasterAudio.PlaySoundAndForget("ui_button_clothes_remove");
            DeselectEquipment(selectedButtonShoes);
        }
    }

    public void ButtonRemoveMount()
    {
        if (selectedButtonMount != null)
        {
            MasterAudio.PlaySoundAndForget("ui_button_clothes_remove");
            DeselectEquipment(selectedButtonMount);
        }
    }

    /// <summary>
    /// AccessorySlots counts extra unlocked slots, so slot 0 is always usable, slot 1 needs at
    /// least 1 and slot 2 needs at least 2. Example: with AccessorySlots 1, tapping slot 2 opens
    /// the slot shop instead of removing anything.
    /// </summary>
    public void ButtonRemoveAccessory(int slot)
    {
        if((slot > 0 && SaveManager.Instance.AccessorySlots == 0) || (slot > 1 && SaveManager.Instance.AccessorySlots <= 1))
        {
            ButtonBuySlot();
            return;
        }


        ButtonPlayerEquipmentInventory buttonEquipNow = selectedButtonsAccessories.Find(x => x.slot == slot);
        if (buttonEquipNow != null)
        {
            MasterAudio.PlaySoundAndForget("ui_button_clothes_remove");
            DeselectEquipment(buttonEquipNow);
        }
    }

    /// <summary>
    /// Entry point for an item button: tapping an item already selected in its category removes it,
    /// and any other item is put on, replacing the previous one in single-item categories.
    /// </summary>
    public void TrySelectEquipment(ButtonPlayerEquipmentInventory button)
    {
        switch (button.playerEquipment.category)
        {
            case PlayerEquipment.Category.Shirt:
                if (selectedButtonShirt == button)
                {
                    MasterAudio.PlaySoundAndForget("ui_button_clothes_remove");
                    DeselectEquipment(button);

                }
                else
                {
                    MasterAudio.PlaySoundAndForget("ui_button_clothes");
                    SelectEquipment(button);
                }
                break;
            case PlayerEquipment.Category.Pants:
                if (selectedButtonPants == button)
                {
                    MasterAudio.PlaySoundAndForget("ui_button_clothes_remove");
                    DeselectEquipment(button);

                }
                else
                {
                    MasterAudio.PlaySoundAndForget("ui_button_clothes");
                    SelectEquipment(button);
                }
                break;
            case PlayerEquipment.Category.Shoes:
                if (selectedButtonShoes == button)
                {
                    MasterAudio.PlaySoundAndForget("ui_button_clothes_remove");
                    DeselectEquipment(button);

                }
                else
                {
                    MasterAudio.PlaySoundAndForget("ui_button_clothes");
                    SelectEquipment(button);
                }
                break;
            case PlayerEquipment.Category.Accessory:


                if(selectedButtonsAccessories.Contains(button))
                {
                    MasterAudio.PlaySoundAndForget("ui_button_clothes_remove");
                    DeselectEquipment(button);
                    selectedButtonsAccessories.Remove(button);
                } else
                {
                    // Equal counts still pass, so AccessorySlots 0 allows one accessory and 2
                    // allows three. Example: with AccessorySlots 1 and two accessories equipped, 2
                    // > 1 blocks the third and opens the slot shop because 1 < 2. At 2 slots the
                    // player owns every slot, so a balloon is shown near the tapped button
                    // instead.
                    if(selectedButtonsAccessories.Count > SaveManager.Instance.AccessorySlots)
                    {
                        if(SaveManager.Instance.AccessorySlots < 2)
                        {
                            ButtonBuySlot();
                        } else
                        {
                            ScreenManager.Instance.screenNotifications.ShowBalloontNotification("AllSlotsInUse", EventSystem.current.currentSelectedGameObject.transform.GetPositionCustomY(10));
                        }
                        
                        return;
                    }
                    MasterAudio.PlaySoundAndForget("ui_button_clothes");
                    SelectEquipment(button);
                }
                    



                break;
            case PlayerEquipment.Category.Mount:
                if (selectedButtonMount == button)
                {
                    MasterAudio.PlaySoundAndForget("ui_button_clothes_remove");
                    DeselectEquipment(button);

                }
                else
                {
                    MasterAudio.PlaySoundAndForget("ui_button_clothes");
                    SelectEquipment(button);
                }
                break;
        }
    }

    /// <summary>
    /// Puts the button's item on the preview and into the equipment manager. For shirt, pants,
    /// shoes and mount, the previous selection is deselected first, so each holds at most one.
    /// Accessories are added to the list and placed in overrideSlot, or else in the first inactive
    /// accessory slot. The manager is updated for an accessory only when dontUpdateEquipmentManager
    /// is false; the flag has no effect on other categories. The slot icon, the colour material and
    /// the animator controller are then set from the item.
    /// </summary>
    public void SelectEquipment(ButtonPlayerEquipmentInventory button, bool dontUpdateEquipmentManager = false, int overrideSlot = -1)
    {
        haveMadeChanges = true;
        Animator animator = null;
        Image imageIcon = null;
        Image playerPieceImage = null;
        switch (button.playerEquipment.category)
        {
            case PlayerEquipment.Category.Shirt:
                if (selectedButtonShirt != null)
                {
                    DeselectEquipment(selectedButtonShirt);
                }
                selectedButtonShirt = button;
                selectedButtonShirt.Select();
                animator = shirtAnimator;
                imageIcon = iconSlotShirt;
                playerPieceImage = imageShirt;
                slotShirt.SetActive(true);
                PlayerEquipmentManager.Instance.EquipEquipment(selectedButtonShirt.playerEquipment);
                break;
            case PlayerEquipment.Category.Pants:
                if (selectedButtonPants != null)
                {
                    DeselectEquipment(selectedButtonPants);
                }
                selectedButtonPants = button;

                selectedButtonPants.Select();
                animator = pantsAnimator;
                imageIcon = iconSlotPants;
                playerPieceImage = imagePants;
                slotPants.SetActive(true);
                PlayerEquipmentManager.Instance.EquipEquipment(selectedButtonPants.playerEquipment);
                break;
            case PlayerEquipment.Category.Shoes:
                if (selectedButtonShoes != null)
                {
                    DeselectEquipment(selectedButtonShoes);
                }
                selectedButtonShoes = button;
                selectedButtonShoes.Select();
                animator = shoesAnimator;
                imageIcon = iconSlotShoes;
                playerPieceImage = imageShoes;
                slotShoes.SetActive(true);
                PlayerEquipmentManager.Instance.EquipEquipment(selectedButtonShoes.playerEquipment);
                break;
            case PlayerEquipment.Category.Accessory:
                selectedButtonsAccessories.Add(button);
                button.Select();
                // Stays 0 if every slot object is already active and no slot was given.
                int emptySlotIndex = 0;
                if(overrideSlot >= 0)
                {
                    emptySlotIndex = overrideSlot;
                } else
                {
                    for (int i = 0; i < slotsAccessories.Length; i++)
                    {
                        if (!slotsAccessories[i].gameObject.activeSelf)
                        {
                            emptySlotIndex = i;
                            break;
                        }
                    }
                }

                
                // Accessories are only shown as slot icons, not drawn on the avatar.
                animator = null;
                imageIcon = iconsSlotsAccessories[emptySlotIndex];
                playerPieceImage = null;
                button.slot = emptySlotIndex;
                slotsAccessories[emptySlotIndex].SetActive(true);
                if(!dontUpdateEquipmentManager)
                {
                    // The last entry of the list is the button added at the start of this case.
                    PlayerEquipmentManager.Instance.EquipEquipment(selectedButtonsAccessories[selectedButtonsAccessories.Count - 1].playerEquipment, emptySlotIndex);
                }
                
                break;
            case PlayerEquipment.Category.Mount:
                if (selectedButtonMount != null)
                {
                    DeselectEquipment(selectedButtonMount);
                }
                selectedButtonMount = button;
                selectedButtonMount.Select();
                animator = mountAnimator;
                imageIcon = iconSlotMount;
                playerPieceImage = imageMount;
                // The mount preview is drawn from the item's icon sprite as well as its animator.
                imageMount.sprite = selectedButtonMount.playerEquipment.iconSprite;
                slotMount.SetActive(true);
                PlayerEquipmentManager.Instance.EquipEquipment(selectedButtonMount.playerEquipment);
                break;
        }


        imageIcon.sprite = button.playerEquipment.iconSprite;

        if (button.playerEquipment.customColor)
        {
            if (playerPieceImage != null)
            {
                ColorSwapTool.Instance.ChangeToTargetColors(playerPieceImage, button.playerEquipment.listColorSwap);
            }

            // The slot icon reuses the material of the button's own icon, so both show the same
            // colour swap.
            imageIcon.material = button.imageIcon.material;
        }
        else
        {
            if (playerPieceImage != null)
            {
                // Clearing the material removes a colour swap left by a previously equipped item.
                playerPieceImage.material = null;
            }

            imageIcon.material = null;
        }

        if (animator != null)
        {
            animator.runtimeAnimatorController = button.playerEquipment.animatorController;

            animator.GetComponent<Image>().enabled = true;
        }


        // Restarting every layer at frame 0 keeps the clothing animations in step with the head
        // and body after a new controller is set.
        if (button.playerEquipment.category != PlayerEquipment.Category.Accessory)
        {
            shirtAnimator.Play("Idle", -1, 0f);
            pantsAnimator.Play("Idle", -1, 0f);
            shoesAnimator.Play("Idle", -1, 0f);
            playerHeadAnimator.Play("Idle", -1, 0);
            playerBodyAnimator.Play("Idle", -1, 0);
        }
    }

    /// <summary>
    /// Removes the item from the equipment manager and from the preview. For an accessory,
    /// button.slot is used both to unequip that slot in the manager and to free its slot object, so
    /// it must still hold the slot index given in SelectEquipment. DeselectEquipment is also called
    /// from SelectEquipment to replace an item.
    /// </summary>
    public void DeselectEquipment(ButtonPlayerEquipmentInventory button)
    {
        haveMadeChanges = true;
        button.Deselect();
        switch (button.playerEquipment.category)
        {
            case PlayerEquipment.Category.Shirt:
                PlayerEquipmentManager.Instance.DesequipEquipment(PlayerEquipment.Category.Shirt);
                selectedButtonShirt = null;
                shirtAnimator.runtimeAnimatorController = null;
                slotShirt.SetActive(false);
                shirtAnimator.GetComponent<Image>().enabled = false;
                break;
            case PlayerEquipment.Category.Pants:
                PlayerEquipmentManager.Instance.DesequipEquipment(PlayerEquipment.Category.Pants);
                selectedButtonPants = null;
                pantsAnimator.runtimeAnimatorController = null;
                slotPants.SetActive(false);
                pantsAnimator.GetComponent<Image>().enabled = false;
                break;
            case PlayerEquipment.Category.Shoes:
                PlayerEquipmentManager.Instance.DesequipEquipment(PlayerEquipment.Category.Shoes);
                selectedButtonShoes = null;
                shoesAnimator.runtimeAnimatorController = null;
                slotShoes.SetActive(false);
                shoesAnimator.GetComponent<Image>().enabled = false;
                break;
            case PlayerEquipment.Category.Accessory:
                PlayerEquipmentManager.Instance.DesequipEquipment(PlayerEquipment.Category.Accessory, button.slot);

                selectedButtonsAccessories.Remove(button);

                slotsAccessories[button.slot].SetActive(false);

                break;
            case PlayerEquipment.Category.Mount:
                PlayerEquipmentManager.Instance.DesequipEquipment(PlayerEquipment.Category.Mount);
                selectedButtonMount = null;
                mountAnimator.runtimeAnimatorController = null;
                slotMount.SetActive(false);
                mountAnimator.GetComponent<Image>().enabled = false;
                break;
        }
    }

    /// <summary>
    /// The percent values are read from the player and clamped to 0..100, and the percent sign is
    /// drawn smaller with TextMeshPro size markup. Hearts: with maxHp 3 and five heart images, only
    /// indexes 0, 1 and 2 are shown.
    /// </summary>
    public void UpdatePlayerAttributes(int lucky, int evade, int critical, int maxHp)
    {
        textLucky.text = string.Format("{0}<size=5>%</size>", Mathf.Clamp(GameManager.Instance.player.luckyProbability,0,100));
        textEvade.text = string.Format("{0}<size=5>%</size>", Mathf.Clamp(GameManager.Instance.player.evasionProbability, 0,100));
        textCritical.text = string.Format("{0}<size=5>%</size>", Mathf.Clamp(GameManager.Instance.player.criticalProbability, 0,100));
        for (int i = 0; i < hearts.Length; i++)
        {
            hearts[i].enabled = maxHp > i;
        }
    }

    /// <summary>
    /// Loads the current avatar's head and body controllers and default frames into the preview.
    /// The sprites are sized to native size and then scaled by 2, and the avatar's colour swap is
    /// applied or its material cleared.
    /// </summary>
    public void UpdateAvatarAnimator()
    {
        PlayerAvatar playerAvatar = PlayerAvatarManager.Instance.currentAvatar;
        playerHeadAnimator.runtimeAnimatorController = playerAvatar.animatorControllerHead;
        playerBodyAnimator.runtimeAnimatorController = playerAvatar.animatorControllerBody;

        imageHead.sprite = playerAvatar.spriteHeadDefaultFrame;
        imageBody.sprite = playerAvatar.spriteBodyDefaultFrame;

        imageHead.SetNativeSize();
        imageBody.SetNativeSize();

        imageHead.transform.SetScale(2);
        imageBody.transform.SetScale(2);

        if (playerAvatar.customColor)
        {
            ColorSwapTool.Instance.ChangeToTargetColors(imageHead, playerAvatar.listColorSwap);
            ColorSwapTool.Instance.ChangeToTargetColors(imageBody, playerAvatar.listColorSwap);
        }
        else
        {
            imageHead.material = null;
            imageBody.material = null;
        }
    }

    /// <summary>
    /// The avatar shop opens on top of this screen, and the content is faded and made non-clickable
    /// meanwhile; EndHide checks for this screen before showing the HUD.
    /// </summary>
    public void ButtonAvatar()
    {
        if (!ScreenManager.Instance.Animating)
        {
            ScreenManager.Instance.ShowUpon(ScreenManager.Instance.screenBuyAvatar);
            SetVisible(false);
        }
    }

    public void ButtonInfo()
    {
        // Animating stays true until the mask fade ends, blocking ButtonClose and ButtonAvatar
        // during it.
        ScreenManager.Instance.Animating = true;
        contentInfo.gameObject.SetActive(true);
        imageBlackMaskInfo.enabled = true;
        imageBlackMaskInfo.DOFade(1, 0.2f).SetUpdate(true).OnComplete(() => ScreenManager.Instance.Animating = false);
    }

    public void ButtonCloseInfo()
    {
        contentInfo.gameObject.SetActive(false);
        // The mask image is disabled after fading out so it stops drawing and taking clicks.
        imageBlackMaskInfo.DOFade(0, 0.2f).OnComplete(() => imageBlackMaskInfo.enabled = false).SetUpdate(true);
    }

    public void ButtonShare()
    {
        Sharer.Instance.ShareAvatar();
    }

    public void ButtonBuySlot()
    {
        ScreenManager.Instance.ShowUpon(ScreenManager.Instance.screenBuyAccessorySlot);
    }

    /// <summary>
    /// Removes the "Locked" cover, found next to each slot under the slot's parent, for slots 1 to
    /// qty; slot 0 is never touched. Example: qty 2 unlocks slots 1 and 2. qty must be smaller than
    /// the number of slot objects.
    /// </summary>
    public void UnlockSlots(int qty)
    {
        for(int i = 1; i <= qty; i++)
        {
            slotsAccessories[i].transform.parent.Find("Locked").gameObject.SetActive(false);
        }
    }
}

/*
 * Runs the town tutorial as a chain of steps held in activeTutorial. StartTutorial does any scene
 * or dialogue setup for a step and then records it, and AdvanceTutorial starts a coroutine that
 * switches on the recorded step to finish it and usually starts the next one. Most steps place a
 * highlight whose click callback presses the real UI button; only the TownEntrance dialogue
 * callback calls AdvanceTutorial from inside this class. A saved flag marks the tutorial as in
 * progress from the first advance until the last one. DropPants and DropAccessory spawn fixed
 * items at grid cells.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Scene singleton that holds the tutorial's scene references. Inspector fields point at the NPC
/// and the two store arrows that the steps toggle.
/// </summary>
public class TutorialManager : MonoBehaviour
{
    /// <summary>
    /// Values are listed in the order the steps run, but each transition is written out by hand in
    /// CoroutineAdvanceTutorial rather than worked out from the enum order.
    /// </summary>
    public enum TutorialName
    {
        None,
        TownEntrance,
        VisitClothesStore,
        BagPantsStep1,
        BagPantsStep2,
        BuyShoesStep1,
        BuyShoesStep2,
        BuyShoesStep3,
        VisitAccessories,
        BagAccessoryStep1,
        BagAccessoryStep2,
        EndAccessories
    }

    /// <summary>
    /// The step the coroutine's switch reads. None has no case there, so advancing from it does
    /// nothing.
    /// </summary>
    public TutorialName activeTutorial;
    public GameObject clothesStoreNpc;
    public GameObject arrowClothesStore;
    public GameObject arrowAccessoriesStore;

    private static TutorialManager instance;

    /// <summary>
    /// Falls back to a scene search when Instance is read before Awake has run. The result is null
    /// if no TutorialManager exists.
    /// </summary>
    public static TutorialManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType<TutorialManager>();
            }

            return instance;
        }
    }

    private void Awake()
    {
        // Overwrites any earlier lookup, so with several instances the last one to wake wins.
        instance = this;
    }

    public bool IsTutorialActive(TutorialName tutorialName)
    {
        return true;
    }

    public void StartTutorial(TutorialName tutorialName)
    {
        // Only three steps need setup here; every other step just gets recorded below.
        switch (tutorialName)
        {
            case TutorialName.TownEntrance:
                // Setup player equipment for tutorial
                PlayerEquipmentManager.Instance.inventoryPlayerEquipments.RemoveAll(x => x.category == PlayerEquipment.Category.Pants && x.id == 2);

                // RemoveAll returns how many entries it removed, so the 100 coins are added once
                // if any of these shoes were owned. Owning two still gives 100, and owning none
                // gives 0.
                if (PlayerEquipmentManager.Instance.inventoryPlayerEquipments.RemoveAll(x => x.category == PlayerEquipment.Category.Shoes && x.id == 27) > 0)
                {
                    SaveManager.Instance.Coins += 100;
                }

                // Clears only the slots holding accessory id 4, checking for null first; the array
                // length is unchanged.
                for (int i = 0; i < PlayerEquipmentManager.Instance.equippedAccessories.Length; i++)
                {
                    if (PlayerEquipmentManager.Instance.equippedAccessories[i] != null && PlayerEquipmentManager.Instance.equippedAccessories[i].id == 4)
                    {
                        PlayerEquipmentManager.Instance.equippedAccessories[i] = null;
                    }
                }

                PlayerEquipmentManager.Instance.equipedPants = null;
                PlayerEquipmentManager.Instance.equipedShirt = null;
                PlayerEquipmentManager.Instance.equipedShoes = null;

                // Saves once, after the inventory, accessory and equipped-slot changes are all
                // made.
                PlayerEquipmentManager.Instance.SaveEquipments();


                // Activate npc and focus on it 
                clothesStoreNpc.SetActive(true);
                // Following is switched off so the animated focus can move the camera; the
                // TownEntrance advance turns it back on.
                CameraController.Instance.follow = false;
                CameraController.Instance.AnimateCameraFocus(clothesStoreNpc.transform.position, 2f);

                // The completion callback advances from the recorded step, which is only assigned
                // after this switch. It therefore depends on the dialogue finishing after
                // StartTutorial returns.
                ScreenManager.Instance.screenDialogue
                    .StartDialogue(ScreenDialogue.NpcName.Clothes, "DialogueTownEntrance", () =>
                    {
                        AdvanceTutorial();
                    }, true, null);

                break;

            case TutorialName.BuyShoesStep1:
                ScreenManager.Instance.screenDialogue
                     .StartDialogue(ScreenDialogue.NpcName.Clothes, "DialogueAfterEquipPants", null, false, null);
                break;

            case TutorialName.VisitAccessories:
                ScreenManager.Instance.screenDialogue
                     .StartDialogue(ScreenDialogue.NpcName.Clothes, "DialogueAfterBuyShoes", null, false, null);
                arrowAccessoriesStore.SetActive(true);
                arrowClothesStore.SetActive(false);
                break;
        }

        // Assigned after the setup for every step, including those with no case above.
        activeTutorial = tutorialName;
    }

    public void EndTutorial()
    {


        activeTutorial = TutorialName.None;
    }

    #region Bag Tutorial methods

    public void StartBagTutorial()
    {
        // Places the highlight over the bag button, and a click on it opens the inventory through
        // the in-game screen.
        ScreenManager.Instance.screenTutorialHighlight
            .Set(ScreenManager.Instance.screenIngame.buttonBag.transform.position, () =>
            {
                ScreenManager.Instance.screenIngame.ButtonInventory();
            });
    }

    #endregion

    #region Clothes Screen Tutorial methods

    public void StartClothesScreenTutorial()
    {


        // Found by hierarchy path, so renaming the tab objects makes Find return null and
        // GetComponent throw.
        var pantsTab = ScreenManager.Instance.screenClothesShop.tabsParent.Find("Tab (2)/Button").GetComponent<Button>();

        ScreenManager.Instance.screenTutorialHighlight
            .Set(pantsTab.transform.position, () =>
            {
                ScreenManager.Instance.screenClothesShop.ButtonTab(2);
            });
    }

    #endregion

    public void AdvanceTutorial()
    {
        // Each call starts its own coroutine on this component. Two calls close together both read
        // activeTutorial when they start.
        StartCoroutine(CoroutineAdvanceTutorial());
    }

    IEnumerator CoroutineAdvanceTutorial()
    {
        // Switches on the step being finished. Most cases call StartTutorial with the next step
        // before their first yield, so activeTutorial has already moved on during the half-second
        // wait.
        switch (activeTutorial)
        {
            #region Start Tutorial

            case TutorialName.TownEntrance:
                // Saved flag marking the town tutorial as begun but not finished; the
                // EndAccessories step clears it.
                SaveManager.Instance.StartedTownTutorialAndHaventCompleted = true;

                // Input and the HUD stay off during the pan and fade, and are restored after the
                // fade-out.
                InputManager.Instance.detectionEnabled = false;
                ScreenManager.Instance.screenIngame.SetVisible(false);

                // Focus camera on entrance
                CameraController.Instance.follow = false;
                CameraController.Instance.AnimateCameraFocus(LocationManager.Instance.town.clothesStore.position, 3f);

                // Four seconds covers the three-second pan plus one second of holding on the
                // store.
                yield return new WaitForSeconds(4f);

                ScreenManager.Instance.FadeInScreenToWhite(0.8f, 0f, false);
                // The one-second wait lets the 0.8-second fade to white finish, so the camera snap
                // below happens behind a white screen.
                yield return new WaitForSeconds(1f);

                // Reposition camera on player
                CameraController.Instance.FocusCameraOnTargetImmediatelly();
                CameraController.Instance.follow = true;

                arrowClothesStore.SetActive(true);
                clothesStoreNpc.SetActive(false);

                // Start outside town music
                DarkTonic.MasterAudio.MasterAudio.Instance.crossFadeTime = .0f;
                DarkTonic.MasterAudio.MasterAudio.TriggerPlaylistClip("town_outside_intro");
                DarkTonic.MasterAudio.MasterAudio.QueuePlaylistClip("town_outside_loop");
                DarkTonic.MasterAudio.MasterAudio.FadePlaylistToVolume(1f, .2f);

                ScreenManager.Instance.FadeOutScreen(.4f, 0f);
                ScreenManager.Instance.screenIngame.SetVisible(true);

                InputManager.Instance.detectionEnabled = true;

                // VisitClothesStore has no setup case, so this only records the step.
                StartTutorial(TutorialName.VisitClothesStore);

                break;

            #endregion

            #region Clothes Store Tutorial

            // User enters in town and dialog ends. Start bag tutorial after delay
            case TutorialName.VisitClothesStore:
                StartTutorial(TutorialName.BagPantsStep1);

                print("Advance to tuto bag. Click tab");

                //Wait while tutorial popup moves
                yield return new WaitForSecondsRealtime(.5f);

                // Realtime waits ignore Time.timeScale. The tab path "Tab (1)" and ButtonTab(1)
                // must name the same tab.
                var pantsTab = ScreenManager.Instance.screenInventory.tabsParent.Find("Tab (1)/Button").GetComponent<Button>();

                ScreenManager.Instance.screenTutorialHighlight
                    .Set(pantsTab.transform.position, () =>
                    {
                        ScreenManager.Instance.screenInventory.ButtonTab(1);
                    });

                break;

            // Tab pants on bag is active. Click on pants
            case TutorialName.BagPantsStep1:
                print("Advance. Click on item");
                StartTutorial(TutorialName.BagPantsStep2);

                //Wait while tutorial popup moves
                yield return new WaitForSecondsRealtime(.5f);
                // Takes the first active inventory button under tab 1. If none is active, the
                // result is null and reading its position throws.
                var buttonEquipment = ScreenManager.Instance.screenInventory.itemsTabsContent[1].GetComponentInChildren<ButtonPlayerEquipmentInventory>(false);

                ScreenManager.Instance.screenTutorialHighlight
                    .Set(buttonEquipment.transform.position, () =>
                    {
                        buttonEquipment.ButtonEquipment();
                    });
                break;

            // Pants equiped. Disable highlight
            case TutorialName.BagPantsStep2:
                // activeTutorial stays at BagPantsStep2, and nothing in this method moves it on.
                // The next step, BuyShoesStep1, has to be started by a StartTutorial call.
                ScreenManager.Instance.screenTutorialHighlight.Disable();
                break;

            #endregion

            #region Buy shoes tutorial

            // Dialog show to player after equip pants. Start shoes tutorial
            case TutorialName.BuyShoesStep1:
                StartTutorial(TutorialName.BuyShoesStep2);

                //Wait while tutorial popup moves
                yield return new WaitForSecondsRealtime(.5f);
                // Index 2 matches the shop's pants tab used in StartClothesScreenTutorial; the
                // first active shop button is highlighted.
                var buttonEquipmentShop = ScreenManager.Instance.screenClothesShop.itemsTabsContent[2].GetComponentInChildren<ButtonPlayerEquipmentShop>(false);

                ScreenManager.Instance.screenTutorialHighlight
                    .Set(buttonEquipmentShop.transform.position, () =>
                    {
                        buttonEquipmentShop.ButtonEquipment();
                    });


                break;

            // User clicked on shoes. Highlight buy button
            case TutorialName.BuyShoesStep2:
                StartTutorial(TutorialName.BuyShoesStep3);

                //Wait while tutorial popup moves
                yield return new WaitForSecondsRealtime(.5f);
                // The click goes through ButtonBuy on the shop screen, not the button's own
                // listeners.
                var buttonBuy = ScreenManager.Instance.screenClothesShop.buttonBuy;

                ScreenManager.Instance.screenTutorialHighlight
                    .Set(buttonBuy.transform.position, () =>
                     {
                         ScreenManager.Instance.screenClothesShop.ButtonBuy();
                     });

                break;

            // Shoes bought. Disable highlight
            case TutorialName.BuyShoesStep3:
                // Like BagPantsStep2, this only removes the highlight and leaves the step
                // unchanged.
                ScreenManager.Instance.screenTutorialHighlight.Disable();
                break;

            #endregion

            #region Accessories store tutorial

            // Open bag and highlight accessories tab
            case TutorialName.VisitAccessories:
                StartTutorial(TutorialName.BagAccessoryStep1);

                print("Advance to tuto bag. Click tab");
                // Unlike the pants flow, this opens the inventory itself with no delay before
                // highlighting.
                ScreenManager.Instance.ShowUpon(ScreenManager.Instance.screenInventory, 0f);

                //Wait while tutorial popup moves
                yield return new WaitForSecondsRealtime(.5f);

                // "Tab (3)" and ButtonTab(3) must refer to the same accessories tab.
                var accessoryTab = ScreenManager.Instance.screenInventory.tabsParent.Find("Tab (3)/Button").GetComponent<Button>();

                ScreenManager.Instance.screenTutorialHighlight
                    .Set(accessoryTab.transform.position, () =>
                    {
                        ScreenManager.Instance.screenInventory.ButtonTab(3);
                    });

                break;

            // Tab accessories on bag is active. Click on accessory
            case TutorialName.BagAccessoryStep1:
                print("Advance. Click on item");
                StartTutorial(TutorialName.BagAccessoryStep2);

                //Wait while tutorial popup moves
                yield return new WaitForSecondsRealtime(.5f);
                var buttonAccessory = ScreenManager.Instance.screenInventory.itemsTabsContent[3].GetComponentInChildren<ButtonPlayerEquipmentInventory>(false);

                ScreenManager.Instance.screenTutorialHighlight
                    .Set(buttonAccessory.transform.position, () =>
                    {
                        buttonAccessory.ButtonEquipment();
                    });
                break;

            // Accessory equiped. Move to end of tutorial
            case TutorialName.BagAccessoryStep2:
                ScreenManager.Instance.screenTutorialHighlight.Disable();
                // Records EndAccessories without finishing it; the closing actions run only on the
                // next advance.
                StartTutorial(TutorialName.EndAccessories);
                break;

            // End of tutorial
            case TutorialName.EndAccessories:
                ScreenManager.Instance.screenIngame.SetBottomBar(ScreenIngame.BottomBarTypes.CompleteWithTown);

                // Resetting to None makes any further advance a no-op.
                EndTutorial();
                arrowAccessoriesStore.SetActive(false);

                LocationManager.Instance.town.townPortal.EnableTutorialArrow();

                // Clearing the saved flag marks the town tutorial as completed.
                SaveManager.Instance.StartedTownTutorialAndHaventCompleted = false;
                break;

                #endregion
        }
    }

    public ItemDrop pantsClothesStore;

    public void DropPants()
    {
        int[] dropCoordinates = new int[] { 5, 6 };

        // Cell (5, 6) becomes x = 5 + 0.5 = 5.5 and y = -(6 - 0.5) = -5.5, so the row is negated.
        // The start point and the target are computed the same way and are equal.
        Vector2 point = new Vector2(dropCoordinates[0] + 0.5f, -(dropCoordinates[1] - 0.5f));
        Vector2 targetPosition = new Vector2(dropCoordinates[0] + 0.5f, -(dropCoordinates[1] - 0.5f));

        ItemManager.Instance.DropItem(pantsClothesStore, point, targetPosition, dropCoordinates);
    }

    public ItemDrop itemAccessoryStore;

    public void DropAccessory()
    {
        // Cell (3, 6) gives (3.5, -5.5) for both the start point and the target.
        int[] dropCoordinates = new int[] { 3, 6 };

        Vector2 point = new Vector2(dropCoordinates[0] + 0.5f, -(dropCoordinates[1] - 0.5f));
        Vector2 targetPosition = new Vector2(dropCoordinates[0] + 0.5f, -(dropCoordinates[1] - 0.5f));

        ItemManager.Instance.DropItem(itemAccessoryStore, point, targetPosition, dropCoordinates);
    }
}

/*
 * Runs the clothes shop screen. On Show it builds one scrollable tab of item buttons for each
 * equipment list, preselects what the player already wears and animates itself open. Tapping
 * buttons dresses a preview avatar in three layers: shirt, pants and shoes. The SelectEquipment
 * and DeselectEquipment coroutines keep the three selected-button fields, the slot icons and the
 * coin and gem totals in step. ButtonBuy charges those totals, adds and equips the picks and saves
 * locally. Closing scales the screen away, destroys the built tabs and, when a purchase happened,
 * asks for a server save.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DarkTonic.MasterAudio;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ScreenClothesShop : MonoBehaviour, IScreen
{
    private bool initialized;

    /// <summary>
    /// -1 means no tab is active, so the next ButtonTab call passes its change check, including the
    /// ButtonTab(0) call in Initialize.
    /// </summary>
    private int currentTabIndex = -1;

    /// <summary>
    /// Sum of the coin prices of selected items the player doesn't own yet. SelectEquipment raises
    /// it, DeselectEquipment lowers it, and Initialize and a purchase set it to zero.
    /// </summary>
    int totalPriceCoins;

    /// <summary>
    /// Same as the coin total, but for items priced in gems.
    /// </summary>
    int totalPriceGems;

    public Transform contentScreen;

    public CanvasGroup canvasGroupContent;

    public Image imageBlackMask;

    public Button buttonBuy;

    [Header("Equipments Slots")]
    public GameObject slotShirt;
    public GameObject slotPants;
    public GameObject slotShoes;
    public Image iconSlotShirt;
    public Image iconSlotPants;
    public Image iconSlotShoes;

    [Header("Price")]
    public TextMeshProUGUI textPriceCoins;

    public TextMeshProUGUI textPriceGems;

    [Header("Tabs")]
    public Transform tabsParent;
    public RectTransform firstTab;
    public Transform currentTab;

    [Header("Player")]
    public Animator playerHeadAnimator;
    public Animator playerBodyAnimator;
    public Animator shirtAnimator;
    public Animator pantsAnimator;
    public Animator shoesAnimator;
    public Animator curtains;

    public Image imageHead;
    public Image imageBody;
    public Image imageShirt;
    public Image imagePants;
    public Image imageShoes;

    [Header("Items List")]
    public ScrollRect scrollRectObjects;

    public ScrollRect[] scrollRects;

    /// <summary>
    /// Holds one content object per equipment list, in the same order as
    /// PlayerEquipmentManager.equipmentLists, so a tab index selects its list. Initialize fills it
    /// and RecycleObjectsList empties it.
    /// </summary>
    public List<GameObject> itemsTabsContent;

    public GameObject tabsContentPrefab;
    public Transform tabsContentParent;

    GameObject currentTabContent;

    public ButtonPlayerEquipmentShop prefabButtonPlayerEquipmentShop;

    public Transform parentTabs;

    public Sprite spriteTabNormal;
    public Sprite spriteTabSelected;

    public Color colorTabIconNormal;
    public Color colorTabIconSelected;

    /// <summary>
    /// Set only after a successful purchase. EndHide reads it to request a server save once the
    /// screen has closed.
    /// </summary>
    bool changedSomethingToSave;

    public bool canPlayMenuMusic;

    /// <summary>
    /// ButtonClose sets this during the BuyShoesStep3 tutorial so EndHide leaves the in-game screen
    /// hidden for the next tutorial. EndHide clears it again.
    /// </summary>
    bool dontMakeScreenIngameVisible;

    /// <summary>
    /// The button previewed in each category, or null when that layer is empty. ButtonBuy equips
    /// these and unequips any category left null.
    /// </summary>
    public ButtonPlayerEquipmentShop selectedButtonShirt;
    public ButtonPlayerEquipmentShop selectedButtonPants;
    public ButtonPlayerEquipmentShop selectedButtonShoes;

    /// <summary>
    /// Each flag is true while its coroutine runs. TrySelectEquipment ignores taps while either is
    /// set, so a second tap can't interleave with the 0.1 second wait.
    /// </summary>
    bool selectingEquipment;
    bool deselectingEquipment;

    #region Custom Functions

    private void Awake()
    {
        // Lets the first ButtonTab call reset the look of the tab that starts highlighted.
        currentTab = firstTab;
    }

    public void Show(float delay = 0f)
    {
        changedSomethingToSave = false;

        // Input detection stays off while the shop is open; Hide turns it back on.
        InputManager.Instance.detectionEnabled = false;

        // The intro clip plays, with the loop queued behind it, only while canPlayMenuMusic is
        // set. The flag is then cleared, so reopening the shop doesn't restart the music until
        // something sets it again.
        if (canPlayMenuMusic)
        {
            MasterAudio.Instance.crossFadeTime = 0.15f;
            MasterAudio.TriggerPlaylistClip("town_store_clothes_intro");
            MasterAudio.QueuePlaylistClip("town_store_clothes_loop");

            canPlayMenuMusic = false;
        }

        gameObject.SetActive(true);

        Initialize();

        // Initialize sets the content scale to 1, so AnimateOpen has to run after it; AnimateOpen
        // resets the scale to 0 and then scales it in.
        AnimateOpen();

        ScreenManager.Instance.screenIngame.SetVisible(false);
    }

    public void Hide()
    {
        InputManager.Instance.detectionEnabled = true;

        AnimateHide();

        ScreenManager.Instance.screenInfoAboveUI.HideMoney();
    }

    public void Confirm()
    {
        ButtonClose();
    }

    public void Back()
    {
        if (!ScreenManager.Instance.Animating)
            ButtonClose();
    }

    private void EndShow()
    {
        ScreenManager.Instance.Animating = false;

        ScreenManager.Instance.screenInfoAboveUI.ShowMoney();

        // The clothes tutorial starts only after the open animation has finished and Animating has
        // been cleared.
        if (TutorialManager.Instance.activeTutorial == TutorialManager.TutorialName.BuyShoesStep1)
            TutorialManager.Instance.StartClothesScreenTutorial();
    }

    private void EndHide()
    {
        ScreenManager.Instance.Animating = false;

        gameObject.SetActive(false);

        GameManager.Instance.player.ResetAnimators();

        // Destroys the tab contents built by Initialize, so every Show rebuilds them from the
        // current inventory and equipment.
        RecycleObjectsList();

        if (!dontMakeScreenIngameVisible)
            ScreenManager.Instance.screenIngame.SetVisible(true);

        dontMakeScreenIngameVisible = false;

        // Only a purchase sets this flag, so closing after just browsing makes no server call.
        if (changedSomethingToSave)
        {
            AccountManager.Instance.TrySaveGameOnServer();
        }
    }

    void AnimateOpen()
    {
        imageBlackMask.SetAlpha(0f);
        contentScreen.SetScale(0f);

        ScreenManager.Instance.Animating = true;

        // SetUpdate(true) makes the tween ignore Time.timeScale. EndShow clears Animating when the
        // 0.35 second scale-in finishes.
        contentScreen.DOScale(1f, 0.35f).SetUpdate(true).SetEase(Ease.OutBack).OnComplete(() => EndShow());

        imageBlackMask.DOFade(1f, 0.2f).SetUpdate(true);
    }
    
    void AnimateHide()
    {
        ScreenManager.Instance.Animating = true;

        imageBlackMask.DOFade(0f, 0.2f).SetUpdate(true);

        // EndHide deactivates the object only after the 0.2 second scale-out completes. Until then
        // Animating stays true and close requests are ignored.
        contentScreen.DOScale(0f, 0.2f).SetUpdate(true).SetEase(Ease.InBack).OnComplete(() => EndHide());
    }

    public void SetVisible(bool visible)
    {
        if (visible)
        {
            // Raycasts return only after the fade-in completes, while hiding blocks them at once,
            // so the content can't be tapped while it is partly faded.
            canvasGroupContent.DOFade(1f, 0.2f).SetUpdate(true).OnComplete(() => canvasGroupContent.blocksRaycasts = true);
        }
        else
        {
            canvasGroupContent.blocksRaycasts = false;
            canvasGroupContent.DOFade(0f, 0.1f).SetUpdate(true);
        }
    }

    void Initialize()
    {
        contentScreen.SetScale(1f);

        currentTabIndex = -1;

        buttonBuy.interactable = false;

        totalPriceGems = 0;
        totalPriceCoins = 0;
        UpdatePrice();

        // Outfit layers start hidden. SelectEquipment enables a layer's Image only after giving it
        // an animator controller.
        shirtAnimator.GetComponent<Image>().enabled = false;
        pantsAnimator.GetComponent<Image>().enabled = false;
        shoesAnimator.GetComponent<Image>().enabled = false;

        selectedButtonShirt = null;
        selectedButtonPants = null;
        selectedButtonShoes = null;
        slotShirt.SetActive(false);
        slotPants.SetActive(false);
        slotShoes.SetActive(false);

        UpdateAvatarAnimator();

        // Creates one content object per equipment list. Each is filled with buttons and then
        // hidden, and ButtonTab shows one at a time.
        for (int i = 0; i < PlayerEquipmentManager.Instance.equipmentLists.Length; i++)
        {
            GameObject contentTab = Instantiate(tabsContentPrefab, tabsContentParent);
            contentTab.name = PlayerEquipmentManager.Instance.equipmentLists[i].name;

            itemsTabsContent.Add(contentTab);

            // Filling a tab may start SelectEquipment coroutines for equipped items; that is how
            // the worn outfit appears preselected.
            UpdateObjectsList(PlayerEquipmentManager.Instance.equipmentLists[i], contentTab.transform);

            contentTab.gameObject.SetActive(false);
        }

        initialized = true;

        // Because currentTabIndex was reset to -1, this always activates tab 0 and assigns
        // currentTabContent, which the next line reads.
        ButtonTab(0);
        scrollRectObjects.content = (RectTransform)currentTabContent.GetComponent<RectTransform>();
    }

    /// <summary>
    /// Orders one list's items and creates a shop button for each item under the given parent.
    /// </summary>
    void UpdateObjectsList(PlayerEquipmentList playerEquipmentList, Transform parent)
    {
        List<PlayerEquipment> instantiateEquipment = new List<PlayerEquipment>();

        // Collection items are grouped by collectionId. The other items are sorted by OrderValue
        // and form the backbone that the groups are merged into.
        List<PlayerEquipment> collectibleInstantiateEquipment = playerEquipmentList.equipmentList.FindAll(x => x.isCollection == true).OrderBy(x => x.collectionId).ToList();
        List<PlayerEquipment> nonCollectingInstantiateEquipment = playerEquipmentList.equipmentList.FindAll(x => x.isCollection == false).OrderBy(x => x.OrderValue).ToList();
        int maxCollectionId = collectibleInstantiateEquipment.Count > 0 ? collectibleInstantiateEquipment.Max(x => x.collectionId) : 0;

        // Slot i holds the items whose collectionId is i + 1. With no collection items the array
        // is empty and both loops below are skipped.
        List<PlayerEquipment>[] instCollectionEquipment = new List<PlayerEquipment>[maxCollectionId];
        
        for (int i = 0; i < maxCollectionId; i++)
        {
            instCollectionEquipment[i] = collectibleInstantiateEquipment.FindAll(x => x.collectionId == i + 1);

            // LINQ sorting is stable, so the second sort puts unlocked items first and keeps
            // OrderValue order within the unlocked and locked parts. For example, values 3 locked,
            // 1 unlocked and 2 unlocked come out as 1, 2, 3.
            instCollectionEquipment[i] = instCollectionEquipment[i].OrderBy(x => x.OrderValue).OrderByDescending(x => x.IsUnlocked()).ToList();
        }

        if (collectibleInstantiateEquipment.Count > 0)
        {
            // Groups are ordered by the OrderValue of their first item. After the sort above, that
            // item is the lowest-valued unlocked item when the group has one.
            instCollectionEquipment = instCollectionEquipment.OrderBy(x => x[0].OrderValue).ToArray();
        }

        if (nonCollectingInstantiateEquipment.Count == 0)
        {
            for (int i = 0; i < maxCollectionId; i++)
            {
                instantiateEquipment.AddRange(instCollectionEquipment[i]);
            }
        }
        else
        {
            instantiateEquipment.AddRange(nonCollectingInstantiateEquipment);

            for (int i = 0; i < maxCollectionId; i++)
            {
                // A group goes to the end when its first item ranks at or after the last plain
                // item; otherwise it goes right before the first plain item with a larger
                // OrderValue. With plain values 10, 20, 30, a group starting at 15 lands before
                // 20, one starting at 20 lands before 30, and one starting at 30 lands after 30.
                if (instCollectionEquipment[i][0].OrderValue >= nonCollectingInstantiateEquipment[nonCollectingInstantiateEquipment.Count - 1].OrderValue)
                {
                    instantiateEquipment.AddRange(instCollectionEquipment[i]);
                }
                else
                {
                    for (int j = 0; j < nonCollectingInstantiateEquipment.Count; j++)
                    {
                        if (instCollectionEquipment[i][0].OrderValue < nonCollectingInstantiateEquipment[j].OrderValue)
                        {
                            // Groups are processed in ascending order and each is inserted
                            // directly before its plain item, so two groups aimed at the same item
                            // keep their relative order.
                            instantiateEquipment.InsertRange(instantiateEquipment.IndexOf(nonCollectingInstantiateEquipment[j]), instCollectionEquipment[i]);
                            break;
                        }
                    }
                }
            }
        }

        foreach (PlayerEquipment playerEquipment in instantiateEquipment)
        {
            ButtonPlayerEquipmentShop button = Instantiate(prefabButtonPlayerEquipmentShop, parent);
            button.Set(playerEquipment);
            button.gameObject.SetActive(true);

            // Buttons for the items the player wears go through the same coroutine as a tap, so
            // the preview, the slots and the totals start from the worn outfit.
            if (playerEquipment == PlayerEquipmentManager.Instance.equipedShirt ||
                playerEquipment == PlayerEquipmentManager.Instance.equipedPants ||
                playerEquipment == PlayerEquipmentManager.Instance.equipedShoes)
            {
                StartCoroutine(SelectEquipment(button));
            }
        }
    }

    public void ButtonTab(int tabIndex)
    {
        // Tapping the active tab again does nothing, which keeps its scroll position.
        if (tabIndex != currentTabIndex)
        {
            currentTabIndex = tabIndex;

            if (currentTabContent)
                currentTabContent.SetActive(false);

            itemsTabsContent[tabIndex].SetActive(true);

            currentTabContent = itemsTabsContent[tabIndex];

            //Update Scrollbox
            scrollRectObjects.content = (RectTransform)currentTabContent.GetComponent<RectTransform>();

            // 1 is the top of a vertical ScrollRect, so each newly opened tab starts scrolled to
            // its first items.
            scrollRectObjects.verticalNormalizedPosition = 1f;

            Image background = null;

            // The old tab's Bg and Icon children get their normal look back before the new tab is
            // highlighted.
            if (currentTab != null)
            {
                background = currentTab.Find("Bg").GetComponent<Image>();
                currentTab.Find("Icon").GetComponent<Image>().color = colorTabIconNormal;
                background.sprite = spriteTabNormal;
            }

            // Tabs are found by the name pattern "Tab (n)", so tab n in the hierarchy has to match
            // the equipment list at index n.
            currentTab = tabsParent.Find(string.Format("Tab ({0})", tabIndex));
            background = currentTab.Find("Bg").GetComponent<Image>();
            currentTab.Find("Icon").GetComponent<Image>().color = colorTabIconSelected;
            background.sprite = spriteTabSelected;
        }
    }

    void RecycleObjectsList()
    {
        itemsTabsContent.Clear();

        NGUITools.DestroyChildren(tabsContentParent);
    }

    #endregion

    public void ButtonClose()
    {
        if (!ScreenManager.Instance.Animating)
        {
            ScreenManager.Instance.Hide(this);

            // Closing at this tutorial step chains into the accessories tutorial and keeps the
            // in-game screen hidden for it.
            if (TutorialManager.Instance.activeTutorial == TutorialManager.TutorialName.BuyShoesStep3)
            {
                dontMakeScreenIngameVisible = true;
                TutorialManager.Instance.StartTutorial(TutorialManager.TutorialName.VisitAccessories);
            }
        }
    }

    public void ButtonClear()
    {
        // With false the coroutine skips the curtain and its wait, so each one runs to completion
        // inside StartCoroutine and the three can't overlap.
        if (selectedButtonShirt != null)
            StartCoroutine(DeselectEquipment(selectedButtonShirt, false));

        if (selectedButtonPants != null)
            StartCoroutine(DeselectEquipment(selectedButtonPants, false));

        if (selectedButtonShoes != null)
            StartCoroutine(DeselectEquipment(selectedButtonShoes, false));
    }

    /// <summary>
    /// Checks both totals together before changing anything. Then, for each category, it buys and
    /// equips the selected item, or unequips the category if nothing is selected, so the worn
    /// outfit ends up matching the preview.
    /// </summary>
    public void ButtonBuy()
    {
        //If any money, proceed
        if (SaveManager.Instance.CanSpendCoinsAndGems(totalPriceCoins, totalPriceGems))
        {
            //Check if equipment is owned...
            //If not, add to local inventory.
            //Either case, equip it.


            //Check if this is a new equipment, to buy and save it
            if (selectedButtonShirt != null)
            {

                // Only unowned items are added to the inventory, marked owned on their button and
                // logged as a spend; owned picks are just equipped.
                if (!PlayerEquipmentManager.Instance.IsEquipmentOwned(selectedButtonShirt.playerEquipment))
                {
                    PlayerEquipmentManager.Instance.AddEquipmentToInventory(selectedButtonShirt.playerEquipment);
                    selectedButtonShirt.SetOwned();
                    AnalyticsManager.LogSpendVirtualCurrency(
                        AnalyticsManager.SpendCurrencyCategory.Clothes, 
                        selectedButtonShirt.playerEquipment.referemceName, 
                        selectedButtonShirt.playerEquipment.priceCurrency == Prices.PriceCurrency.Gem ?
                        AnalyticsManager.CurrencyName.Gems : AnalyticsManager.CurrencyName.Coins,
                        selectedButtonShirt.playerEquipment.Price);
                }

                PlayerEquipmentManager.Instance.EquipEquipment(selectedButtonShirt.playerEquipment);
            }
            else
            {
                // No shirt in the preview means the shirt is taken off.
                PlayerEquipmentManager.Instance.DesequipEquipment(PlayerEquipment.Category.Shirt, -1);
            }

            if (selectedButtonPants != null)
            {
                if (!PlayerEquipmentManager.Instance.IsEquipmentOwned(selectedButtonPants.playerEquipment))
                {
                    PlayerEquipmentManager.Instance.AddEquipmentToInventory(selectedButtonPants.playerEquipment);
                    selectedButtonPants.SetOwned();
                    AnalyticsManager.LogSpendVirtualCurrency(
                        AnalyticsManager.SpendCurrencyCategory.Clothes, 
                        selectedButtonPants.playerEquipment.referemceName, 
                        selectedButtonPants.playerEquipment.priceCurrency == Prices.PriceCurrency.Gem ?
                        AnalyticsManager.CurrencyName.Gems : AnalyticsManager.CurrencyName.Coins,
                        selectedButtonPants.playerEquipment.Price);
                }

                PlayerEquipmentManager.Instance.EquipEquipment(selectedButtonPants.playerEquipment);
            }
            else
            {
                PlayerEquipmentManager.Instance.DesequipEquipment(PlayerEquipment.Category.Pants, -1);
            }

            if (selectedButtonShoes != null)
            {
                if (!PlayerEquipmentManager.Instance.IsEquipmentOwned(selectedButtonShoes.playerEquipment))
                {
                    PlayerEquipmentManager.Instance.AddEquipmentToInventory(selectedButtonShoes.playerEquipment);
                    selectedButtonShoes.SetOwned();
                    AnalyticsManager.LogSpendVirtualCurrency(
                        AnalyticsManager.SpendCurrencyCategory.Clothes, 
                        selectedButtonShoes.playerEquipment.referemceName, 
                        selectedButtonShoes.playerEquipment.priceCurrency == Prices.PriceCurrency.Gem ?
                        AnalyticsManager.CurrencyName.Gems : AnalyticsManager.CurrencyName.Coins, 
                        selectedButtonShoes.playerEquipment.Price);
                }

                PlayerEquipmentManager.Instance.EquipEquipment(selectedButtonShoes.playerEquipment);
            }
            else
            {
                PlayerEquipmentManager.Instance.DesequipEquipment(PlayerEquipment.Category.Shoes, -1);
            }

            GameManager.Instance.player.ResetAnimators();

            // Money is spent after the inventory changes, using the totals checked above.
            SaveManager.Instance.TrySpendCoins(totalPriceCoins);
            SaveManager.Instance.TrySpendGems(totalPriceGems);

            // Zeroing the totals disables the buy button through UpdatePrice. The bought items are
            // now owned, so deselecting them later won't subtract from the totals.
            totalPriceGems = 0;
            totalPriceCoins = 0;
            UpdatePrice();

            ScreenPopup.Instance.ShowPopupOk("Message", "PurchaseSuccessful");

            MasterAudio.PlaySoundAndForget("ui_spendMoney");
            
            // Saves locally now; the server save waits for EndHide through changedSomethingToSave.
            PlayerEquipmentManager.Instance.SaveEquipments();
            changedSomethingToSave = true;

            if (TutorialManager.Instance.activeTutorial == TutorialManager.TutorialName.BuyShoesStep3)
                TutorialManager.Instance.AdvanceTutorial();
        }
    }

    /// <summary>
    /// When no shirt is selected, the button opens the shirt tab (index 0) instead. The pants and
    /// shoes buttons below do the same with tabs 1 and 2.
    /// </summary>
    public void ButtonRemoveShirt()
    {
        if (selectedButtonShirt != null)
        {
            MasterAudio.PlaySoundAndForget("ui_button_clothes_remove");
            StartCoroutine(DeselectEquipment(selectedButtonShirt));
        }
        else
        {
            ButtonTab(0);
        }
    }

    public void ButtonRemovePants()
    {
        if (selectedButtonPants != null)
        {
            MasterAudio.PlaySoundAndForget("ui_button_clothes_remove");
            StartCoroutine(DeselectEquipment(selectedButtonPants));
        }
        else
        {
            ButtonTab(1);
        }
    }

    public void ButtonRemoveShoes()
    {
        if (selectedButtonShoes != null)
        {
            MasterAudio.PlaySoundAndForget("ui_button_clothes_remove");
            StartCoroutine(DeselectEquipment(selectedButtonShoes));
        }
        else
        {
            ButtonTab(2);
        }
    }

    public void TrySelectEquipment(ButtonPlayerEquipmentShop button)
    {
        // Taps are dropped while a coroutine is midway, so only one sequence at a time changes the
        // selected fields and the totals.
        if (selectingEquipment || deselectingEquipment)
            return;

        switch (button.playerEquipment.category)
        {
            case PlayerEquipment.Category.Shirt:
                // Tapping the selected button again takes the item off; tapping another button in
                // the same category replaces it through SelectEquipment.
                if (selectedButtonShirt == button)
                {
                    //close
                    StartCoroutine(DeselectEquipment(button));
                }
                else
                {
                    StartCoroutine(SelectEquipment(button));
                    MasterAudio.PlaySoundAndForget("ui_button_clothesStore_selected");
                }
                    break;
            case PlayerEquipment.Category.Pants:
                if (selectedButtonPants == button)
                {
                    //close
                    StartCoroutine(DeselectEquipment(button));
                }
                else
                {
                    StartCoroutine(SelectEquipment(button));
                    MasterAudio.PlaySoundAndForget("ui_button_clothesStore_selected");
                }
                    break;
            case PlayerEquipment.Category.Shoes:
                if (selectedButtonShoes == button)
                {
                    //close
                    StartCoroutine(DeselectEquipment(button));
                }
                else
                {
                    StartCoroutine(SelectEquipment(button));
                    MasterAudio.PlaySoundAndForget("ui_button_clothesStore_selected");
                }
                    break;
        }
    }

    /// <summary>
    /// Adds the item's price to the total for its currency if the item isn't owned, then triggers
    /// the curtain and waits 0.1 seconds. It then removes the previous pick in the category, which
    /// subtracts that pick's price if unowned. For example, swapping an unowned 150-coin shirt for
    /// an unowned 80-coin shirt takes the coin total from 150 to 230 and then to 80.
    /// </summary>
    public IEnumerator SelectEquipment(ButtonPlayerEquipmentShop button)
    {
        selectingEquipment = true;

        if (!PlayerEquipmentManager.Instance.IsEquipmentOwned(button.playerEquipment))
        {
            if (button.playerEquipment.priceCurrency == Prices.PriceCurrency.Coin)
                totalPriceCoins += button.playerEquipment.Price;
            else
                totalPriceGems += button.playerEquipment.Price;

            UpdatePrice();
        }

        button.Select();

        MasterAudio.PlaySoundAndForget("ui_button_clothesStore_curtainSound");
        curtains.SetTrigger("Change");

        Animator currentAnimator = null;
        Image currentIconSlot = null;
        Image currentImageEquip = null;

        switch (button.playerEquipment.category)
        {
            
            case PlayerEquipment.Category.Shirt:
                // The old button loses its highlight before the wait, but its slot and price stay
                // until after the wait.
                if (selectedButtonShirt != null)
                {
                    selectedButtonShirt.Deselect();
                }


                yield return new WaitForSeconds(.1f);

                if (selectedButtonShirt != null)
                {
                    // With false the coroutine has no yield, so it finishes before the next line;
                    // the field, slot and price are settled before the new button is assigned.
                    StartCoroutine(DeselectEquipment(selectedButtonShirt, false));
                }

                selectedButtonShirt = button;
                currentAnimator = shirtAnimator;
                currentIconSlot = iconSlotShirt;
                currentImageEquip = imageShirt;
                // Shown again here because the deselect above just hid it.
                slotShirt.gameObject.SetActive(true);
                break;

            case PlayerEquipment.Category.Pants:
                if (selectedButtonPants != null)
                {
                    selectedButtonPants.Deselect();
                }

                yield return new WaitForSeconds(.1f);

                if (selectedButtonPants != null)
                {
                    StartCoroutine(DeselectEquipment(selectedButtonPants, false));
                }

                selectedButtonPants = button;
                currentAnimator = pantsAnimator;
                currentIconSlot = iconSlotPants;
                currentImageEquip = imagePants;
                slotPants.gameObject.SetActive(true);
                break;

            case PlayerEquipment.Category.Shoes:
                if (selectedButtonShoes != null)
                {
                    selectedButtonShoes.Deselect();
                }

                yield return new WaitForSeconds(.1f);

                if (selectedButtonShoes != null)
                {
                    StartCoroutine(DeselectEquipment(selectedButtonShoes, false));
                }

                selectedButtonShoes = button;
                currentAnimator = shoesAnimator;
                currentIconSlot = iconSlotShoes;
                currentImageEquip = imageShoes;
                slotShoes.gameObject.SetActive(true);
                break;
        }

        currentIconSlot.sprite = button.playerEquipment.iconSprite;

        // Custom-colored items get a color swap on the preview layer, and the slot icon reuses the
        // button icon's material. Other items clear both materials so a previous item's colors
        // don't carry over.
        if (button.playerEquipment.customColor)
        {
            ColorSwapTool.Instance.ChangeToTargetColors(currentImageEquip, button.playerEquipment.listColorSwap);
            currentIconSlot.material = button.imageIcon.material;
        }
        else
        {
            currentImageEquip.material = null;
            currentIconSlot.material = null;
        }

        currentAnimator.runtimeAnimatorController = button.playerEquipment.animatorController;
        currentAnimator.GetComponent<Image>().enabled = true;

        // Every layer restarts Idle at time 0, so the new piece animates in step with the head,
        // the body and the other pieces.
        shirtAnimator.Play("Idle", -1, 0f);
        pantsAnimator.Play("Idle", -1, 0f);
        shoesAnimator.Play("Idle", -1, 0f);

        playerHeadAnimator.Play("Idle", -1, 0f);
        playerBodyAnimator.Play("Idle", -1, 0f);

        selectingEquipment = false;
    }

    /// <summary>
    /// Clears a category's preview and slot, and subtracts the item's price if it is still unowned.
    /// With animateCurtains true it plays the curtain and waits 0.1 seconds first; with false it
    /// has no yield and completes inside the StartCoroutine call.
    /// </summary>
    public IEnumerator DeselectEquipment(ButtonPlayerEquipmentShop button, bool animateCurtains = true)
    {
        deselectingEquipment = true;

        button.Deselect();

        if (animateCurtains)
        {
            MasterAudio.PlaySoundAndForget("ui_button_clothesStore_curtainSound");
            curtains.SetTrigger("Change");

            //Wait for curtain to close to remove
            yield return new WaitForSeconds(.1f);
        }

        switch (button.playerEquipment.category)
        {
            case PlayerEquipment.Category.Shirt:
                selectedButtonShirt = null;
                shirtAnimator.runtimeAnimatorController = null;
                slotShirt.SetActive(false);
                shirtAnimator.GetComponent<Image>().enabled = false;
                break;

            case PlayerEquipment.Category.Pants:
                selectedButtonPants = null;
                pantsAnimator.runtimeAnimatorController = null;
                slotPants.SetActive(false);
                pantsAnimator.GetComponent<Image>().enabled = false;
                break;

            case PlayerEquipment.Category.Shoes:
                selectedButtonShoes = null;
                shoesAnimator.runtimeAnimatorController = null;
                slotShoes.SetActive(false);
                shoesAnimator.GetComponent<Image>().enabled = false;
                break;
        }

        if (!PlayerEquipmentManager.Instance.IsEquipmentOwned(button.playerEquipment))
        {
            if (button.playerEquipment.priceCurrency == Prices.PriceCurrency.Coin)
                totalPriceCoins -= button.playerEquipment.Price;
            else
                totalPriceGems -= button.playerEquipment.Price;

            UpdatePrice();
        }

        deselectingEquipment = false;

        // The price sound plays only while something is still left to pay.
        if (totalPriceCoins > 0 || totalPriceGems > 0)
            MasterAudio.PlaySoundAndForget("ui_button_clothesStore_priceChangeSound");
    }

    private void UpdatePrice()
    {
        textPriceCoins.text = totalPriceCoins.ToString();
        textPriceGems.text = totalPriceGems.ToString();

        // Buying is enabled when either total is positive, so changes made only with owned items
        // don't enable it.
        buttonBuy.interactable = totalPriceGems > 0 || totalPriceCoins > 0;
    }

    public void UpdateAvatarAnimator()
    {
        // Copies the current avatar's head and body controllers and default sprites onto the
        // preview, sizes them natively and then doubles them. It then applies the avatar's color
        // swap or clears the materials.
        PlayerAvatar avatar = PlayerAvatarManager.Instance.currentAvatar;

        playerHeadAnimator.runtimeAnimatorController = avatar.animatorControllerHead;
        playerBodyAnimator.runtimeAnimatorController = avatar.animatorControllerBody;

        imageHead.sprite = avatar.spriteHeadDefaultFrame;
        imageBody.sprite = avatar.spriteBodyDefaultFrame;
        imageHead.SetNativeSize();
        imageBody.SetNativeSize();
        imageHead.transform.SetScale(2f);
        imageBody.transform.SetScale(2f);

        if (avatar.customColor)
        {
            ColorSwapTool.Instance.ChangeToTargetColors(imageHead, avatar.listColorSwap);
            ColorSwapTool.Instance.ChangeToTargetColors(imageBody, avatar.listColorSwap);
        }
        else
        {
            imageHead.material = null;
            imageBody.material = null;
        }
    }

    public void ButtonClickPlayer()
    {
        // All five layers get the same trigger so the outfit moves together with the body.
        shirtAnimator.SetTrigger("Move");
        pantsAnimator.SetTrigger("Move");
        shoesAnimator.SetTrigger("Move");
        playerHeadAnimator.SetTrigger("Move");
        playerBodyAnimator.SetTrigger("Move");
    }

    public void ButtonAvatar()
    {
        if (!ScreenManager.Instance.Animating)
        {
            // The avatar screen is shown on top while this screen fades and stops taking input;
            // SetVisible(true) restores it.
            ScreenManager.Instance.ShowUpon(ScreenManager.Instance.screenBuyAvatar, 0f, true);
            SetVisible(false);
        }
    }
}

/*
 * Runs the accessory shop screen. Each Show builds four tab pages of accessory buttons from the
 * player's accessory list, filtered by health, critical, evasion, and luck or no stat, and the
 * hide animation's end destroys them again. Choosing an item adds its price to a coin or gem total
 * and puts its icon in the preview slot; choosing another item or removing it subtracts that
 * price, so the totals track only the current selection. ButtonBuy spends the totals, adds the
 * item to the inventory and saves equipment, and a server save follows when the screen closes.
 * ScreenManager.Animating is raised while the open and hide tweens play and blocks closing.
 */
using DarkTonic.MasterAudio;
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;


public class ScreenAccessoriesShop : MonoBehaviour, IScreen
{
    bool initialized = false;
    /// <summary>
    /// Price of the selected item in coins, or 0; SelectEquipment adds to it and DeselectEquipment
    /// subtracts from it, and totalPriceGems below works the same way for gems.
    /// </summary>
    int totalPriceCoins;
    int totalPriceGems;

    public Transform contentScreen;
    public CanvasGroup canvasGroupContent;
    public Image imageBlackMask;
    public Button buttonBuy;
    public GameObject slotAccessory;
    public Image iconSlotAccessory;

    public TextMeshProUGUI textName;
    public TextMeshProUGUI textDescription;

    [Header("Price")]
    public TextMeshProUGUI textPriceCoins;
    public TextMeshProUGUI textPriceGems;
    public GameObject priceCoins;
    public GameObject priceGems;

    [Header("Tabs")]
    public Transform tabsParent;
    public RectTransform firstTab;
    public Transform currentTab;

    [Header("Items List")]
    public ScrollRect scrollRectObjects;
    public ScrollRect[] scrollRects;

    public List<GameObject> itemsTabsContent;
    public GameObject tabsContentPrefab;
    public Transform tabsContentParent;

    /// <summary>
    /// Page now shown. After RecycleObjectsList destroys the pages, Unity's null check treats this
    /// as empty, so ButtonTab skips hiding it on the next Show.
    /// </summary>
    GameObject currentTabContent;
    /// <summary>
    /// -1 means no tab is chosen, so the ButtonTab(0) call in Initialize always gets past its
    /// same-tab check.
    /// </summary>
    int currentTabIndex = -1;

    public ButtonPlayerEquipmentAccessoriesShop prefabButtonPlayerEquipmentAccessory;
    public Transform parentTabs;
    public Sprite spriteTabNormal;
    public Sprite spriteTabSelected;
    public Color colorTabIconNormal;
    public Color colorTabIconSelected;

    /// <summary>
    /// Set by a purchase; EndHide reads it to decide whether to save on the server.
    /// </summary>
    bool changedSomethingToSave = false;
    /// <summary>
    /// Show clears this after starting the music, so the intro and loop start only on the first
    /// Show after it is set true again.
    /// </summary>
    public bool canPlayMenuMusic;

    public ButtonPlayerEquipmentAccessoriesShop selectedButtonAccessory;
    /// <summary>
    /// Raised while SelectEquipment or DeselectEquipment runs; TrySelectEquipment ignores clicks
    /// while either flag is set.
    /// </summary>
    bool selectingEquipment;
    bool deselectingEquipment;

    void Awake()
    {
        // ButtonTab returns the current tab to its normal look before marking the new one, so the
        // first tab is current until a tab is chosen.
        currentTab = firstTab;
    }

    /// <summary>
    /// Show the inventory screen.
    /// </summary>
    public void Show(float delay = 0)
    {
        // Cleared on each visit, so only purchases made during this visit cause the server save in
        // EndHide.
        changedSomethingToSave = false;
        InputManager.Instance.detectionEnabled = false;

        if (canPlayMenuMusic)
        {
            MasterAudio.Instance.crossFadeTime = 0.15f;
            MasterAudio.TriggerPlaylistClip("town_store_accessories_intro");
            // The intro clip plays now and the loop clip is queued to follow it.
            MasterAudio.QueuePlaylistClip("town_store_accessories_loop");
            canPlayMenuMusic = false;
        }

        gameObject.SetActive(true);
        // Initialize sets the content scale to 1 and AnimateOpen then sets it to 0 for the pop-in.
        // In the reverse order the screen would appear at full size with no animation.
        Initialize();
        AnimateOpen();
        ScreenManager.Instance.screenIngame.SetVisible(false);
    }

    /// <summary>
    /// Hide the inventory screen.
    /// </summary>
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
        {
            ButtonClose();
        }
    }

    /// <summary>
    /// End method for when the screen shows.
    /// </summary>
    void EndShow()
    {
        ScreenManager.Instance.Animating = false;
        ScreenManager.Instance.screenInfoAboveUI.ShowMoney();
    }

    /// <summary>
    /// End method for when the screen hides.
    /// </summary>
    void EndHide()
    {
        ScreenManager.Instance.Animating = false;
        gameObject.SetActive(false);
        GameManager.Instance.player.ResetAnimators();
        // Pages are destroyed here and rebuilt by the next Initialize, so each visit lists
        // equipment as it stands when the screen opens.
        RecycleObjectsList();
        ScreenManager.Instance.screenIngame.SetVisible(true);

        if (changedSomethingToSave)
        {
            AccountManager.Instance.TrySaveGameOnServer();
        }
    }

    /// <summary>
    /// Animate open screen.
    /// </summary>
    void AnimateOpen()
    {
        imageBlackMask.SetAlpha(0);
        contentScreen.SetScale(0);

        ScreenManager.Instance.Animating = true;
        // SetUpdate(true) runs these tweens on unscaled time, so they play even when
        // Time.timeScale is 0; EndShow clears Animating when the scale tween ends.
        contentScreen.DOScale(1, 0.35f).SetEase(Ease.OutBack).SetUpdate(true)
            .OnComplete(new TweenCallback(EndShow));
        imageBlackMask.DOFade(1, 0.2f).SetUpdate(true);
    }

    /// <summary>
    /// Animate close screen.
    /// </summary>
    void AnimateHide()
    {
        ScreenManager.Instance.Animating = true;
        imageBlackMask.DOFade(0, 0.2f).SetUpdate(true);
        contentScreen.DOScale(0, 0.2f).SetUpdate(true).SetEase(Ease.InOutQuad)
            .OnComplete(new TweenCallback(EndHide));
    }

    public void SetVisible(bool visible)
    {
        if (visible)
        {
            // Raycasts are turned back on only after the fade-in completes.
            canvasGroupContent.DOFade(1, 0.2f).SetUpdate(true)
            .OnComplete(() =>
            {
                canvasGroupContent.blocksRaycasts = true;
            });
        }
        else
        {
            // Raycasts are cut before fading out, so the content takes no clicks while it
            // disappears.
            canvasGroupContent.blocksRaycasts = false;
            canvasGroupContent.DOFade(0, 0.1f).SetUpdate(true);
        }
    }

    void Initialize()
    {
        contentScreen.SetScale(1);

        currentTabIndex = -1;

        buttonBuy.interactable = true;
        // No item is selected yet, so both totals start at 0. With both at 0, UpdatePrice disables
        // the buy button and leaves the price labels as they were.
        totalPriceGems = 0;
        totalPriceCoins = 0;
        UpdatePrice();

        // The selection is dropped without DeselectEquipment; on later opens, the button it
        // pointed to was already destroyed in EndHide.
        selectedButtonAccessory = null;
        slotAccessory.SetActive(false);

        // An item with several positive stats appears in each matching tab. For example, health 5
        // and critical 3 put it in tabs 0 and 1. The fourth list takes luck items plus items whose
        // four stats are all 0.
        List<PlayerEquipment>[] playerEquipmentLists = new List<PlayerEquipment>[]
        {
            PlayerEquipmentManager.Instance.equipmentLists[(int)PlayerEquipment.Category.Accessory].equipmentList.FindAll(x => x.health > 0),
            PlayerEquipmentManager.Instance.equipmentLists[(int)PlayerEquipment.Category.Accessory].equipmentList.FindAll(x => x.critical > 0),
            PlayerEquipmentManager.Instance.equipmentLists[(int)PlayerEquipment.Category.Accessory].equipmentList.FindAll(x => x.evasion > 0),
            PlayerEquipmentManager.Instance.equipmentLists[(int)PlayerEquipment.Category.Accessory].equipmentList.FindAll(x => x.lucky > 0 || x.health == 0 && x.lucky == 0  && x.critical == 0 && x.evasion == 0)
        };

        // Tab i matches page i in itemsTabsContent and the button named "Tab (i)". This holds
        // because RecycleObjectsList empties the list on every hide.
        for (int i = 0; i < playerEquipmentLists.Length; i++)
        {
            GameObject itemsTabContent = Instantiate(tabsContentPrefab, tabsContentParent);
            itemsTabContent.name = "Tab Content " + i;
            itemsTabsContent.Add(itemsTabContent);

            UpdateObjectsList(playerEquipmentLists[i], itemsTabContent.transform, i);
            // Pages start hidden; ButtonTab(0) shows the first one.
            itemsTabContent.gameObject.SetActive(false);
        }

        initialized = true;
        ButtonTab(0);
        scrollRectObjects.content = currentTabContent.GetComponent<RectTransform>();
    }

    /// <summary>
    /// Orders one tab's items and creates a button for each. Collection items are kept together in
    /// groups, and each group is placed among the plain items by OrderValue.
    /// </summary>
    void UpdateObjectsList(List<PlayerEquipment> playerEquipmentList, Transform parent, int index)
    {
        List<PlayerEquipment> orderedList = new List<PlayerEquipment>();
        List<PlayerEquipment> sortedByOrder = playerEquipmentList.FindAll(x => x.isCollection == true).OrderBy(x => x.collectionId).ToList();
        List<PlayerEquipment> sortedByOrderNotCollection = playerEquipmentList.FindAll(x => x.isCollection == false).OrderBy(x => x.OrderValue).ToList();
        int maxCollectionId = sortedByOrder.Count > 0 ? sortedByOrder.Max(x => x.collectionId) : 0;
        // Ids are read as 1..max. Ids with no item in this list give empty groups, which are
        // dropped before x[0] is read for each group.
        List<PlayerEquipment>[] sortedByCollection = new List<PlayerEquipment>[maxCollectionId];

        for (int i = 0; i < maxCollectionId; i++)
        {
            // Collection items with a collectionId below 1 match no group and get no button.
            sortedByCollection[i] = sortedByOrder.FindAll(x => x.collectionId == i + 1);
            // OrderBy is stable, so the descending unlocked sort puts unlocked items first and
            // keeps OrderValue order within the unlocked and locked items.
            sortedByCollection[i] = sortedByCollection[i].OrderBy(x => x.OrderValue).OrderByDescending(x => x.IsUnlocked()).ToList();
        }

        if (sortedByOrder.Count > 0)
        {
            // Groups are ordered by their first item. After the sort above, that is the lowest
            // unlocked item, or the lowest locked one if none is unlocked.
            sortedByCollection = sortedByCollection.Where(x => x.Count > 0).OrderBy(x => x[0].OrderValue).ToArray();
        }

        // With no plain items, the groups are listed back to back.
        if (sortedByOrderNotCollection.Count == 0)
        {
            for (int i = 0; i < sortedByCollection.Length; i++)
            {
                orderedList.AddRange(sortedByCollection[i]);
            }
        }
        else
        {
            orderedList.AddRange(sortedByOrderNotCollection);

            for (int i = 0; i < sortedByCollection.Length; i++)
            {
                // A group whose first item is not below the last plain item goes at the end;
                // otherwise it goes before the first plain item with a larger OrderValue. Example:
                // plain items 10, 20, 30 with groups headed 5, 15 and 35 give group 5, 10, group
                // 15, 20, 30, group 35.
                if (sortedByCollection[i][0].OrderValue >= sortedByOrderNotCollection[sortedByOrderNotCollection.Count - 1].OrderValue)
                {
                    orderedList.AddRange(sortedByCollection[i]);
                }
                else
                {
                    for (int j = 0; j < sortedByOrderNotCollection.Count; j++)
                    {
                        if (sortedByCollection[i][0].OrderValue < sortedByOrderNotCollection[j].OrderValue)
                        {
                            // IndexOf finds the plain item's current position, which has shifted
                            // as earlier groups were inserted.
                            orderedList.InsertRange(orderedList.IndexOf(sortedByOrderNotCollection[j]), sortedByCollection[i]);
                            break;
                        }
                    }
                }
            }
        }

        int count = 0;

        foreach (PlayerEquipment equipment in orderedList)
        {
            ButtonPlayerEquipmentAccessoriesShop buttonAccessory = Instantiate(prefabButtonPlayerEquipmentAccessory, parent);
            buttonAccessory.Set(equipment);
            buttonAccessory.gameObject.SetActive(true);

            // Only the first button of tab 0 is preselected, so the shop opens with an item, its
            // text and its price shown.
            if (index == 0 && count == 0)
            {
                StartCoroutine(SelectEquipment(buttonAccessory));
                count++;
            }
        }
    }

    public void ButtonTab(int tabIndex)
    {
        // Clicking the tab that is already open does nothing.
        if (tabIndex != currentTabIndex)
        {
            currentTabIndex = tabIndex;

            if (currentTabContent)
            {
                currentTabContent.SetActive(false);
            }
            
            itemsTabsContent[tabIndex].SetActive(true);
            currentTabContent = itemsTabsContent[tabIndex];

            scrollRectObjects.content = currentTabContent.GetComponent<RectTransform>();
            // A value of 1 scrolls the new page to its top.
            scrollRectObjects.verticalNormalizedPosition = 1;

            Image bg = null;

            if (currentTab != null)
            {
                bg = currentTab.Find("Bg").GetComponent<Image>();
                currentTab.Find("Icon").GetComponent<Image>().color = colorTabIconNormal;
                bg.sprite = spriteTabNormal;
            }

            // Tab buttons must be children of tabsParent named "Tab (n)", each with "Bg" and
            // "Icon" children.
            currentTab = tabsParent.Find(string.Format("Tab ({0})", tabIndex));
            bg = currentTab.Find("Bg").GetComponent<Image>();
            currentTab.Find("Icon").GetComponent<Image>().color = colorTabIconSelected;
            bg.sprite = spriteTabSelected;
        }
    }

    void RecycleObjectsList()
    {
        itemsTabsContent.Clear();
        NGUITools.DestroyChildren(tabsContentParent);
    }

    /// <summary>
    /// Click on the close button.
    /// </summary>
    public void ButtonClose()
    {
        if (!ScreenManager.Instance.Animating)
        {
            ScreenManager.Instance.Hide(this);
        }
    }

    public void ButtonBuy()
    {
        // Nothing happens if the player can't afford the totals.
        if (SaveManager.Instance.CanSpendCoinsAndGems(totalPriceCoins, totalPriceGems))
        {
            if (selectedButtonAccessory != null)
            {
                PlayerEquipmentManager.Instance.AddEquipmentToInventory(selectedButtonAccessory.playerEquipment);
                selectedButtonAccessory.SetOwned();
                AnalyticsManager.LogSpendVirtualCurrency(AnalyticsManager.SpendCurrencyCategory.Accessories, selectedButtonAccessory.playerEquipment.referemceName, 
                    selectedButtonAccessory.playerEquipment.priceCurrency == Prices.PriceCurrency.Gem ? AnalyticsManager.CurrencyName.Gems : AnalyticsManager.CurrencyName.Coins,
                    selectedButtonAccessory.playerEquipment.Price);
            }

            SaveManager.Instance.TrySpendCoins(totalPriceCoins);
            SaveManager.Instance.TrySpendGems(totalPriceGems);
            if (selectedButtonAccessory != null)
            {
                // DeselectEquipment runs at once and subtracts the price again, so both totals
                // return to 0 and UpdatePrice turns the buy button off.
                StartCoroutine(DeselectEquipment(selectedButtonAccessory));
            }
            UpdatePrice();
            ScreenPopup.Instance.ShowPopupOk("Message", "PurchaseSuccessful");
            MasterAudio.PlaySoundAndForget("ui_spendMoney");
            // Equipment is saved now; the server save waits until EndHide.
            PlayerEquipmentManager.Instance.SaveEquipments();
            changedSomethingToSave = true;
        }
    }

    public void ButtonRemoveAccessory()
    {
        if (selectedButtonAccessory != null)
        {
            MasterAudio.PlaySoundAndForget("ui_button_clothes_remove");
            StartCoroutine(DeselectEquipment(selectedButtonAccessory));
        }
        else
        {
            // With nothing selected, this only returns to the first tab.
            ButtonTab(0);
        }
    }

    public void TrySelectEquipment(ButtonPlayerEquipmentAccessoriesShop button)
    {
        // Clicking the selected item again is ignored, so its price is not added twice.
        if (selectingEquipment || deselectingEquipment || selectedButtonAccessory == button)
        {
            return;
        }

        StartCoroutine(SelectEquipment(button));
        MasterAudio.PlaySoundAndForget("ui_button_clothesStore_selected");
    }

    public IEnumerator SelectEquipment(ButtonPlayerEquipmentAccessoriesShop button)
    {
        selectingEquipment = true;

        // Any currency other than Coin is counted as gems.
        if (button.playerEquipment.priceCurrency == Prices.PriceCurrency.Coin)
        {
            totalPriceCoins += button.playerEquipment.Price;
        }
        else
        {
            totalPriceGems += button.playerEquipment.Price;
        }

        UpdatePrice();

        textDescription.text = button.playerEquipment.Description("#00A273");
        textName.text = button.playerEquipment.Name;

        button.Select();

        MasterAudio.PlaySoundAndForget("ui_button_clothesStore_curtainSound");

        if (selectedButtonAccessory != null)
        {
            selectedButtonAccessory.Deselect();
        }

        // The previous item is removed after the new price is added. Its DeselectEquipment runs
        // immediately and nulls selectedButtonAccessory and hides the slot; the next lines then
        // restore both. If this came after them, the slot would end up hidden.
        if (selectedButtonAccessory != null)
        {
            StartCoroutine(DeselectEquipment(selectedButtonAccessory));
        }

        selectedButtonAccessory = button;
        slotAccessory.SetActive(true);
        iconSlotAccessory.sprite = button.playerEquipment.iconSprite;

        // Without customColor, the material is cleared so a color swap from the previous item does
        // not stay on the icon.
        if (button.playerEquipment.customColor)
        {
            ColorSwapTool.Instance.ChangeToTargetColors(iconSlotAccessory, button.playerEquipment.listColorSwap);
        }
        else
        {
            iconSlotAccessory.material = null;
        }

        // StartCoroutine runs the body up to this single yield at once, so the flag is set only
        // during that synchronous run.
        selectingEquipment = false;
        yield return new WaitForSeconds(0.01f);
    }

    public IEnumerator DeselectEquipment(ButtonPlayerEquipmentAccessoriesShop button)
    {
        deselectingEquipment = true;

        button.Deselect();

        selectedButtonAccessory = null;
        slotAccessory.SetActive(false);

        if (button.playerEquipment.priceCurrency == Prices.PriceCurrency.Coin)
        {
            totalPriceCoins -= button.playerEquipment.Price;
        }
        else
        {
            totalPriceGems -= button.playerEquipment.Price;
        }

        UpdatePrice();
        deselectingEquipment = false;

        // The sound plays only if a price remains, as when switching items. Going from A at 100
        // coins to B at 50 gems leaves coins 0 and gems 50, so it plays; a plain removal leaves
        // both at 0 and stays silent.
        if (totalPriceCoins > 0 || totalPriceGems > 0)
        {
            MasterAudio.PlaySoundAndForget("ui_button_clothesStore_priceChangeSound");
        }

        yield break;
    }

    void UpdatePrice()
    {
        // Only one label shows, and gems take priority: with gems 50 and coins 100, the gem price
        // shows.
        if (totalPriceGems > 0)
        {
            textPriceGems.text = totalPriceGems.ToString();
            priceCoins.SetActive(false);
            priceGems.SetActive(true);
        }
        else if (totalPriceCoins > 0)
        {
            textPriceCoins.text = totalPriceCoins.ToString();
            priceCoins.SetActive(true);
            priceGems.SetActive(false);
        }

        buttonBuy.interactable = totalPriceGems > 0 || totalPriceCoins > 0;
    }
}

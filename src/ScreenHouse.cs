/*
 * Drives the house screen: it shows the friend-visit, decorate and upgrade buttons, runs a
 * one-time intro animation for them, and builds a tab of item buttons for each decoration list
 * held by HouseEditorManager. Show calls Initialize, which builds the tabs on the first call and
 * refreshes the buttons on later calls. ButtonEdit enters edit mode, where purchases, saving and a
 * test-walk toggle are offered. ButtonSave, ConfirmBuyAll and ConfirmCancel leave edit mode
 * through CloseEditContent. Most actions only switch panels, tween UI and set flags on
 * HouseEditorManager, InputManager and the player, while server calls and purchase popups report
 * back through method names passed as strings.
 */
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using Firebase.Analytics;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;
using static DecorationItem;

/// <summary>
/// Screen component for the house, driven through IScreen's Show and Hide. It keeps the built item
/// buttons in allButtonHouseItems so other code can look them up by category and id.
/// </summary>
public class ScreenHouse : MonoBehaviour, IScreen
{
    /// <summary>
    /// One content object per HouseEditorManager item list, in the same order, so a tab index from
    /// ButtonTab selects the matching list's content.
    /// </summary>
    public List<GameObject> itemsTabsContent;

    [Header("Referencias")]
    public Transform tabsContentParent;
    public Transform subTabsContentParent;
    public GameObject tabsContentPrefab;

    public RectTransform imageBackgroundSubItems;

    public Transform editContent;
    public Transform mainButtons;

    public GameObject visitFriendsButtons;
    public GameObject buttonNextHouse;
    public Image imageBackgroundMaskVisitFriends;
    public Transform contentVisitFriends;
    public Transform contentSearchFriend;
    public TextMeshProUGUI textUserId;
    public TextMeshProUGUI textFriendId;
    public TMP_InputField inputFriendId;

    public Image imageBackgroundMaskUpgradeHouse;
    public Transform contentUpgradeHouse;
    public TextMeshProUGUI textUpgradeHousePrice;
    public TextMeshProUGUI textHouseUpgradeLevel;

    [Header("Intro")]
    public GameObject tutorialButtons;
    public Image imageBlackMaskTutorialButtons;
    public RectTransform buttonVisitFriends;
    public RectTransform buttonDecorate;
    public RectTransform buttonUpgrade;
    public RectTransform buttonTutorialVisitFriends;
    public RectTransform buttonTutorialDecorate;
    public RectTransform buttonTutorialUpgrade;


    public GameObject buttonSave;
    public GameObject buttonBuy;
    public GameObject totalPriceContent;

    public Transform buttonShare;
    public Toggle toggleMovePlayer;
    public Image imageTogglePaused;

    public ScrollRect scrollRectItems;
    public ScrollRect scrollRectSubItems;

    public RectTransform topContent;

    public ButtonHouseItem prefabButtonHouseItem;
    public ButtonCollectionItem prefabButtonCollectionItem;
    public RemoveItemArea removeItemArea;

    public Transform parentTabs;

    public TextMeshProUGUI textTotalPriceCoins;
    public TextMeshProUGUI textTotalPriceGems;
    /// <summary>
    /// Content object of the tab now shown; ButtonTab hides it before showing another.
    /// </summary>
    private GameObject currentTabContent;
    /// <summary>
    /// Starts at -1 so the first ButtonTab(0) call is not skipped by the same-tab check.
    /// </summary>
    private int currentTabIndex = -1;
    private Transform currentTab;

    /// <summary>
    /// Wall and floor buttons marked as used by the current room. Initialize deselects these and
    /// finds them again on each call.
    /// </summary>
    public ButtonHouseItem currentButtonWallSelected;
    public ButtonHouseItem currentButtonFloorSelected;
    public Sprite spriteTabNormal;
    public Sprite spriteTabSelected;

    public GameObject leftBottomBarWithShop;
    public GameObject leftBottomBarOnlyOptions;

    /// <summary>
    /// Holds every ButtonHouseItem built by UpdateDecorationsList, including those inside
    /// collection sub-tabs. Lookups match on both category and id, since ids alone may repeat
    /// across categories.
    /// </summary>
    public List<ButtonHouseItem> allButtonHouseItems = new List<ButtonHouseItem>();

    [Header("TEMP")]
    public TextMeshProUGUI textTestHouse;

    /// <summary>
    /// While true, ToggleMovePlayer returns at once. Hide sets it so that turning the toggle off
    /// there does not run the edit-mode branch.
    /// </summary>
    private bool dontExecuteToggle;
    /// <summary>
    /// Set after the first Initialize builds the tabs, so the buttons are built only once.
    /// </summary>
    private bool initialized;

    /// <summary>
    /// Collection button whose sub-tab is open, or null when none is open. OpenCollection,
    /// CloseCollection and CloseEditContent all read it.
    /// </summary>
    private ButtonCollectionItem currentButtonCollectionItem;

    /// <summary>
    /// The delay argument is not used. Initialize runs before the object is activated, and it
    /// activates the object itself when it has to start the intro coroutine.
    /// </summary>
    public void Show(float delay = 0)
    {
        Initialize();
        dontExecuteToggle = false;
        gameObject.SetActive(true);
    }

    /// <summary>
    /// Leaving the screen during a test walk resets the toggle and the main buttons, so the next
    /// visit starts outside test mode.
    /// </summary>
    public void Hide()
    {
        // isOn true means the player is walking in test mode. The flag is raised first so that any
        // ToggleMovePlayer call caused by changing isOn returns early.
        if (toggleMovePlayer.isOn)
        {
            dontExecuteToggle = true;
            ResetScreen();
            toggleMovePlayer.isOn = false;
            imageTogglePaused.enabled = true;
        }
        gameObject.SetActive(false);
    }
    public void Confirm() {}
    /// <summary>
    /// Ignores the back action while ScreenManager reports a screen animation in progress.
    /// </summary>
    public void Back() 
    {
        if(ScreenManager.Instance.Animating == false)
        {
            ButtonBack();
        }
    }

    private void ButtonBack()
    {
    }


    /// <summary>
    /// Brings the popups and overlays to their closed state: panels at scale 0 and masks disabled
    /// and transparent. The edit panel is parked below view at -180, and ShowEditContent later
    /// slides it to 0.
    /// </summary>
    private void Start()
    {
        contentVisitFriends.SetScale(0);
        contentSearchFriend.SetScale(0);
        contentUpgradeHouse.SetScale(0);
        contentVisitFriends.parent.gameObject.SetActive(true);
        imageBackgroundMaskVisitFriends.enabled = false;
        imageBackgroundMaskVisitFriends.SetAlpha(0);
        imageBackgroundMaskUpgradeHouse.enabled = false;
        imageBackgroundMaskUpgradeHouse.SetAlpha(0);

        toggleMovePlayer.gameObject.SetActive(false);

        buttonSave.SetActive(false);
        buttonBuy.SetActive(false);
        totalPriceContent.SetActive(false);

        editContent.gameObject.SetActive(true);
        mainButtons.gameObject.SetActive(true);
        editContent.SetLocalPositionY(-180);
    }

    /// <summary>
    /// Hides the test toggle and brings the main buttons back in.
    /// </summary>
    private void ResetScreen()
    {
        toggleMovePlayer.gameObject.SetActive(false);
        ShowMainButtons();
    }

    /// <summary>
    /// Builds the tabs on the first call only; later calls just call RefreshInfo on each existing
    /// button. Both paths then select tab 0, reset the scroll and mark the room's current floor and
    /// wall buttons.
    /// </summary>
    private void Initialize()
    {
        if (!initialized)
        {
            // For each item list, one hidden content object is created under tabsContentParent and
            // filled with buttons. itemsTabsContent therefore ends up in item-list order.
            currentTabIndex = -1;
            for (int i = 0; i < HouseEditorManager.Instance.itemLists.Length; i++)
            {
                GameObject newTab = Instantiate(tabsContentPrefab, tabsContentParent);
                newTab.name = HouseEditorManager.Instance.itemLists[i].name;
                itemsTabsContent.Add(newTab);
                UpdateDecorationsList(HouseEditorManager.Instance.itemLists[i], newTab.transform);
                newTab.gameObject.SetActive(false);
            }
            initialized = true;
        }
        else
        {
            // The buttons already exist, so only their shown info is refreshed (for example owned
            // counts or locks).
            for (int i = 0; i < allButtonHouseItems.Count; i++)
            {
                allButtonHouseItems[i].RefreshInfo();
            }
        }

        leftBottomBarWithShop.SetActive(false);
        leftBottomBarOnlyOptions.SetActive(true);

        // ButtonTab returns early when tab 0 is already current. The scroll content is therefore
        // set again on the next lines in either case.
        ButtonTab(0);
        scrollRectItems.content = currentTabContent.GetComponent<RectTransform>();
        scrollRectItems.horizontalNormalizedPosition = 0;

        // A button must exist for the room's current floor and wall ids, since Select is called on
        // the lookup result without a null check. The buttons picked before the house was loaded
        // again are let go first, so picking one of them again takes its copy from the inventory.
        if (currentButtonFloorSelected != null)
            currentButtonFloorSelected.Deselect();
        if (currentButtonWallSelected != null)
            currentButtonWallSelected.Deselect();
        currentButtonFloorSelected = allButtonHouseItems.Find(x => x.decorationItem.category == DecorationItem.Category.Floor && x.decorationItem.id == HouseEditorManager.Instance.currentHouse.CurrentRoom.currentFloor.id);
        currentButtonFloorSelected.Select(false);
        currentButtonWallSelected = allButtonHouseItems.Find(x => x.decorationItem.category == DecorationItem.Category.Wall && x.decorationItem.id == HouseEditorManager.Instance.currentHouse.CurrentRoom.currentWall.id);
        currentButtonWallSelected.Select(false);

        // The intro is keyed on a PlayerPrefs flag, so it plays only the first time this screen is
        // initialized on a device. The flag is written before the intro starts, so the intro will
        // not play again even if it is cut short.
        if(PlayerPrefs.GetInt("AlreadyVisitedHouse") == 1)
        {
            buttonVisitFriends.gameObject.SetActive(true);
            buttonDecorate.gameObject.SetActive(true);
            buttonUpgrade.gameObject.SetActive(true);
            tutorialButtons.SetActive(false);
        }
        else
        {
            PlayerPrefs.SetInt("AlreadyVisitedHouse", 1);
            // The object is activated here because Unity cannot start a coroutine on an inactive
            // GameObject, and Show activates it only after Initialize returns.
            gameObject.SetActive(true);
            StartCoroutine(ShowTutorialButtons());
        }
    }
    /// <summary>
    /// Intro sequence for the three main buttons, with input detection off for its whole length.
    /// Copies of the buttons grow on a darkened mask, then shrink and fly onto the real buttons.
    /// After that the real buttons are shown and the copies are hidden.
    /// </summary>
    private IEnumerator ShowTutorialButtons()
    {
        InputManager.Instance.detectionEnabled = false;
        buttonVisitFriends.gameObject.SetActive(false);
        buttonDecorate.gameObject.SetActive(false);
        buttonUpgrade.gameObject.SetActive(false);
        imageBlackMaskTutorialButtons.SetAlpha(0);

        buttonTutorialVisitFriends.SetScale(0);
        buttonTutorialDecorate.SetScale(0);
        buttonTutorialUpgrade.SetScale(0);
        tutorialButtons.SetActive(true);
        // Timeline after this wait: the mask fades in over 0.25 s, and 0.2 s later the copies grow
        // to scale 2 at 0.25 s apart, so the last starts at 0.5 s and ends at 0.8 s.
        yield return new WaitForSeconds(1.2f);
        imageBlackMaskTutorialButtons.DOFade(1f, 0.25f);
        yield return new WaitForSeconds(.2f);
        buttonTutorialVisitFriends.DOScale(2f, .3f).SetEase(Ease.OutBack);
        buttonTutorialDecorate.DOScale(2f, .3f).SetEase(Ease.OutBack).SetDelay(.25f);
        buttonTutorialUpgrade.DOScale(2f, .3f).SetEase(Ease.OutBack).SetDelay(.5f);

        // The copies shrink to 1 and move to the real buttons over 1 s each, with starts 0.1 s
        // apart. The last therefore finishes 1.2 s later, which is what the wait below covers.
        yield return new WaitForSeconds(2f);

        buttonTutorialVisitFriends.DOScale(1, 1).SetEase(Ease.InOutBack);
        buttonTutorialDecorate.DOScale(1, 1).SetEase(Ease.InOutBack).SetDelay(.1f);
        buttonTutorialUpgrade.DOScale(1, 1).SetEase(Ease.InOutBack).SetDelay(.2f);
        buttonTutorialVisitFriends.DOMove(buttonVisitFriends.position, 1).SetEase(Ease.InBack);
        buttonTutorialDecorate.DOMove(buttonDecorate.position, 1).SetEase(Ease.InBack).SetDelay(.1f);
        buttonTutorialUpgrade.DOMove(buttonUpgrade.position, 1).SetEase(Ease.InBack).SetDelay(.2f);

        imageBlackMaskTutorialButtons.DOFade(0f, 1f);
        yield return new WaitForSeconds(1.2f);
        tutorialButtons.SetActive(false);
        buttonVisitFriends.gameObject.SetActive(true);
        buttonDecorate.gameObject.SetActive(true);
        buttonUpgrade.gameObject.SetActive(true);
        // Input comes back only here, after the copies have landed.
        InputManager.Instance.detectionEnabled = true;
    }

    /// <summary>
    /// Builds the buttons for one item list under parent. Non-collection items come first, sorted
    /// by OrderValue. Each collection gets one collection button placed among them by its first
    /// item's OrderValue, and its items go into a hidden sub-tab under subTabsContentParent.
    /// </summary>
    private void UpdateDecorationsList(DecorationItemList decorationList, Transform parent)
    {
        var orderedItemList = new List<DecorationItem>();

        // Collection items and plain items are split here and handled apart below.
        var collectionList = decorationList.itemList.FindAll(x => x.isCollection == true).OrderBy(x => x.collectionId).ToList();
        var nonCollectionList = decorationList.itemList.FindAll(x => x.isCollection == false).OrderBy(x => x.OrderValue).ToList();

        // Collection ids are taken to run from 1 to the highest id, so slot i of the array holds
        // collection i + 1.
        var totalCollections = collectionList.Count > 0 ? collectionList.Max(x => x.collectionId) : 0;
        List<DecorationItem>[] decorationsInCollection = new List<DecorationItem>[totalCollections];
        for (int i = 0; i < totalCollections; i++)
        {
            decorationsInCollection[i] = collectionList.FindAll(x => x.collectionId == i + 1);
            // The second sort is stable, so unlocked items come first, each group kept in
            // OrderValue order. The item at index 0, which places the whole collection, is the
            // lowest-ordered unlocked item when any is unlocked.
            decorationsInCollection[i] = decorationsInCollection[i].OrderBy(x => x.OrderValue).OrderByDescending(x => x.IsUnlocked()).ToList();
        }

        if (collectionList.Count > 0)
        {
            // Collections are ordered by their first item, so collections inserted before the same
            // plain item keep that order among themselves.
            decorationsInCollection = decorationsInCollection.OrderBy(x => x[0].OrderValue).ToArray();
        }

        // With no plain items, the collections are just appended in order.
        if (nonCollectionList.Count == 0)
        {
            for (int i = 0; i < totalCollections; i++)
            {
                orderedItemList.AddRange(decorationsInCollection[i]);
            }
        }
        else
        {
            orderedItemList.AddRange(nonCollectionList);
            for (int i = 0; i < totalCollections; i++)
            {
                // Example with plain OrderValues 10, 20, 30: a collection whose first item is 35
                // (or 30) goes at the end. One starting at 15 goes in front of the item valued 20.
                if (decorationsInCollection[i][0].OrderValue >= nonCollectionList[nonCollectionList.Count - 1].OrderValue)
                {
                    // Gaveta is greater than the end //
                    orderedItemList.AddRange(decorationsInCollection[i]);
                }
                else
                {
                    for (int j = 0; j < nonCollectionList.Count; j++)
                    {
                        // Uses a strict less-than, so a collection whose first value equals a
                        // plain item's goes after that item.
                        if (decorationsInCollection[i][0].OrderValue < nonCollectionList[j].OrderValue)
                        {
                            // The whole collection is inserted as one block, so its items stay
                            // together in the list. The loop below needs that to open one sub-tab
                            // per collection.
                            orderedItemList.InsertRange(orderedItemList.IndexOf(nonCollectionList[j]), decorationsInCollection[i]);
                            break;
                        }
                    }
                }
            }
        }

        // Walks the merged list. A change of collectionId starts a new sub-tab and collection
        // button; later items with the same id go into that sub-tab.
        int currentCollectionId = -1;
        Transform currentCollectionContentTransform = null;
        foreach (var item in orderedItemList)
        {
            if (item.isCollection)
            {
                // Only works because each collection's items sit together in orderedItemList. An
                // id seen again later would make a second sub-tab.
                if (item.collectionId != currentCollectionId)
                {
                    currentCollectionId = item.collectionId;
                    GameObject collectionContentTab = Instantiate(tabsContentPrefab, subTabsContentParent);
                    collectionContentTab.name = string.Format("Tab Content Collection {0}", item.collectionId);
                    collectionContentTab.gameObject.SetActive(false);
                    currentCollectionContentTransform = collectionContentTab.transform;

                    // The collection button sits in the main tab and is given its sub-tab. The
                    // collection's first item is also given a ButtonHouseItem inside that sub-tab,
                    // just below.
                    ButtonCollectionItem newButtonCollection = Instantiate(prefabButtonCollectionItem, parent);
                    newButtonCollection.Set(item, collectionContentTab);
                    newButtonCollection.gameObject.SetActive(true);

                    ButtonHouseItem newButtonHouse = Instantiate(prefabButtonHouseItem, currentCollectionContentTransform);
                    newButtonHouse.Set(item);
                    newButtonHouse.gameObject.SetActive(true);
                    allButtonHouseItems.Add(newButtonHouse);
                }
                else
                {
                    ButtonHouseItem newButtonHouse = Instantiate(prefabButtonHouseItem, currentCollectionContentTransform);
                    newButtonHouse.Set(item);
                    newButtonHouse.gameObject.SetActive(true);
                    allButtonHouseItems.Add(newButtonHouse);
                }
            }
            else
            {
                ButtonHouseItem newButtonHouse = Instantiate(prefabButtonHouseItem, parent);
                newButtonHouse.Set(item);
                newButtonHouse.gameObject.SetActive(true);
                allButtonHouseItems.Add(newButtonHouse);
            }
        }
    }



    public void RecycleDecorationsList()
    {
    }


    /// <summary>
    /// Swaps the save button for the buy button and total price, for when the edit has unpaid
    /// items.
    /// </summary>
    public void EnableBuyButton()
    {
        buttonSave.SetActive(false);
        buttonBuy.SetActive(true);
        totalPriceContent.SetActive(true);
    }
    public void EnableSaveButton()
    {
        buttonSave.SetActive(true);
        buttonBuy.SetActive(false);
        totalPriceContent.SetActive(false);
    }
    public void DisableBuyButton()
    {
        buttonBuy.SetActive(false);
        totalPriceContent.SetActive(false);
    }
    public void DisableBuySaveAndTotalPrice()
    {
        buttonBuy.SetActive(false);
        buttonSave.SetActive(false);
        totalPriceContent.SetActive(false);
    }
    public void UpdateTotalPrice(int totalPriceInCoins, int totalPriceInGems)
    {
        textTotalPriceCoins.text = totalPriceInCoins.ToString();
        textTotalPriceGems.text = totalPriceInGems.ToString();
    }


    /// <summary>
    /// Does nothing when tabId is already current. Otherwise it shows that tab's content, points
    /// the item scroll view at it from its start, swaps the tab sprites and closes any open
    /// collection.
    /// </summary>
    public void ButtonTab(int tabId)
    {
        if (tabId != currentTabIndex)
        {
            currentTabIndex = tabId;
            if (currentTabContent)
            {
                currentTabContent.SetActive(false);
            }

            itemsTabsContent[tabId].SetActive(true);
            currentTabContent = itemsTabsContent[tabId];
            scrollRectItems.content = currentTabContent.GetComponent<RectTransform>();
            scrollRectItems.horizontalNormalizedPosition = 0;

            if (currentTab != null)
            {
                currentTab.GetComponent<Image>().sprite = spriteTabNormal;
            }

            // The tab graphic is the child of parentTabs at the same index, so the child order
            // must match the order of itemLists.
            currentTab = parentTabs.GetChild(tabId);
            currentTab.GetComponent<Image>().sprite = spriteTabSelected;

            CloseCollection();
        }
    }

    /// <summary>
    /// True while a collection sub-tab is open; ShowCollection and HideCollection only act when it
    /// is set.
    /// </summary>
    public bool collectionIsOpen = false;
    public bool tryPurchaseFail;
    /// <summary>
    /// Opens the sub-tab of the given collection button. Opening the one already open does nothing.
    /// </summary>
    public void OpenCollection(ButtonCollectionItem collectionButtonItem)
    {
        // Compares references, so each button instance counts as its own collection.
        if (currentButtonCollectionItem == collectionButtonItem)
        {
            return;
        }

        collectionIsOpen = true;

        if (currentButtonCollectionItem != null)
        {
            currentButtonCollectionItem.collectionTabContent.SetActive(false);
            currentButtonCollectionItem.Deselect();
        }
        else
        {
            // The top content moves up to 82 only when no collection was open, since it is already
            // up when switching from one collection to another.
            topContent.DOLocalMoveY(82, 0.3f).SetEase(Ease.OutBack);
        }

        
        // The second tween starts when the first ends, so the background height goes to 100 and
        // then settles at 90.
        imageBackgroundSubItems.DOScaleHeight(100, 0.2f);
        imageBackgroundSubItems.DOScaleHeight(90, 0.1f).SetDelay(0.2f);

        currentButtonCollectionItem = collectionButtonItem;
        scrollRectSubItems.content = currentButtonCollectionItem.collectionTabContent.GetComponent<RectTransform>();
        currentButtonCollectionItem.collectionTabContent.SetActive(true);
    }

    /// <summary>
    /// Undoes OpenCollection: the background goes back to height 70, the top content goes back to
    /// 0, and the open button is deselected. Its sub-tab object is left active, and the next
    /// OpenCollection points the sub-item scroll view elsewhere.
    /// </summary>
    public void CloseCollection()
    {

        if (currentButtonCollectionItem != null)
        {
            imageBackgroundSubItems.DOScaleHeight(70, 0.2f);

            currentButtonCollectionItem.Deselect();
            topContent.DOLocalMoveY(0, 0.25f).SetEase(Ease.OutBack);

            currentButtonCollectionItem = null;
            collectionIsOpen = false;
        }
    }

    /// <summary>
    /// These two methods only move the collection panel in or out while a collection stays open.
    /// They leave currentButtonCollectionItem and collectionIsOpen unchanged.
    /// </summary>
    public void ShowCollection()
    {
        if (collectionIsOpen)
        {
            topContent.DOLocalMoveY(82, 0.3f).SetEase(Ease.OutBack);
            imageBackgroundSubItems.DOScaleHeight(100, 0.25f);
        }
    }
    public void HideCollection()
    {
        if (collectionIsOpen)
        {
            imageBackgroundSubItems.DOScaleHeight(70, 0.25f);
            topContent.DOLocalMoveY(0, 0.3f).SetEase(Ease.OutBack);
        }
    }


    /// <summary>
    /// Enters edit mode: the test toggle grows in, the edit panel slides up, the main buttons slide
    /// away and the player is set inactive. HouseEditorManager is then allowed to move and edit the
    /// house.
    /// </summary>
    public void ButtonEdit()
    {
        toggleMovePlayer.transform.SetScale(0);
        toggleMovePlayer.gameObject.SetActive(true);
        toggleMovePlayer.transform.DOScale(1, 0.3f).SetEase(Ease.OutBack);
        ShowEditContent();
        HideMainButtons();
        textTestHouse.text = Localization.Get("StartTestHouse");

        GameManager.Instance.player.SetActiveState(false);

        HouseEditorManager.Instance.houseMoveEnabled = true;
        HouseEditorManager.Instance.houseEditEnabled = true;

        // InputManager detection stays off during editing; ToggleMovePlayer turns it on only while
        // test walking.
        InputManager.Instance.detectionEnabled = false;
        HouseEditorManager.Instance.LoadEditMode();
        leftBottomBarWithShop.SetActive(true);
        leftBottomBarOnlyOptions.SetActive(false);



    }

    /// <summary>
    /// Opens the visit panel and shows the player's own id, as given by AccountManager, for
    /// sharing.
    /// </summary>
    public void ButtonVisitFriends()
    {
        textUserId.text = AccountManager.Instance.UserIdBase36;
        contentVisitFriends.DOScale(1, 0.35f).SetEase(Ease.OutBack);
        imageBackgroundMaskVisitFriends.enabled = true;
        imageBackgroundMaskVisitFriends.DOFade(1, 0.2f);
    }
    public void ButtonCloseVisitFriends()
    {
        contentVisitFriends.DOScale(0, 0.2f).SetEase(Ease.InOutQuad);
        imageBackgroundMaskVisitFriends.DOFade(0, 0.2f).OnComplete(() => { imageBackgroundMaskVisitFriends.enabled = false; });
    }

    public void ButtonSearchFriend()
    {
        contentVisitFriends.DOScale(0, 0.2f).SetEase(Ease.InOutQuad);
        contentSearchFriend.DOScale(1, 0.35f).SetEase(Ease.OutBack);
    }
    public void ButtonCloseSearchFriends()
    {
        contentSearchFriend.DOScale(0, 0.2f).SetEase(Ease.InOutQuad);
        contentVisitFriends.DOScale(1, 0.35f).SetEase(Ease.OutBack);
    }
    /// <summary>
    /// Sends the typed friend id to the server only when the field is not empty. The result comes
    /// back through the server handler, not here.
    /// </summary>
    public void ButtonConfirmSearchFriend()
    {
        if (inputFriendId.text.Length > 0)
        {
            InternetChecker.Instance.CheckInternetAndExecuteOnServer("GetHouseById", new object[] { Base36.Decode(inputFriendId.text) });
            // Visiting one house found by id gives no queue to step through, so the next-house
            // button is hidden.
            buttonNextHouse.SetActive(false);
        }
    }
    public void HideAllVisitFriendsContent()
    {
        imageBackgroundMaskVisitFriends.DOFade(0, 0.2f).OnComplete(() => { imageBackgroundMaskVisitFriends.enabled = false; });
        contentVisitFriends.DOScale(0, 0.2f).SetEase(Ease.InOutQuad);
        contentSearchFriend.DOScale(0, 0.2f).SetEase(Ease.InOutQuad);
    }

    public void ButtonRandomFriends()
    {
        InternetChecker.Instance.CheckInternetAndExecuteOnServer("GetRandomHouses");
        buttonNextHouse.SetActive(true);
    }

    /// <summary>
    /// Starts the visit at the head of randomHouses, so that list must already hold at least one
    /// house.
    /// </summary>
    public void ConfirmVisitRandomFriends()
    {
        HouseEditorManager.Instance.currentIndexLoadedFriendHouse = 0;
        LocationManager.Instance.StartCoroutine(LocationManager.Instance.MoveToFriendHouse(HouseEditorManager.Instance.randomHouses[0]));
    }


    public void ButtonExitFriendHouse()
    {
        LocationManager.Instance.StartCoroutine(LocationManager.Instance.ExitFriendHouse());
    }
    /// <summary>
    /// randomHouses works as a queue: the house just seen is dropped and the next one is visited.
    /// When the queue is empty a new batch is fetched from the server.
    /// </summary>
    public void ButtonNextFriendHouse()
    {
        if (HouseEditorManager.Instance.randomHouses.Count > 0)
            HouseEditorManager.Instance.randomHouses.RemoveAt(0);

        if (HouseEditorManager.Instance.randomHouses.Count > 0)
        {
            LocationManager.Instance.StartCoroutine(LocationManager.Instance.MoveToFriendHouse(HouseEditorManager.Instance.randomHouses[0]));
        }
        else
        {
            InternetChecker.Instance.CheckInternetAndExecuteOnServer("GetRandomHouses");
        }
    }



    /// <summary>
    /// Opens the upgrade panel, or shows a max-level popup once three upgrades are done.
    /// </summary>
    public void ButtonUpdagreHouse()
    {
        // The check keeps the index used for the price table below between 0 and 2.
        if (HouseEditorManager.Instance.currentHouseUpgraded < 3)
        {
            ScreenManager.Instance.screenInfoAboveUI.ShowMoney();

            // Shows the size level out of 4, for example currentHouseSize 1 shows "2/4".
            textHouseUpgradeLevel.text = string.Format("{0}/{1}", HouseEditorManager.Instance.currentHouseSize + 1, 4);
            
            textUpgradeHousePrice.text = Prices.upgradeHousePrices[HouseEditorManager.Instance.currentHouseUpgraded].ToString();
            contentUpgradeHouse.DOScale(1, 0.35f).SetEase(Ease.OutBack);
            contentUpgradeHouse.parent.gameObject.SetActive(true);
            imageBackgroundMaskUpgradeHouse.enabled = true;
            imageBackgroundMaskUpgradeHouse.DOFade(1, 0.2f);
        }
        else
        {
            ScreenPopup.Instance.ShowPopupOk("Message", "HouseUpgradeMax");
        }
    }

    /// <summary>
    /// Takes the gem price from the same table as ButtonUpdagreHouse. If the gems can't be spent,
    /// nothing happens and the panel stays open.
    /// </summary>
    public void ButtonConfirmUpgradeHouse()
    {
        int price = Prices.upgradeHousePrices[HouseEditorManager.Instance.currentHouseUpgraded];
        if (SaveManager.Instance.TrySpendGems(price))
        {
            ButtonCloseUpdagreHouse();
            // The popup calls OnConfirmUpgradeHouse on this object by name once accepted, so the
            // upgrade runs only after confirmation. Renaming that method breaks the call.
            ScreenPopup.Instance.ShowPopupOk(gameObject, "Message","PurchaseSuccessful", "OnConfirmUpgradeHouse");
            MasterAudio.PlaySoundAndForget("ui_spendMoney");
            AnalyticsManager.LogSpendVirtualCurrency(
                AnalyticsManager.SpendCurrencyCategory.Others,
                AnalyticsManager.SpendCurrencyItemName.HouseUpgrade,
                AnalyticsManager.CurrencyName.Gems,
                price
                );
        }
    }
    private void OnConfirmUpgradeHouse()
    {
        LocationManager.Instance.StartCoroutine(LocationManager.Instance.UpgradeHouse());
    }

    /// <summary>
    /// The panel shrinks right away, but its parent is turned off only when the mask fade ends.
    /// CancelBuy reads that active state.
    /// </summary>
    public void ButtonCloseUpdagreHouse()
    {
        ScreenManager.Instance.screenInfoAboveUI.HideMoney();
        contentUpgradeHouse.DOScale(0, 0.2f).SetEase(Ease.InOutQuad);
        imageBackgroundMaskUpgradeHouse.DOFade(0, 0.2f).OnComplete(() => { contentUpgradeHouse.parent.gameObject.SetActive(false); });
    }

    public void ButtonRemoveItem()
    {
    }

    /// <summary>
    /// Asks for confirmation only when coins and gems both cover the cart totals. Otherwise it just
    /// sets tryPurchaseFail. In both cases house editing and moving are turned off while the
    /// outcome is shown.
    /// </summary>
    public void ButtonBuyAll()
    {
        if (SaveManager.Instance.CanSpendCoinsAndGems(HouseEditorManager.Instance.totalPriceInCoins, HouseEditorManager.Instance.totalPriceInGems))
        {
            ScreenPopup.Instance.ShowPopupYesNo(gameObject, "Message", "DialogConfirmPurchase", "ConfirmBuyAll", "CancelBuy");
        }
        else
        {
            tryPurchaseFail = true;
        }
        // The popup's answer arrives later by name, through ConfirmBuyAll or CancelBuy.
        HouseEditorManager.Instance.SetEnabledHouseEdit(false);
        HouseEditorManager.Instance.SetEnabledHouseMove(false);

    }
    /// <summary>
    /// Editing is turned back on only when the upgrade panel is not active, so it is not enabled
    /// behind that panel.
    /// </summary>
    public void CancelBuy()
    {
        if (contentUpgradeHouse.gameObject.activeInHierarchy == false)
        {
            HouseEditorManager.Instance.SetEnabledHouseEdit(true);
            HouseEditorManager.Instance.SetEnabledHouseMove(true);
        }
    }

    /// <summary>
    /// Completes the purchase through HouseEditorManager, leaves edit mode, hides the buy, save and
    /// price widgets and gives control back to the player.
    /// </summary>
    public void ConfirmBuyAll()
    {
        HouseEditorManager.Instance.ConfirmBuytems();
        CloseEditContent();
        ScreenPopup.Instance.ShowPopupOk("Message", "HousePurchaseCompleted");
        DisableBuySaveAndTotalPrice();
        GameManager.Instance.player.SetActiveState(true);
    }

    /// <summary>
    /// Keeps the edit without buying anything and turns off the house's edit mode.
    /// </summary>
    public void ButtonSave()
    {
        HouseEditorManager.Instance.SaveEdit();
        HouseEditorManager.Instance.currentHouse.SetEditMode(false);
        CloseEditContent();
        ScreenPopup.Instance.ShowPopupOk("Message", "HouseSaveCompleted");
        DisableBuySaveAndTotalPrice();
    }

    /// <summary>
    /// Asks first only when the cart has items; an empty cart cancels at once.
    /// </summary>
    public void ButtonCancel()
    {
        if (HouseEditorManager.Instance.itemsInCart.Count > 0)
        {
            ScreenPopup.Instance.ShowPopupYesNo(gameObject, "Message", "DialogCancelPurchase", "ConfirmCancel");
        }
        else
        {
            ConfirmCancel();
        }
    }

    /// <summary>
    /// Leaves edit mode and lets HouseEditorManager drop the cart, then gives control back to the
    /// player.
    /// </summary>
    public void ConfirmCancel()
    {
        CloseEditContent();
        DisableBuySaveAndTotalPrice();
        HouseEditorManager.Instance.CancelBuyItems();
        GameManager.Instance.player.SetActiveState(true);
    }

    /// <summary>
    /// Shared exit from edit mode: it restores the main buttons and the options-only bar, turns off
    /// house edit and move, and turns input detection back on.
    /// </summary>
    private void CloseEditContent()
    {
        // The delay is read before CloseCollection clears currentButtonCollectionItem. With a
        // collection open, the panel waits 0.3 s so the collection can close first.
        HideEditContent(currentButtonCollectionItem != null ? 0.3f : 0);
        CloseCollection();
        ShowMainButtons();
        HouseEditorManager.Instance.houseEditEnabled = false;
        HouseEditorManager.Instance.houseMoveEnabled = false;
        HouseEditorManager.Instance.ResetHouseParentPosition();
        InputManager.Instance.detectionEnabled = true;
        toggleMovePlayer.transform.DOScale(0, 0.3f);

        leftBottomBarWithShop.SetActive(false);
        leftBottomBarOnlyOptions.SetActive(true);


    }

    /// <summary>
    /// The share button grows in from scale 0 while the main buttons slide up to 0.
    /// </summary>
    private void ShowMainButtons()
    {
        buttonShare.SetScale(0);
        buttonShare.gameObject.SetActive(true);
        buttonShare.DOScale(1, 0.4f).SetEase(Ease.OutBack);
        mainButtons.DOLocalMoveY(0, 0.3f);
    }

    /// <summary>
    /// Slides the main buttons to -70 and shrinks the share button, the reverse of ShowMainButtons.
    /// </summary>
    private void HideMainButtons()
    {
        buttonShare.DOScale(0, 0.2f).SetEase(Ease.InQuad);
        mainButtons.DOLocalMoveY(-70, 0.2f);
    }
    /// <summary>
    /// Sets the state at once, with no tween, for callers that need to show or hide the buttons
    /// without animation.
    /// </summary>
    public void SetEnableMainButtons(bool enabled)
    {
        buttonShare.SetScale(enabled ? 1 : 0);
        mainButtons.gameObject.SetActive(enabled);
    }
    public void SetEnableVisitFriendButtons(bool enabled)
    {
        visitFriendsButtons.SetActive(enabled);
    }


    private void ShowEditContent()
    {
        editContent.DOLocalMoveY(0, 0.3f).SetEase(Ease.OutBack);
    }

    /// <summary>
    /// Slides the edit panel down to -260. The optional delay lets other tweens finish first.
    /// </summary>
    private void HideEditContent(float delay = 0)
    {
        editContent.DOLocalMoveY(-260, 0.4f).SetEase(Ease.InBack).SetDelay(delay);
    }

    /// <summary>
    /// The flag is cleared first so the call below is not ignored. The explicit call also makes
    /// sure the edit branch runs when the toggle was already off, since setting isOn to its current
    /// value raises no change event.
    /// </summary>
    public void BackToEditMode()
    {
        dontExecuteToggle = false;
        toggleMovePlayer.isOn = false;
        ToggleMovePlayer();
    }

    /// <summary>
    /// With the toggle on, the player walks the house in test mode: input detection is on, editing
    /// is off and the edit panel is hidden. With it off, the house goes back to its last editing
    /// position and the edit panel returns.
    /// </summary>
    public void ToggleMovePlayer()
    {
        if(dontExecuteToggle == true)
        {
            return;
        }

        // Input detection follows the toggle directly, and the paused image shows only outside
        // test mode.
        InputManager.Instance.detectionEnabled = toggleMovePlayer.isOn;
        imageTogglePaused.enabled = !toggleMovePlayer.isOn;
        // testingHouse tells HouseEditorManager which of the two states is active.
        if (toggleMovePlayer.isOn)
        {
            HouseEditorManager.Instance.houseMoveEnabled = !toggleMovePlayer.isOn;
            HouseEditorManager.Instance.houseEditEnabled = !toggleMovePlayer.isOn;
            HouseEditorManager.Instance.testingHouse = true;
            HideEditContent();
            HouseEditorManager.Instance.ResetHouseParentPosition();
            GameManager.Instance.player.SetActiveState(true);

            textTestHouse.text = Localization.Get("StopTestHouse");
        }
        else
        {
            // Editing comes back after 0.3 s, by method name, so renaming DelayEnableMoveHouse
            // breaks it.
            Invoke("DelayEnableMoveHouse", 0.3f);
            HouseEditorManager.Instance.testingHouse = false;
            HouseEditorManager.Instance.ResetHouseParentToLastPosition();
            ShowEditContent();
            GameManager.Instance.player.SetActiveState(false);
            textTestHouse.text = Localization.Get("StartTestHouse");
        }
    }
    /// <summary>
    /// Reads the toggle at call time. If test mode was turned back on within the 0.3 s, move and
    /// edit stay off.
    /// </summary>
    private void DelayEnableMoveHouse()
    {
        HouseEditorManager.Instance.houseMoveEnabled = !toggleMovePlayer.isOn;
        HouseEditorManager.Instance.houseEditEnabled = !toggleMovePlayer.isOn;
    }

    /// <summary>
    /// Shows the owned quantity on the button matching the inventory entry's category and id. A
    /// matching button has to exist, because the result is used without a null check.
    /// </summary>
    public void UpdateButtonHouseItem(InventoryItemHouse intentoryItemHouse)
    {
        allButtonHouseItems.Find(x => x.decorationItem.category == intentoryItemHouse.category && x.decorationItem.id == intentoryItemHouse.id).ShowOwned(intentoryItemHouse.qty);
    }

    /// <summary>
    /// Same as the overload above, but it looks up the quantity in HouseEditorManager's inventory
    /// first. When the item isn't there, the call does nothing.
    /// </summary>
    public void UpdateButtonHouseItem(DecorationItem decorationItem)
    {
        var temp = HouseEditorManager.Instance.FindItemInInventory(decorationItem);
        if (temp != null)
        {
            print("Update button. Dec id " + decorationItem.referemceName + "/" + temp.qty);
            allButtonHouseItems.Find(x => x.decorationItem.category == decorationItem.category && x.decorationItem.id == decorationItem.id).ShowOwned(temp.qty);
        }
    }

    /// <summary>
    /// Finds the button by category and id, selects it when found, and returns it. The result is
    /// null when there is no match.
    /// </summary>
    public ButtonHouseItem SelectButtonHouseItem(DecorationItem decorationItem, bool dontRemoveItem = false)
    {
        var buttonHouseItem = allButtonHouseItems.Find(x => x.decorationItem.category == decorationItem.category && x.decorationItem.id == decorationItem.id);
        if (buttonHouseItem != null)
        {
            buttonHouseItem.Select(dontRemoveItem);
        }
        return buttonHouseItem;
    }


    public void ButtonShare()
    {
        Sharer.Instance.ShareHouse();
    }

    /// <summary>
    /// Opens the shop over this screen unless a screen animation is running or the shop is already
    /// the current screen.
    /// </summary>
    public void ButtonShop()
    {
        if (ScreenManager.Instance.Animating == false && ScreenManager.Instance.currentScreen != ScreenManager.Instance.screenShop)
        {
            ScreenManager.Instance.ShowUpon(ScreenManager.Instance.screenShop);
        }
    }
    public void ButtonOptions()
    {
        if (ScreenManager.Instance.Animating == false)
        {
            ScreenManager.Instance.ShowUpon(ScreenManager.Instance.screenOptions);
        }
    }

}

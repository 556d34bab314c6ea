/*
 * Runs the workshop stage editor's on-screen controls: a first screen that picks the test room or
 * a world, a place picker, then bottom panels for terrain, the object palette, editing the
 * selected object, and test play, ending with a stage-created panel once a save completes. Panels
 * slide with DOTween between 0 and a parked offset (-260, or -100 for the bottom bar), and nearly
 * every editing action is forwarded to the WorkshopManager singleton. Initialize builds the
 * palette once, and each Show resets the panels and returns to the first screen. themeIndex is
 * shared by the picker, ResetScreen and the test room button, and edit and move stay off until a
 * place is confirmed.
 */
using System.Collections.Generic;
using DG.Tweening;
using Firebase.Analytics;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Show activates and initializes the screen; Hide only deactivates it, with no animation.
/// </summary>
public class ScreenWorkshopCreateMode : MonoBehaviour, IScreen {

	public RectTransform transformBackgroundMain;

	public ButtonWorkshopObject prefabButtonWorkshopObject;
	public ButtonWorkshopObjectTerrain prefabButtonWorkshopObjectTerrain;
	/// <summary>
	/// Holds every palette button made from the object lists (not the terrain buttons) so
	/// SetActiveButtonsWorkshop can filter them by world; it only grows, during the first
	/// Initialize.
	/// </summary>
	public List<ButtonWorkshopObject> allButtonWorkshopObjects = new List<ButtonWorkshopObject>();
	public RemoveItemArea removeItemArea;

	public Image imageCircleTesting;

	public CanvasGroup groupTestingBorders;
	public TextMeshProUGUI textStageHeight;
	public TextMeshProUGUI textStageWidth;
	public ButtonWorkshopObjectTerrain currentButtonWorkshopTerrainSelected;
	public GameObject buttonDeleteObject;

	public RectTransform buttonTerrain;
	public RectTransform buttonObjects;
	public RectTransform selection;
	public GameObject contentStageCreated;
	public RawImage imageThumbnailStageCreated;
	public TextMeshProUGUI textStageId;
	public TextMeshProUGUI textPlace;
	public GameObject buttonTestDisabled;
	public GameObject buttonBackDisabled;

	/* Edit object section */
	public GameObject objectsEditPath;
	public GameObject objectsStartTime;
	public GameObject objectsRotate;
	public Image imageSelectedObject;
	public TextMeshProUGUI textStartTime;
	public Button[] buttonsPath;
	public Button buttonUndo;
	public Button[] buttonsRotate;
	public Button[] buttonsStartTime;
	public Image[] iconsButtonsPath;
	public Image iconButtonUndo;
	public Image[] iconsButtonsRotate;
	public Image[] iconsButtonsStartTime;
	public Sprite spritePathSideArrowEnabled;
	public Sprite spritePathSideArrowDisabled;
	public Sprite spritePathUpArrowEnabled;
	public Sprite spritePathUpArrowDisabled;
	public Sprite spritePathDownArrowEnabled;
	public Sprite spritePathDownArrowDisabled;
	public Sprite spriteUndoEnabled;
	public Sprite spriteUndoDisabled;
	public Sprite spriteRotateEnabled;
	public Sprite spriteRotateDisabled;
	public Sprite spriteMinusEnabled;
	public Sprite spriteMinusDisabled;
	public Sprite spritePlusEnabled;
	public Sprite spritePlusDisabled;

	/// <summary>
	/// Index into WorkshopManager.themes: ResetScreen sets 1, ButtonTestRoom sets 0, and
	/// ButtonChangePlace keeps it between 1 and Count - 1.
	/// </summary>
	private int themeIndex = 0;

	public CanvasGroup contentSelectPlace;
	public CanvasGroup contentFirstScreen;

	public Image imageWorld;
	public Sprite[] spritesWorld;
	public Animator animatorWorldTestRoom;
	public TextMeshProUGUI textTestRoomLocked;
	public GameObject buttonTestRoom;
	public GameObject contentTestRoomLocked;

	public CanvasGroup contentWorldLocked;
	public TextMeshProUGUI textWorldLocked;
	public GameObject buttonConfirmWorld;
	public GameObject buttonUnlockNow;

	public List<GameObject> itemsTabsContent = new List<GameObject>();
	public GameObject tabsContentPrefab;
	public Transform tabsContentParent;
	public Transform contentObjectsTerrain;
	private GameObject currentTabContent;
	private Transform currentTab;
	public ScrollRect scrollRectObjects;
	public ScrollRect scrollRectObjectsTerrain;
	/// <summary>
	/// Starts at -1 so the first ButtonTab(0) differs from it and actually switches.
	/// </summary>
	private int currentTabIndex = -1;
	private bool initialized = false;

	public Transform parentTabs;

	public Sprite spriteTabNormal;
	public Sprite spriteTabSelected;

	public RectTransform imageBackgroundSubItems;

	public Transform contentAddObjects;
	public Transform contentEditObject;
	public Transform mainButtons;
	public Transform contentBottomBar;
	public Transform contentTerrain;
	public Transform contentTestStage;
	/// <summary>
	/// Remembers which panel was up before a test, so ButtonStopTest can restore it.
	/// </summary>
	private bool lastContentIsTerrain;

	/// <summary>
	/// Null until OnCompleteSaveStage runs; ButtonShareStage passes it on as is.
	/// </summary>
	private WorkshopStageData lastSavedStage;

	void Start () {
	}

	/// <summary>
	/// The delay argument is not used.
	/// </summary>
	public void Show(float delay = 0) {
		gameObject.SetActive(true);
		Initialize();
	}

	public void Hide() {
		gameObject.SetActive(false);
	}

	public void Confirm() {
	}

	public void Back() {
	}

	void EndShow() {
		ScreenManager.Instance.Animating = false;
	}

	void EndHide() {
		ScreenManager.Instance.Animating = false;
		gameObject.SetActive(false);
	}

	void AnimateOpen() {
		ScreenManager.Instance.Animating = true;
	}

	void AnimateHide() {
		ScreenManager.Instance.Animating = true;
	}

	/// <summary>
	/// Presses are ignored while ScreenManager reports an animation in progress.
	/// </summary>
	public void ButtonBack() {
		if (!ScreenManager.Instance.Animating)
			ScreenManager.Instance.Hide(this);
	}

	/// <summary>
	/// The four resize buttons pass a one-step delta to Resize, width first and height second, e.g.
	/// (0, -1) for a shorter stage.
	/// </summary>
	public void ButtonIncreaseWidth() {
		WorkshopManager.Instance.Resize(1, 0);
	}

	public void ButtonDecreaseWidth() {
		WorkshopManager.Instance.Resize(-1, 0);
	}

	public void ButtonIncreaseHeight() {
		WorkshopManager.Instance.Resize(0, 1);
	}

	public void ButtonDecreaseHeight() {
		WorkshopManager.Instance.Resize(0, -1);
	}

	/// <summary>
	/// Runs on every Show; billing products are requested each time, while the tab contents are
	/// built only once.
	/// </summary>
	void Initialize() {
		InAppPurchaseManager.Instance.RequestBillingProducts();

		contentWorldLocked.alpha = 0;

		if (!initialized) {
			// One hidden content object per object list, in list order, so tab id i picks
			// itemsTabsContent[i] and parentTabs child i in ButtonTab.
			for (int i = 0; i < WorkshopManager.Instance.workshopObjectLists.Length; i++) {
				GameObject itemContent = Instantiate(tabsContentPrefab, tabsContentParent);
				itemContent.name = WorkshopManager.Instance.workshopObjectLists[i].name;
				itemsTabsContent.Add(itemContent);

				UpdateObjectsList(WorkshopManager.Instance.workshopObjectLists[i], itemContent.transform);
				itemContent.gameObject.SetActive(false);
			}

			UpdateObjectsTerrainList(WorkshopManager.Instance.terrainObjects, contentObjectsTerrain);

			initialized = true;
		}

		// Each panel is parked 260 units down but left active, so the later DOLocalMoveY calls
		// slide it up to 0; the bottom bar uses -100, the same value HideBottomBar moves it to.
		contentEditObject.SetLocalPositionY(-260);
		contentEditObject.gameObject.SetActive(true);

		contentTerrain.SetLocalPositionY(-260);
		contentTerrain.gameObject.SetActive(true);

		contentAddObjects.SetLocalPositionY(-260);
		contentAddObjects.gameObject.SetActive(true);
		
		contentTestStage.SetLocalPositionY(-260);
		contentTestStage.gameObject.SetActive(true);

		contentBottomBar.SetLocalPositionY(-100);
		contentBottomBar.gameObject.SetActive(true);

		contentSelectPlace.gameObject.SetActive(false);
		contentSelectPlace.alpha = 0;

		ResetScreen();

		groupTestingBorders.alpha = 0;

		// On later Shows tab 0 is usually already current, so ButtonTab does nothing; the next two
		// lines rebind the scroll view and reset its position anyway.
		ButtonTab(0);

		scrollRectObjects.content = currentTabContent.GetComponent<RectTransform>();
		scrollRectObjects.horizontalNormalizedPosition = 0;
	}

	/// <summary>
	/// Each object in the list gets one active button under the given parent and is registered in
	/// allButtonWorkshopObjects.
	/// </summary>
	void UpdateObjectsList(WorkshopObjectList workshopObjectList, Transform parent) {
		foreach(WorkshopObject workshopObject in workshopObjectList.objectList) {
			ButtonWorkshopObject buttonWorkshopObject = Instantiate(prefabButtonWorkshopObject, parent);
			buttonWorkshopObject.Set(workshopObject);
			buttonWorkshopObject.gameObject.SetActive(true);
			allButtonWorkshopObjects.Add(buttonWorkshopObject);
		}
	}

	/// <summary>
	/// In the test room every button is shown. Elsewhere a Puzzle object is shown when its world is
	/// at or before the current world in enum order, and any other object only when its world
	/// matches exactly; e.g. with the current world one step past an object's world, a Puzzle
	/// object stays visible and a non-puzzle one is hidden. SetLockedState runs on every button,
	/// shown or hidden.
	/// </summary>
	public void SetActiveButtonsWorkshop() {
		if (WorkshopManager.Instance.currentTheme.world == LocationManager.World.TestRoom) {
			for (int i = 0; i < allButtonWorkshopObjects.Count; i++) {
				allButtonWorkshopObjects[i].gameObject.SetActive(true);
				allButtonWorkshopObjects[i].SetLockedState();
			}
		} else {
			for (int i = 0; i < allButtonWorkshopObjects.Count; i++) {
				if (allButtonWorkshopObjects[i].workshopObject.category == WorkshopObject.Category.Puzzle)
					allButtonWorkshopObjects[i].gameObject.SetActive(allButtonWorkshopObjects[i].workshopObject.world <= WorkshopManager.Instance.currentTheme.world);
				else
					allButtonWorkshopObjects[i].gameObject.SetActive(allButtonWorkshopObjects[i].workshopObject.world == WorkshopManager.Instance.currentTheme.world);
				allButtonWorkshopObjects[i].SetLockedState();
			}
		}
	}

	/// <summary>
	/// Terrain buttons are not added to allButtonWorkshopObjects, so the world filter never hides
	/// them.
	/// </summary>
	void UpdateObjectsTerrainList(WorkshopObjectList workshopObjectList, Transform parent) {
		foreach(WorkshopObject workshopObject in workshopObjectList.objectList) {
			ButtonWorkshopObjectTerrain buttonWorkshopObject = Instantiate(prefabButtonWorkshopObjectTerrain, parent);
			buttonWorkshopObject.Set(workshopObject);
			buttonWorkshopObject.gameObject.SetActive(true);
		}
	}

	public void EnableBuyButton() {
	}

	public void EnableSaveButton() {
	}

	public void DisableBuyButton() {
	}

	public void DisableBuySaveAndTotalPrice() {
	}

	/// <summary>
	/// Hides the previous tab content, shows the new one, rebinds the scroll view and swaps the tab
	/// sprites. tabId must be valid for both itemsTabsContent and parentTabs' children, which must
	/// share one order.
	/// </summary>
	public void ButtonTab(int tabId) {
		if (tabId != currentTabIndex) {
			currentTabIndex = tabId;

			if (currentTabContent)
				currentTabContent.SetActive(false);

			itemsTabsContent[tabId].SetActive(true);
			currentTabContent = itemsTabsContent[tabId];

			scrollRectObjects.content = currentTabContent.GetComponent<RectTransform>();
			scrollRectObjects.horizontalNormalizedPosition = 0;

			if (currentTab != null)
				currentTab.GetComponent<Image>().sprite = spriteTabNormal;
			currentTab = parentTabs.GetChild(tabId);
			currentTab.GetComponent<Image>().sprite = spriteTabSelected;
		}
	}

	public void ButtonObjects() {
		HideTerrainContent();
		ShowAddObjectsContent();
		WorkshopManager.Instance.SetTerrainMode(false);
	}

	/// <summary>
	/// The palette hides with no delay while the terrain panel rises, and the manager is put into
	/// terrain mode.
	/// </summary>
	public void ButtonTerrain() {
		HideAddObjectsContent(0);
		ShowTerrainContent();
		WorkshopManager.Instance.SetTerrainMode(true);
	}

	public void ButtonBackTerrain() {
		OnConfirmAnyEdit();
		HideTerrainContent();
		ShowAddObjectsContent();
	}
	
	public void ButtonAddObjects() {
		ShowAddObjectsContent();
	}

	public void ButtonBackAddObjects() {
	}

	/// <summary>
	/// The selected object's type decides which edit controls work: EnemyWithDirection enables
	/// start time and rotate; EnemyWithPath enables path, undo and start time;
	/// EnemyWithPathAndDirection enables all; any other type disables all. Path and undo follow
	/// enableTimeInteraction, and the start-time buttons follow enablePath.
	/// </summary>
	public void SetSelectedObject(WorkshopObjectPrefab selectedObject) {
		imageSelectedObject.sprite = selectedObject.workshopObject.iconSprite;
		
		bool enablePath = false;
		bool enableRotate = false;
		bool enableTimeInteraction = false;
		switch (selectedObject.workshopObject.type) {
			case WorkshopObject.Type.EnemyWithDirection: 
				enablePath = true;
				enableRotate = true;
				break;
			case WorkshopObject.Type.EnemyWithPath:
				enablePath = true;
				enableTimeInteraction = true;
				break;
			case WorkshopObject.Type.EnemyWithPathAndDirection: 
				enablePath = true;
				enableTimeInteraction = true;
				enableRotate = true;
				break;
			default:
				break;
		}

		for (int i = 0; i < buttonsPath.Length; i++) {
			buttonsPath[i].interactable = enableTimeInteraction;
		}

		buttonUndo.interactable = enableTimeInteraction;

		for (int i = 0; i < buttonsStartTime.Length; i++) {
			buttonsStartTime[i].interactable = enablePath;
		}

		for (int i = 0; i < buttonsRotate.Length; i++) {
			buttonsRotate[i].interactable = enableRotate;
		}

		// The icon slots are fixed: path icons 0 and 2 share the side arrow, 1 is up and 3 is
		// down, so the arrays need at least four path icons and two rotate and two start-time
		// icons.
		iconsButtonsPath[0].sprite = enableTimeInteraction ? spritePathSideArrowEnabled : spritePathSideArrowDisabled;
		iconsButtonsPath[1].sprite = enableTimeInteraction ? spritePathUpArrowEnabled : spritePathUpArrowDisabled;
		iconsButtonsPath[2].sprite = enableTimeInteraction ? spritePathSideArrowEnabled : spritePathSideArrowDisabled;
		iconsButtonsPath[3].sprite = enableTimeInteraction ? spritePathDownArrowEnabled : spritePathDownArrowDisabled;
		iconButtonUndo.sprite = enableTimeInteraction ? spriteUndoEnabled : spriteUndoDisabled;
		iconsButtonsRotate[0].sprite = enableRotate ? spriteRotateEnabled : spriteRotateDisabled;
		iconsButtonsRotate[1].sprite = enableRotate ? spriteRotateEnabled : spriteRotateDisabled;
		iconsButtonsStartTime[0].sprite = enablePath ? spriteMinusEnabled : spriteMinusDisabled;
		iconsButtonsStartTime[1].sprite = enablePath ? spritePlusEnabled : spritePlusDisabled;

		// Swapping the palette for the edit panel also hides the bottom bar, in
		// ShowEditObjectContent.
		HideAddObjectsContent();
		ShowEditObjectContent();
	}

	public void ButtonAddPathUp() {
		WorkshopManager.Instance.AddPath(Extensions.Direction.Up);
	}

	public void ButtonAddPathRight() {
		WorkshopManager.Instance.AddPath(Extensions.Direction.Right);
	}

	public void ButtonAddPathDown() {
		WorkshopManager.Instance.AddPath(Extensions.Direction.Down);
	}

	public void ButtonAddPathLeft() {
		WorkshopManager.Instance.AddPath(Extensions.Direction.Left);
	}

	public void ButtonUndoPath() {
		WorkshopManager.Instance.RemoveLastPathDirection();
	}

	public void ButtonRemoveAllPath() {
		WorkshopManager.Instance.ClearPath();
	}

	public void ButtonIncreaseStartTime() {
		WorkshopManager.Instance.IncreaseStartTime();
	}

	public void ButtonDecreaseStartTime() {
		WorkshopManager.Instance.DecreaseStartTime();
	}

	/// <summary>
	/// The value gets an "ms" suffix, e.g. 500 becomes "500ms".
	/// </summary>
	public void UpdateTextStartTime(int time) {
		textStartTime.text = string.Format("{0}ms", time);
	}

	/// <summary>
	/// Rotation acts on the manager's selected object directly, with no null check here.
	/// </summary>
	public void ButtonRotateRight() {
		WorkshopManager.Instance.selectedWorkshopObject.Rotate(Extensions.Direction.Right);
	}

	public void ButtonRotateLeft() {
		WorkshopManager.Instance.selectedWorkshopObject.Rotate(Extensions.Direction.Left);
	}

	/// <summary>
	/// Confirm and cancel differ only in the manager call; both return to the palette, and
	/// HideEditObjectContent brings the bottom bar back.
	/// </summary>
	public void ButtonConfirmEditObject() {
		WorkshopManager.Instance.ConfirmEdit();
		OnConfirmAnyEdit();
		HideEditObjectContent();
		ShowAddObjectsContent();
	}
	
    public void ButtonCancelEdit() {
		WorkshopManager.Instance.CancelEditObject();
		OnConfirmAnyEdit();
		HideEditObjectContent();
		ShowAddObjectsContent();
	}

	void OnConfirmAnyEdit() {
	}

	/// <summary>
	/// The bottom bar moves between 0 (shown) and -100 (hidden).
	/// </summary>
	public void ShowBottomBar() {
		contentBottomBar.DOLocalMoveY(0, 0.3f, false);
	}

	public void HideBottomBar() {
		contentBottomBar.DOLocalMoveY(-100, 0.2f);
	}

	/// <summary>
	/// Also moves the selection highlight onto the terrain tab button and records terrain as the
	/// last panel.
	/// </summary>
	void ShowTerrainContent() {
		contentTerrain.DOLocalMoveY(0, 0.3f, false).SetEase(Ease.OutBack);
		selection.anchoredPosition = buttonTerrain.anchoredPosition;
		lastContentIsTerrain = true;
	}

	void HideTerrainContent() {
		contentTerrain.DOLocalMoveY(-260, 0.4f, false).SetEase(Ease.InBack);
	}

	void ShowAddObjectsContent() {
		contentAddObjects.DOLocalMoveY(0, 0.3f, false).SetEase(Ease.OutBack);
		selection.anchoredPosition = buttonObjects.anchoredPosition;
		lastContentIsTerrain = false;
	}

	void HideAddObjectsContent(float delay = 0) {
		contentAddObjects.DOLocalMoveY(-260, 0.4f, false).SetEase(Ease.InBack).SetDelay(delay);
	}

	/// <summary>
	/// The panel is snapped to -260 before rising, so it comes from below even if a hide tween was
	/// still under way.
	/// </summary>
	void ShowEditObjectContent() {
		contentEditObject.SetLocalPositionY(-260);
		contentEditObject.DOLocalMoveY(0, 0.3f, false).SetEase(Ease.OutBack);
		HideBottomBar();
	}

	void HideEditObjectContent(float delay = 0) {
		contentEditObject.DOLocalMoveY(-260, 0.4f, false).SetEase(Ease.InBack).SetDelay(delay);
		ShowBottomBar();
	}

	/// <summary>
	/// The borders fade in after 0.3 s, the length of the slide; HideTestStageContent clears them
	/// at once.
	/// </summary>
	void ShowTestStageContent() {
		contentTestStage.DOLocalMoveY(0, 0.3f, false).SetEase(Ease.OutBack);
		groupTestingBorders.DOFade(1, 0.2f).SetDelay(0.3f);
	}

	void HideTestStageContent() {
		contentTestStage.DOLocalMoveY(-260, 0.4f, false).SetEase(Ease.InBack);
		groupTestingBorders.alpha = 0;
	}

	public void OpenAddObjectContent() {
		HideEditObjectContent();
		ShowAddObjectsContent();
	}

	/// <summary>
	/// Only runs when the manager allows testing: it turns on input detection, lowers both editing
	/// panels and the bottom bar, and raises the test panel. The circle fades 1 to 0 over 0.45 s in
	/// a 999-loop yoyo (about 450 s) until DOKill in ButtonStopTest or ResetScreen.
	/// </summary>
	public void ButtonStartTest() {
		if (WorkshopManager.Instance.canTestStage) {
			InputManager.Instance.detectionEnabled = true;

			WorkshopManager.Instance.TestStage();
			HideTerrainContent();
			HideAddObjectsContent();
			ShowTestStageContent();
			HouseEditorManager.Instance.ResetHouseParentPosition();
			
			HideBottomBar();

			imageCircleTesting.SetAlpha(1);
			imageCircleTesting.DOFade(0, 0.45f).SetEase(Ease.Linear).SetLoops(999, LoopType.Yoyo);
		}
	}

	/// <summary>
	/// Guarded by LocationManager.canRestart; it reverses ButtonStartTest and, from
	/// lastContentIsTerrain, reopens terrain or the palette and sets the matching terrain mode.
	/// </summary>
	public void ButtonStopTest() {
		if (LocationManager.Instance.canRestart) {
			InputManager.Instance.detectionEnabled = false;

			WorkshopManager.Instance.StopTest();
			WorkshopManager.Instance.stageMoveEnabled = true;
			WorkshopManager.Instance.stageEditEnabled = true;
			HideTestStageContent();
			if (lastContentIsTerrain) {
				ShowTerrainContent();
				WorkshopManager.Instance.SetTerrainMode(true);
			} else {
				ShowAddObjectsContent();
				WorkshopManager.Instance.SetTerrainMode(false);
			}
			imageCircleTesting.DOKill();
			ShowBottomBar();
			
			ScreenManager.Instance.screenIngame.SetTopBar(ScreenIngame.TopBarTypes.None);
		}
	}

	/// <summary>
	/// A completed stage gets a yes/no popup and an unfinished one an OK popup, both given
	/// WorkshopManager's object. ButtonExit passes this screen's object with the names of its own
	/// ConfirmExit and CancelExit methods in the same last two places.
	/// </summary>
	public void ButtonSaveStage() {
		if (WorkshopManager.Instance.loadedWorkshopStage.completed)
			ScreenPopup.Instance.ShowPopupYesNo(WorkshopManager.Instance.gameObject, "Message", "AksSaveStage", "ConfirmSaveStage", "CancelSaveStage");
		else
			ScreenPopup.Instance.ShowPopupOk(WorkshopManager.Instance.gameObject, "Message", "CompleteBeforeSave");
	}

	/// <summary>
	/// Keeps the stage for sharing, shows the stage-created panel with the base-36 id, and puts a
	/// new thumbnail queue on the manager, starting its loop after the request. The same event goes
	/// to Firebase and Unity analytics, with is_puzzle as 1 or 0.
	/// </summary>
	public void OnCompleteSaveStage(WorkshopStageData stageData) {
		lastSavedStage = stageData;

		ScreenPopup.Instance.Hide();
		contentStageCreated.SetActive(true);
		textStageId.text = stageData.StageIDBase36;
		
		WorkshopManager.Instance.queueGenerateThumbnails = new CoroutineQueue(WorkshopManager.Instance);
		WorkshopManager.Instance.RequestStageThumbnail(imageThumbnailStageCreated, stageData, true);
		WorkshopManager.Instance.queueGenerateThumbnails.StartLoop();

		AnalyticsManager.LogEventFirebase("create_workshop_level", new Parameter[] {
			new Parameter("world_name", stageData.world.ToString()),
			new Parameter("is_puzzle", stageData.isPuzzle ? 1 : 0)
		});
		AnalyticsManager.LogEventUnity("create_workshop_level", new Dictionary<string, object>{
			{"world_name", stageData.world.ToString()}, 
			{"is_puzzle", stageData.isPuzzle ? 1 : 0}
		});
	}

	public void ButtonShareStage() {
		Sharer.Instance.ShareMyStage(lastSavedStage);
	}

	/// <summary>
	/// Returns to the first screen through ResetScreen, clears the top bar and resets the manager's
	/// create mode.
	/// </summary>
	public void ButtonCreateAnotherStage() {
		contentStageCreated.SetActive(false);
		ResetScreen();
		ScreenManager.Instance.screenIngame.SetTopBar(ScreenIngame.TopBarTypes.None);
		WorkshopManager.Instance.ResetCreateMode();
	}

	/// <summary>
	/// themeIndex is set to 1, the first world the place picker allows; the testing pulse is
	/// stopped and the test panel cleared before the first screen shows.
	/// </summary>
	void ResetScreen() {
		themeIndex = 1;
		textPlace.text = Localization.Get(WorkshopManager.Instance.themes[themeIndex].world.ToString());
		
		imageCircleTesting.DOKill();
		contentStageCreated.SetActive(false);

		HideTestStageContent();
		ShowFirstScreen();
	}

	public void ButtonExitStageCreated() {
		HideTestStageContent();
		ConfirmExit();
	}

	public void ButtonDeleteObject() {
		WorkshopManager.Instance.DeleteSelectedtObject();
	}

	/// <summary>
	/// Edit and move stay off while the popup is open; CancelExit turns them back on.
	/// </summary>
	public void ButtonExit() {
		WorkshopManager.Instance.stageEditEnabled = false;
		WorkshopManager.Instance.stageMoveEnabled = false;
		ScreenPopup.Instance.ShowPopupYesNo(gameObject, "Message", "ConfirmExitWorkshop", "ConfirmExit", "CancelExit");
	}

	/// <summary>
	/// The MoveToTown coroutine runs on LocationManager, so hiding this screen does not stop it.
	/// </summary>
	public void ConfirmExit() {
		ScreenManager.Instance.Hide(this);
		LocationManager.Instance.StartCoroutine(LocationManager.Instance.MoveToTown());
	}

	public void CancelExit() {
		WorkshopManager.Instance.stageEditEnabled = true;
		WorkshopManager.Instance.stageMoveEnabled = true;
	}

	/// <summary>
	/// Steps that would reach 0 (the test room) or Count are refused, e.g. with 5 themes a +1 from
	/// 4 gives 5 and is ignored, as is -1 from 1. Only exact equality is tested, so each step must
	/// be +1 or -1. The lock text's world key uses the world's enum value minus 2, e.g. 3 gives
	/// "WorldName1".
	/// </summary>
	public void ButtonChangePlace(int indexChange) {
		if (themeIndex + indexChange == 0 || themeIndex + indexChange == WorkshopManager.Instance.themes.Count)
			return;

		themeIndex += indexChange;
		textPlace.text = Localization.Get(WorkshopManager.Instance.themes[themeIndex].world.ToString());

		WorkshopManager.Instance.StartCoroutine(WorkshopManager.Instance.ChangeTheme(themeIndex));

		if (WorkshopManager.Instance.IsWorkshopWorldUnlocked(WorkshopManager.Instance.currentTheme.world)) {
			buttonUnlockNow.SetActive(false);
			buttonConfirmWorld.SetActive(true);
			contentWorldLocked.DOFade(0, 0.15f);
		} else {
			buttonUnlockNow.SetActive(true);
			buttonConfirmWorld.SetActive(false);
			contentWorldLocked.DOFade(1, 0.15f);
			textWorldLocked.text = string.Format(Localization.Get("LockedByStage"), WorkshopManager.Instance.currentTheme.minimumStageToUnlock, Localization.Get("WorldName" + ((int)WorkshopManager.Instance.currentTheme.world - 2)));
		}
	}

	public void ButtonConfirmPlace() {
		HideSelectPlaceContent();
		ConfirmSelectPlace();
	}

	/// <summary>
	/// Filters the palette, starts in terrain mode, enables testing and shows the bottom bar. Edit
	/// and move turn on after 0.4 s through an Invoke by method name, so renaming
	/// DelayEnableEditMode breaks it without a compile error.
	/// </summary>
	void ConfirmSelectPlace() {
		SetActiveButtonsWorkshop();
		ShowTerrainContent();
		WorkshopManager.Instance.SetTerrainMode(true);
		WorkshopManager.Instance.SetEnableTest(true);
		ShowBottomBar();
		Invoke("DelayEnableEditMode", 0.4f);
	}
	
	void DelayEnableEditMode() {
		WorkshopManager.Instance.stageEditEnabled = true;
		WorkshopManager.Instance.stageMoveEnabled = true;
	}

	public void ButtonBackSelectPlace() {
		ConfirmExit();
	}

	public void ShowSelectPlaceContent() {
		textPlace.text = Localization.Get(WorkshopManager.Instance.themes[themeIndex].world.ToString());
		contentSelectPlace.gameObject.SetActive(true);
		contentSelectPlace.DOFade(1, 0.4f);
	}

	public void HideSelectPlaceContent() {
		// The object is deactivated only after the fade ends, so the fade stays visible.
		contentSelectPlace.DOFade(0, 0.2f).OnComplete(() => {
			contentSelectPlace.gameObject.SetActive(false);
		});
	}

	/// <summary>
	/// The background scrolls from zero to (512, 512) over 12 s and restarts forever, and the world
	/// picture animation begins. The test room button appears only if the Toy world is unlocked;
	/// otherwise the lock text uses themes[2]'s minimum stage.
	/// </summary>
	public void ShowFirstScreen() {
		contentFirstScreen.gameObject.SetActive(true);
		contentFirstScreen.DOFade(1, 0.4f);

		transformBackgroundMain.anchoredPosition = Vector2.zero;
		transformBackgroundMain.DOAnchorPos(new Vector2(512, 512), 12).SetEase(Ease.Linear).SetLoops(-1, LoopType.Restart);
		StartWorldAnimation();

		if (WorkshopManager.Instance.IsWorkshopWorldUnlocked(LocationManager.World.Toy)) {
			contentTestRoomLocked.SetActive(false);
			buttonTestRoom.SetActive(true);
		} else {
			contentTestRoomLocked.SetActive(true);
			buttonTestRoom.SetActive(false);
			textTestRoomLocked.text = string.Format(Localization.Get("LockedByStage"), WorkshopManager.Instance.themes[2].minimumStageToUnlock, Localization.Get("WorldName" + 1));
		}
	}

	/// <summary>
	/// Both animation chains reschedule themselves with Invoke, so they must be cancelled by name
	/// here or they keep running.
	/// </summary>
	public void HideFirstScreen() {
		transformBackgroundMain.DOKill();
		CancelInvoke("ChangeWorldAnimation");
		CancelInvoke("GlitchWorldAnimation");
		contentFirstScreen.DOFade(0, 0.2f).OnComplete(() => {
			contentFirstScreen.gameObject.SetActive(false);
		});
	}

	/// <summary>
	/// Current sprite index for the first screen's world picture.
	/// </summary>
	int indexAnimationWorld = 0;
	void StartWorldAnimation() {
		indexAnimationWorld = 0;
		imageWorld.sprite = spritesWorld[0];
		Invoke("ChangeWorldAnimation", 2);
		Invoke("GlitchWorldAnimation", 4);
	}

	/// <summary>
	/// The image squashes to zero width in 0.15 s, swaps sprite when that ends, and widens again
	/// after 0.2 s, repeating every 5 s; with three sprites the index runs 0, 1, 2, 0.
	/// </summary>
	void ChangeWorldAnimation() {
		indexAnimationWorld++;
		if (indexAnimationWorld >= spritesWorld.Length)
			indexAnimationWorld = 0;

		imageWorld.transform.DOScaleX(0, 0.15f).SetEase(Ease.InBack).OnComplete(() => {
			imageWorld.sprite = spritesWorld[indexAnimationWorld];
		});
		imageWorld.transform.DOScaleX(1, 0.15f).SetEase(Ease.OutBack).SetDelay(0.2f);

		Invoke("ChangeWorldAnimation", 5);
	}

	/// <summary>
	/// Fires the Glitch trigger, then schedules itself again after a random 4 to 8 s.
	/// </summary>
	void GlitchWorldAnimation() {
		animatorWorldTestRoom.SetTrigger("Glitch");

		Invoke("GlitchWorldAnimation", Random.Range(4.0f, 8.0f));
	}

	public EmptyGraphic imageBlockInteraction;

	/// <summary>
	/// The blocking graphic is enabled when interaction is turned off, and disabled when it is
	/// turned on.
	/// </summary>
	public void SetEnableInteraction(bool enabled) {
		imageBlockInteraction.enabled = !enabled;
	}

	/// <summary>
	/// Goes straight to editing with theme 0, skipping the place picker.
	/// </summary>
	public void ButtonTestRoom() {
		HideFirstScreen();

		themeIndex = 0;
		WorkshopManager.Instance.StartCoroutine(WorkshopManager.Instance.ChangeTheme(0));
		ConfirmSelectPlace();
	}

	/// <summary>
	/// The picker opens on theme 1 with confirm shown and unlock hidden; themeIndex is not set
	/// here, so it must already be 1 from ResetScreen for the place name to match.
	/// </summary>
	public void ButtonGoToWorldSelection() {
		HideFirstScreen();
		ShowSelectPlaceContent();

		buttonUnlockNow.SetActive(false);
		buttonConfirmWorld.SetActive(true);
		WorkshopManager.Instance.StartCoroutine(WorkshopManager.Instance.ChangeTheme(1));
	}

	public void ButtonUnlockWorkshop() {
		ScreenManager.Instance.ShowUpon(ScreenManager.Instance.screenUnlockWorkshop, 0, true);
	}

	/// <summary>
	/// After unlocking, the world lock overlay is deactivated, not just faded, and the test room
	/// button is shown.
	/// </summary>
	public void OnUnlockWorkshop() {
		contentWorldLocked.gameObject.SetActive(false);
		contentTestRoomLocked.SetActive(false);
		buttonTestRoom.SetActive(true);

		buttonUnlockNow.SetActive(false);
		buttonConfirmWorld.SetActive(true);
	}
}

using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DarkTonic.MasterAudio;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The stage workshop. Holds the community stage lists the server answers fill, plays a community
/// stage (next, restart, abort) and runs the create mode on LocationManager's workshop stage: theme,
/// size, terrain painting, dropping, moving and editing objects, test play and saving.
/// Positions are {x, y} cells of the stage, from (1, 1) at the top left.
/// </summary>
public class WorkshopManager : MonoBehaviour
{
    public struct Reward
    {
        public int qtyCoins;

        public Reward(int qtyCoins)
        {
            this.qtyCoins = qtyCoins;
        }
    }

    /// <summary>
    /// Coins for the first completion of a stage, by WorkshopStageData.StageType: own, searched
    /// and local stages pay nothing.
    /// </summary>
    public static Reward[] rewards = { new Reward(0), new Reward(10), new Reward(15), new Reward(20), new Reward(15), new Reward(0), new Reward(10), new Reward(0) };

    private const int minStageSize = 3, maxStageSize = 20, defaultStageSize = 7, maxPathLength = 16;
    private const float startTimeStep = 0.1f, maxStartTime = 5f;
    /// <summary>Touches below this share of the screen height are on the bottom panels.</summary>
    private const float panelsHeight = 0.28f;

    [Header("Catalogue")]
    // Index (int)world - 1: the test room first, then every world.
    public List<WorkshopTheme> themes = new List<WorkshopTheme>();
    public WorkshopObjectList[] workshopObjectLists;
    public WorkshopObjectList terrainObjects;
    public WorkshopObject playerWorkshopObject;

    [Header("Scene")]
    public WorkshopStage workshopStagePrefab;
    public Transform workshopStageParent;
    public CursorItemArea cursorWorkshopObjectArea;
    public CursorSelectedItem cursorSelectedItem;
    public Vector2 distanceFromFingerSelectingItem = new Vector2(-32f, 64);

    [Header("Community stages")]
    public List<WorkshopStageData> myStages = new List<WorkshopStageData>();
    public List<WorkshopStageData> newestStages = new List<WorkshopStageData>();
    public List<WorkshopStageData> randomStages = new List<WorkshopStageData>();
    public List<WorkshopStageData> recentPlayedStages = new List<WorkshopStageData>();
    public List<WorkshopStageData> filteredStages = new List<WorkshopStageData>();
    /// <summary>Top stages by index of the screen's world dropdown; null until fetched.</summary>
    public List<WorkshopStageData>[] allTopStages;
    /// <summary>The list the playing stage came from (null for a searched stage).</summary>
    public List<WorkshopStageData> currentStageList;
    public WorkshopStageData searchedStage;
    public WorkshopStageData loadedStageData;
    public int currenLoadedStageIndex;
    public CoroutineQueue queueGenerateThumbnails;

    [Header("Create mode")]
    public WorkshopTheme currentTheme;
    public bool canTestStage;
    public bool stageEditEnabled;
    public bool stageMoveEnabled;
    public bool puttingNewItem;
    public bool isDragging;
    public bool hoverTileChanged;
    public bool canPutObjectInCurrentTile;
    public WorkshopTileCollider currentHoverTile;
    public WorkshopObjectPrefab currentWorkshopObjectPrefab;
    public WorkshopObjectPrefab selectedWorkshopObject;
    public Vector2 currentDistanceFromFinger;

    private bool terrainMode;
    private bool testing;
    private bool paintTerrain;
    private bool stageCompletedShown;
    private WorkshopObjectPrefab pressedObject;
    private int[] positionBeforeMove;
    private Vector3 lastPanPosition;
    private bool panning;
    private float selectedStartTime;
    private Extensions.Direction selectedRotation;
    private Extensions.Direction[] selectedPath;

    private static WorkshopManager instance;
    public static WorkshopManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType<WorkshopManager>();
            }
            return instance;
        }
    }

    /// <summary>The one workshop stage: edited in create mode, loaded with community stages.</summary>
    public WorkshopStage workshopStage
    {
        get { return LocationManager.Instance.workshopStage; }
    }

    public WorkshopStage loadedWorkshopStage
    {
        get { return workshopStage; }
    }

    public bool workshopIsUnlocked
    {
        get { return SaveManager.Instance.WorkshopUnlocked; }
    }

    private void Awake()
    {
        instance = this;
    }

    private void Start()
    {
        allTopStages = new List<WorkshopStageData>[themes.Count];
    }

    #region Locks
    /// <summary>
    /// A world's theme and objects unlock when the campaign reaches its theme's stage (or with the
    /// workshop purchase). The test room comes with the Toy world.
    /// </summary>
    public bool IsWorkshopWorldUnlocked(LocationManager.World world)
    {
        if (workshopIsUnlocked)
            return true;
        if (world == LocationManager.World.TestRoom)
            world = LocationManager.World.Toy;

        WorkshopTheme theme = themes.Find(x => x.world == world);
        int worldId = (int)world - 2;
        return theme != null && (SaveManager.Instance.currentWorldId > worldId
            || (SaveManager.Instance.currentWorldId == worldId && SaveManager.Instance.currentStageId >= theme.MinimumStageToUnlockFixed));
    }

    /// <summary>
    /// The highest world id (Forest 0) unlocked in the workshop: stages of a higher content level
    /// need its badge.
    /// </summary>
    public int CurrentWorkshopContentLevel()
    {
        if (workshopIsUnlocked)
            return 99;
        int level = 0;
        foreach (WorkshopTheme theme in themes)
            if ((int)theme.world - 2 > level && IsWorkshopWorldUnlocked(theme.world))
                level = (int)theme.world - 2;
        return level;
    }

    /// <summary>Stages made with worlds this version does not have can't be loaded.</summary>
    public bool IsContentAvailableInThisVersion(int contentLevel)
    {
        return themes.Exists(x => (int)x.world - 2 == contentLevel);
    }

    public WorkshopObject GetObjectById(int category, int id)
    {
        if ((int)playerWorkshopObject.category == category && playerWorkshopObject.id == id)
            return playerWorkshopObject;
        foreach (WorkshopObjectList list in workshopObjectLists)
        {
            WorkshopObject workshopObject = list.objectList.Find(x => (int)x.category == category && x.id == id);
            if (workshopObject != null)
                return workshopObject;
        }
        return null;
    }
    #endregion

    #region Thumbnails
    /// <summary>
    /// Queued on queueGenerateThumbnails; the caller starts its loop. The thumbnail is kept in the
    /// stage data and made again only when asked.
    /// </summary>
    public void RequestStageThumbnail(RawImage image, WorkshopStageData stageData, bool generateAgain)
    {
        queueGenerateThumbnails.Run(GenerateThumbnail(image, stageData, generateAgain));
    }

    /// <summary>
    /// One pixel a cell, rows from the top: floor, walls and props dark, objects by category.
    /// </summary>
    private IEnumerator GenerateThumbnail(RawImage image, WorkshopStageData stageData, bool generateAgain)
    {
        if (stageData.thumbnail == null || generateAgain)
        {
            yield return null;
            string[] cells = stageData.stringStage.Split('|').Last().Split('/');
            Texture2D texture = new Texture2D(stageData.width, stageData.height);
            texture.filterMode = FilterMode.Point;
            Color[] colorsByCategory = { Color.white, Color.red, Color.yellow, Color.green };
            for (int i = 0; i < cells.Length && i < stageData.width * stageData.height; i++)
            {
                string[] values = cells[i].Split('_', '#');
                Color color = values[0] == "1" || values[0] == "3" ? Color.black : values[0] == "2" ? Color.grey : new Color(0.8f, 0.8f, 0.8f);
                if (values.Length > 1 && int.TryParse(values[1].Split(',')[0], out int category) && category >= 0 && category < colorsByCategory.Length)
                    color = colorsByCategory[category];
                texture.SetPixel(i % stageData.width, stageData.height - 1 - i / stageData.width, color);
            }
            texture.Apply();
            stageData.thumbnail = texture;
        }
        image.texture = stageData.thumbnail;
    }
    #endregion

    #region Community stage play
    private void Update()
    {
        if (LocationManager.Instance.currentLocation != workshopStage)
        {
            // Left (create mode exited): emptied for the next stage loaded in it.
            if (workshopStage.addedItems.Count > 0)
                ClearStage();
            return;
        }

        if (workshopStage.type == Location.Type.WorkshopStage)
            CheckStageCompleted();
        else if (stageEditEnabled)
        {
            UpdateHoverTile();
            if (currentWorkshopObjectPrefab == null)
            {
                if (terrainMode)
                    UpdateTerrain();
                else
                    UpdateObjects();
            }
        }
    }

    /// <summary>
    /// A cleared community stage pays its reward (first clear only) and opens the results.
    /// </summary>
    private void CheckStageCompleted()
    {
        if (!workshopStage.completed)
            stageCompletedShown = false;
        else if (!stageCompletedShown && !GameManager.Instance.player.dead)
        {
            stageCompletedShown = true;
            StartCoroutine(ShowStageCompleted());
        }
    }

    private IEnumerator ShowStageCompleted()
    {
        yield return new WaitForSeconds(1f);
        loadedStageData.Complete();
        ScreenManager.Instance.screenWorkshopStageCompleted.SetScreen(loadedStageData);
        ScreenManager.Instance.ShowUpon(ScreenManager.Instance.screenWorkshopStageCompleted);
    }

    /// <summary>
    /// Plays the stage after the loaded one in currentStageList (the results screen has put
    /// currenLoadedStageIndex just before it). Only own and searched stages are free.
    /// </summary>
    public void PlayNextStage()
    {
        if (currentStageList == null || currenLoadedStageIndex + 1 >= currentStageList.Count)
            return;
        WorkshopStageData nextStage = currentStageList[currenLoadedStageIndex + 1];
        if (nextStage.stageType != WorkshopStageData.StageType.Custom && nextStage.stageType != WorkshopStageData.StageType.Search && !WorkshopTicketSystem.Instance.TrySpendTicket())
            return;

        if (ScreenManager.Instance.IsScreenOpen(ScreenManager.Instance.screenWorkshopStageCompleted))
            ScreenManager.Instance.Hide(ScreenManager.Instance.screenWorkshopStageCompleted);
        PlayStage(nextStage, currenLoadedStageIndex + 1);
    }

    /// <summary>
    /// Loads the playing stage again from its data; the callers have charged for it.
    /// </summary>
    public void RestartCurrentStage()
    {
        PlayStage(loadedStageData, currenLoadedStageIndex);
    }

    private void PlayStage(WorkshopStageData stageData, int index)
    {
        ClearStage();
        LocationManager.Instance.StartCoroutine(LocationManager.Instance.MoveToWorkshopStage(stageData, index));
    }

    /// <summary>
    /// Leaves the stage for the workshop screen.
    /// </summary>
    public void AbortStagePlay()
    {
        DestroyPlayingStage();
        ScreenManager.Instance.ShowUpon(ScreenManager.Instance.screenWorkshop, 0, true);
    }

    /// <summary>
    /// Empties the workshop stage behind the workshop screen, where the player waits until the
    /// screen is closed.
    /// </summary>
    public void DestroyPlayingStage()
    {
        Time.timeScale = 1;
        ClearStage();
        GameManager.Instance.isPlaying = false;
    }

    /// <summary>
    /// Removes every object, prop and floor detail, in edit and in play, and the stage's
    /// completion.
    /// </summary>
    private void ClearStage()
    {
        WorkshopStage stage = workshopStage;
        stage.CancelInvoke("WakeEnemies");
        foreach (WorkshopObjectPrefab item in stage.addedItems)
        {
            item.transform.parent = null;
            Destroy(item.gameObject);
        }
        stage.addedItems.Clear();
        foreach (string tilemapName in new[] { "Objects", "Objects Floor", "Props", "Floor Detail", "Walls Info" })
            stage.tilemapGroup.FindTilemapByName(tilemapName).ClearMap(false);
        stage.tilemapWorkshopObjects.gameObject.SetActive(true);
        stage.completed = false;
    }
    #endregion

    #region Create mode
    /// <summary>
    /// Starts a new stage of the theme: default size, the player at (1, 1).
    /// </summary>
    public IEnumerator ChangeTheme(int themeIndex)
    {
        currentTheme = themes[themeIndex];
        ClearStage();
        GameManager.Instance.player.gameObject.SetActive(false);
        workshopStage.SetTheme(currentTheme);
        workshopStage.Resize(defaultStageSize, defaultStageSize);
        workshopStage.AddPlayer();
        OnSizeChanged();
        yield break;
    }

    public void Resize(int addWidth, int addHeight)
    {
        int width = workshopStage.currentSize.x + addWidth, height = workshopStage.currentSize.y + addHeight;
        if (width < minStageSize || height < minStageSize || width > maxStageSize || height > maxStageSize
            || workshopStage.addedItems.Exists(x => x.workshopObject == playerWorkshopObject && (x.currentPosIndex.x > width || x.currentPosIndex.y > height)))
            return;

        RemoveSelection();
        workshopStage.Resize(width, height);
        OnSizeChanged();
        OnStageChanged();
    }

    private void OnSizeChanged()
    {
        ScreenManager.Instance.screenWorkshopCreateMode.textStageWidth.text = workshopStage.currentSize.x.ToString();
        ScreenManager.Instance.screenWorkshopCreateMode.textStageHeight.text = workshopStage.currentSize.y.ToString();
        CameraController.Instance.AnimateCameraFocus(workshopStage.transform.position + new Vector3(workshopStage.currentSize.x * 0.5f + 1, -workshopStage.currentSize.y * 0.5f), 0.3f);
    }

    /// <summary>An edited stage must be cleared in a test again before it can be saved.</summary>
    private void OnStageChanged()
    {
        workshopStage.completed = false;
    }

    public void SetTerrainMode(bool enabled)
    {
        terrainMode = enabled;
    }

    public void SetEnableTest(bool enabled)
    {
        canTestStage = enabled;
    }

    /// <summary>
    /// The hover tile is the stage cell under the finger (raised by currentDistanceFromFinger while
    /// holding an object).
    /// </summary>
    private void UpdateHoverTile()
    {
        Vector3 local = TouchWorldPosition(currentDistanceFromFinger) - workshopStage.tilemapWorkshopObjects.transform.position;
        int x = Mathf.FloorToInt(local.x), y = -Mathf.FloorToInt(local.y);
        WorkshopTileCollider[,] tiles = workshopStage.workshopTilesCollider;
        WorkshopTileCollider tile = tiles != null && x >= 0 && y >= 0 && y < tiles.GetLength(0) && x < tiles.GetLength(1) ? tiles[y, x] : null;
        if (tile == currentHoverTile)
            return;

        currentHoverTile = tile;
        hoverTileChanged = true;
        if (tile == null)
        {
            canPutObjectInCurrentTile = false;
            cursorWorkshopObjectArea.Disable();
        }
    }

    private Vector3 TouchWorldPosition(Vector2 offset)
    {
        Vector3 screenPosition = Input.mousePosition + (Vector3)offset;
        screenPosition.z = -CameraController.Instance.cameraTransform.position.z;
        return CameraController.Instance._camera.ScreenToWorldPoint(screenPosition);
    }

    private bool TouchOnStage()
    {
        return Input.mousePosition.y > Screen.height * panelsHeight;
    }

    /// <summary>
    /// With a terrain brush selected, the first touched cell decides: painting if it is empty,
    /// erasing if not; dragging does the same on every cell passed.
    /// </summary>
    private void UpdateTerrain()
    {
        ButtonWorkshopObjectTerrain button = ScreenManager.Instance.screenWorkshopCreateMode.currentButtonWorkshopTerrainSelected;
        bool down = Input.GetMouseButtonDown(0);
        if (button == null || currentHoverTile == null || !TouchOnStage() || !(down || (Input.GetMouseButton(0) && hoverTileChanged)))
            return;
        hoverTileChanged = false;

        int[] pos = currentHoverTile.posIndex;
        bool prop = button.workshopObject.type == WorkshopObject.Type.TerrainProp;
        bool filled = prop ? !workshopStage.PropIsEmpty(pos) : !workshopStage.FloorDetailIsEmpty(pos);
        if (down)
            paintTerrain = !filled;
        TileInfo tileInfo = workshopStage.tilesInfo[pos[1], pos[0]];
        if (filled == paintTerrain || (prop && paintTerrain && (tileInfo.aboveFloorTile.transform != null || tileInfo.floorTile.transform != null)))
            return;

        if (prop && paintTerrain)
            workshopStage.PaintPropLayer(pos);
        else if (prop)
            workshopStage.ErasePropLayer(pos);
        else if (paintTerrain)
            workshopStage.PaintFloorDetailLayer(pos);
        else
            workshopStage.EraseFloorDetailLayer(pos);
        OnStageChanged();
    }

    /// <summary>
    /// A tap on an object selects it for editing; holding and moving it to another cell moves it;
    /// a drag elsewhere pans the stage.
    /// </summary>
    private void UpdateObjects()
    {
        if (Input.GetMouseButtonDown(0))
        {
            if (selectedWorkshopObject != null || !TouchOnStage())
                return;
            pressedObject = currentHoverTile == null ? null : ObjectAt(currentHoverTile.posIndex);
            panning = pressedObject == null && stageMoveEnabled;
            lastPanPosition = TouchWorldPosition(Vector2.zero);
        }
        else if (Input.GetMouseButton(0))
        {
            if (isDragging)
                DragObject();
            else if (pressedObject != null && currentHoverTile != null && !currentHoverTile.posIndex.SequenceEqual(pressedObject.currentPosIndex.ToIntArray()))
                StartMoveObject();
            else if (panning)
            {
                Vector3 position = TouchWorldPosition(Vector2.zero);
                CameraController.Instance.AnimateCameraFocus(CameraController.Instance.cameraTransform.position - (position - lastPanPosition), 0);
            }
        }
        else if (Input.GetMouseButtonUp(0))
        {
            if (isDragging)
                EndMoveObject();
            else if (pressedObject != null)
                SelectObject(pressedObject);
            pressedObject = null;
            panning = false;
        }
    }

    private WorkshopObjectPrefab ObjectAt(int[] pos)
    {
        return workshopStage.addedItems.Find(x => x.currentPosIndex.x == pos[0] && x.currentPosIndex.y == pos[1] && x.workshopObject.IsAboveLayerType())
            ?? workshopStage.addedItems.Find(x => x.currentPosIndex.x == pos[0] && x.currentPosIndex.y == pos[1]);
    }

    private void StartMoveObject()
    {
        isDragging = true;
        positionBeforeMove = pressedObject.currentPosIndex.ToIntArray();
        workshopStage.RemoveItem(positionBeforeMove, true, pressedObject);
        pressedObject.ChangeToTopLayer();
        pressedObject.SetDepth(100);
        cursorWorkshopObjectArea.Set(pressedObject);
        currentDistanceFromFinger = distanceFromFingerSelectingItem;
        workshopStage.SetBlockedAreaState(true, pressedObject.workshopObject);
        hoverTileChanged = true;
    }

    private void DragObject()
    {
        Vector3 position = TouchWorldPosition(currentDistanceFromFinger);
        pressedObject.transform.position = new Vector3(position.x, position.y, 0);
        if (!hoverTileChanged || currentHoverTile == null)
            return;
        hoverTileChanged = false;
        canPutObjectInCurrentTile = CanDropObject(pressedObject, currentHoverTile.posIndex.ToVector2Int());
        pressedObject.ChangeColor(canPutObjectInCurrentTile);
        if (canPutObjectInCurrentTile)
            cursorWorkshopObjectArea.UpdateCursor(pressedObject, currentHoverTile.transform.localPosition);
        else
            cursorWorkshopObjectArea.Disable();
    }

    /// <summary>A move to a cell where the object can't go puts it back.</summary>
    private void EndMoveObject()
    {
        isDragging = false;
        currentDistanceFromFinger = Vector2.zero;
        pressedObject.ChangeToNormalLayer();
        pressedObject.ChangeColor(true);
        if (TryDropObject(pressedObject))
            AddObjectToStage(pressedObject);
        else
            workshopStage.AddObject(positionBeforeMove, pressedObject, new Vector3(positionBeforeMove[0] + 0.5f, -(positionBeforeMove[1] - 0.5f)));
        cursorWorkshopObjectArea.Disable();
        workshopStage.SetBlockedAreaState(false);
    }

    /// <summary>
    /// The rules of WorkshopStage.UpdateBlockedArea: no object over a prop, an object above the
    /// floor needs a free cell (and a decoration no floor object), a floor object a free floor
    /// under no decoration.
    /// </summary>
    public bool CanDropObject(WorkshopObjectPrefab objectPrefab, Extensions.Vector2Int posToDrop)
    {
        if (posToDrop.x < 1 || posToDrop.y < 1 || posToDrop.x > workshopStage.currentSize.x || posToDrop.y > workshopStage.currentSize.y || !workshopStage.PropIsEmpty(posToDrop.ToIntArray()))
            return false;

        TileInfo tileInfo = workshopStage.tilesInfo[posToDrop.y, posToDrop.x];
        WorkshopObject workshopObject = objectPrefab.workshopObject;
        if (workshopObject.IsAboveLayerType())
            return tileInfo.aboveFloorTile.transform == null && (tileInfo.floorTile.transform == null || workshopObject.category != WorkshopObject.Category.Decoration);
        return workshopObject.type == WorkshopObject.Type.FloorObject && tileInfo.floorTile.transform == null
            && (tileInfo.aboveFloorTile.transform == null || tileInfo.aboveFloorTile.transform.GetComponent<WorkshopObjectPrefab>().workshopObject.category != WorkshopObject.Category.Decoration);
    }

    public bool TryDropObject(WorkshopObjectPrefab objectPrefab)
    {
        if (currentHoverTile == null || !CanDropObject(objectPrefab, currentHoverTile.posIndex.ToVector2Int()))
        {
            MasterAudio.PlaySoundAndForget("misc_house_placeItemInvalidPosition");
            return false;
        }
        MasterAudio.PlaySoundAndForget("misc_house_placeItem");
        return true;
    }

    /// <summary>Puts the object on the hover tile.</summary>
    public void AddObjectToStage(WorkshopObjectPrefab objectPrefab)
    {
        workshopStage.AddObject(currentHoverTile.posIndex, objectPrefab, currentHoverTile.transform.localPosition);
        OnStageChanged();
    }

    /// <summary>A newly dropped object ends its placement as the selected object.</summary>
    public void PutSelectedItem()
    {
        puttingNewItem = false;
        SelectObject(currentWorkshopObjectPrefab);
    }

    public void CancelPutNewItem()
    {
        if (!puttingNewItem)
            return;
        if (currentWorkshopObjectPrefab != null)
            Destroy(currentWorkshopObjectPrefab.gameObject);
        currentWorkshopObjectPrefab = null;
        puttingNewItem = false;
    }

    /// <summary>
    /// Opens the edit panel for the object; its start time, facing and path are kept to cancel.
    /// </summary>
    private void SelectObject(WorkshopObjectPrefab objectPrefab)
    {
        selectedWorkshopObject = objectPrefab;
        selectedStartTime = objectPrefab.startTime;
        selectedRotation = objectPrefab.currentRotation;
        selectedPath = objectPrefab.path;
        cursorSelectedItem.Set(objectPrefab);
        cursorSelectedItem.EnableSprites();

        ScreenWorkshopCreateMode screen = ScreenManager.Instance.screenWorkshopCreateMode;
        screen.SetSelectedObject(objectPrefab);
        screen.UpdateTextStartTime(Mathf.RoundToInt(objectPrefab.startTime * 1000));
        screen.buttonDeleteObject.SetActive(objectPrefab.workshopObject != playerWorkshopObject);
    }

    public void RemoveSelection()
    {
        selectedWorkshopObject = null;
        cursorSelectedItem.Disable();
    }

    /// <summary>Puts back what the open edit changed.</summary>
    public void TryResetSelectedItem()
    {
        if (selectedWorkshopObject == null)
            return;
        selectedWorkshopObject.startTime = selectedStartTime;
        selectedWorkshopObject.SetCurrentRotation(selectedRotation);
        selectedWorkshopObject.path = selectedPath;
    }

    public void AddPath(Extensions.Direction direction)
    {
        if (selectedWorkshopObject.path.Length < maxPathLength)
            selectedWorkshopObject.path = selectedWorkshopObject.path.Concat(new[] { direction }).ToArray();
    }

    public void RemoveLastPathDirection()
    {
        if (selectedWorkshopObject.path.Length > 0)
            selectedWorkshopObject.path = selectedWorkshopObject.path.Take(selectedWorkshopObject.path.Length - 1).ToArray();
    }

    public void ClearPath()
    {
        selectedWorkshopObject.path = new Extensions.Direction[0];
    }

    public void IncreaseStartTime()
    {
        ChangeStartTime(startTimeStep);
    }

    public void DecreaseStartTime()
    {
        ChangeStartTime(-startTimeStep);
    }

    private void ChangeStartTime(float change)
    {
        selectedWorkshopObject.startTime = Mathf.Clamp(Mathf.Round((selectedWorkshopObject.startTime + change) * 10) / 10, 0, maxStartTime);
        ScreenManager.Instance.screenWorkshopCreateMode.UpdateTextStartTime(Mathf.RoundToInt(selectedWorkshopObject.startTime * 1000));
    }

    public void ConfirmEdit()
    {
        if (selectedWorkshopObject.startTime != selectedStartTime || selectedWorkshopObject.currentRotation != selectedRotation || !selectedWorkshopObject.path.SequenceEqual(selectedPath))
            OnStageChanged();
        RemoveSelection();
    }

    public void CancelEditObject()
    {
        TryResetSelectedItem();
        RemoveSelection();
    }

    /// <summary>The player can't be deleted.</summary>
    public void DeleteSelectedtObject()
    {
        WorkshopObjectPrefab objectPrefab = selectedWorkshopObject;
        if (objectPrefab == null || objectPrefab.workshopObject == playerWorkshopObject)
            return;
        RemoveSelection();
        workshopStage.RemoveItem(objectPrefab.currentPosIndex.ToIntArray(), false, objectPrefab);
        ScreenManager.Instance.screenWorkshopCreateMode.OpenAddObjectContent();
        OnStageChanged();
    }

    /// <summary>
    /// Plays the stage as built: the objects become their tiles, the player starts on the player
    /// object and the enemies wake. Clearing it allows saving.
    /// </summary>
    public void TestStage()
    {
        testing = true;
        canTestStage = false;
        stageEditEnabled = false;
        stageMoveEnabled = false;
        CancelPutNewItem();
        RemoveSelection();

        WorkshopStage stage = workshopStage;
        stage.isPuzzle = stage.addedItems.Exists(x => x.workshopObject.category == WorkshopObject.Category.Puzzle);
        stage.completed = false;
        stage.SetTileObjects(stage.theme);
        stage.LoadBase();

        Player player = GameManager.Instance.player;
        player.Reset();
        if (stage.playerStartIndex != null)
            player.SetPosition(stage.playerStartPosition, stage.playerStartIndex);
        CameraController.Instance.targetTransform = player.cachedTransform;
        CameraController.Instance.FocusCameraOnTargetImmediatelly();
        GameManager.Instance.isPlaying = true;
        LocationManager.Instance.canRestart = true;

        stage.PrepareEnemies();
        stage.Invoke("WakeEnemies", 1.2f);
        stage.CheckCompleted();
    }

    /// <summary>
    /// Back to editing: the played tiles go, the placed objects come back.
    /// </summary>
    public void StopTest()
    {
        testing = false;
        canTestStage = true;
        Time.timeScale = 1;

        WorkshopStage stage = workshopStage;
        stage.CancelInvoke("WakeEnemies");
        stage.tilemapObjectsAbove.ClearMap(false);
        stage.tilemapObjectsFloor.ClearMap(false);
        stage.tilemapObjectsAbove.gameObject.SetActive(false);
        stage.tilemapObjectsFloor.gameObject.SetActive(false);
        stage.tilemapWorkshopObjects.gameObject.SetActive(true);
        stage.Load();

        GameManager.Instance.isPlaying = false;
        GameManager.Instance.player.gameObject.SetActive(false);
        OnSizeChanged();
    }

    /// <summary>The test starts over (the player died or asked to restart).</summary>
    public void RestartStageCreateMode()
    {
        if (!testing)
            return;
        StopTest();
        TestStage();
    }

    /// <summary>After a save: an empty stage, back to choosing the place.</summary>
    public void ResetCreateMode()
    {
        if (testing)
            StopTest();
        CancelPutNewItem();
        RemoveSelection();
        ClearStage();
        stageEditEnabled = false;
        stageMoveEnabled = false;
        canTestStage = false;
    }

    /// <summary>Yes of the save popup: the stage goes to the server, which answers with its id.</summary>
    private void ConfirmSaveStage()
    {
        InternetChecker.Instance.CheckInternetAndExecuteOnServer("SaveStage", new object[] { workshopStage.GenerateStageData() }, true);
    }

    private void CancelSaveStage()
    {
    }
    #endregion
}

/*
 * Builds and edits a tile-grid workshop stage on top of Stage, keeping several named tilemaps in
 * step with a `tilesInfo` grid that records what occupies each cell. `Initialize` binds the
 * tilemaps once and applies a theme. `Resize` redraws the floor, walls and shadows for a new size
 * and then calls `Load`, which rescans the tilemaps into `tilesInfo`, collider references and
 * camera limits. Editing methods place and remove objects, props and floor details, updating both
 * the tilemaps and `tilesInfo`. `GetStageString` and `LoadSavedStage` turn the stage into a text
 * format and back, and `LoadSavedStage` replays each cell through the same paint and add methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using CreativeSpore.SuperTilemapEditor;

public class WorkshopStage : Stage
{
    public BuildingExit buildingExit;

    /// <summary>
    /// Lookups into the named layers of `tilemapGroup`, filled by `Initialize`; every method that
    /// draws or reads tiles needs `Initialize` to have run first.
    /// </summary>
    private STETilemap tilemapBlockedArea;
    private STETilemap tilemapGridFloor;
    private STETilemap tilemapGridWall;
    private STETilemap tilemapFloor;
    private STETilemap tilemapFloorDetail;
    private STETilemap tilemapProps;
    private STETilemap tilemapWalls;
    private STETilemap tilemapWallsTop;
    private STETilemap tilemapColliderTiles;
    private STETilemap tilemapWallsInfo;
    private STETilemap tilemapShadowsWall;

    /// <summary>
    /// Editor layer that parents every placed WorkshopObjectPrefab; `SetTileObjects` turns its
    /// children into real tiles and then hides it.
    /// </summary>
    [HideInInspector] public STETilemap tilemapWorkshopObjects;

    private DecorationItem currentWall;
    private DecorationItem currentFloor;

    /// <summary>
    /// Makes `Initialize` run once per instance, so later calls with a different theme do nothing;
    /// `SetTheme` must be called directly to change theme.
    /// </summary>
    private bool initialized;

    /// <summary>
    /// Inner playable size in cells; cell coordinates run from 1 to this size, and row 0 and column
    /// 0 hold walls.
    /// </summary>
    public Extensions.Vector2Int currentSize = new Extensions.Vector2Int();

    /// <summary>
    /// Indexed [y, x] like `tilesInfo`, and rebuilt by each `Load`.
    /// </summary>
    [HideInInspector] public WorkshopTileCollider[,] workshopTilesCollider;

    /// <summary>
    /// Tracks whether the blocked-area overlay is visible, so `SetBlockedAreaState` acts only on a
    /// change of state.
    /// </summary>
    private bool blockedAreaEnabled;

    public int[] posIndexToAddTile;
    /// <summary>
    /// Every object added through `AddObject`, including multi-tile ones that get no `tilesInfo`
    /// entry; `GetStageString` saves from this list.
    /// </summary>
    public List<WorkshopObjectPrefab> addedItems;

    public WorkshopTheme theme;

    public bool updateSize;
    Extensions.Vector2Int lastSize;


    void Start()
    {
    }

    /// <summary>
    /// A null theme falls back to the first theme in WorkshopManager's list.
    /// </summary>
    public void Initialize(WorkshopTheme theme = null)
    {
        if (initialized)
            return;

        initialized = true;

        tilemapObjectsAbove = tilemapGroup.FindTilemapByName("Objects");
        tilemapObjectsFloor = tilemapGroup.FindTilemapByName("Objects Floor");
        tilemapWorkshopObjects = tilemapGroup.FindTilemapByName("Workshop Objects");

        tilemapBlockedArea = tilemapGroup.FindTilemapByName("Blocked Area");
        tilemapGridFloor = tilemapGroup.FindTilemapByName("Grid Floor");
        tilemapGridWall = tilemapGroup.FindTilemapByName("Grid Wall");
        tilemapFloor = tilemapGroup.FindTilemapByName("Floor");
        tilemapFloorDetail = tilemapGroup.FindTilemapByName("Floor Detail");
        tilemapProps = tilemapGroup.FindTilemapByName("Props");
        tilemapWalls = tilemapGroup.FindTilemapByName("Walls");
        tilemapWallsTop = tilemapGroup.FindTilemapByName("Walls Top");
        tilemapColliderTiles = tilemapGroup.FindTilemapByName("Collider Tiles");
        tilemapWallsInfo = tilemapGroup.FindTilemapByName("Walls Info");
        tilemapShadowsWall = tilemapGroup.FindTilemapByName("Shadows Wall");

        SetTheme(theme == null ? WorkshopManager.Instance.themes[0] : theme);
    }

    public void LoadBase()
    {
        base.Load();
    }

    /// <summary>
    /// Rebuilds the cell grid from the current tilemaps; `Resize` calls it after each redraw, so it
    /// must run on tilemaps that already carry the wall markers.
    /// </summary>
    public override void Load()
    {
        Initialize();

        STETilemap tilemapColliderTiles = tilemapGroup.FindTilemapByName("Collider Tiles");

        // Both grids are sized rows by columns from the Objects layer bounds and indexed [y, x];
        // tilemap rows go downward, so grid row y is read from tilemap cell -y.
        tilesInfo = new TileInfo[(int)tilemapObjectsAbove.MapBounds.size.y, (int)tilemapObjectsAbove.MapBounds.size.x];
        workshopTilesCollider = new WorkshopTileCollider[(int)tilemapObjectsAbove.MapBounds.size.y, (int)tilemapObjectsAbove.MapBounds.size.x];

        int[] sizeOffset = new int[2];
        // Start values for the bounding box of the wall tiles; each wall tile found pushes these
        // corners outward.
        int[] wallLeftBottom = new int[] { 9, 9 };
        int[] wallTopRight = new int[] { -9, -9 };

        for (int y = 0; y < (int)tilemapObjectsAbove.MapBounds.size.y; y++)
        {
            for (int x = 0; x < (int)tilemapObjectsAbove.MapBounds.size.x; x++)
            {
                Tile tile = tilemapObjectsAbove.GetTile(x, -y);

                Tile tileCollider = tilemapColliderTiles.GetTile(x, -y);

                // Every cell starts as a plain floor entry, so later steps can set its floor or
                // above-floor data without null checks.
                if (tilesInfo[y, x] == null)
                    tilesInfo[y, x] = new TileInfo("F");

                // uint.MaxValue is the tilemap's value for an empty cell, so only marked cells
                // reach the switch.
                if (tilemapWallsInfo.GetTileData(x, -y) != uint.MaxValue)
                {
                    uint tileWallInfo = (uint)tilemapWallsInfo.GetTileData(x, -y);
                    TileData tileData = new TileData(tileWallInfo);
                    switch (tileData.tileId)
                    {
                        // Marker 14 is what `PaintPropLayer` and `Resize` write under props, so a
                        // prop cell reads as blocked above the floor.
                        case 14:
                            tilesInfo[y, x].aboveFloorTile = new TileInfo.Data("IW", null);
                            break;
                        // Marker 13 is the wall ring drawn by `Resize`; these cells also set the
                        // stage bounds used for the camera.
                        case 13:
                            tilesInfo[y, x].aboveFloorTile = new TileInfo.Data("W", null);

                            #region SET STAGE BOUNDS
                            if (x > wallTopRight[0])
                                wallTopRight[0] = x;
                            if (x < wallLeftBottom[0])
                                wallLeftBottom[0] = x;
                            if (y > wallTopRight[1])
                                wallTopRight[1] = y;
                            if (y < wallLeftBottom[1])
                                wallLeftBottom[1] = y;
                            #endregion
                            break;
                    }
                }

                if (tileCollider != null)
                {
                    // The collider instance is found by the name pattern "prefab(Clone)-XxY", so
                    // renaming these instances would leave the collider grid empty.
                    Transform colliderTransform = tilemapColliderTiles.transform.Find(string.Format("{0}(Clone)-{1}x{2}", tileCollider.prefabData.prefab.name, x, y));
                    if (colliderTransform != null)
                    {
                        workshopTilesCollider[y, x] = colliderTransform.GetComponent<WorkshopTileCollider>();
                        workshopTilesCollider[y, x].posIndex = new int[] { x, y };
                    }
                }

                if (tile != null)
                {
                    // The tile type is the part of the prefab name before the first '-', for
                    // example "AB" for a name like "AB-Something".
                    string[] tileNameValues = tile.prefabData.prefab.name.Split('-');

                    string id = tileNameValues[0];
                    switch (id)
                    {
                        case "P":
                            // Props are looked up without the "(Clone)" part in the name and are
                            // only hidden here, not registered in `tilesInfo`.
                            Transform propTransform = tilemapObjectsAbove.transform.Find(string.Format("{0}-{1}x{2}", tile.prefabData.prefab.name, x, y));
                            propTransform.gameObject.SetActive(false);
                            break;
                        case "B":
                            SetAboveTile(id, tile, x, y);
                            tilesInfo[y, x].aboveFloorTile.transform.GetComponent<SpriteDepth>().SetDepth(y);
                            break;
                        case "AB":
                            SetAboveTile(id, tile, x, y);
                            AnimatedBlock animatedBlock = tilesInfo[y, x].aboveFloorTile.transform.GetComponent<AnimatedBlock>();
                            animatedBlock.indexPosition = new int[] { x, y };
                            break;
                        case "AP":
                            SetAnimatedProp(id, tile, x, y);
                            AnimatedProp animatedProp = tilesInfo[y, x].animatedProps.transform.GetComponent<AnimatedProp>();
                            animatedProp.Set(new int[] { x, y });
                            break;
                        case "DP":
                            SetAboveTile(id, tile, x, y);
                            DestructibleProp destructibleProp = tilesInfo[y, x].aboveFloorTile.transform.GetComponent<DestructibleProp>();
                            destructibleProp.currentPosIndex = new int[] { x, y };
                            break;

                        // This entry spans two cells: the right-hand cell gets a fresh floor entry
                        // with the same id, so both cells read as occupied.
                        case "BE":
                            SetTile(id, tile, x, y);
                            tilesInfo[y, x + 1] = new TileInfo("F");
                            tilesInfo[y, x + 1].floorTile.id = id;
                            tilesInfo[y, x].floorTile.transform.GetComponent<SpriteDepth>().SetDepth(y);
                            break;
                        // The exit is kept in `buildingExit` with its cell index and starts
                        // hidden.
                        case "BEX":
                            SetTile(id, tile, x, y);
                            buildingExit = tilesInfo[y, x].floorTile.transform.GetComponent<BuildingExit>();
                            buildingExit.currentPosIndex = new int[] { x, y };
                            tilesInfo[y, x].floorTile.transform.gameObject.SetActive(false);
                            break;

                        default:
                            break;
                    }
                }

            }
        }

        // Objects placed in the editor are registered after the tile scan, so their entries
        // overwrite whatever the scan set for the same cell.
        WorkshopObjectPrefab[] workshopObjectsPrefabs = tilemapWorkshopObjects.GetComponentsInChildren<WorkshopObjectPrefab>();
        foreach (WorkshopObjectPrefab obj in workshopObjectsPrefabs)
        {
            if (obj.workshopObject.IsAboveLayerType())
                SetAboveTile("WP", obj.transform, obj.currentPosIndex.x, obj.currentPosIndex.y);
            else
                SetTile("WP", obj.transform, obj.currentPosIndex.x, obj.currentPosIndex.y);
        }

        #region SET STAGE BOUNDS
        // Camera limits come from the wall box. If walls span x 0..11 and y 0..9, sizeOffset is
        // (12, 10), the minimum is (5.5, -7.5) and the maximum is (12 - 5.5, 9 - 10) = (6.5, -1).
        sizeOffset = new int[] { wallTopRight[0] - wallLeftBottom[0] + 1, wallTopRight[1] - wallLeftBottom[1] + 1 };
        minCameraPosition = new Vector2(5.5f + wallLeftBottom[0], -(7.5f + wallLeftBottom[1]));
        maxCameraPosition = new Vector2((sizeOffset[0] - 5.5f) + wallLeftBottom[0], 9 - sizeOffset[1] - wallLeftBottom[1]);
        #endregion
        // The wall marker layer is only read data, so it is hidden once it has been parsed.
        tilemapGroup.FindTilemapByName("Walls Info").gameObject.SetActive(false);
        alreadyLoaded = true;
    }

    public void AddPlayer()
    {
        WorkshopObjectPrefab player = Instantiate(WorkshopManager.Instance.playerWorkshopObject.prefab, WorkshopManager.Instance.workshopStageParent) as WorkshopObjectPrefab;
        player.Set(WorkshopManager.Instance.playerWorkshopObject);

        player.gameObject.SetActive(true);

        // Cell (1, 1) is the top-left playable cell, and (1.5, -0.5) is its centre, the same
        // formula `LoadSavedStage` uses for drop positions.
        AddObject(new int[] { 1, 1 }, player, new Vector3(1.5f, -0.5f));
    }

    /// <summary>
    /// Paints each playable cell as free (tile 8) or blocked (brush 1) for the object being placed;
    /// row 0 and column 0 are skipped because they are walls. workshopObject must not be null,
    /// since its type is read for every cell.
    /// </summary>
    public void UpdateBlockedArea(WorkshopObject workshopObject)
    {
        for (int y = 1; y < (int)tilemapBlockedArea.MapBounds.size.y; y++)
        {
            for (int x = 1; x < (int)tilemapBlockedArea.MapBounds.size.x; x++)
            {
                if (workshopObject.IsAboveLayerType())
                {
                    // An above-floor object is blocked by anything above the floor, the player, a
                    // prop, or any floor object when the object is a Decoration.
                    if (tilesInfo[y, x].aboveFloorTile.transform != null || LocationManager.Instance.IsPlayer(new int[] { x, y }) || (tilesInfo[y, x].floorTile.transform != null && workshopObject.category == WorkshopObject.Category.Decoration) || tilemapProps.GetTileData(x, -y) != uint.MaxValue)
                        tilemapBlockedArea.SetTile(x, -y, 0, 1);
                    else
                        tilemapBlockedArea.SetTile(x, -y, 8, 0);
                }
                else
                {
                    // Types that are neither above-layer nor FloorObject leave the overlay as it
                    // was.
                    if (workshopObject.type == WorkshopObject.Type.FloorObject)
                    {
                        bool canPaint = true;
                        // A floor object needs an empty floor and no prop, and it also cannot go
                        // under an above-floor Decoration.
                        if (tilesInfo[y, x].floorTile.transform != null || tilemapProps.GetTileData(x, -y) != uint.MaxValue)
                            canPaint = false;
                        else if (tilesInfo[y, x].aboveFloorTile.transform != null && tilesInfo[y, x].aboveFloorTile.transform.GetComponent<WorkshopObjectPrefab>().workshopObject.category == WorkshopObject.Category.Decoration)
                            canPaint = false;

                        tilemapBlockedArea.SetTile(x, -y, canPaint ? 8 : 0, canPaint ? 0 : 1);
                    }
                }
            }
        }

        // The mesh update and refresh make the new tile choices visible; without them the overlay
        // keeps its old colours.
        tilemapBlockedArea.UpdateMesh();
        tilemapBlockedArea.Refresh(true, true, false, true);
    }

    /// <summary>
    /// Enabling recomputes the overlay for workshopObject, so it needs a non-null object; disabling
    /// only makes the tint transparent and leaves the tiles in place.
    /// </summary>
    public void SetBlockedAreaState(bool state, WorkshopObject workshopObject = null)
    {
        tilemapGridFloor.gameObject.SetActive(true);

        if (state && !blockedAreaEnabled)
        {
            UpdateBlockedArea(workshopObject);
            tilemapBlockedArea.TintColor = Color.white;
            blockedAreaEnabled = true;
        }
        else if (!state && blockedAreaEnabled)
        {
            tilemapBlockedArea.TintColor = new Color(1, 1, 1, 0);
            blockedAreaEnabled = false;
        }
    }

    /// <summary>
    /// Turns the editor objects into real tiles on the Objects or Objects Floor layer for play,
    /// then swaps which layers are visible.
    /// </summary>
    public void SetTileObjects(WorkshopTheme theme)
    {
        Initialize(theme);

        WorkshopObjectPrefab[] workshopObjectsPrefabs = tilemapWorkshopObjects.GetComponentsInChildren<WorkshopObjectPrefab>();
        foreach (WorkshopObjectPrefab obj in workshopObjectsPrefabs)
        {
            STETilemap tilemapToAdd = obj.workshopObject.IsAboveLayerType() ? tilemapObjectsAbove : tilemapObjectsFloor;
            // Setting the tile makes the tilemap create the prefab instance, which is then found
            // by the "prefab(Clone)-XxY" name pattern.
            tilemapToAdd.SetTile(obj.currentPosIndex.x, -obj.currentPosIndex.y, obj.workshopObject.tileOrBrushId, 0);

            Tile tile = tilemapToAdd.GetTile(obj.currentPosIndex.x, -obj.currentPosIndex.y);
            string[] tileNameValues = tile.prefabData.prefab.name.Split('-');

            string id = tileNameValues[0];

            Transform instanceTransform = tilemapToAdd.transform.Find(string.Format("{0}(Clone)-{1}x{2}", tile.prefabData.prefab.name, obj.currentPosIndex.x, obj.currentPosIndex.y));
            // Dropping "(Clone)" gives the instance the "prefab-XxY" name form.
            instanceTransform.name = instanceTransform.name.Replace("(Clone)", string.Empty);

            switch (obj.workshopObject.category)
            {
                // Villains take the start time, facing and path set in the editor; other
                // categories need no setup here.
                case WorkshopObject.Category.Villain:
                    Enemy tilemapObject = instanceTransform.GetComponent<Enemy>();
                    tilemapObject.Set(obj.startTime, obj.currentRotation, obj.path);
                    break;
                default:
                    break;
            }
        }

        tilemapObjectsAbove.gameObject.SetActive(true);
        tilemapObjectsFloor.gameObject.SetActive(true);
        tilemapWorkshopObjects.gameObject.SetActive(false);
    }

    /// <summary>
    /// posIndex is {x, y}, while `tilesInfo` is indexed [y, x]. Only single-tile objects are
    /// written into `tilesInfo`, but every object joins `addedItems`.
    /// </summary>
    public void AddObject(int[] posIndex, WorkshopObjectPrefab objectPrefab, Vector3 dropPosition)
    {
        string[] tileNameValues = objectPrefab.name.Split('-');
        string id = tileNameValues[0];

        objectPrefab.transform.parent = tilemapWorkshopObjects.transform;
        objectPrefab.transform.localPosition = dropPosition;
        objectPrefab.Set(posIndex.ToVector2Int(), objectPrefab.workshopObject);

        objectPrefab.transform.SetScale(1);

        if (!objectPrefab.moreThanOneTile)
        {
            if (objectPrefab.workshopObject.IsAboveLayerType())
                tilesInfo[posIndex[1], posIndex[0]].aboveFloorTile = new TileInfo.Data(id, objectPrefab.transform);
            else
                tilesInfo[posIndex[1], posIndex[0]].floorTile = new TileInfo.Data(id, objectPrefab.transform);
        }

        addedItems.Add(objectPrefab);
    }

    /// <summary>
    /// Removes the object in the cell at posIndex. With dontDestroyItem true only the bookkeeping
    /// is undone and the object stays in the scene.
    /// </summary>
    public void RemoveItem(int[] posIndex, bool dontDestroyItem = false, WorkshopObjectPrefab explicitItemToRemove = null)
    {
        // When both layers at posIndex are empty nothing happens, even if explicitItemToRemove is
        // given.
        if (LocationManager.Instance.AboveFloorIsEmpty(posIndex) && LocationManager.Instance.FloorIsEmpty(posIndex))
            return;

        WorkshopObjectPrefab objectPrefab;
        // The chosen object is the explicit one, else the above-floor object, else the floor
        // object.
        if (explicitItemToRemove != null)
            objectPrefab = explicitItemToRemove;
        else if (!LocationManager.Instance.AboveFloorIsEmpty(posIndex))
            objectPrefab = LocationManager.Instance.GetAboveFloorTransform(posIndex).GetComponent<WorkshopObjectPrefab>();
        else
            objectPrefab = LocationManager.Instance.GetFloorTransform(posIndex).GetComponent<WorkshopObjectPrefab>();

        if (!dontDestroyItem)
        {
            HouseEditorManager.Instance.RemoveSelection();
            if (objectPrefab.workshopObject.IsAboveLayerType())
                LocationManager.Instance.DestroyAboveFloorObject(objectPrefab.currentPosIndex.ToIntArray());
            else if (objectPrefab.workshopObject.type == WorkshopObject.Type.FloorObject)
                LocationManager.Instance.DestroyFloorObject(objectPrefab.currentPosIndex.ToIntArray());
        }

        // The cell is cleared at the object's own stored position, which can differ from posIndex
        // when an explicit item is passed.
        if (!objectPrefab.moreThanOneTile)
        {
            if (objectPrefab.workshopObject.IsAboveLayerType())
                tilesInfo[objectPrefab.currentPosIndex.y, objectPrefab.currentPosIndex.x].aboveFloorTile = new TileInfo.Data("F");
            else if (objectPrefab.workshopObject.type == WorkshopObject.Type.FloorObject)
                tilesInfo[objectPrefab.currentPosIndex.y, objectPrefab.currentPosIndex.x].floorTile = new TileInfo.Data("F");
        }

        addedItems.Remove(objectPrefab);
        // The overlay is recomputed for the removed object's type so the freed cell shows as free.
        UpdateBlockedArea(objectPrefab.workshopObject);
    }

    /// <summary>
    /// Adds an invisible-wall prop and writes marker 14, so the cell stays blocked both now in
    /// `tilesInfo` and after the next `Load`.
    /// </summary>
    public void PaintPropLayer(int[] posIndex)
    {
        tilemapProps.SetTile(posIndex[0], -posIndex[1], 0, theme.brushIdInvisibleWall);
        tilemapWallsInfo.SetTile(posIndex[0], -posIndex[1], 14, 0);
        tilesInfo[posIndex[1], posIndex[0]].aboveFloorTile = new TileInfo.Data("IW", null);

        tilemapProps.UpdateMesh();
        tilemapProps.Refresh(true, true, false, true);
    }

    public void ErasePropLayer(int[] posIndex)
    {
        tilemapProps.Erase(posIndex[0], -posIndex[1]);
        tilemapWallsInfo.Erase(posIndex[0], -posIndex[1]);
        // The whole cell entry is replaced with a fresh floor entry, which also drops any floor or
        // above-floor data stored for it.
        tilesInfo[posIndex[1], posIndex[0]] = new TileInfo("F");

        tilemapProps.UpdateMesh();
        tilemapProps.Refresh(true, true, false, true);
    }

    /// <summary>
    /// Chooses a floor-detail variant by neighbours: with a detail above (row y - 1) it uses offset
    /// 0, else offset 1. A detail below (row y + 1) is redrawn with offset 0 because it now has a
    /// detail above it.
    /// </summary>
    public void PaintFloorDetailLayer(int[] posIndex)
    {
        int idTile = GetFloorId(posIndex, theme.tilesIdfloorDetail);
        if (!FloorDetailIsEmpty(new int[] { posIndex[0], posIndex[1] - 1 }))
            tilemapFloorDetail.SetTile(posIndex[0], -posIndex[1], idTile, 0);
        else
            tilemapFloorDetail.SetTile(posIndex[0], -posIndex[1], GetFloorId(posIndex, theme.tilesIdfloorDetail, 1), 0);

        // The id for row y + 1 is computed from row y - 1; both rows give the same row parity and
        // the same index parity, because their indices differ by twice the width.
        if (!FloorDetailIsEmpty(new int[] { posIndex[0], posIndex[1] + 1 }))
            tilemapFloorDetail.SetTile(posIndex[0], -posIndex[1] - 1, GetFloorId(new int[] { posIndex[0], posIndex[1] - 1 }, theme.tilesIdfloorDetail), 0);

        tilemapFloorDetail.UpdateMesh();
        tilemapFloorDetail.Refresh(true, true, false, true);
    }

    public void EraseFloorDetailLayer(int[] posIndex)
    {
        tilemapFloorDetail.Erase(posIndex[0], -posIndex[1]);

        // With this cell gone, the detail below has an empty cell above it and switches to offset
        // 1.
        if (!FloorDetailIsEmpty(new int[] { posIndex[0], posIndex[1] + 1 }))
            tilemapFloorDetail.SetTile(posIndex[0], -posIndex[1] - 1, GetFloorId(new int[] { posIndex[0], posIndex[1] - 1 }, theme.tilesIdfloorDetail, 1), 0);

        tilemapFloorDetail.UpdateMesh();
        tilemapFloorDetail.Refresh(true, true, false, true);
    }

    /// <summary>
    /// Checkerboard pick: returns tilesId[0] or tilesId[2] plus addIndex, so tilesId needs four
    /// entries when addIndex is 1. With width 4, (1,1) has index 1 and gives tilesId[0], (2,1) has
    /// index 2 and gives tilesId[2], and (1,2) has index 5 on an even row and gives tilesId[2].
    /// </summary>
    private int GetFloorId(int[] posIndex, int[] tilesId, int addIndex = 0)
    {
        int index = currentSize.x * (posIndex[1] - 1) + posIndex[0];
        // With an even width the row-major index keeps the same parity down a column, so the
        // choice is flipped on even rows; with an odd width the index parity alternates across
        // rows by itself.
        if (currentSize.x % 2 == 0)
        {
            if (posIndex[1] % 2 == 0)
                return (index % 2 == 0) ? tilesId[0 + addIndex] : tilesId[2 + addIndex];
            else
                return (index % 2 == 0) ? tilesId[2 + addIndex] : tilesId[0 + addIndex];
        }
        else
            return (index % 2 == 0) ? tilesId[2 + addIndex] : tilesId[0 + addIndex];
    }

    /// <summary>
    /// Only the five themed layers get the new tileset; the grid, overlay, object and collider
    /// layers keep theirs.
    /// </summary>
    public void SetTheme(WorkshopTheme targetTheme)
    {
        theme = targetTheme;
        world = theme.world;
        tilemapFloor.Tileset = theme.tileset;
        tilemapFloorDetail.Tileset = theme.tileset;
        tilemapProps.Tileset = theme.tileset;
        tilemapWalls.Tileset = theme.tileset;
        tilemapWallsTop.Tileset = theme.tileset;
    }

    /// <summary>
    /// Redraws the stage at width by height playable cells, then calls `Load` to rebuild
    /// `tilesInfo` and camera limits from the new tilemaps.
    /// </summary>
    public void Resize(int width, int height, bool setCameraLimits = true)
    {
        #region Clear
        // When shrinking, objects, props and floor details past the new edge are removed first.
        // The test uses '>', so cells at exactly width or height, still inside the 1-based range,
        // are kept.
        if (width < tilemapFloor.MapBounds.size.x || height < tilemapFloor.MapBounds.size.y)
        {
            WorkshopObjectPrefab[] workshopObjectsPrefabs = tilemapWorkshopObjects.GetComponentsInChildren<WorkshopObjectPrefab>();
            foreach (WorkshopObjectPrefab obj in workshopObjectsPrefabs)
            {
                if (obj.currentPosIndex.x > width || obj.currentPosIndex.y > height)
                    RemoveItem(obj.currentPosIndex.ToIntArray());
            }

            for (int x = 0; x < tilemapFloor.MapBounds.size.x; x++)
            {
                for (int y = 0; y < tilemapFloor.MapBounds.size.y; y++)
                {
                    if (width < x || height < y)
                    {
                        tilemapFloorDetail.Erase(x, -y);
                        tilemapProps.Erase(x, -y);
                    }
                }
            }
        }

        // These layers are fully generated below, so they are wiped; props, floor details and
        // objects are kept.
        tilemapFloor.ClearMap(false);
        tilemapWalls.ClearMap(false);
        tilemapWallsTop.ClearMap(false);
        tilemapWallsInfo.ClearMap(false);
        tilemapShadowsWall.ClearMap(false);
        tilemapColliderTiles.ClearMap(false);
        #endregion

        // The floor's maximum x is always even: width 10 gives 12 and width 9 gives 10.
        tilemapFloor.SetMapBounds(0, -height, width % 2 == 0 ? width + 2 : width + 1, 0);
        tilemapWalls.SetMapBounds(-1, -height - 1, width, 0);
        tilemapWallsTop.SetMapBounds(-1, -height - 1, width, 0);
        tilemapWallsInfo.SetMapBounds(0, -height - 1, width + 1, 0);
        tilemapObjectsAbove.SetMapBounds(0, -height - 1, width + 1, 0);
        tilemapObjectsFloor.SetMapBounds(0, -height - 1, width + 1, 0);
        tilemapWorkshopObjects.SetMapBounds(0, -height - 1, width + 1, 0);
        tilemapFloorDetail.SetMapBounds(0, -height - 1, width + 1, 0);
        tilemapProps.SetMapBounds(0, -height - 1, width + 1, 0);
        tilemapGridFloor.SetMapBounds(0, -height - 1, width + 1, 0);
        tilemapBlockedArea.SetMapBounds(0, -height - 1, width + 1, 0);
        tilemapColliderTiles.SetMapBounds(0, -height, width, 0);
        tilemapShadowsWall.SetMapBounds(0, -height - 1, width + 1, 0);

        #region Floor
        // x1 counts every visited cell, including the padding columns, and the row parity is
        // combined with it to alternate light and dark floor tiles.
        int x1 = 0;
        for (int y = 1; y < tilemapFloor.MapBounds.size.y; y++)
        {
            for (int x = 1; x < tilemapFloor.MapBounds.size.x; x++)
            {
                if (x > width || y > height)
                {
                    tilemapFloor.Erase(x, -y);
                    tilemapColliderTiles.Erase(x, -y);
                }
                else
                {
                    int index = (y % 2 == 0 ? x1 % 2 : (x1 % 2 == 1 ? 0 : 1));
                    int tileLayerIndex = (index == 0 ? theme.tileIdFloorLight : theme.tileIdFloorDark);
                    if (index == 0)
                        tilemapFloor.SetTile(x, -y, theme.lightFloorIsBrush ? 0 : tileLayerIndex, theme.lightFloorIsBrush ? tileLayerIndex : 0);
                    else
                        tilemapFloor.SetTile(x, -y, theme.darkFloorIsBrush ? 0 : tileLayerIndex, theme.darkFloorIsBrush ? tileLayerIndex : 0);

                    // Each playable floor cell gets collider tile 56, which `Load` later links to
                    // its WorkshopTileCollider.
                    tilemapColliderTiles.SetTile(x, -y, 56, 0);
                }

                // Props survive the clear, so their blocking marker 14 is written again on the
                // fresh marker layer.
                if (tilemapProps.GetTileData(x, -y) != uint.MaxValue)
                    tilemapWallsInfo.SetTile(x, -y, 14, 0);
                x1++;
            }
        }
        #endregion

        #region Walls
        for (int y = -2; y <= tilemapWallsTop.MapBounds.size.y; y++)
        {
            for (int x = -1; x <= tilemapWallsTop.MapBounds.size.x; x++)
            {
                // Marker 13 rings the playable area at column 0, column width + 1, row 0 and row
                // height + 1; `Load` reads this ring back as walls and camera bounds.
                if (x == 0 || x == width + 1 || y == 0 || y == height + 1)
                    tilemapWallsInfo.SetTile(x, -y, 13, 0);

                // Shadows fall along column 1 and, rotated 90 degrees, along row 1; cell (1, 1)
                // gets its own corner shadow afterwards.
                if (x == 1 && y > 1)
                    tilemapShadowsWall.SetTile(x, -y, 7, 0);
                if (y == 1 && x > 1)
                    tilemapShadowsWall.SetTile(x, -y, 7, 0, eTileFlags.Rot90);
                if (x < 1 || x > tilemapWallsTop.MapBounds.size.x - 2 || y > height)
                    tilemapWallsTop.SetTile(x, -y, 0, theme.brushIdWallTop);
            }
        }
        #endregion

        tilemapShadowsWall.SetTile(1, -1, 4, 0);
        // The corner pieces sit at tilemap y 1 and 2, above row 0, and the right-hand copies are
        // flipped.
        tilemapWallsTop.SetTile(0, 1, theme.cornerIsBrush ? 0 : theme.tileIdCorner, theme.cornerIsBrush ? theme.tileIdCorner : 0);
        tilemapWallsTop.SetTile(width + 1, 1, theme.cornerIsBrush ? 0 : theme.tileIdCorner, theme.cornerIsBrush ? theme.tileIdCorner : 0, eTileFlags.FlipV);
        tilemapWallsTop.SetTile(0, 2, theme.cornerTopIsBrush ? 0 : theme.tileIdCornerTop, theme.cornerTopIsBrush ? theme.tileIdCornerTop : 0);
        tilemapWallsTop.SetTile(width + 1, 2, theme.cornerTopIsBrush ? 0 : theme.tileIdCornerTop, theme.cornerTopIsBrush ? theme.tileIdCornerTop : 0, eTileFlags.FlipV);

        for (int x = 0; x <= width + 1; x++)
        {
            tilemapWalls.SetTile(x, 1, 0, theme.brushIdWallTop);
            tilemapWalls.SetTile(x, 2, 0, theme.brushIdWallTop);
        }
        for (int x = 1; x <= width; x++)
        {
            tilemapWalls.SetTile(x, 0, 0, theme.brushIdWallCenter);
        }

        // The end pieces at -height - 3 close the bottom edge two rows below the last wall row.
        tilemapWallsTop.SetTile(-1, -height - 3, theme.wallSidesIsBrush ? 0 : theme.tileIdWallSidesEnd, theme.wallSidesIsBrush ? theme.tileIdWallSidesEnd : 0);
        tilemapWallsTop.SetTile(width + 2, -height - 3, theme.wallSidesIsBrush ? 0 : theme.tileIdWallSidesEnd, theme.wallSidesIsBrush ? theme.tileIdWallSidesEnd : 0, eTileFlags.FlipV);
        for (int x = 0; x <= width + 1; x++)
        {
            tilemapWallsTop.SetTile(x, -height - 3, theme.wallCenterIsBrush ? 0 : theme.tileIdWallCenterEnd, theme.wallCenterIsBrush ? theme.tileIdWallCenterEnd : 0);
        }

        #region Update Tilemaps
        tilemapFloor.UpdateMesh();
        tilemapProps.UpdateMesh();
        tilemapFloorDetail.UpdateMesh();
        tilemapWalls.UpdateMesh();
        tilemapWallsTop.UpdateMesh();
        tilemapShadowsWall.UpdateMesh();
        tilemapObjectsAbove.Refresh(true, true, true, false);
        #endregion

        currentSize = new Extensions.Vector2Int(width, height);
        lastSize = new Extensions.Vector2Int(currentSize.x, currentSize.y);

        // `Load` depends on the walls marker layer written above, so it must come after the
        // redraw.
        Load();
        if (setCameraLimits)
            CameraController.Instance.SetCameraLimits(minCameraPosition, maxCameraPosition, false, false);
    }

    public bool PropIsEmpty(int[] posIndex)
    {
        return tilemapProps.GetTileData(posIndex[0], -posIndex[1]) == uint.MaxValue;
    }

    public bool FloorDetailIsEmpty(int[] posIndex)
    {
        return tilemapFloorDetail.GetTileData(posIndex[0], -posIndex[1]) == uint.MaxValue;
    }

    #region Save
    /// <summary>
    /// Format is "world|width,height|cells", with cells in row-major order joined by '/'. A cell
    /// holds an optional layer code (0 none, 1 prop, 2 floor detail, 3 both), then "_" and the
    /// first item, and "#" before each further item.
    /// </summary>
    public string GetStageString()
    {
        System.Text.StringBuilder sb = new System.Text.StringBuilder();

        sb.Append((int)theme.world);
        sb.Append("|");
        sb.Append(currentSize.x + "," + currentSize.y);
        sb.Append("|");

        string[] tiles = new string[currentSize.x * currentSize.y];

        for (int y = 1; y <= currentSize.y; y++)
        {
            for (int x = 1; x <= currentSize.x; x++)
            {
                //0 = floor
                //1 = has prop
                //2 = has floor detail
                //3 = has prop and floor detail
                int value = 0;
                if (!PropIsEmpty(new int[] { x, y }))
                {
                    if (!FloorDetailIsEmpty(new int[] { x, y }))
                        value = 3;
                    else
                        value = 1;
                }
                else if (!FloorDetailIsEmpty(new int[] { x, y }))
                    value = 2;

                // Cells with no layer code and no item stay null, which string.Join writes as
                // empty text; a 2 by 1 empty stage ends in "|/".
                if (value > 0)
                    tiles[(x - 1) + ((y - 1) * currentSize.x)] = value.ToString();
            }
        }

        foreach (WorkshopObjectPrefab addedItem in addedItems)
        {
            string[] path = Array.ConvertAll(addedItem.path, value => ((int)value).ToString());
            // The cell index is (x - 1) + (y - 1) * width, so cell (1,1) is 0 and cell (1,2) is
            // width.
            string currentContent = tiles[(addedItem.currentPosIndex.x - 1) + ((addedItem.currentPosIndex.y - 1) * currentSize.x)] ?? string.Empty;
            // Content of two characters or fewer is empty or a single layer code, so no item is
            // there yet and "_" is used. Example: prop plus category 2, id 5, rotation 1, start
            // 0.5, path [0,1] gives "1_2,5,1,0.5,01".
            tiles[(addedItem.currentPosIndex.x - 1) + ((addedItem.currentPosIndex.y - 1) * currentSize.x)] = currentContent + string.Format(System.Globalization.CultureInfo.InvariantCulture, currentContent.Length <= 2 ? "_{0},{1},{2},{3},{4}" : "#{0},{1},{2},{3},{4}"
                , (int)addedItem.workshopObject.category, addedItem.workshopObject.id, (int)addedItem.currentRotation, addedItem.startTime, string.Join(string.Empty, path));
        }

        sb.Append(string.Join("/", tiles));

        return sb.ToString();
    }

    /// <summary>
    /// Ends quietly on an empty string, fewer than three sections, an unknown world, or a tile
    /// count that is not width times height; the product is taken as long so large sizes cannot
    /// overflow.
    /// </summary>
    public void LoadSavedStage(WorkshopStageData stageData, bool setCameraLimits = true)
    {
        if (string.IsNullOrEmpty(stageData.stringStage))
            return;

        string[] globalSplitValues = stageData.stringStage.Split('|');
        if (globalSplitValues.Length < 3)
            return;

        LocationManager.World stageWorld = (LocationManager.World)int.Parse(globalSplitValues[0]);
        WorkshopTheme themeSelected = WorkshopManager.Instance.themes.Find(x => x.world == stageWorld);
        if (themeSelected == null)
            return;

        string[] mapSizeValues = globalSplitValues[1].Split(',');
        if (mapSizeValues.Length < 2)
            return;
        int[] mapSize = new int[] { int.Parse(mapSizeValues[0]), int.Parse(mapSizeValues[1]) };

        string[] tilesValues = globalSplitValues[2].Split('/');
        if (mapSize[0] < 1 || mapSize[1] < 1 || (long)mapSize[0] * mapSize[1] != tilesValues.Length)
            return;

        world = stageWorld;

        // `Initialize` does nothing if already done, so the saved theme is applied through
        // `SetTheme`, and `Resize` then redraws and reloads with it.
        Initialize();
        SetTheme(themeSelected);

        Resize(mapSize[0], mapSize[1], setCameraLimits);

        int intX = 1;
        int intY = 1;
        foreach (string tile in tilesValues)
        {
            // Text before '_' is the layer code, empty meaning 0; text after it is the item list,
            // split on '#'.
            string tileValue = tile.Split('_')[0];
            int tileType = (string.IsNullOrEmpty(tileValue)) ? 0 : int.Parse(tileValue);

            string itemsValue = tile.Split('_').Length > 1 ? tile.Split('_')[1] : null;
            string[] items = itemsValue == null ? null : itemsValue.Split('#');
            // Cells are replayed in row-major order, so when row y is painted row y + 1 is still
            // empty and the floor-detail fix-up for the row below never fires.
            switch (tileType)
            {
                case 0:

                    break;
                case 1:
                    PaintPropLayer(new int[] { intX, intY });
                    break;
                case 2:
                    PaintFloorDetailLayer(new int[] { intX, intY });
                    break;
                case 3:
                    PaintFloorDetailLayer(new int[] { intX, intY });
                    PaintPropLayer(new int[] { intX, intY });
                    break;
                default:
                    break;
            }

            if (items != null)
            {
                foreach (string itemsInfo in items)
                {
                    string[] itemsValues = itemsInfo.Split(',');
                    // Items with fewer than five fields, or with a category and id that
                    // WorkshopManager does not know, are skipped.
                    if (itemsValues.Length < 5)
                        continue;
                    WorkshopObject workshopObject = WorkshopManager.Instance.GetObjectById(int.Parse(itemsValues[0].ToString()), int.Parse(itemsValues[1].ToString()));
                    if (workshopObject == null)
                        continue;

                    WorkshopObjectPrefab workshopObjectPrefab = Instantiate(workshopObject.prefab) as WorkshopObjectPrefab;
                    workshopObjectPrefab.Set(workshopObject);
                    workshopObjectPrefab.SetCurrentRotation((Extensions.Direction)int.Parse(itemsValues[2].ToString()));
                    workshopObjectPrefab.startTime = float.Parse(itemsValues[3], System.Globalization.CultureInfo.InvariantCulture);
                    // Each path character is one direction value, matching the single digits per
                    // direction that `GetStageString` writes.
                    workshopObjectPrefab.path = Array.ConvertAll(itemsValues[4].ToCharArray(), value => (Extensions.Direction)int.Parse(value.ToString()));

                    workshopObjectPrefab.transform.SetScale(1);

                    // The drop position (x + 0.5, -(y - 0.5)) is the centre of the cell in local
                    // coordinates.
                    AddObject(new int[] { intX, intY }, workshopObjectPrefab, new Vector2(intX + .5f, -(intY - .5f)));
                }
            }

            // intX and intY step through the cells in the same row-major order the save used,
            // wrapping to the next row after width cells.
            intX += 1;
            if (intX > mapSize[0])
            {
                intX = 1;
                intY += 1;
            }
        }
    }

    public WorkshopStageData GenerateStageData()
    {
        // The content level is world minus 2, at least 0 and at most 99 for the stage world, and
        // raised by any item from a later world. World 3 gives 1, and an item from world 5 raises
        // it to 3.
        int maxContentLevel = Mathf.Clamp((int)world - 2, 0, 99);
        for (int i = 0; i < addedItems.Count; i++)
        {
            print("Workshop Object: " + addedItems[i].name + "/World: " + addedItems[i].workshopObject.world);
            if((int)addedItems[i].workshopObject.world - 2 > maxContentLevel)
                maxContentLevel = (int)addedItems[i].workshopObject.world - 2;
        }

        print("MAX CONTENT LEVEL IS: " + maxContentLevel);
        return new WorkshopStageData(AccountManager.Instance.UserId, AccountManager.Instance.Username, theme.world, maxContentLevel, GetStageString(), currentSize.x, currentSize.y, isPuzzle, enemies.Count);
    }
    #endregion
}

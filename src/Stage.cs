/*
 * Builds the cell grid of a room from its tilemaps and tracks what is left to clear it. Load
 * resets the counters, fills every cell with floor, marks walls, then reads each placed object,
 * registering doors, enemies, bosses, plates and totems and giving each its {x, y} cell; it ends
 * with a walkable grid for pathfinding. CollectKey and SetPuzzleFloor each run CheckCompleted,
 * which compares those counters and calls LocationManager.EndStage once every condition holds.
 */
using System.Collections.Generic;
using System.Linq;
using CreativeSpore.SuperTilemapEditor;
using UnityEngine;

/// <summary>
/// A playable room: tiles come from the "Objects" and "Objects Floor" tilemaps (prefab name
/// "&lt;id&gt;-..." at cell (x, -y)) and the "Walls Info" tilemap (tile 13 wall, 14 half wall).
/// Cleared when every enemy is dead, every key collected and the puzzle solved; a boss stage only
/// once its boss is dead (the count drifts with the enemies a boss throws).
/// </summary>
public class Stage : Location
{
    public enum StageTransitionInfo
    {
        NextLocationIsStage,
        NextLocationIsCheckpoint,
        NextLocationIsTreasureRoom
    }

    public LocationManager.World world;
    public StageTransitionInfo stageTransition;
    public bool bossStage;
    public bool isPuzzle;
    public bool completed;

    [HideInInspector] public List<Door> doors = new List<Door>();
    [HideInInspector] public List<Enemy> enemies = new List<Enemy>();
    [HideInInspector] public int currentQtyEnemies;
    [HideInInspector] public int qtyKeys;
    [HideInInspector] public bool alreadySolvedPuzzle;
    [HideInInspector] public Vector2 playerStartPosition;
    /// <summary>
    /// Cell {x, y} of the player marker; null until Load finds a "P" tile.
    /// </summary>
    [HideInInspector] public int[] playerStartIndex;

    private readonly List<PuzzleFloor> puzzleFloors = new List<PuzzleFloor>();
    private readonly List<Totem> totems = new List<Totem>();
    private int qtyPressedFloors;

    public override void Load()
    {
        tilemapObjectsAbove = tilemapGroup.FindTilemapByName("Objects");
        tilemapObjectsFloor = tilemapGroup.FindTilemapByName("Objects Floor") ?? tilemapObjectsAbove;
        STETilemap walls = tilemapGroup.FindTilemapByName("Walls Info");

        // Grid size comes from the objects map; tilesInfo is indexed [row, column] and row y reads
        // tilemap cell (x, -y), so rows grow downward.
        int height = (int)tilemapObjectsAbove.MapBounds.size.y, width = (int)tilemapObjectsAbove.MapBounds.size.x;
        tilesInfo = new TileInfo[height, width];
        // Cleared so that a second Load does not register the same doors and enemies twice.
        doors.Clear();
        enemies.Clear();
        currentQtyEnemies = 0;
        qtyKeys = 0;
        playerStartIndex = null;

        // Every cell starts with "F" as floor and as above-floor data; walls and objects overwrite
        // it below.
        for (int y = 0; y < height; y++)
            for (int x = 0; x < width; x++)
                if (tilesInfo[y, x] == null)
                    tilesInfo[y, x] = new TileInfo("F");

        for (int y = 0; y < height; y++)
        {
            for (int x = 0; x < width; x++)
            {
                // An empty wall cell reads uint.MaxValue; tile ids other than 13 and 14 leave the
                // cell as floor.
                if (walls != null && walls.GetTileData(x, -y) != uint.MaxValue)
                {
                    switch (new TileData(walls.GetTileData(x, -y)).tileId)
                    {
                        case 14: tilesInfo[y, x].aboveFloorTile = new TileInfo.Data("IW"); break;
                        case 13: tilesInfo[y, x].aboveFloorTile = new TileInfo.Data("W"); break;
                    }
                }
                LoadTile(tilemapObjectsFloor, x, y);
                // When floor and objects share one map it is read once, so no door or enemy is
                // registered twice.
                if (tilemapObjectsAbove != tilemapObjectsFloor)
                    LoadTile(tilemapObjectsAbove, x, y);
            }
        }

        // Transposed to [x, y]: 1 lets pathfinding pass, 0 blocks. A cell is passable with
        // nothing, floor, an enemy, the player marker or an item above it; a "W" wall cell gives
        // 0, an "E" enemy cell gives 1.
        tilesInfoPathFinding = new float[width, height];
        for (int y = 0; y < height; y++)
            for (int x = 0; x < width; x++)
            {
                string id = tilesInfo[y, x].aboveFloorTile.id;
                tilesInfoPathFinding[x, y] = id == null || id == "F" || id == "E" || id == "P" || id == "IT" ? 1 : 0;
            }

        // The wall map only carries data and is hidden once read.
        if (walls != null)
            walls.gameObject.SetActive(false);
        alreadyLoaded = true;
    }

    private void LoadTile(STETilemap tilemap, int x, int y)
    {
        Tile tile = tilemap.GetTile(x, -y);
        if (tile == null)
            return;
        // The id is the prefab name up to its first '-': "DO-A" gives "DO". The placed instance is
        // the child named after prefab and cell, "DO-A-3x2" for cell (3, 2); without it the cell
        // is skipped.
        string id = tile.prefabData.prefab.name.Split('-')[0];
        Transform placed = tilemap.transform.Find(string.Format("{0}-{1}x{2}", tile.prefabData.prefab.name, x, y));
        if (placed == null)
            return;
        int[] pos = new int[] { x, y };
        switch (id)
        {
            // The player marker only records the start and is hidden; its cell data stays as it
            // is.
            case "P":
                playerStartPosition = placed.localPosition;
                playerStartIndex = pos;
                placed.gameObject.SetActive(false);
                break;
            case "DO":
                SetTile(id, placed, x, y);
                Door door = placed.GetComponent<Door>();
                door.currentPosIndex = pos;
                doors.Add(door);
                break;
            case "FT":
                SetTile(id, placed, x, y);
                placed.GetComponent<FloorTrap>().Set(pos);
                break;
            case "PZF":
                SetTile(id, placed, x, y);
                puzzleFloors.Add(placed.GetComponent<PuzzleFloor>());
                break;
            case "IT":
                tilesInfo[y, x].collectible = new TileInfo.Data(id, placed);
                placed.GetComponent<ItemDrop>().Drop(pos);
                break;
            case "BE":
                SetTile(id, placed, x, y);
                // The cell to the right gets the same floor id, when that column is inside the
                // grid.
                if (x + 1 < Width)
                    tilesInfo[y, x + 1].floorTile.id = id;
                break;
            case "BEX":
                SetTile(id, placed, x, y);
                placed.GetComponent<BuildingExit>().currentPosIndex = pos;
                break;
            case "AP":
                SetAnimatedProp(id, tile, x, y);
                placed.GetComponent<AnimatedProp>().Set(pos);
                break;
            case "BO":
                Boss boss = placed.GetComponent<Boss>();
                boss.currentPosIndex = pos;
                // A boss fills size[0] columns to the right and size[1] rows upward from its cell,
                // cut at the top and right edges: size {2, 2} at (4, 5) marks (4, 5), (5, 5), (4,
                // 4) and (5, 4). It is still added once as an enemy.
                for (int i = 0; i < boss.size[0]; i++)
                    for (int j = 0; j < boss.size[1]; j++)
                        if (y - j >= 0 && x + i < Width)
                            SetAboveTile(id, placed, x + i, y - j);
                AddEnemy(boss);
                break;
            // Any other id, known or not, is marked above the floor; LoadAboveObject then sets up
            // the component for the ids it knows.
            default:
                SetAboveTile(id, placed, x, y);
                LoadAboveObject(id, placed, pos);
                break;
        }
    }

    private void LoadAboveObject(string id, Transform placed, int[] pos)
    {
        switch (id)
        {
            case "B": placed.GetComponent<SpriteDepth>().SetDepth(pos[1]); break;
            case "AB": placed.GetComponent<AnimatedBlock>().indexPosition = pos; break;
            case "DP": placed.GetComponent<DestructibleProp>().currentPosIndex = pos; break;
            case "E":
                Enemy enemy = placed.GetComponent<Enemy>();
                enemy.currentPosIndex = pos;
                enemy.Set(enemy.startDelay, enemy.startDirection, enemy.path);
                AddEnemy(enemy);
                break;
            case "TC": placed.GetComponent<TreasureChest>().Set(pos); break;
            case "NPC": placed.GetComponent<Npc>().Set(pos); break;
            case "TO":
                Totem totem = placed.GetComponent<Totem>();
                totem.SetDepth(pos[1]);
                totems.Add(totem);
                break;
            case "SP1": placed.GetComponent<Stone>().currentPosIndex = pos; break;
            case "SP2": placed.GetComponent<SlidingStonePuzzle>().Set(pos, Vector2.zero); break;
            case "TP": placed.GetComponent<TownPortal>().Set(pos); break;
            case "RP": placed.GetComponent<RedPortal>().Set(pos); break;
            case "LB": placed.GetComponent<LargeBlock>().Set(pos[1]); break;
        }
    }

    /// <summary>
    /// Keeps list and live count in step while loading: after Load currentQtyEnemies equals
    /// enemies.Count.
    /// </summary>
    private void AddEnemy(Enemy enemy)
    {
        enemies.Add(enemy);
        currentQtyEnemies++;
    }

    /// <summary>
    /// The door the player comes in by when entering from that side.
    /// </summary>
    public Door GetDoorToSpawn(Extensions.Direction direction)
    {
        // First door facing that side, or null when none does.
        return doors.Find(x => x.direction == direction);
    }

    /// <summary>
    /// Side of the entrance door; readable before Load (dungeon rooms are sorted by it).
    /// </summary>
    public Extensions.Direction GetStartDirection()
    {
        // Searches the children, inactive ones included, so it works before Load fills doors; None
        // when no door has StageOrder.Previous.
        Door entrance = GetComponentsInChildren<Door>(true).FirstOrDefault(x => x.stageOrder == Door.StageOrder.Previous);
        return entrance == null ? Extensions.Direction.None : entrance.direction;
    }

    public void PrepareEnemies()
    {
        // Bosses are skipped; every other enemy spawns after half a second plus its own start
        // delay, so a delay of 1 gives 1.5.
        foreach (Enemy enemy in enemies)
            if (!enemy.isBoss)
                enemy.PrepareToSpawn(0.5f + enemy.startDelay);
    }

    public void WakeEnemies()
    {
        // Dead enemies are left as they are.
        foreach (Enemy enemy in enemies)
            if (!enemy.dead)
                enemy.WakeUp();
    }

    public void CollectKey()
    {
        // Completion needs qtyKeys at or below zero.
        qtyKeys--;
        CheckCompleted();
    }

    /// <summary>
    /// Counts pressed plates; all of them solve the puzzle once and for all.
    /// </summary>
    public void SetPuzzleFloor(bool pressed)
    {
        // Clamped between 0 and the number of plates: with 3 plates a fourth press stays 3, a
        // release at 0 stays 0. With no plates the first call already solves, since 0 is not below
        // 0.
        qtyPressedFloors = Mathf.Clamp(qtyPressedFloors + (pressed ? 1 : -1), 0, puzzleFloors.Count);
        // Once solved, later presses and releases still change the count but trigger nothing.
        if (alreadySolvedPuzzle || qtyPressedFloors < puzzleFloors.Count)
            return;
        foreach (Totem totem in totems)
            totem.Explode(alreadySolvedPuzzle);
        alreadySolvedPuzzle = true;
        foreach (PuzzleFloor floor in puzzleFloors)
            floor.AnimateSolve();
        foreach (Stone stone in GetComponentsInChildren<Stone>())
            stone.SetStateCompletedPuzzle();
        foreach (SlidingStonePuzzle stone in GetComponentsInChildren<SlidingStonePuzzle>())
            stone.SetStateCompletedPuzzle();
        CheckCompleted();
    }

    public void CheckCompleted()
    {
        // The completed flag keeps a finished stage from ending again. Enemies and keys count as
        // done at zero or below, a stage without plates needs no solve, and in a boss stage every
        // Boss in the list must be dead, which holds when there is none.
        if (!completed && currentQtyEnemies <= 0 && qtyKeys <= 0 && (puzzleFloors.Count == 0 || alreadySolvedPuzzle) && (!bossStage || enemies.OfType<Boss>().All(x => x.dead)))
            LocationManager.Instance.EndStage();
    }

    public void OpenDoors()
    {
        // Only doors leading on open; the entrance door stays as it is.
        foreach (Door door in doors)
            if (door.stageOrder == Door.StageOrder.Next)
                door.Open(0, true);
    }
}

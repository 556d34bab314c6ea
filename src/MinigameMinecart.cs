/*
 * Runs a timed ore-collecting minigame: ores drop at random marked cells, and the cart gathers
 * them before the clock runs out. Load builds the grid and records every RA cell as a drop place.
 * LoadMinigame then resets HP, time, counts and leftover drops and shows the minigame screen.
 * StartMinigame drives two Invoke loops: DecrementTime ticks the shared timer once a second after
 * a two-second delay, and DropItem spawns a random ore every 1.5 seconds. Collecting ores or time
 * updates the counters and labels, and EndMinigame stops both loops, moves to town and returns
 * control to the main player.
 */
using DG.Tweening;
using CreativeSpore.SuperTilemapEditor;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class MinigameMinecart : Minigame
{
    public Transform oreBronze;
    public Transform oreSilver;
    public Transform oreGold;
    public Transform oreCrystal;
    public Transform timeExtend;
    public Transform collector;

    /// <summary>
    /// Seconds left; starts at startTime and grows by 5 with each CollectTime.
    /// </summary>
    private int timeRemaining;
    /// <summary>
    /// Ores stacked in the cart during this ride; also sets each new ore's height in the stack.
    /// </summary>
    public int qtyTotal;

    List<DropPlace> dropPlaces = new List<DropPlace>();

    /// <summary>
    /// Per-type counts indexed 0 Bronze, 1 Silver, 2 Gold and 3 Crystal, the same indices passed to
    /// the screen's ore labels.
    /// </summary>
    int[] qtyOres = new int[4];

    /// <summary>
    /// A spawn spot: its grid index as {x, y} and the local position of its RA floor tile.
    /// </summary>
    private struct DropPlace
    {
        public int[] dropIndex;
        public Vector2 dropPostion;

        public DropPlace(int[] dropIndex, Vector2 dropPostion)
        {
            this.dropIndex = dropIndex;
            this.dropPostion = dropPostion;
        }
    }

    /// <summary>
    /// Starting time in seconds.
    /// </summary>
    private int startTime = 15;

    public override void Load()
    {
        tilemapObjectsAbove = tilemapGroup.FindTilemapByName("Objects");
        STETilemap walls = tilemapGroup.FindTilemapByName("Walls Info");

        tilesInfo = new TileInfo[ (int)tilemapObjectsAbove.MapBounds.size.y, (int)tilemapObjectsAbove.MapBounds.size.x];
        // Cleared so that reloading does not add the same drop places twice.
        dropPlaces.Clear();

        for (int y = 0; y < tilemapObjectsAbove.MapBounds.size.y; y++)
        {
            for (int x = 0; x < tilemapObjectsAbove.MapBounds.size.x; x++)
            {
                Tile currentTileObject = tilemapObjectsAbove.GetTile(x, -y);
                tilesInfo[y, x] = new TileInfo("F");

                if (walls.GetTileData(x, -y) != uint.MaxValue)
                {
                    var data = walls.GetTileData(x, -y);
                    TileData currentTile = new TileData(data); //1-10
                    switch (currentTile.tileId)
                    {
                        case 14: //Wall Half
                            tilesInfo[y, x].aboveFloorTile = new TileInfo.Data("IW");
                            break;
                        case 13: //Wall block
                            tilesInfo[y, x].aboveFloorTile = new TileInfo.Data("W");
                            break;
                    }
                }

                if (currentTileObject != null)
                {
                    string[] splits = currentTileObject.prefabData.prefab.name.Split('-');
                    string index = splits[0];
                    switch (index)
                    {
                        case "P": //Start Player
                            Transform startPoint = tilemapObjectsAbove.transform.Find(string.Format("{0}-{1}x{2}", currentTileObject.prefabData.prefab.name, x, y));
                            startPoint.gameObject.SetActive(false);
                            Minecart.Instance.Set(startPoint.localPosition, new int[] { x, y });
                            break;
                        case "B": //Block
                            SetAboveTile(index, currentTileObject, x, y);
                            tilesInfo[y, x].aboveFloorTile.transform.GetComponent<SpriteDepth>().SetDepth(y, 0);
                            break;
                        case "AB": //Animated Block
                            SetAboveTile(index, currentTileObject, x, y);
                            AnimatedBlock animatedBlock = tilesInfo[y, x].aboveFloorTile.transform.GetComponent<AnimatedBlock>();
                            animatedBlock.indexPosition = new int[] { x, y };
                            break;
                        case "AP": //Animated Props
                            SetAnimatedProp(index, currentTileObject, x, y);
                            AnimatedProp animatedProps = tilesInfo[y, x].animatedProps.transform.GetComponent<AnimatedProp>();
                            animatedProps.Set(new int[] { x, y });
                            break;
                        case "RA": //Ore Spawn Place
                            // RA cells become floor tiles and drop places; an ore spawns at the
                            // tile's position.
                            SetTile(index, currentTileObject, x, y);
                            dropPlaces.Add(new DropPlace(new int[2] { x, y }, tilesInfo[y, x].floorTile.transform.localPosition));
                            break;
                    }
                }
            }
        }

        tilemapGroup.FindTilemapByName("Walls Info").gameObject.SetActive(false);
        alreadyLoaded = true;

        LoadMinigame();
    }

    public override void LoadMinigame()
    {
        CameraController.Instance.targetTransform = Minecart.Instance.transform;
        GameManager.Instance.targetArrowAngle = Minecart.Instance.cachedTransform;

        Minecart.Instance.direction = Extensions.Direction.Right;

        // HP, time, ore counts and the last ride's pickups (on the field and in the cart) are
        // reset on every load, so replays start fresh.
        Minecart.Instance.HP = Minecart.Instance.maxHp;
        timeRemaining = startTime;
        qtyOres = new int[4];
        qtyTotal = 0;
        foreach (ItemDrop item in GetComponentsInChildren<ItemDrop>(true))
            Destroy(item.gameObject);

        ScreenManager.Instance.screenMinigameMinecart.UpdateTimeRemainingLabel(timeRemaining);

        ScreenManager.Instance.ShowUpon(ScreenManager.Instance.screenMinigameMinecart, 0f);
        ScreenManager.Instance.screenMinigameMinecart.ResetLabelsQty();

        StartMinigame();
    }

    public override void StartMinigame()
    {
        // The first tick waits 2 seconds and later ticks 1 second, so with 15 seconds and no
        // pickups the game ends about 16 seconds in.
        Invoke("DecrementTime", 2);
        // The first ore drops at once; DropItem then reschedules itself.
        DropItem();
    }

    /// <summary>
    /// Each call schedules at most one next tick, so a single timer chain runs; at zero or below,
    /// the game ends instead.
    /// </summary>
    void DecrementTime()
    {
        timeRemaining--;
        ScreenManager.Instance.screenMinigameMinecart.UpdateTimeRemainingLabel(timeRemaining);

        if (timeRemaining <= 0)
        {
            EndMinigame();
        }
        else
        {
            Invoke("DecrementTime", 1);
        }
    }


    public void CollectTime()
    {
        // Adds five seconds, so 3 becomes 8; the running tick chain counts down from the new
        // value.
        timeRemaining = timeRemaining + 5;
        ScreenManager.Instance.screenMinigameMinecart.UpdateTimeRemainingLabel(timeRemaining);
    }

    /// <summary>
    /// Stacks the ore inside the cart, counts it and shows its type's label.
    /// </summary>
    public void CollectOreTest(ItemDropOre item)
    {
        // Counted before placement, so the first ore uses qtyTotal 1.
        qtyTotal++;
        int index = 0;

        switch (item.type)
        {
            case ItemDropOre.Type.Bronze:
                index = 0;
                break;
            case ItemDropOre.Type.Silver:
                index = 1;
                break;
            case ItemDropOre.Type.Gold:
                index = 2;
                break;
            case ItemDropOre.Type.Crystal:
                index = 3;
                break;
        }
        item.transform.parent = Minecart.Instance.oresParent;
        // Ores alternate sides, odd counts to the left and even counts to the right, about 0.06
        // from centre with up to 0.02 jitter, and each one sits 0.2 higher; the third ore goes to
        // about (-0.06, 0.7).
        item.transform.DOLocalMove(new Vector2((qtyTotal % 2 == 0 ? 1 : -1) * (0.06f + Random.Range(-0.02f, 0.02f)), 0.1f + qtyTotal * 0.2f), 0.2f).SetEase(Ease.InOutBack);
        item.shadowParent.gameObject.SetActive(false);

        // Pre-increment, so the label shows the new count.
        ScreenManager.Instance.screenMinigameMinecart.UpdateOreLabel(index, ++qtyOres[index]);
    }

    /// <summary>
    /// Counts an ore without moving it; any type outside the four cases counts at index 0.
    /// </summary>
    public void CollectOre(ItemDropOre.Type type)
    {

        int index = 0;

        switch (type)
        {
            case ItemDropOre.Type.Bronze:
                index = 0;
                break;
            case ItemDropOre.Type.Silver:
                index = 1;
                break;
            case ItemDropOre.Type.Gold:
                index = 2;
                break;
            case ItemDropOre.Type.Crystal:
                index = 3;
                break;
        }
        qtyOres[index]++;

        ScreenManager.Instance.screenMinigameMinecart.UpdateOreLabel(index, qtyOres[index]);
    }

    void DropItem()
    {
        // Needs at least one drop place from Load. A spot is drawn again while the player is
        // within 2 of it or its cell already holds a collectible.
        DropPlace dropPlace = dropPlaces[UnityEngine.Random.Range(0, dropPlaces.Count)];
        while (LocationManager.Instance.IsPlayerInNeighborhood(dropPlace.dropIndex, 2) || !string.IsNullOrEmpty(LocationManager.Instance.GetCollectibleTileData(dropPlace.dropIndex).id))
        {
            dropPlace = dropPlaces[UnityEngine.Random.Range(0, dropPlaces.Count)];
        }

        ItemDrop tempItem = null;

        // Integer Random.Range excludes the upper bound, so each of the four ores has a
        // one-in-four chance.
        switch (UnityEngine.Random.Range(0, 4))
        {
            case 0:
                tempItem = oreBronze.Spawn(dropPlace.dropPostion).GetComponent<ItemDrop>();
                break;
            case 1:
                tempItem = oreSilver.Spawn(dropPlace.dropPostion).GetComponent<ItemDrop>();
                break;
            case 2:
                tempItem = oreGold.Spawn(dropPlace.dropPostion).GetComponent<ItemDrop>();
                break;
            case 3:
                tempItem = oreCrystal.Spawn(dropPlace.dropPostion).GetComponent<ItemDrop>();
                break;
        }
        tempItem.transform.parent = collectiblesParent;
        // dropIndex is {x, y}, so the grid is indexed [y, x]; marking the cell IT makes later
        // draws skip it.
        tilesInfo[dropPlace.dropIndex[1], dropPlace.dropIndex[0]].collectible = new TileInfo.Data("IT",tempItem.transform);
        tempItem.Drop(dropPlace.dropIndex);

        // Reschedules itself every 1.5 seconds until EndMinigame cancels it.
        Invoke("DropItem", 1.5f);
    }

    void BackToPlayer()
    {
        ScreenManager.Instance.Hide(ScreenManager.Instance.screenMinigameMinecart, true);

        CameraController.Instance.targetTransform = GameManager.Instance.player.cachedTransform;
        GameManager.Instance.targetArrowAngle = GameManager.Instance.player.cachedTransform;
        GameManager.Instance.player.Reset();
    }

    /// <summary>
    /// Both timer chains are cancelled first so no tick or drop runs during the move. BackToPlayer
    /// is scheduled after the cancels, so it still runs a second later and hides the screen.
    /// </summary>
    public override void EndMinigame()
    {
        CancelInvoke("DropItem");
        CancelInvoke("DecrementTime");

        LocationManager.Instance.StartCoroutine(LocationManager.Instance.MoveToTown(false, false, 0.25f, false));
        Invoke("BackToPlayer", 1);
    }
}

using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Owns the world: which location is loaded, the stage being played and its world and stage ids,
/// and the grid of the current location (tilesInfo[y, x], int[] positions are {x, y} with y
/// growing downward). Every move between locations goes through here.
/// </summary>
public class LocationManager : MonoBehaviour
{
    public enum World
    {
        None,
        TestRoom,
        Forest,
        Toy,
        Cave
    }

    public struct LastPosition
    {
        public Vector2 position;
        public int[] indexPosition;
        public Location location;
    }

    [Header("Locations")]
    public Town town;
    public Checkpoint checkpoint;
    public TreasureRoom treasureRoom;
    public WorkshopStage workshopStage;
    public Transform stagesParent;
    /// <summary>Stage templates per world; a played stage is a copy of one, so a restart starts fresh.</summary>
    public List<Stage[]> worldStages = new List<Stage[]>();
    public List<Stage[]> worldStagesHard = new List<Stage[]>();
    public Stage[] timeAttackStages;

    [Header("State")]
    public Location currentLocation;
    public Stage currentStage;
    public Location.Type lastLocationType;
    public LastPosition lastPosition;
    public int currentPlayingWorldId;
    public int currentPlayingStageId;
    public int stageIdWhenReachCheckpoint;
    public bool playingHardStage;
    public bool canRestart = true;
    public bool testSpecificStage;
    public int hpLost;

    [Header("Effects")]
    public AnimationCurve curveCoin = AnimationCurve.Linear(0, 0, 1, 1);
    public Color[] colorsWorldsBackground;
    public Color colorBackgroundTestRoom;
    public Transform spawnPrefab;
    public Transform projectileShooter;
    public ParticleSystem particleWall;
    public ParticleSystem particleCut;
    public ParticleSystem particleAttack;

    private Stage currentStageTemplate;
    private bool moving;

    private static LocationManager instance;
    public static LocationManager Instance
    {
        get
        {
            if (instance == null)
                instance = FindObjectOfType<LocationManager>();
            return instance;
        }
    }

    private void Awake()
    {
        instance = this;
    }

    #region Grid
    private TileInfo Tile(int[] pos)
    {
        if (currentLocation == null || currentLocation.tilesInfo == null || pos == null || pos[0] < 0 || pos[1] < 0 || pos[0] >= currentLocation.Width || pos[1] >= currentLocation.Height)
            return null;
        return currentLocation.tilesInfo[pos[1], pos[0]];
    }

    /// <summary>
    /// Outside the grid reads as a wall.
    /// </summary>
    public TileInfo.Data GetAboveFloorTileData(int[] pos)
    {
        TileInfo tile = Tile(pos);
        return tile == null ? new TileInfo.Data("W") : tile.aboveFloorTile;
    }

    public string GetAboveFloorId(int[] pos)
    {
        return GetAboveFloorTileData(pos).id;
    }

    public Transform GetAboveFloorTransform(int[] pos)
    {
        return GetAboveFloorTileData(pos).transform;
    }

    public TileInfo.Data GetFloorTileData(int[] pos)
    {
        TileInfo tile = Tile(pos);
        return tile == null ? new TileInfo.Data("W") : tile.floorTile;
    }

    public string GetFloorId(int[] pos)
    {
        return GetFloorTileData(pos).id;
    }

    public Transform GetFloorTransform(int[] pos)
    {
        return GetFloorTileData(pos).transform;
    }

    public TileInfo.Data GetCollectibleTileData(int[] pos)
    {
        TileInfo tile = Tile(pos);
        return tile == null ? new TileInfo.Data() : tile.collectible;
    }

    public string GetCollectibleTileId(int[] pos)
    {
        return GetCollectibleTileData(pos).id;
    }

    public IEnumerable<TileInfo.Data> GetProjectilesTileData(int[] pos)
    {
        TileInfo tile = Tile(pos);
        return tile == null ? Enumerable.Empty<TileInfo.Data>() : tile.projectiles;
    }

    /// <summary>
    /// The player's tile counts as empty: movers handle "P" inside their empty branch.
    /// </summary>
    public bool AboveFloorIsEmpty(int[] pos)
    {
        string id = GetAboveFloorId(pos);
        return id == null || id == "F" || id == "P";
    }

    public bool AboveFloorIsTotallyEmpty(int[] pos)
    {
        string id = GetAboveFloorId(pos);
        return id == null || id == "F";
    }

    public bool FloorIsEmpty(int[] pos)
    {
        string id = GetFloorId(pos);
        return id == null || id == "F";
    }

    public bool FloorIsEmptyForProjectile(int[] pos)
    {
        return AboveFloorIsTotallyEmpty(pos);
    }

    /// <summary>
    /// Walkable for the player: nothing above, or an item, enemy or platform the move handles.
    /// </summary>
    public bool CanMove(int[] pos)
    {
        string id = GetAboveFloorId(pos);
        return Tile(pos) != null && id != "W" && id != "IW" && id != "B" && id != "WD";
    }

    public bool IsPlayer(int[] pos)
    {
        return GameManager.Instance.player.currentPosIndex != null && GameManager.Instance.player.currentPosIndex.SequenceEqual(pos);
    }

    public void PutObjectOnPosition(int[] pos, string id, Transform objectTransform)
    {
        TileInfo tile = Tile(pos);
        if (tile != null)
            tile.aboveFloorTile = new TileInfo.Data(id, objectTransform);
    }

    /// <summary>
    /// dontOverrideIndex keeps what stands on the target (a platform the player steps onto).
    /// </summary>
    public void ChangeObjectPosition(int[] from, int[] to, string id, bool dontOverrideIndex = false)
    {
        TileInfo source = Tile(from);
        Transform objectTransform = source != null && source.aboveFloorTile.id == id ? source.aboveFloorTile.transform : null;
        if (objectTransform == null && id == "P")
            objectTransform = GameManager.Instance.player.cachedTransform;
        RemoveObjectFromPosition(from, id);
        if (!dontOverrideIndex)
            PutObjectOnPosition(to, id, objectTransform);
    }

    /// <summary>
    /// With an id, a tile holding another id is left as it is.
    /// </summary>
    public void RemoveObjectFromPosition(int[] pos, string id = null)
    {
        TileInfo tile = Tile(pos);
        if (tile != null && (id == null || tile.aboveFloorTile.id == id))
            tile.aboveFloorTile = new TileInfo.Data("F");
    }

    public void DestroyAboveFloorObject(int[] pos)
    {
        Transform objectTransform = GetAboveFloorTransform(pos);
        if (objectTransform != null)
            Destroy(objectTransform.gameObject);
        RemoveObjectFromPosition(pos);
    }

    public void DestroyFloorObject(int[] pos)
    {
        Transform objectTransform = GetFloorTransform(pos);
        if (objectTransform != null)
            Destroy(objectTransform.gameObject);
        MakeFloorEmpty(pos);
    }

    public void MakeFloorEmpty(int[] pos)
    {
        TileInfo tile = Tile(pos);
        if (tile != null)
            tile.floorTile = new TileInfo.Data("F");
    }

    public void AddItem(int[] pos, Transform item)
    {
        TileInfo tile = Tile(pos);
        if (tile != null)
            tile.collectible = new TileInfo.Data("IT", item);
    }

    public void RemoveCollectible(int[] pos)
    {
        TileInfo tile = Tile(pos);
        if (tile != null)
            tile.collectible = new TileInfo.Data();
    }

    public void AddProjectile(int[] pos, Transform projectile)
    {
        TileInfo tile = Tile(pos);
        if (tile != null)
            tile.projectiles.Add(new TileInfo.Data("PR", projectile));
    }

    public void RemoveProjectile(int[] pos, Transform projectile)
    {
        TileInfo tile = Tile(pos);
        if (tile != null)
            tile.projectiles.RemoveAll(x => x.transform == projectile);
    }

    public void ChangeProjectilePosition(int[] from, int[] to, Transform projectile)
    {
        RemoveProjectile(from, projectile);
        AddProjectile(to, projectile);
    }

    public void RemoveEnemy()
    {
        if (currentStage == null)
            return;
        currentStage.currentQtyEnemies--;
        currentStage.CheckCompleted();
    }
    #endregion

    #region Neighbourhood
    private IEnumerable<int[]> Square(int[] pos, int radius, bool includeCenter)
    {
        for (int y = pos[1] - radius; y <= pos[1] + radius; y++)
            for (int x = pos[0] - radius; x <= pos[0] + radius; x++)
                if ((includeCenter || x != pos[0] || y != pos[1]) && Tile(new int[] { x, y }) != null)
                    yield return new int[] { x, y };
    }

    /// <summary>
    /// Square of the given radius; includeCenter false leaves out pos itself.
    /// </summary>
    public bool IsPlayerInNeighborhood(int[] pos, int radius = 1, bool includeCenter = true)
    {
        int[] player = GameManager.Instance.player.currentPosIndex;
        int dx = Mathf.Abs(player[0] - pos[0]), dy = Mathf.Abs(player[1] - pos[1]);
        return dx <= radius && dy <= radius && (includeCenter || dx + dy > 0);
    }

    public IEnumerable<TileInfo.Data> GetNeighborhoodAboveTiles(int[] pos, int radius = 1, bool includeCenter = true)
    {
        return Square(pos, radius, includeCenter).Select(GetAboveFloorTileData).ToList();
    }

    /// <summary>
    /// Free tiles for drops and spawns: pos first, then its neighbours in random order.
    /// </summary>
    public List<int[]> GetNeighborhoodEmptyTiles(int[] pos, int distance = 1)
    {
        List<int[]> tiles = Square(pos, distance, false).Where(IsEmptyForDrop).ToList();
        tiles.Shuffle();
        if (IsEmptyForDrop(pos))
            tiles.Insert(0, pos);
        return tiles;
    }

    private bool IsEmptyForDrop(int[] pos)
    {
        return Tile(pos) != null && AboveFloorIsTotallyEmpty(pos) && GetCollectibleTileId(pos) == null && GetFloorId(pos) != "DO";
    }

    public int[] GetHorizontalAndVerticalNeighborhoodAboveEmptyTile(int[] pos, List<string> allowedIds)
    {
        foreach (Extensions.Direction direction in new[] { Extensions.Direction.Left, Extensions.Direction.Right, Extensions.Direction.Up, Extensions.Direction.Down })
        {
            Vector2 step = direction.ToVector2();
            int[] target = new int[] { pos[0] + (int)step.x, pos[1] - (int)step.y };
            string id = GetAboveFloorId(target);
            if (id == null || id == "F" || allowedIds.Contains(id))
                return target;
        }
        return null;
    }

    public bool IsPlayerInHorizontalLine(int[] pos, int range = 99)
    {
        int[] player = GameManager.Instance.player.currentPosIndex;
        return player[1] == pos[1] && Mathf.Abs(player[0] - pos[0]) <= range;
    }

    public bool IsPlayerInVerticalLine(int[] pos, int range = 99)
    {
        int[] player = GameManager.Instance.player.currentPosIndex;
        return player[0] == pos[0] && Mathf.Abs(player[1] - pos[1]) <= range;
    }

    public bool IsPlayerInNeighborhoodHorizontalOrVerticalLine(int[] pos, int range)
    {
        return IsPlayerInHorizontalLine(pos, range) || IsPlayerInVerticalLine(pos, range);
    }
    #endregion

    #region Effects
    public void PlayParticleWall(Vector2 position, Vector2 direction)
    {
        PlayParticle(particleWall, (Vector3)(position + direction * 0.5f), direction.Vector2ToRotation());
    }

    public void CutEffect(Vector2 position)
    {
        PlayParticle(particleCut, position, Vector3.zero);
    }

    public void AttackEffect(Vector3 position)
    {
        PlayParticle(particleAttack, position, Vector3.zero);
    }

    private void PlayParticle(ParticleSystem particle, Vector3 localPosition, Vector3 euler)
    {
        if (particle == null)
            return;
        particle.transform.parent = currentLocation != null ? currentLocation.transform : null;
        particle.transform.localPosition = localPosition;
        particle.transform.localEulerAngles = euler;
        particle.UpdateParticleDepth(Mathf.RoundToInt(0.5f - localPosition.y), Extensions.layersDistance - 1);
        particle.Play();
    }
    #endregion

    #region Names and progress
    public string CurrentPlayingWorldName()
    {
        return ((World)(currentPlayingWorldId + 2)).ToString();
    }

    public string PlayingHardIncrementString()
    {
        return playingHardStage ? "Hard" : string.Empty;
    }

    private Stage[] CurrentWorldStages()
    {
        return (playingHardStage ? worldStagesHard : worldStages)[currentPlayingWorldId];
    }

    /// <summary>
    /// {stages in the current stretch between checkpoints, index of the current stage in it}.
    /// </summary>
    public int[] GetQtyStagesBetweenCheckpoints()
    {
        Stage[] stages = CurrentWorldStages();
        int start = currentPlayingStageId;
        while (start > 0 && stages[start - 1].stageTransition != Stage.StageTransitionInfo.NextLocationIsCheckpoint)
            start--;
        int end = currentPlayingStageId;
        while (end < stages.Length - 1 && stages[end].stageTransition != Stage.StageTransitionInfo.NextLocationIsCheckpoint)
            end++;
        return new int[] { end - start + 1, currentPlayingStageId - start };
    }

    /// <summary>
    /// Past a world's last stage comes the next world's first (the last world's last stage stays).
    /// </summary>
    private void NextStage()
    {
        if (++currentPlayingStageId < CurrentWorldStages().Length)
            return;
        if (currentPlayingWorldId + 1 < worldStages.Count)
        {
            currentPlayingWorldId++;
            currentPlayingStageId = 0;
        }
        else
            currentPlayingStageId--;
    }

    public void SetLastPosition()
    {
        lastPosition.position = GameManager.Instance.player.cachedTransform.localPosition;
        lastPosition.indexPosition = (int[])GameManager.Instance.player.currentPosIndex.Clone();
        lastPosition.location = currentLocation;
    }

    public void EnableRestart()
    {
        canRestart = true;
    }

    /// <summary>
    /// Records the next stage as reached once a campaign stage is cleared.
    /// </summary>
    private void SaveProgress()
    {
        int next = currentPlayingStageId + 1;
        int world = currentPlayingWorldId;
        if (next >= CurrentWorldStages().Length)
        {
            next = 0;
            world++;
        }
        if (playingHardStage)
        {
            if (SaveManager.Instance.currentHardStageIds[currentPlayingWorldId] < currentPlayingStageId + 1)
                SaveManager.Instance.currentHardStageIds[currentPlayingWorldId] = currentPlayingStageId + 1;
        }
        else if (world > SaveManager.Instance.currentWorldId || (world == SaveManager.Instance.currentWorldId && next > SaveManager.Instance.currentStageId))
        {
            SaveManager.Instance.currentWorldId = world;
            SaveManager.Instance.currentStageId = next;
        }
        SaveManager.Instance.SaveProgress();
        ScreenManager.Instance.screenIngame.AnimateProgressSaved();
    }
    #endregion

    #region Location switching
    /// <summary>
    /// Unloads the current location (a stage copy is destroyed, others are hidden) and shows the
    /// new one, loading it the first time.
    /// </summary>
    private void SetLocation(Location location, Location.Type type)
    {
        // The hero's mark leaves with him (SetPosition clears the old cell in the new location's grid).
        RemoveObjectFromPosition(GameManager.Instance.player.currentPosIndex, "P");
        // The first stage's tutorial ends as the first stage is left (its restart stays in it).
        if (GameManager.Instance.firstStageTutorial && location.name != currentLocation.name)
            EndFirstTutorial();
        // So does the second stage's tutorial screen (IntroCutscene opens it there).
        if (ScreenManager.Instance.IsScreenOpen(ScreenManager.Instance.screenSecondTutorial) && location.name != currentLocation.name)
            ScreenManager.Instance.Hide(ScreenManager.Instance.screenSecondTutorial);
        if (currentLocation != null)
        {
            lastLocationType = currentLocation.type;
            if (currentLocation != location)
            {
                if (currentLocation.transform.parent == stagesParent)
                    Destroy(currentLocation.gameObject);
                else
                    currentLocation.gameObject.SetActive(false);
            }
        }
        if (currentLocation != null && currentLocation.type == Location.Type.Dungeon && type != Location.Type.Dungeon)
            DungeonManager.Instance.EndDungeonPlaylist();
        if (currentLocation != null && currentLocation.type == Location.Type.PlayerHouse && type != Location.Type.PlayerHouse)
            LeaveHouse();

        currentLocation = location;
        location.type = type;
        if (type != Location.Type.Town)
        {
            ScreenManager.Instance.screenIngame.HideDailyRewardButton();
            ScreenManager.Instance.screenIngame.HideTimedChestButton();
            // Out of the town its daily reward screen closes too (the portal opens the world selection upon it).
            if (ScreenManager.Instance.IsScreenOpen(ScreenManager.Instance.screenDailyReward))
                ScreenManager.Instance.Hide(ScreenManager.Instance.screenDailyReward);
        }
        if (type == Location.Type.Stage || type == Location.Type.Checkpoint || type == Location.Type.TreasureRoom || type == Location.Type.Dungeon || type == Location.Type.TimeAttackStage || type == Location.Type.WorkshopStage || type == Location.Type.WorkshopStageCreate)
            currentStage = (Stage)location;
        location.gameObject.SetActive(true);
        if (!location.alreadyLoaded)
            location.Load();

        CameraController.Instance.SetCameraLimits(location.minCameraPosition, location.maxCameraPosition, location.fixCameraOnTop, true);
        // A minigame's Load points the camera at its own character.
        if (type != Location.Type.Minigame)
            CameraController.Instance.targetTransform = GameManager.Instance.player.cachedTransform;
        CameraController.Instance.follow = true;
        if (colorsWorldsBackground != null && colorsWorldsBackground.Length > 0 && currentStage != null && location == currentStage)
            CameraController.Instance._camera.backgroundColor = currentStage.world == World.TestRoom ? colorBackgroundTestRoom : colorsWorldsBackground[Mathf.Clamp((int)currentStage.world - 2, 0, colorsWorldsBackground.Length - 1)];
        hpLost = 0;
        StartCoroutine(SetBottomBar(type));
    }

    /// <summary>
    /// The bottom bar of the location entered: the map in the worlds' places, the warp in town, the
    /// workshop's buttons in its stages; the house and the workshop editor show their own. Set a frame
    /// on, as SetBottomBar runs after ScreenIngame's Start (the frame after the game first shows it).
    /// </summary>
    private IEnumerator SetBottomBar(Location.Type type)
    {
        yield return null;
        switch (type)
        {
            case Location.Type.Stage:
            case Location.Type.Checkpoint:
            case Location.Type.TreasureRoom:
            case Location.Type.Dungeon:
                ScreenManager.Instance.screenIngame.SetBottomBar(ScreenIngame.BottomBarTypes.CompleteWithMap);
                break;
            case Location.Type.Town:
                ScreenManager.Instance.screenIngame.SetBottomBar(ScreenIngame.BottomBarTypes.CompleteWithTown);
                break;
            case Location.Type.WorkshopStage:
                ScreenManager.Instance.screenIngame.SetBottomBar(ScreenIngame.BottomBarTypes.Workshop);
                break;
            case Location.Type.PlayerHouse:
            case Location.Type.WorkshopStageCreate:
                ScreenManager.Instance.screenIngame.SetBottomBar(ScreenIngame.BottomBarTypes.Hidden);
                break;
        }
    }

    /// <summary>
    /// The first stage's tutorial stops holding back swipes from the top of the screen, and its screen closes.
    /// </summary>
    private void EndFirstTutorial()
    {
        GameManager.Instance.firstStageTutorial = false;
        if (ScreenManager.Instance.IsScreenOpen(ScreenManager.Instance.screenFirstTutorial))
            ScreenManager.Instance.Hide(ScreenManager.Instance.screenFirstTutorial);
    }

    /// <summary>
    /// Out of the house its screen closes and the editor stops.
    /// </summary>
    private void LeaveHouse()
    {
        if (ScreenManager.Instance.IsScreenOpen(ScreenManager.Instance.screenHouse))
            ScreenManager.Instance.Hide(ScreenManager.Instance.screenHouse);
        HouseEditorManager.Instance.gameObject.SetActive(false);
    }

    private Stage LoadStageCopy(Stage template, Location.Type type)
    {
        currentStageTemplate = template;
        Stage stage = Instantiate(template, stagesParent);
        stage.name = template.name;
        stage.alreadyLoaded = false;
        SetLocation(stage, type);
        return stage;
    }

    private IEnumerator FadeOut(float duration)
    {
        moving = true;
        GameManager.Instance.player.canMove = false;
        ScreenManager.Instance.FadeInScreenToWhite(duration, 0f);
        yield return new WaitForSeconds(duration);
    }

    private void FadeIn()
    {
        ScreenManager.Instance.FadeOutScreen(0.3f);
        GameManager.Instance.player.canMove = true;
        GameManager.Instance.isPlaying = true;
        moving = false;
    }

    /// <summary>
    /// Loads stage currentPlayingStageId of currentPlayingWorldId and puts the player at its
    /// entrance (or its "P" start). Starts the first-stage tutorials and the boss.
    /// </summary>
    private void StartStage(Extensions.Direction entryDirection)
    {
        Stage stage = LoadStageCopy(CurrentWorldStages()[currentPlayingStageId], Location.Type.Stage);
        PlacePlayerInStage(stage, entryDirection);
        ScreenManager.Instance.screenIngame.ShowCurrentStageLocation(currentPlayingWorldId, currentPlayingStageId);
        canRestart = !stage.bossStage;
        GameManager.Instance.qtyRevivesInSequence = 0;
        BeginStage(stage);
        if (!playingHardStage && currentPlayingWorldId == 0)
        {
            // The second stage's tutorial opens at the end of its intro cutscene.
            if (currentPlayingStageId == 0)
                ScreenManager.Instance.screenIngame.LoadFirstTutorial();
        }
    }

    private void PlacePlayerInStage(Stage stage, Extensions.Direction entryDirection)
    {
        if (stage.playerStartIndex != null)
        {
            GameManager.Instance.player.SetPosition(stage.playerStartPosition, stage.playerStartIndex);
            return;
        }
        if (entryDirection != Extensions.Direction.None && stage.GetDoorToSpawn(entryDirection) != null)
            GameManager.Instance.MovePlayerToStageDoor(entryDirection);
        else
            GameManager.Instance.MovePlayerToStageEntranceDoor();
        stage.lastDoor = stage.doors.Find(i => i.stageOrder == Door.StageOrder.Previous);
    }

    /// <summary>
    /// Enemies appear, the boss bar shows, and after a moment everything wakes up.
    /// </summary>
    private void BeginStage(Stage stage)
    {
        if (stage.bossStage)
        {
            Boss boss = stage.enemies.OfType<Boss>().FirstOrDefault();
            if (boss != null)
                ScreenManager.Instance.screenIngame.bossHealthBar.Set(boss.hp);
            ScreenManager.Instance.screenIngame.ShowBossBar();
        }
        stage.PrepareEnemies();
        if (stage.type != Location.Type.TimeAttackStage || TimeAttackManager.Instance.currentStageId > 0)
            stage.Invoke("WakeEnemies", 1.2f);
        stage.CheckCompleted();
    }

    public void LoadCurrentStage()
    {
        if (!testSpecificStage)
        {
            currentPlayingWorldId = SaveManager.Instance.currentWorldId;
            currentPlayingStageId = SaveManager.Instance.currentStageId;
        }
        playingHardStage = false;
        if (testSpecificStage || (currentPlayingWorldId == 0 && currentPlayingStageId < 3))
        {
            StartStage(Extensions.Direction.None);
            GameManager.Instance.isPlaying = true;
        }
        else
            StartCoroutine(MoveToTown(true, false, 0f));
    }

    public void LoadSpecificLevel(int stageId)
    {
        currentPlayingWorldId = 0;
        currentPlayingStageId = stageId;
        playingHardStage = false;
        StartStage(Extensions.Direction.None);
    }

    /// <summary>
    /// Reloads the current stage from its template, player back at the entrance.
    /// </summary>
    public void RestartStage()
    {
        if (currentStage == null || currentStageTemplate == null)
            return;
        Location.Type type = currentStage.type;
        Stage stage = LoadStageCopy(currentStageTemplate, type);
        GameManager.Instance.player.Reset();
        PlacePlayerInStage(stage, Extensions.Direction.None);
        BeginStage(stage);
        // Playing again, also after a death (GameManager.Die restarts world 0's second stage in place).
        GameManager.Instance.isPlaying = true;
    }

    public void ResetStage()
    {
        GameManager.Instance.player.RecoverHP();
        RestartStage();
    }

    public IEnumerator RespawnOnCheckpoint()
    {
        yield return new WaitForSeconds(0.5f);
        // Up again with full hearts (Reset ends the death state).
        GameManager.Instance.player.Reset();
        currentPlayingStageId = stageIdWhenReachCheckpoint;
        yield return MoveToCheckpoint(false);
    }

    /// <summary>
    /// Completes the stage: saves progress, opens the exit doors. In a time attack the next
    /// stage of the run follows (or the run ends).
    /// </summary>
    public void EndStage()
    {
        if (currentStage == null || currentStage.completed)
            return;
        currentStage.completed = true;
        currentStage.OpenDoors();
        ScreenManager.Instance.screenIngame.HideBossBar();
        switch (currentStage.type)
        {
            case Location.Type.Stage:
                SaveProgress();
                break;
            case Location.Type.TimeAttackStage:
                if (TimeAttackManager.Instance.currentStageId >= timeAttackStages.Length - 1)
                    TimeAttackManager.Instance.FinishTimeAttack();
                break;
        }
    }

    public IEnumerator SkipStage()
    {
        // A free skip (ScreenIngame.ButtonSkip) pauses the game right after starting this.
        yield return null;
        Time.timeScale = 1;
        yield return FadeOut(0.4f);
        currentStage.completed = false;
        EndStage();
        yield return MoveToNextStageOrCheckpoint(null);
        FadeIn();
    }

    private IEnumerator MoveToNextStageOrCheckpoint(Door door)
    {
        switch (currentStage.stageTransition)
        {
            case Stage.StageTransitionInfo.NextLocationIsCheckpoint:
                yield return MoveToCheckpoint(false, door);
                break;
            case Stage.StageTransitionInfo.NextLocationIsTreasureRoom:
                yield return MoveToTreasureRoom();
                break;
            default:
                // The three intro stages of the first world lead to the town.
                if (!playingHardStage && currentPlayingWorldId == 0 && currentPlayingStageId == 2)
                {
                    yield return MoveToTown(true, true);
                    break;
                }
                NextStage();
                StartStage(door != null ? door.direction.OpositeDirection() : Extensions.Direction.None);
                break;
        }
    }

    /// <summary>
    /// Through a door: from the checkpoint into the stage being played, from a stage into the
    /// next one, in the dungeon into the next room (entered from the opposite side).
    /// </summary>
    public IEnumerator MoveToStage(Door door)
    {
        yield return FadeOut(0.3f);
        switch (currentLocation.type)
        {
            case Location.Type.Checkpoint:
                StartStage(Extensions.Direction.None);
                break;
            case Location.Type.Dungeon:
                Extensions.Direction entry = door.direction.OpositeDirection();
                Stage room = LoadStageCopy(DungeonManager.Instance.GetCurrentStage(entry), Location.Type.Dungeon);
                PlacePlayerInStage(room, entry);
                DungeonManager.Instance.ResetTorch();
                BeginStage(room);
                break;
            case Location.Type.TimeAttackStage:
                TimeAttackManager.Instance.currentStageId++;
                yield return MoveToTimeAttack(0f);
                break;
            default:
                yield return MoveToNextStageOrCheckpoint(door);
                break;
        }
        FadeIn();
    }

    /// <summary>
    /// fromPortal: arriving from town at the stage chosen on the world selection screen.
    /// </summary>
    public IEnumerator MoveToCheckpoint(bool fromPortal, Door door = null)
    {
        if (!moving)
            yield return FadeOut(0.3f);
        if (!fromPortal)
        {
            if (currentLocation == currentStage && currentStage != null && currentStage.completed)
                NextStage();
            stageIdWhenReachCheckpoint = currentPlayingStageId;
        }
        SetLocation(checkpoint, Location.Type.Checkpoint);
        if (fromPortal)
            GameManager.Instance.MovePlayerToPortal(Location.Type.Checkpoint);
        else
            GameManager.Instance.MovePlayerToCheckpointDoor(door != null ? door.direction.OpositeDirection() : Extensions.Direction.Left);
        checkpoint.lastDoor = checkpoint.doors.Count > 0 ? checkpoint.doors[0] : null;
        SaveManager.Instance.VisitedCheckpoint = true;
        GameManager.Instance.player.RecoverHP();
        FadeIn();
    }

    public IEnumerator MoveToTreasureRoom()
    {
        if (!moving)
            yield return FadeOut(0.3f);
        SetLocation(treasureRoom, Location.Type.TreasureRoom);
        GameManager.Instance.MovePlayerToTreasureRoomDoor();
        // Its door leads on to the checkpoint (the room's stageTransition), open from the start.
        treasureRoom.completed = true;
        treasureRoom.OpenDoors();
        FadeIn();
    }

    /// <summary>
    /// toPortal: the player appears at the town portal, otherwise where SetLastPosition left him.
    /// </summary>
    public IEnumerator MoveToTown(bool toPortal = true, bool instant = false, float fadeDuration = 0.3f, bool resetPlayer = true)
    {
        // Menus that lead here (the map) leave time stopped; the fade runs on scaled time.
        Time.timeScale = 1;
        if (fadeDuration > 0 && !instant)
            yield return FadeOut(fadeDuration);
        GameManager.Instance.timeAttackMode = false;
        // A player who died (a workshop stage left from its revive screen) comes back up too.
        if (resetPlayer || GameManager.Instance.player.dead)
        {
            GameManager.Instance.player.Reset();
            GameManager.Instance.player.RecoverHP();
        }
        // The portal's warp moves within the town: its rewards show only to a player arriving from elsewhere.
        bool arriving = currentLocation != town;
        SetLocation(town, Location.Type.Town);
        if (toPortal || lastPosition.indexPosition == null)
            GameManager.Instance.MovePlayerToPortal(Location.Type.Town);
        else
            GameManager.Instance.MovePlayerToLastPosition();
        // The town tutorial starts on the first visit, or again on a later run that left it unfinished.
        if ((!SaveManager.Instance.VisitedTown || SaveManager.Instance.StartedTownTutorialAndHaventCompleted) && TutorialManager.Instance.activeTutorial == TutorialManager.TutorialName.None)
        {
            SaveManager.Instance.VisitedTown = true;
            TutorialManager.Instance.StartTutorial(TutorialManager.TutorialName.TownEntrance);
        }
        // A frame on, as ScreenIngame's Start (the frame after the game first shows it) hides these buttons.
        yield return null;
        if (arriving)
            ShowTownRewards();
        FadeIn();
    }

    /// <summary>
    /// The town's HUD shows the daily reward and the timed chest; a due daily reward opens its
    /// screen, except during the town tutorial (as DailyRewardManager does on resume).
    /// </summary>
    private void ShowTownRewards()
    {
        ScreenIngame ingame = ScreenManager.Instance.screenIngame;
        bool daily = DailyRewardManager.Instance.CanGetReward();
        ingame.ShowDailyRewardButton(daily);
        TutorialManager.TutorialName tutorial = TutorialManager.Instance.activeTutorial;
        if (daily && (tutorial == TutorialManager.TutorialName.None || tutorial > TutorialManager.TutorialName.EndAccessories) && !ScreenManager.Instance.IsScreenOpen(ScreenManager.Instance.screenDailyReward))
            ScreenManager.Instance.ShowUpon(ScreenManager.Instance.screenDailyReward, 0.5f);
        bool chest = TimedChestManager.Instance.CanGetReward();
        ingame.ShowTimedChestButton(chest);
        if (!chest)
            TimedChestManager.Instance.StartCountdown();
    }

    /// <summary>
    /// Enters a building of the town (a store or the house); its exit leads back here.
    /// </summary>
    public IEnumerator MoveToBuilding(Location building)
    {
        yield return FadeOut(0.3f);
        if (currentLocation == town)
            SetLastPosition();
        // A minigame is played by its own character (BackToPlayer brings the hero back) and starts anew on every visit.
        if (building is Minigame)
        {
            GameManager.Instance.player.gameObject.SetActive(false);
            building.alreadyLoaded = false;
        }
        SetLocation(building, building.type);
        if (building.type == Location.Type.PlayerHouse)
        {
            HouseEditorManager.Instance.gameObject.SetActive(true);
            HouseEditorManager.Instance.LoadHouse();
            if (!ScreenManager.Instance.IsScreenOpen(ScreenManager.Instance.screenHouse))
                ScreenManager.Instance.ShowUpon(ScreenManager.Instance.screenHouse);
        }
        // The house's exit is its current room's (the house the editor just loaded).
        BuildingExit exit = building.type == Location.Type.PlayerHouse ? ((PlayerHouseRoom)currentLocation).buildingExit : building.GetComponentInChildren<BuildingExit>(true);
        if (exit != null)
            GameManager.Instance.player.SetPosition(new Vector2(exit.currentPosIndex[0] + 0.5f, -exit.currentPosIndex[1] + 1.5f), new int[] { exit.currentPosIndex[0], exit.currentPosIndex[1] - 1 });
        // The town tutorial's gift waits in the store it sends the player to, until taken.
        TutorialManager tutorial = TutorialManager.Instance;
        if (building == town.buildingEntranceClothesStore && tutorial.activeTutorial == TutorialManager.TutorialName.VisitClothesStore && !PlayerEquipmentManager.Instance.IsEquipmentOwned(PlayerEquipment.Category.Pants, ((ItemDropTutorialPants)tutorial.pantsClothesStore).itemId) && GetCollectibleTileId(new int[] { 5, 6 }) == null)
            tutorial.DropPants();
        if (building == town.buildingEntranceAccessories && tutorial.activeTutorial == TutorialManager.TutorialName.VisitAccessories && !PlayerEquipmentManager.Instance.IsEquipmentOwned(PlayerEquipment.Category.Accessory, ((ItemDropTutorialAccessory)tutorial.itemAccessoryStore).itemId) && GetCollectibleTileId(new int[] { 3, 6 }) == null)
            tutorial.DropAccessory();
        FadeIn();
    }

    /// <summary>
    /// Warps to the tile below an NPC of the town.
    /// </summary>
    public IEnumerator MoveToNpc(Npc npc)
    {
        yield return FadeOut(0.3f);
        SetLocation(town, Location.Type.Town);
        int[] target = new int[] { npc.currentPosIndex[0], npc.currentPosIndex[1] + 1 };
        GameManager.Instance.player.SetPosition(new Vector2(target[0] + 0.5f, -target[1] + 0.5f), target);
        GameManager.Instance.player.FaceDirectionNow(Extensions.Direction.Up);
        FadeIn();
    }

    /// <summary>
    /// Runs stage TimeAttackManager.currentStageId of the event; the first one starts the clock.
    /// </summary>
    public IEnumerator MoveToTimeAttack(float fadeDuration = 0.3f, bool restart = false)
    {
        if (fadeDuration > 0)
            yield return FadeOut(fadeDuration);
        if (restart)
            TimeAttackManager.Instance.currentStageId = 0;
        GameManager.Instance.timeAttackMode = true;
        Stage stage = LoadStageCopy(timeAttackStages[TimeAttackManager.Instance.currentStageId], Location.Type.TimeAttackStage);
        PlacePlayerInStage(stage, Extensions.Direction.None);
        BeginStage(stage);
        // Shown once a run: its next stages and a restart find it open.
        if (!ScreenManager.Instance.IsScreenOpen(ScreenManager.Instance.screenTimeAttack))
            ScreenManager.Instance.ShowUpon(ScreenManager.Instance.screenTimeAttack, 0f);
        if (TimeAttackManager.Instance.currentStageId == 0)
            TimeAttackManager.Instance.StartTimeAttack();
        FadeIn();
    }

    public IEnumerator MoveToFirstDungeonRoom()
    {
        yield return FadeOut(0.3f);
        Stage room = LoadStageCopy(DungeonManager.Instance.GetFirstStage(), Location.Type.Dungeon);
        GameManager.Instance.player.Reset();
        GameManager.Instance.player.RecoverHP();
        PlacePlayerInStage(room, Extensions.Direction.None);
        DungeonManager.Instance.StartDungeonPlaylist();
        DungeonManager.Instance.ResetTorch();
        BeginStage(room);
        FadeIn();
    }

    public IEnumerator MoveToWorkshopStage(WorkshopStageData stageData, int index)
    {
        yield return FadeOut(0.3f);
        CloseWorkshopScreen();
        // Every stage starts with the player up (also after dying in the last one) and no revives.
        GameManager.Instance.player.Reset();
        GameManager.Instance.qtyRevivesInSequence = 0;
        WorkshopManager.Instance.loadedStageData = stageData;
        WorkshopManager.Instance.currenLoadedStageIndex = index;
        workshopStage.gameObject.SetActive(true);
        workshopStage.LoadSavedStage(stageData, false);
        workshopStage.SetTileObjects(workshopStage.theme);
        workshopStage.LoadBase();
        workshopStage.completed = false;
        SetLocation(workshopStage, Location.Type.WorkshopStage);
        PlacePlayerInStage(workshopStage, Extensions.Direction.None);
        BeginStage(workshopStage);
        InputManager.Instance.detectionEnabled = true;
        FadeIn();
    }

    /// <summary>The workshop screen closes over a workshop stage (the results screen opens it again).</summary>
    private void CloseWorkshopScreen()
    {
        if (ScreenManager.Instance.IsScreenOpen(ScreenManager.Instance.screenWorkshop))
            ScreenManager.Instance.Hide(ScreenManager.Instance.screenWorkshop);
    }

    public IEnumerator MoveToWorkshopCreateMode()
    {
        yield return FadeOut(0.3f);
        SetLastPosition();
        workshopStage.gameObject.SetActive(true);
        workshopStage.Initialize();
        SetLocation(workshopStage, Location.Type.WorkshopStageCreate);
        CloseWorkshopScreen();
        ScreenManager.Instance.ShowUpon(ScreenManager.Instance.screenWorkshopCreateMode);
        FadeIn();
    }

    /// <summary>
    /// Visits a friend's house (from the own house, or the next one from a friend's): the player
    /// stands at its exit, the house screen shows the visit buttons and the friend's id.
    /// </summary>
    public IEnumerator MoveToFriendHouse(HouseEditorManager.FriendHouseInfo friendHouseInfo)
    {
        yield return FadeOut(0.3f);
        HouseEditorManager editor = HouseEditorManager.Instance;
        Location from = currentLocation;
        if (editor.loadedFriendHouse == null || from != editor.loadedFriendHouse.CurrentRoom)
            SetLastPosition();
        editor.LoadFriendHouse(friendHouseInfo);
        from.gameObject.SetActive(false);
        PlayerHouseRoom room = (PlayerHouseRoom)currentLocation;
        CameraController.Instance.SetCameraLimits(room.minCameraPosition, room.maxCameraPosition, room.fixCameraOnTop, false);
        int[] exit = room.buildingExit.currentPosIndex;
        GameManager.Instance.player.SetPosition(new Vector2(exit[0] + 0.5f, -exit[1] + 1.5f), new int[] { exit[0], exit[1] - 1 });
        ScreenHouse screen = ScreenManager.Instance.screenHouse;
        screen.HideAllVisitFriendsContent();
        screen.SetEnableMainButtons(false);
        screen.SetEnableVisitFriendButtons(true);
        screen.textFriendId.text = friendHouseInfo.playerIdBase36;
        FadeIn();
    }

    public IEnumerator ExitFriendHouse()
    {
        yield return FadeOut(0.3f);
        SetLocation(lastPosition.location, lastPosition.location.type);
        GameManager.Instance.MovePlayerToLastPosition();
        ScreenManager.Instance.screenHouse.SetEnableVisitFriendButtons(false);
        ScreenManager.Instance.screenHouse.SetEnableMainButtons(true);
        FadeIn();
    }

    /// <summary>
    /// The house grows one size (the upgrade is paid): saved, reloaded, the player where he stood.
    /// </summary>
    public IEnumerator UpgradeHouse()
    {
        yield return FadeOut(0.3f);
        HouseEditorManager editor = HouseEditorManager.Instance;
        editor.currentHouseSize = System.Math.Min(editor.currentHouseSize + 1, editor.prefabHouses.Length - 1);
        editor.currentHouseUpgraded++;
        editor.SaveEdit();
        Player player = GameManager.Instance.player;
        int[] index = player.currentPosIndex;
        Vector3 position = player.cachedTransform.localPosition;
        editor.LoadHouse();
        player.SetPosition(position, index);
        FadeIn();
    }
    #endregion
}

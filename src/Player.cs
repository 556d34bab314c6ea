using System.Collections;
using UnityEngine;
using static Extensions;

/// <summary>
/// The hero. Moves, fights and interacts as PlayerFriend does, standing on the grid as "P"; adds
/// the input, the accessories' stats, mounts, the dungeon torch, magnet pickups, red portals, the
/// minecart ride and the link to GameManager.Die.
/// </summary>
public class Player : PlayerFriend
{
    public bool pushingStone, evadedLastAttack;
    public int luckyProbability, evasionProbability, criticalProbability;
    public Light torchLight;

    private int baseMaxHp;
    private bool magnetEquipped, changingMount;

    // Minecart ride: the cart rolls on "IW" cells and rail corners ("RR", "RD", "RL", "RU").
    private Direction cartDirection;
    private bool cartRolling, cartTurned;
    private Transform cartParent;
    private MinecartObject parkedCart;
    private int[] parkedCartIndex;

    protected override string GridId { get { return "P"; } }
    protected override string MoveTweenId { get { return "PlayerMove"; } }
    protected override string FlashTweenId { get { return "PlayerFlash"; } }

    public float LightIntensity
    {
        get { return torchLight.intensity; }
        set { torchLight.intensity = value; }
    }

    /// <summary>
    /// Every change of HP is shown on both HUDs' hearts.
    /// </summary>
    public override int HP
    {
        get { return base.HP; }
        set
        {
            base.HP = value;
            ScreenManager.Instance.screenIngame.UpdateHp(base.HP, maxHp);
            ScreenManager.Instance.screenGamepadLandscape.UpdateHp(base.HP, maxHp);
        }
    }

    private void Awake()
    {
        // Accessories add their hearts to this base.
        baseMaxHp = maxHp;
        base.HP = maxHp;
    }

    /// <summary>
    /// Dresses the hero from the save.
    /// </summary>
    protected override void Start()
    {
        base.Start();
        PlayerAvatarManager.Instance.LoadAvatars();
        PlayerEquipmentManager.Instance.LoadEquipments();
        // The HUD's hearts show the full life from the start.
        RecoverHP();
    }

    private void OnEnable()
    {
        EventManager.StartListening("Swipe", OnSwipe);
    }

    private void OnDisable()
    {
        EventManager.StopListening("Swipe", OnSwipe);
    }

    private void OnSwipe()
    {
        TryMove(InputManager.Instance.direction);
    }

    /// <summary>
    /// Chains the next step in the held direction while the touch is held.
    /// </summary>
    public override void MoveAgain()
    {
        if (dead || InputManager.Instance.releasedTouch)
            return;
        qtyMovesInSequence++;
        // First stage's "keep pressing to keep walking": three steps in a row complete its quest.
        if (GameManager.Instance.keepPressingTutorial && qtyMovesInSequence >= 3)
        {
            GameManager.Instance.keepPressingTutorial = false;
            ScreenManager.Instance.screenFirstTutorial.tutorialFirstLevel.SetQuestCompleted(0);
        }
        TryMove(InputManager.Instance.direction);
    }

    /// <summary>
    /// Placed, the hero leaves his old cell and stands on the new one unless something is there.
    /// </summary>
    public override void SetPosition(Vector2 position, int[] posIndex)
    {
        LocationManager.Instance.RemoveObjectFromPosition(currentPosIndex, GridId);
        base.SetPosition(position, posIndex);
        if (LocationManager.Instance.AboveFloorIsTotallyEmpty(currentPosIndex))
            LocationManager.Instance.PutObjectOnPosition(currentPosIndex, GridId, cachedTransform);
    }

    protected override void Move(int[] currentPosIndex, int[] targetPosIndex, Vector2 targetPos, bool dontOverrideIndex = false)
    {
        // A red portal, and for a cart its track, keep their entries.
        string targetId = LocationManager.Instance.GetAboveFloorId(targetPosIndex);
        base.Move(currentPosIndex, targetPosIndex, targetPos, dontOverrideIndex || targetId == "RP" || (isInsideMinecart && targetId == "IW"));
        pushingStone = currentMoveTime == moveTimePushingStone;
        if (parkedCart != null)
        {
            // The cart left behind stands on the grid again once the player steps off it.
            LocationManager.Instance.PutObjectOnPosition(parkedCartIndex, "MI", parkedCart.transform);
            parkedCart = null;
        }
        if (magnetEquipped)
            CollectAround(targetPosIndex);
        if (targetId == "RP")
        {
            RedPortal redPortal = LocationManager.Instance.GetAboveFloorTransform(targetPosIndex).GetComponent<RedPortal>();
            redPortal.StartCoroutine(redPortal.EnterArea(targetPosIndex, direction));
        }
        if (LocationManager.Instance.GetFloorId(targetPosIndex) == "DO")
            EnterDoor(LocationManager.Instance.GetFloorTransform(targetPosIndex).GetComponent<Door>());
        if (LocationManager.Instance.GetFloorId(targetPosIndex) == "BE")
            EnterBuilding(LocationManager.Instance.GetFloorTransform(targetPosIndex));
        EventManager.TriggerEvent("PlayerChangePosition");
    }

    /// <summary>
    /// An open exit door of a stage leading to the next stage, of a dungeon room or of a time-attack
    /// stage leads to the next one (the checkpoint's and the treasure room's doors are TryMove's door case).
    /// </summary>
    private void EnterDoor(Door door)
    {
        LocationManager locationManager = LocationManager.Instance;
        Location.Type type = locationManager.currentLocation.type;
        if (!door.open || door.stageOrder != Door.StageOrder.Next || locationManager.currentLocation != locationManager.currentStage
            || (type != Location.Type.Stage && type != Location.Type.Dungeon && type != Location.Type.TimeAttackStage)
            || (type == Location.Type.Stage && locationManager.currentStage.stageTransition != Stage.StageTransitionInfo.NextLocationIsStage))
            return;
        canMove = false;
        locationManager.StartCoroutine(locationManager.MoveToStage(door));
    }

    /// <summary>
    /// A building entrance leads into its building (the right half of an entrance has no object).
    /// </summary>
    private void EnterBuilding(Transform entrance)
    {
        BuildingEntrance building = entrance != null ? entrance.GetComponent<BuildingEntrance>() : null;
        if (building != null && building.building != null)
            LocationManager.Instance.StartCoroutine(LocationManager.Instance.MoveToBuilding(building.building));
    }

    /// <summary>
    /// The magnet pulls the items of the eight cells around the hero's target.
    /// </summary>
    private void CollectAround(int[] center)
    {
        for (int y = center[1] - 1; y <= center[1] + 1; y++)
            for (int x = center[0] - 1; x <= center[0] + 1; x++)
            {
                int[] index = new int[] { x, y };
                if ((x != center[0] || y != center[1]) && LocationManager.Instance.GetCollectibleTileId(index) == "IT")
                    LocationManager.Instance.GetCollectibleTileData(index).transform.GetComponent<ItemDrop>().CollectUsingMagnet();
            }
    }

    #region COMBAT

    /// <summary>
    /// A critical hit does double damage.
    /// </summary>
    protected override bool HitEnemy(Enemy enemy, Vector2 attackDirection)
    {
        bool critical = Random.Range(0, 100) < criticalProbability;
        bool hit = enemy.ReceiveAttack(attackDirection, critical ? 2 : 1, critical);
        if (enemy.dead)
            EventManager.TriggerEvent("PlayerKilledEnemy");
        return hit;
    }

    public override bool ReceiveAttack(Vector2 dir, float intensity = 1, string attackOrigin = "")
    {
        evadedLastAttack = canReceiveAttack && !invulnerable && Random.Range(0, 100) < evasionProbability;
        if (evadedLastAttack)
        {
            GameManager.Instance.ingameUI.AnimateEvasion(cachedTransform.GetLocalPositionCustomY(1));
            return false;
        }
        return base.ReceiveAttack(dir, intensity, attackOrigin);
    }

    protected override IEnumerator Die()
    {
        if (!dead)
            GameManager.Instance.StartCoroutine(GameManager.Instance.Die());
        return base.Die();
    }

    /// <summary>
    /// Doubles a coin drop.
    /// </summary>
    public bool WillHaveLucky()
    {
        return Random.Range(0, 100) < luckyProbability;
    }

    public void Sleep(float time)
    {
        Freeze(time);
    }

    #endregion

    #region ACCESSORIES

    public void ResetAttributes()
    {
        luckyProbability = evasionProbability = criticalProbability = 0;
        UpdateAttributes();
    }

    public void EquipAccessory(PlayerEquipment accessory)
    {
        ChangeAttributes(accessory, 1);
    }

    public void RemoveAccessory(PlayerEquipment accessory)
    {
        ChangeAttributes(accessory, -1);
    }

    private void ChangeAttributes(PlayerEquipment accessory, int sign)
    {
        if (accessory != null)
        {
            AddAttribute(accessory.accessoryType, accessory, sign);
            if (accessory.haveExtraAttribute)
                AddAttribute(accessory.extraAccessoryAttribute, accessory, sign);
        }
        UpdateAttributes();
    }

    private void AddAttribute(PlayerEquipment.AccessoryType type, PlayerEquipment accessory, int sign)
    {
        switch (type)
        {
            case PlayerEquipment.AccessoryType.Luck:
                luckyProbability += sign * accessory.lucky;
                break;
            case PlayerEquipment.AccessoryType.Critical:
                criticalProbability += sign * accessory.critical;
                break;
            case PlayerEquipment.AccessoryType.Evasion:
                evasionProbability += sign * accessory.evasion;
                break;
        }
    }

    /// <summary>
    /// Hearts and the magnet follow the equipped slots; a gained heart comes full.
    /// </summary>
    private void UpdateAttributes()
    {
        magnetEquipped = PlayerEquipmentManager.Instance.HaveMagnetEquipped();
        int lastMaxHp = maxHp;
        maxHp = baseMaxHp + PlayerEquipmentManager.Instance.GetTotalAccessoriesHP();
        if (maxHp != lastMaxHp)
            HP += maxHp - lastMaxHp;
        ScreenManager.Instance.screenInventory.UpdatePlayerAttributes(luckyProbability, evasionProbability, criticalProbability, maxHp);
    }

    #endregion

    #region MOUNT

    /// <summary>
    /// Waits for a running change; riding the same mount already, it does nothing.
    /// </summary>
    public IEnumerator EnterMount(PlayerEquipment mountEquipment)
    {
        while (changingMount)
            yield return null;
        if (mountEquipment == null || mountEquipment.id < 1 || mountEquipment.prefab == null || (mountEnabled && currentMount.playerEquipment.id == mountEquipment.id))
            yield break;
        changingMount = true;
        if (mountEnabled)
            yield return StartCoroutine(SetMount());
        currentMount = Instantiate(mountEquipment.prefab, cachedTransform.parent).GetComponent<Mount>();
        currentMount.playerEquipment = mountEquipment;
        currentMount.gameObject.SetActive(false);
        yield return StartCoroutine(SetMount());
        changingMount = false;
    }

    public IEnumerator LeaveMount()
    {
        while (changingMount)
            yield return null;
        if (!mountEnabled)
            yield break;
        changingMount = true;
        yield return StartCoroutine(SetMount());
        changingMount = false;
    }

    #endregion

    #region MINECART

    public override void TryMove(Direction dir)
    {
        if (isInsideMinecart)
        {
            if (isMoving || dead || !canMove)
                return;
            if (cartRolling)
            {
                // The cart steers itself; a rail corner turns it once.
                dir = cartDirection;
                Direction turn = RailDirection(LocationManager.Instance.GetFloorId(currentPosIndex));
                if (!cartTurned && turn != Direction.None && turn != dir)
                {
                    cartTurned = true;
                    cartDirection = turn;
                    direction = dir;
                    StartCoroutine(ChangeMinecartDirection(turn, currentPosIndex));
                    return;
                }
                cartTurned = false;
            }
            Vector2 step = dir.ToVector2();
            int[] target = new int[] { currentPosIndex[0] + (int)step.x, currentPosIndex[1] - (int)step.y };
            if (LocationManager.Instance.CanMove(target) && (LocationManager.Instance.GetAboveFloorId(target) == "IW" || RailDirection(LocationManager.Instance.GetFloorId(target)) != Direction.None))
            {
                cartRolling = true;
                cartDirection = dir;
                currentMinecartObject.ChangeDirection(dir);
            }
            else if (cartRolling)
            {
                // End of the track: the cart stops and waits for a swipe.
                cartRolling = false;
                return;
            }
            else
                LeaveMinecart();
        }
        if (TryLeaveBuilding(dir))
            return;
        base.TryMove(dir);
    }

    /// <summary>
    /// The exit of a building entered from the town (a store, the house; a friend's house is left by
    /// its screen) leads back to the town, in front of the building's door.
    /// </summary>
    private bool TryLeaveBuilding(Direction dir)
    {
        LocationManager locationManager = LocationManager.Instance;
        Vector2 step = dir.ToVector2();
        if (dead || !canMove || locationManager.lastPosition.location != locationManager.town || locationManager.GetFloorId(new int[] { currentPosIndex[0] + (int)step.x, currentPosIndex[1] - (int)step.y }) != "BEX")
            return false;
        canMove = false;
        locationManager.StartCoroutine(locationManager.MoveToTown(false, false, 0.3f, false));
        return true;
    }

    private Direction RailDirection(string floorId)
    {
        switch (floorId)
        {
            case "RR": return Direction.Right;
            case "RL": return Direction.Left;
            case "RU": return Direction.Up;
            case "RD": return Direction.Down;
        }
        return Direction.None;
    }

    public override IEnumerator EnterMinecart(MinecartObject minecart)
    {
        Direction enterDirection = direction;
        currentMinecartObject = minecart;
        // The step onto the cart ends first.
        yield return null;
        while (isMoving)
            yield return null;
        isInsideMinecart = true;
        cartParent = minecart.transform.parent;
        minecart.transform.parent = cachedTransform;
        minecart.transform.localPosition = Vector3.zero;
        minecart.Enter(enterDirection);
        currentMoveTime = moveTimeMinecart;
        cartRolling = true;
        cartTurned = false;
        cartDirection = enterDirection;
        TryMove(enterDirection);
    }

    /// <summary>
    /// A stone on the track sends the cart back.
    /// </summary>
    public override IEnumerator InvertMinecartDirection(int[] targetPosIndex)
    {
        cartDirection = cartDirection.OpositeDirection();
        currentMinecartObject.ChangeDirection(cartDirection);
        yield return new WaitForSeconds(currentMoveTime);
        TryMove(cartDirection);
    }

    private void LeaveMinecart()
    {
        isInsideMinecart = false;
        currentMinecartObject.transform.parent = cartParent;
        parkedCart = currentMinecartObject;
        parkedCartIndex = new int[] { currentPosIndex[0], currentPosIndex[1] };
        ResetMoveTime();
    }

    #endregion
}

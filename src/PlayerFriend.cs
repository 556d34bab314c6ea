/*
 * Drives a grid-bound avatar that turns directional input into one-tile steps, attacks, bumps and
 * tile interactions, animates them with DOTween and keeps LocationManager's grid in sync. TryMove
 * is the entry point: it reads the above-floor, floor and collectible layers at the target cell,
 * then either reacts in place and returns or ends in Move, which re-registers the avatar under
 * GridId and tweens the transform. EndMove runs when the step finishes, clears isMoving and can
 * chain another step while a touch is held. Damage, death and revival go through ReceiveAttack,
 * Die and Revive, which share the dead, canMove, canAttack and invulnerable flags with the
 * movement code.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using DarkTonic.MasterAudio;
using static Extensions;

public class PlayerFriend : MonoBehaviour
{
    //_________________________________________________________________________

    #region VARIABLES

    #region States

    [Header("States")]
    [SerializeField] private int hp;
    /// <summary>
    /// Upper bound for the HP clamp; Reset, Revive and RecoverHP all refill HP to this value.
    /// </summary>
    public int maxHp = 2;
    /// <summary>
    /// When invencible is set, ReceiveAttack still plays the flash and knockback but skips the HP
    /// decrement; when invulnerable is set, ReceiveAttack ignores the hit entirely, and Revive
    /// keeps it set until its blink ends.
    /// </summary>
    public bool invencible = false, invulnerable = false, dead = false, isMoving = false;
    /// <summary>
    /// attacking makes TryMove return until EndAttack clears it; hittingObject suppresses repeated
    /// bump animations for 0.15 s after HitObject; freezed blocks TryMove until Unfreeze.
    /// </summary>
    private bool attacking = false, willAttack = false, hittingObject = false, freezed = false;
    [SerializeField] private bool canAttack = true;
    public bool canMove = true;
    public bool canReceiveAttack = true;
    /// <summary>
    /// Seconds of tween per unit of distance that Move scales by. It is swapped between moveTime,
    /// moveTimeMount and moveTimePushingStone.
    /// </summary>
    protected float currentMoveTime;


    /// <summary>
    /// Filled by TryMove just before calling Attack. attackDir also drives GetAttackIndexPosition.
    /// </summary>
    private Vector2 attackOrig = Vector2.zero, attackDir = Vector2.zero;
    private Transform enemyToAttack = null;
    #endregion

    #region Times

    /// <summary>
    /// Length of the lock after a hit, before EndReceiveAttack or EndKnockback restore control.
    /// </summary>
    private float damageCooldownTime = 0.5f;
    /// <summary>
    /// Fraction of a step after which a perpendicular turn starts from the destination cell instead
    /// of the starting one. With 0.4, the turn is rerouted while more than 0.6 of a tile is still
    /// left to travel.
    /// </summary>
    private float percentMoveToSameFloor = 0.4f;
    [Header("Times")]
    public float moveTime = 0.2f;
    public float moveTimeMount = 0.12f;
    public float moveTimePushingStone = 0.3f;
    public float attackCooldown = 1f;

    #endregion

    #region Orientation

    [Header("Orientation")]
    public int[] currentPosIndex = new int[2];
    public Vector2 moveDirection = Vector2.zero;
    /// <summary>
    /// direction holds the latest requested direction. lastDirection holds the one Move last
    /// executed, and TryMove compares the two to detect reversals.
    /// </summary>
    public Direction direction = Direction.None, lastDirection = Direction.None;
    private bool directionChanged = false;
    private Vector2 lastMoveDirection = Vector2.zero;
    /// <summary>
    /// lastMoveTarget is the world target of the step in flight, or the resting position when idle.
    /// New targets are offset from it rather than from the transform, so a step taken mid-tween
    /// still lands on a cell centre.
    /// </summary>
    private Vector3 lastMoveTarget, nextMoveTargetBeforeChangeDirection = Vector2.zero;
    public Vector3 nextMoveTarget;
    /// <summary>
    /// newMoveModeTest decides whether a late perpendicular turn is taken after a CanMove check or
    /// only turns the sprite. hasMovedSinceStart gates the one-time workshop log in EndMove.
    /// </summary>
    public bool newMoveModeTest = true, hasMovedSinceStart = false;
    /// <summary>
    /// When cleared, the next PlayMoveAnimation skips its step sounds and sets the flag again.
    /// </summary>
    private bool playNextMoveSound = true;
    #endregion

    #region Objects

    [Header("Objects")]
    public Transform cachedTransform, body, spritesParent;
    public GameObject mount;
    /// <summary>
    /// The equipment setters use fixed slots in animators and sprites: 0 body, 1 pants, 2 shoes, 3
    /// shirt and 4 head.
    /// </summary>
    public Animator[] animators;
    public SpriteRenderer[] sprites, spritesMount;
    public SpriteRenderer spriteReviveBack, spriteReviveFront;
    public GameObject gameObjectRevive;
    public Animator animatorTeleportTimeAttack;
    public SpriteRenderer spriteShadow;
    public Transform transformShadow;
    public Transform spriteShadowMount;
    public AnimationCurve curveMove;
    public ParticleSystem particlSmokeJump, particleSleeping;
    public Mount currentMount;
    private AnimationCurve currentMovementCurve;
    public Transform ghost;
    public SpriteRenderer ghostSpriteRenderer;

    public RuntimeAnimatorController[] charactersAnimatorControllersHead, charactersAnimatorControllersBody;
    #endregion

    #region Others

    /// <summary>
    /// Saved by PlayTeleportAnimation so that ArrivePortalAnimation can restore the horizontal
    /// facing sign.
    /// </summary>
    private Vector2 scaleBeforeTeleport = new Vector2(-1, 0);
    private bool movingRock = false;
    /// <summary>
    /// Move updates this to hold the sign of the latest horizontal and vertical steps.
    /// </summary>
    public Vector2 globalDirection = Vector2.zero;
    /// <summary>
    /// Duration of the last step tween computed in Move. Attack reads it to time EndAttack after
    /// stepping into a killed enemy's cell.
    /// </summary>
    private float recalculatedMoveTime = 0.3f;

    #endregion

    /// <summary>
    /// Filled from the attackOrigin string of the hit that brings HP to zero.
    /// </summary>
    public string causeOfDeath = string.Empty;
    /// <summary>
    /// EndMove resets this to zero whenever the chain of held moves stops.
    /// </summary>
    public int qtyMovesInSequence = 0;
    /// <summary>
    /// Pause between chained steps while a touch is held. SetMount sets the working copy to zero
    /// while mounted.
    /// </summary>
    public float delayNextMove = 0.1f;
    private float currentDelayNextMove;
    public int changeDirMoveValue = 2;
    public float pitch = 2;

    //________________________________________
    //Minecart
    private bool willEnterMinecart = false;
    /// <summary>
    /// Set when a minecart ride ends, so the next EndMove stops instead of continuing the ride.
    /// </summary>
    private bool reachedMinecartEnd = false;
    protected bool isInsideMinecart = false;
    protected MinecartObject currentMinecartObject;
    protected float moveTimeMinecart = 0.12f;
    private bool enteredMinecartWithMount = false;

    private int currentCharacterSelected = 0;
    /// <summary>
    /// Flipped by the SetMount coroutine. Move time, repeat delay, easing curve and sprite sorting
    /// all branch on it.
    /// </summary>
    public bool mountEnabled = false;

    #endregion

    #region GENERAL

    /// <summary>
    /// Every write is clamped to 0..maxHp, so with maxHp 2 a decrement from 0 stays at 0 and the HP
    /// &lt;= 0 death check still fires.
    /// </summary>
    public virtual int HP
    {
        get
        {
            return hp;
        }
        set
        {
            hp = Mathf.Clamp(value, 0, maxHp);
        }
    }

    // Grid id and tween ids, so a derived avatar registers and tweens under its own names.
    protected virtual string GridId { get { return "PF"; } }
    protected virtual string MoveTweenId { get { return "FriendMove"; } }
    protected virtual string FlashTweenId { get { return "FriendFlash"; } }

    /// <summary>
    /// Loads the working move settings from their base values, so mounting can swap them and
    /// ResetMoveTime can restore them.
    /// </summary>
    protected virtual void Start()
    {
        currentMoveTime = moveTime;
        currentDelayNextMove = delayNextMove;
        currentMovementCurve = curveMove;
    }

    /// <summary>
    /// Restores a fresh, alive, idle state. It kills the step tween, transform and body tweens and
    /// the hit flash, resets scale, body offset, ghost, revive effect and facing, and refills HP.
    /// </summary>
    public void Reset()
    {
        DOTween.Kill(MoveTweenId);
        cachedTransform.DOKill();
        body.DOKill();
        for (int i = 0; i < sprites.Length; i++)
        {
            DOTween.Kill(FlashTweenId);
            sprites[i].material.SetFloat("_FlashAmount", 0);
        }
        cachedTransform.SetScale(1);
        body.SetScale(1);
        body.localPosition = Vector3.zero;
        body.gameObject.SetActive(true);
        ghost.DOKill();
        ghost.gameObject.SetActive(false);
        gameObjectRevive.SetActive(false);
        FaceDirectionNow(Direction.Right);
        isMoving = false;
        attacking = false;
        dead = false;
        canMove = true;
        canAttack = true;
        HP = maxHp;
        gameObject.SetActive(true);
    }

    /// <summary>
    /// Revival sequence, about 1.7 s plus one more second before the effects hide. The avatar
    /// becomes invulnerable, the revive effect plays, the ghost shrinks, the body pops back, the
    /// avatar re-registers on the grid, and then it blinks while control returns.
    /// </summary>
    public IEnumerator Revive()
    {
        invulnerable = true;
        yield return new WaitForSeconds(0.5f);
        for (int i = 0; i < sprites.Length; i++)
        {
            DOTween.Kill(FlashTweenId);
            sprites[i].material.SetFloat("_FlashAmount", 0);
        }
        MasterAudio.PlaySound3DAtVector3AndForget("player_revive", cachedTransform.position, 1);
        gameObjectRevive.SetActive(true);
        // The back sprite sorts with the row's base order. The front sprite takes the top slot of
        // the row band (layersDistance - 1), so the effect frames the avatar.
        spriteReviveBack.UpdateSpriteDepth(currentPosIndex[1]);
        spriteReviveFront.UpdateSpriteDepth(currentPosIndex[1], Extensions.layersDistance - 1);
        spriteReviveBack.GetComponent<Animator>().SetTrigger("Animate");
        spriteReviveFront.GetComponent<Animator>().SetTrigger("Animate");
        body.gameObject.SetActive(true);
        body.localPosition = Vector3.zero;
        // The ghost starts shrinking after 0.6 s, so it is gone by the time the body reappears 0.9
        // s in.
        ghost.DOScale(0, 0.15f).SetEase(Ease.InBack).SetDelay(0.6f);
        yield return new WaitForSeconds(0.9f);
        body.DOScale(1, 0.1f).SetEase(Ease.OutBack);
        // An enemy that entered this cell while the avatar was dead is killed first, so
        // PutObjectOnPosition does not register two occupants in one cell.
        if (LocationManager.Instance.GetAboveFloorId(currentPosIndex) == "E")
            LocationManager.Instance.GetAboveFloorTransform(currentPosIndex).GetComponent<Enemy>().Kill();
        LocationManager.Instance.PutObjectOnPosition(currentPosIndex, GridId, cachedTransform);
        HP = maxHp;
        yield return new WaitForSeconds(0.3f);
        // Ten cycles of 0.1 s off and 0.1 s on give two seconds of blinking. Blink clears
        // invulnerable when it ends, so revival protection lasts that long.
        StartCoroutine(Blink(10));
        isMoving = false;
        attacking = false;
        dead = false;
        canMove = true;
        canAttack = true;
        yield return new WaitForSeconds(1f);
        ghost.gameObject.SetActive(false);
        gameObjectRevive.SetActive(false);
        // Restarting is re-enabled only outside boss stages. Die cleared it.
        if (!LocationManager.Instance.currentStage.bossStage)
            LocationManager.Instance.canRestart = true;
    }

    /// <summary>
    /// Toggles every sprite off and on qty times, 0.2 s per cycle, then ends invulnerability.
    /// Sprites are hidden, not the GameObject, so tweens and colliders keep running.
    /// </summary>
    private IEnumerator Blink(int qty)
    {
        for (int i = 0; i < qty; i++)
        {
            for (int j = 0; j < sprites.Length; j++)
            {
                sprites[j].enabled = false;
            }
            yield return new WaitForSeconds(0.1f);
            for (int j = 0; j < sprites.Length; j++)
            {
                sprites[j].enabled = true;
            }
            yield return new WaitForSeconds(0.1f);
        }
        invulnerable = false;
    }

    /// <summary>
    /// Places the avatar on a cell without animating. Both move targets are synced to the new
    /// position, because TryMove offsets from lastMoveTarget. hasMovedSinceStart is cleared, so the
    /// next EndMove counts as the first move again.
    /// </summary>
    public virtual void SetPosition(Vector2 position, int[] posIndex)
    {
        cachedTransform.DOKill();
        cachedTransform.position = position;
        lastMoveTarget = position;
        nextMoveTarget = position;
        currentPosIndex = posIndex;
        gameObject.SetActive(true);
        UpdatePlayerDepth();

        hasMovedSinceStart = false;
    }

    private Vector2 PositionTransform
    {
        get
        {
            return cachedTransform.localPosition;
        }
        set
        {
            cachedTransform.localPosition = value;
        }
    }
    #endregion

    #region MOVEMENTS

    private void EnableAttack()
    {
        canAttack = true;
    }

    /// <summary>
    /// Opens a 0.15 s window in which the bump cases skip their animation. Held input therefore
    /// replays the bump at most once per window instead of every call.
    /// </summary>
    private void HitObject()
    {
        hittingObject = true;
        Invoke("EndHitObject", 0.15f);
    }

    private void EndHitObject()
    {
        hittingObject = false;
    }

    /// <summary>
    /// Resolves one step request in four passes: the mid-move turn logic, the above-floor occupant
    /// at the target, the floor tile at the target, and then collectibles and the current floor.
    /// Any pass may react and return early; otherwise the request ends in Move with the final cell
    /// and world target.
    /// </summary>
    public virtual void TryMove(Direction dir)
    {
        // Stored before the guards, so EndMove and the minecart code see the requested direction
        // even when this call is rejected.
        direction = dir;

        if (dead || !canMove || freezed)
            return;
        
        if (dir == Direction.None || attacking)
            return;

        // Works on a copy, because currentPosIndex must stay unchanged until Move commits the new
        // cell.
        int[] targetPosIndex = new int[] { currentPosIndex[0], currentPosIndex[1] };

        Vector2 targetDir = Vector2.zero;
        switch (direction)
        {
            case Direction.Down:
                targetDir = new Vector2(0, -1);
                targetPosIndex[1]++;
                break;
            case Direction.Up:
                targetDir = new Vector2(0,1);
                targetPosIndex[1]--;
                break;
            case Direction.Left:
                targetDir = new Vector2(-1, 0);
                targetPosIndex[0]--;
                break;
            case Direction.Right:
                targetDir = new Vector2(1, 0);
                targetPosIndex[0]++;
                break;
        }

        // The offset is taken from lastMoveTarget, not the transform. While a step is in flight,
        // this is its destination, so the new target is one tile beyond it.
        Vector2 moveTarget = lastMoveTarget + (Vector3)targetDir * GameManager.tileDistance;

        // Bumps toward the camera (Down) are 1.75 times longer, for example 0.4 × 1.75 = 0.7 units
        // instead of 0.4.
        float playerYAdditive = direction == Direction.Down ? 1.750f : 1f;

        bool enableAbove = false;

        directionChanged = false;

        // While a step is in flight, directionChanged marks whether this input replaces that step.
        // Input in the same direction leaves it false, and the guard before the second floor pass
        // then drops the input.
        if (isMoving)
        {
            if (lastMoveDirection.y != 0 && targetDir.x != 0)
            {
                // Example: moving Down from row 3 to row 4, currentPosIndex already holds row 4. A
                // Right input with more than 0.6 of a tile still to travel adds
                // lastMoveDirection.y (-1) to the row, giving row 3, and shifts the target up one
                // tile, so the turn starts from the row the avatar is leaving.
                if (Mathf.Abs(moveTarget.y - PositionTransform.y) > GameManager.tileDistance * (1 - percentMoveToSameFloor))
                {
                    targetPosIndex[1] += (int)lastMoveDirection.y;
                    if (LocationManager.Instance.CanMove(targetPosIndex)){
                        directionChanged = true;
                        moveTarget = lastMoveTarget + (Vector3)targetDir * GameManager.tileDistance;
                        moveTarget = new Vector2(moveTarget.x, moveTarget.y + (GameManager.tileDistance * -lastMoveDirection.y));
                    }
                }
                else
                {
                    // Late turns, past 0.4 of the step, keep the destination row. They are taken
                    // only after a CanMove check, or only turn the sprite when the flag is off.
                    if (newMoveModeTest){
                        if (LocationManager.Instance.CanMove(targetPosIndex))
                        {
                            directionChanged = true;
                            moveTarget = lastMoveTarget + (Vector3)targetDir * GameManager.tileDistance;
                        }
                    }
                    else
                        FaceDirectionNow(direction);
                }
            }
            else if (lastMoveDirection.x != 0 && targetDir.y != 0)
            {
                // Horizontal mirror of the case above. Columns grow in the same sense as world x,
                // so the column is corrected with -=, while the row case uses += because rows grow
                // opposite to world y.
                if (Mathf.Abs(moveTarget.x - PositionTransform.x) > GameManager.tileDistance * (1 - percentMoveToSameFloor))
                {
                    targetPosIndex[0] -= (int)lastMoveDirection.x;
                    if (LocationManager.Instance.CanMove(targetPosIndex))
                    {
                        directionChanged = true;
                        moveTarget = lastMoveTarget + (Vector3)targetDir * GameManager.tileDistance;
                        moveTarget = new Vector2(moveTarget.x + GameManager.tileDistance * -lastMoveDirection.x, moveTarget.y);
                    }
                }
                else
                {
                    if (newMoveModeTest)
                    {
                        if (LocationManager.Instance.CanMove(targetPosIndex))
                        {
                            directionChanged = true;
                            moveTarget = lastMoveTarget + (Vector3)targetDir * GameManager.tileDistance;
                        }
                    }
                    else
                        FaceDirectionNow(direction);
                }
            }
            else if (lastMoveDirection.x != 0 && targetDir.x != lastMoveDirection.x)
            {
                // A reversal on the same axis is always accepted without a CanMove check. The new
                // target is one tile back from the destination in flight, which is the tile being
                // left.
                directionChanged = true;
                moveTarget = lastMoveTarget + (Vector3)targetDir * GameManager.tileDistance;
            }
            else if (lastMoveDirection.y != 0 && targetDir.y != lastMoveDirection.y)
            {
                directionChanged = true;
                moveTarget = lastMoveTarget + (Vector3)targetDir * GameManager.tileDistance;
            }
        }
        else
        {
            // When idle, a blocked cell only turns the sprite. No bump is played here; the bump
            // cases below cover occupied cells that CanMove lets through.
            if (!LocationManager.Instance.CanMove(targetPosIndex))
            {
                FaceDirectionNow(direction);
                isMoving = false;
                return;
            }
        }

        moveDirection = targetDir;
        lastMoveDirection = moveDirection;

        // Standing on a PIH cell whose platform has a back blocks leaving in the direction
        // opposite to the item's facing. The avatar only turns in that case.
        switch (LocationManager.Instance.GetAboveFloorId(currentPosIndex))
        {
            case "PIH":
                var floorRotate = LocationManager.Instance.GetAboveFloorTileData(currentPosIndex).transform.GetComponent<PlatformItemHouse>();
                if (!floorRotate.haveBack)
                    break;
                else
                {
                    if (direction == Extensions.OpositeDirection(floorRotate.itemPrefab.FacingDirection()))
                    {
                        FaceDirectionNow(direction);
                        return;
                    }
                    else
                        break;
                }
        }

        // First pass: the occupant of the target cell above the floor. Cases that return keep the
        // avatar in place. Cases that break let the step continue into the later passes and Move.
        switch (LocationManager.Instance.GetAboveFloorId(targetPosIndex))
        {

            // The avatar never enters this cell. Without a turn it plays a bump: it lunges toward
            // the cell and springs back. If the avatar stands on a PIH platform, it springs back
            // to the platform's rotated offset instead of the origin.
            case "W":
                FaceDirectionNow(direction);
                if (directionChanged)
                {
                    // Steps the target one cell back toward the avatar, which is the cell just
                    // before the obstacle. Example: target (5,2) moving Right becomes (4,2), with
                    // centre (4.5, -1.5).
                    targetPosIndex = new int[] { targetPosIndex[0] - (int)targetDir.x, targetPosIndex[1] + (int)targetDir.y };
                    moveTarget = new Vector2(targetPosIndex[0] + 0.5f, (-targetPosIndex[1]) + 0.5f);
                }
                else if (!hittingObject)
                {
                    HitObject();
                    body.DOKill();
                    body.localPosition = Vector2.zero;
                    // The lunge is targetDir × 0.4 × playerYAdditive over 0.1 s with OutBack. The
                    // second tween returns the body after a 0.1 s delay, so the two tweens run
                    // back to back.
                    body.DOLocalMove(body.localPosition + (Vector3)targetDir * 0.4f * playerYAdditive, 0.1f).SetEase(Ease.OutBack);
                    if (LocationManager.Instance.GetAboveFloorId(currentPosIndex) == "PIH")
                        body.DOLocalMove(LocationManager.Instance.GetAboveFloorTransform(currentPosIndex).GetComponent<PlatformItemHouse>().GetPositionBasedOnRotation(), 0.1f).SetDelay(0.1f);
                    else
                        body.DOLocalMove(body.localPosition, 0.1f).SetDelay(0.1f);
                    PlayMoveAnimation();
                    MasterAudio.PlaySound3DAtVector3AndForget("player_hitWall", cachedTransform.position, 1f);
                    // Wall particles appear only in stages.
                    if (LocationManager.Instance.currentLocation.type == Location.Type.Stage)
                        LocationManager.Instance.PlayParticleWall(moveTarget, targetDir);
                }
                return;
            // Same as the case above, except that the return is always to the body origin and no
            // wall sound is played.
            case "WD":
                FaceDirectionNow(direction);
                if (directionChanged)
                {
                    targetPosIndex = new int[] { targetPosIndex[0] - (int)targetDir.x, targetPosIndex[1] + (int)targetDir.y };
                    moveTarget = new Vector2(targetPosIndex[0] + 0.5f, (-targetPosIndex[1]) + 0.5f);
                }
                else
                {
                    if (!hittingObject)
                    {
                        HitObject();
                        body.DOKill();
                        body.localPosition = Vector2.zero;
                        body.DOLocalMove(body.localPosition + (Vector3)targetDir * 0.4f * playerYAdditive, 0.1f).SetEase(Ease.OutBack);
                        body.DOLocalMove(body.localPosition, 0.1f).SetDelay(0.1f);
                        PlayMoveAnimation();
                        if (LocationManager.Instance.currentLocation.type == Location.Type.Stage)
                            LocationManager.Instance.PlayParticleWall(moveTarget, targetDir);
                    }
                }
                return;
            // The avatar can pass this cell only while riding a minecart. Otherwise it only
            // records and faces the requested direction.
            case "IW":
                if (!isInsideMinecart)
                {
                    moveDirection = targetDir;
                    lastMoveDirection = moveDirection;
                    FaceDirectionNow(direction);
                    return;
                }
                break;
            // An occupant with an Enemy component. A missing transform or a spawning enemy falls
            // through as if the cell were passable. A hidden enemy only gets a bump. Otherwise the
            // avatar attacks, if the cooldown allows it.
            case "E":
                Enemy currentEnemy = null;
                Transform floorTransform = LocationManager.Instance.GetAboveFloorTransform(targetPosIndex);
                if (floorTransform != null)
                    currentEnemy = floorTransform.GetComponent<Enemy>();
                else
                {
                    print("CURRENT ENEMY IS NULl!!!!!! CHECK");
                    break;
                }

                if (currentEnemy.isSpawning)
                    break;

                if (currentEnemy.isHidden)
                {
                    body.DOKill();
                    body.localPosition = Vector2.zero;
                    body.DOLocalMove(body.localPosition + (Vector3)targetDir * 0.4f * playerYAdditive, 0.1f).SetEase(Ease.OutBack);
                    body.DOLocalMove(body.localPosition, 0.1f).SetDelay(0.1f);
                    PlayMoveAnimation();
                    return;
                }

                // When the cooldown is running, the request is dropped. The return below keeps the
                // avatar from walking into the enemy's cell.
                if (canAttack)
                {
                    attackOrig = lastMoveTarget;
                    attackDir = targetDir;
                    enemyToAttack = currentEnemy.transform;
                    // Inside a minecart the attack runs even mid-move. Attack deals 99 damage
                    // there, and the break lets the ride continue into the cell.
                    if (isInsideMinecart)
                    {
                        print("WILL " + reachedMinecartEnd + "/" + isInsideMinecart);
                        Attack(attackOrig, attackDir, enemyToAttack);
                        break;
                    }
                    else
                    {
                        if (!isMoving)
                        {
                            Attack(attackOrig, attackDir, enemyToAttack);
                        }
                        else
                        {
                            // Mid-step, an attack is made only on a turn. The avatar is first
                            // committed to the cell before the enemy, then the attack origin is
                            // set one direction unit behind the new target.
                            if (directionChanged)
                            {
                                LocationManager.Instance.ChangeObjectPosition(currentPosIndex, new int[] { targetPosIndex[0] - (int)targetDir.x, targetPosIndex[1] + (int)targetDir.y }, GridId, enableAbove);

                                // Only the coordinate off the attack axis is taken from the
                                // rerouted target, so the row, or column, chosen by the turn logic
                                // is kept.
                                if (targetDir.x != 0)
                                    currentPosIndex[1] = targetPosIndex[1];
                                else if (targetDir.y != 0)
                                    currentPosIndex[0] = targetPosIndex[0];

                                nextMoveTarget = moveTarget;
                                lastMoveTarget = nextMoveTarget;
                                attackOrig = (Vector2)nextMoveTarget - targetDir;
                                attackDir = targetDir;
                                Attack(attackOrig, attackDir, enemyToAttack);
                            }
                        }
                    }
                }
                return;
            // Same flow as the enemy case, for an occupant with a Boss component, but with no
            // spawning check and no minecart branch.
            case "BO":
                Boss currentBoss = LocationManager.Instance.GetAboveFloorTileData(targetPosIndex).transform.GetComponent<Boss>();
                if (currentBoss.isHidden)
                {
                    body.DOKill();
                    body.localPosition = Vector2.zero;
                    body.DOLocalMove(body.localPosition + (Vector3)targetDir * 0.4f * playerYAdditive, 0.1f).SetEase(Ease.OutBack);
                    body.DOLocalMove(body.localPosition, 0.1f).SetDelay(0.1f);
                    PlayMoveAnimation();
                    return;
                }

                if (canAttack)
                {
                    attackOrig = lastMoveTarget;
                    attackDir = targetDir;
                    enemyToAttack = currentBoss.transform;

                    if (!isMoving)
                    {
                        Attack(attackOrig, attackDir, enemyToAttack);
                    }
                    else
                    {
                        if (directionChanged)
                        {
                            LocationManager.Instance.ChangeObjectPosition(currentPosIndex, new int[] { targetPosIndex[0] - (int)targetDir.x, targetPosIndex[1] + (int)targetDir.y }, GridId, enableAbove);

                            if (targetDir.x != 0)
                                currentPosIndex[1] = targetPosIndex[1];
                            else if (targetDir.y != 0)
                                currentPosIndex[0] = targetPosIndex[0];

                            nextMoveTarget = moveTarget;
                            lastMoveTarget = nextMoveTarget;
                            attackOrig = (Vector2)nextMoveTarget - targetDir;
                            attackDir = targetDir;
                            Attack(attackOrig, attackDir, enemyToAttack);
                        }
                    }
                }
                return;
            // Ignored mid-step unless turning. Only an Up input opens the chest with a small hop.
            // Other directions only turn the sprite, and the avatar never enters the cell unless
            // it is turning.
            case "TC":
                if (isMoving && !directionChanged)
                    return;
                FaceDirectionNow(direction);
                if (direction == Direction.Up)
                {
                    body.DOKill();
                    body.localPosition = Vector2.zero;
                    body.DOLocalMoveY(0.2f, 0.1f).SetEase(Ease.InOutQuad).SetLoops(2, LoopType.Yoyo);
                    LocationManager.Instance.GetAboveFloorTileData(targetPosIndex).transform.GetComponent<TreasureChest>().Open();
                }
                if (directionChanged)
                {
                    targetPosIndex = new int[] { targetPosIndex[0] - (int)targetDir.x, targetPosIndex[1] + (int)targetDir.y };
                    moveTarget = new Vector2(targetPosIndex[0] + 0.5f, (-targetPosIndex[1]) + 0.5f);
                }
                else
                    return;

                break;

            // Without a turn, the avatar hits the block in the step direction, unless the block is
            // still shaking from an earlier hit. This gives one hit per shake.
            case "AB":
                FaceDirectionNow(direction);
                if (directionChanged)
                {
                    targetPosIndex = new int[] { targetPosIndex[0] - (int)targetDir.x, targetPosIndex[1] + (int)targetDir.y };
                    moveTarget = new Vector2(targetPosIndex[0] + 0.5f, (-targetPosIndex[1]) + 0.5f);
                }
                else
                {
                    var currentBlock = LocationManager.Instance.GetAboveFloorTileData(targetPosIndex).transform.GetComponent<AnimatedBlock>();
                    if (currentBlock.shaking)
                        return;

                    body.DOKill();
                    body.localPosition = Vector2.zero;
                    body.DOLocalMove(body.localPosition + (Vector3)targetDir * 0.4f * playerYAdditive, 0.1f).SetEase(Ease.OutBack);
                    body.DOLocalMove(body.localPosition, 0.1f).SetDelay(0.1f);
                    PlayMoveAnimation();
                    currentBlock.Hit(targetDir, true);
                    return;
                }
                break;
            // Blocking occupant. It plays the bump with the wall sound unless the avatar stands on
            // a PIH platform.
            case "B":
                if (isMoving && !directionChanged)
                    return;
                FaceDirectionNow(direction);
                if (directionChanged)
                {
                    targetPosIndex = new int[] { targetPosIndex[0] - (int)targetDir.x, targetPosIndex[1] + (int)targetDir.y };
                    moveTarget = new Vector2(targetPosIndex[0] + 0.5f, (-targetPosIndex[1]) + 0.5f);
                }
                else
                {
                    if (!hittingObject)
                    {
                        HitObject();
                        body.DOKill();
                        body.localPosition = Vector2.zero;
                        body.DOLocalMove(body.localPosition + (Vector3)targetDir * 0.4f * playerYAdditive, 0.1f).SetEase(Ease.OutBack);
                        if (LocationManager.Instance.GetAboveFloorId(currentPosIndex) == "PIH")
                            body.DOLocalMove(LocationManager.Instance.GetAboveFloorTransform(currentPosIndex).GetComponent<PlatformItemHouse>().GetPositionBasedOnRotation(), 0.1f).SetDelay(0.1f);
                        else
                        {
                            body.DOLocalMove(body.localPosition, 0.1f).SetDelay(0.1f);
                            MasterAudio.PlaySound3DAtVector3AndForget("player_hitWall", cachedTransform.position, 1f);
                        }
                        PlayMoveAnimation();
                    }
                }
                return;
            // Hitting the prop calls its Hit method once per hittingObject window. The avatar
            // stays in place.
            case "IP":
                FaceDirectionNow(direction);
                if (directionChanged)
                {
                    targetPosIndex = new int[] { targetPosIndex[0] - (int)targetDir.x, targetPosIndex[1] + (int)targetDir.y };
                    moveTarget = new Vector2(targetPosIndex[0] + 0.5f, (-targetPosIndex[1]) + 0.5f);
                }
                else
                {
                    if (!hittingObject)
                    {
                        HitObject();
                        InteractableProp currentProp = LocationManager.Instance.GetAboveFloorTileData(targetPosIndex).transform.GetComponent<InteractableProp>();
                        body.DOKill();
                        body.localPosition = Vector2.zero;
                        body.DOLocalMove(body.localPosition + (Vector3)targetDir * 0.4f * playerYAdditive, 0.1f).SetEase(Ease.OutBack);
                        body.DOLocalMove(body.localPosition, 0.1f).SetDelay(0.1f);
                        PlayMoveAnimation();
                        currentProp.Hit();
                    }
                    return;
                }

                break;
            // Blocking occupant with a bump only. No sound or window is involved, so held input
            // replays the bump on every call.
            case "HIA":
                if (isMoving && !directionChanged)
                    return;
                FaceDirectionNow(direction);
                if (directionChanged)
                {
                    targetPosIndex = new int[] { targetPosIndex[0] - (int)targetDir.x, targetPosIndex[1] + (int)targetDir.y };
                    moveTarget = new Vector2(targetPosIndex[0] + 0.5f, (-targetPosIndex[1]) + 0.5f);
                }
                else
                {
                    body.DOKill();
                    body.localPosition = Vector2.zero;
                    body.DOLocalMove(body.localPosition + (Vector3)targetDir * 0.4f * playerYAdditive, 0.1f).SetEase(Ease.OutBack);
                    body.DOLocalMove(body.localPosition, 0.1f).SetDelay(0.1f);
                    PlayMoveAnimation();
                    return;
                }
                break;
            // Pushable stone. Inside a minecart, the ride is reversed and the stone shakes.
            // Outside, a successful push lets this step continue into the stone's old cell at the
            // slower pushing speed. A failed push plays a small 0.25 nudge, but only while the
            // stone is at rest.
            case "SP1":
                if (isMoving && !directionChanged)
                    return;
                FaceDirectionNow(direction);
                if (directionChanged)
                {
                    targetPosIndex = new int[] { targetPosIndex[0] - (int)targetDir.x, targetPosIndex[1] + (int)targetDir.y };
                    moveTarget = new Vector2(targetPosIndex[0] + 0.5f, (-targetPosIndex[1]) + 0.5f);
                }
                else
                {
                    var currentStone = LocationManager.Instance.GetAboveFloorTileData(targetPosIndex).transform.GetComponent<Stone>();

                    if (isInsideMinecart)
                    {
                        DOTween.Kill(MoveTweenId);
                        StartCoroutine(InvertMinecartDirection(targetPosIndex));
                        currentStone.Shake(targetDir);
                        return;
                    }

                    if (currentStone.TryMove(targetDir))
                    {
                        // canMove stays false for moveTime × 0.4 (0.08 s with the 0.2 default).
                        // EnableMoveAgain then restores it and the normal move time.
                        canMove = false;
                        currentMoveTime = moveTimePushingStone;
                        Invoke("EnableMoveAgain", moveTime * 0.4f);
                    }
                    else
                    {
                        if (!currentStone.isMoving)
                        {
                            PlayMoveAnimation();
                            body.DOKill();
                            body.localPosition = Vector2.zero;
                            body.DOLocalMove(body.localPosition + (Vector3)targetDir * 0.25f * playerYAdditive, 0.1f);
                            body.DOLocalMove(body.localPosition, 0.1f).SetDelay(0.1f);
                        }
                        return;
                    }
                }
                break;
            // Sliding stone. Outside a minecart it is sent sliding in the step direction while the
            // avatar nudges and stays in place. Inside a minecart it behaves like the pushable
            // stone.
            case "SP2":
                if (isMoving && !directionChanged)
                    return;
                FaceDirectionNow(direction);
                if (directionChanged)
                {
                    targetPosIndex = new int[] { targetPosIndex[0] - (int)targetDir.x, targetPosIndex[1] + (int)targetDir.y };
                    moveTarget = new Vector2(targetPosIndex[0] + 0.5f, (-targetPosIndex[1]) + 0.5f);
                }
                else
                {
                    var currentSlidingStone = LocationManager.Instance.GetAboveFloorTileData(targetPosIndex).transform.GetComponent<SlidingStonePuzzle>();
                    if (isInsideMinecart)
                    {
                        DOTween.Kill(MoveTweenId);
                        StartCoroutine(InvertMinecartDirection(targetPosIndex));
                        currentSlidingStone.Shake(targetDir);
                        return;
                    }
                    currentSlidingStone.StartMoveToDirection(targetDir);

                    PlayMoveAnimation();
                    body.DOKill();
                    body.localPosition = Vector2.zero;
                    body.DOLocalMove(body.localPosition + (Vector3)targetDir * 0.25f * playerYAdditive, 0.1f);
                    body.DOLocalMove(body.localPosition, 0.1f).SetDelay(0.1f);
                    return;
                }
                break;
            // Blocking occupant, handled like the id HIA case, with the bump only when not
            // turning.
            case "TO":
                if (isMoving && !directionChanged)
                    return;
                print("TOTEM");
                FaceDirectionNow(direction);
                if (directionChanged)
                {
                    targetPosIndex = new int[] { targetPosIndex[0] - (int)targetDir.x, targetPosIndex[1] + (int)targetDir.y };
                    moveTarget = new Vector2(targetPosIndex[0] + 0.5f, (-targetPosIndex[1]) + 0.5f);
                }
                else
                {
                    body.DOKill();
                    body.localPosition = Vector2.zero;
                    body.DOLocalMove(body.localPosition + (Vector3)targetDir * 0.4f * playerYAdditive, 0.1f).SetEase(Ease.OutBack);
                    body.DOLocalMove(body.localPosition, 0.1f).SetDelay(0.1f);
                    PlayMoveAnimation();
                    return;
                }

                break;
            // The interaction runs on every accepted input, with a small hop toward the cell,
            // before the turn check. Only a turn moves the avatar to the cell before it.
            case "CH":
                if (isMoving && !directionChanged)
                    return;
                print("CHECKPOINT");
                FaceDirectionNow(direction);
                body.DOKill();
                body.localPosition = Vector2.zero;
                body.DOLocalMove(body.localPosition + (Vector3)targetDir * 0.2f * playerYAdditive, 0.1f).SetEase(Ease.InOutQuad).SetLoops(2, LoopType.Yoyo);
                var currentFloor = LocationManager.Instance.GetAboveFloorTileData(targetPosIndex).transform.GetComponent<CheckpointFloor>();
                currentFloor.Interact();
            
                if (directionChanged)
                {
                    targetPosIndex = new int[] { targetPosIndex[0] - (int)targetDir.x, targetPosIndex[1] + (int)targetDir.y };
                    moveTarget = new Vector2(targetPosIndex[0] + 0.5f, (-targetPosIndex[1]) + 0.5f);
                }
                else
                    return;

                break;
            // Rejected while moving. Entering from the direction the platform's item faces, when
            // the platform has a back, bumps instead. Otherwise enableAbove is set, so Move passes
            // it as dontOverrideIndex, and the body slides to the platform's rotated offset over
            // 0.2 s.
            case "PIH":
                if (isMoving)
                    return;
                var platformItemRotate = LocationManager.Instance.GetAboveFloorTileData(targetPosIndex).transform.GetComponent<PlatformItemHouse>();
                FaceDirectionNow(direction);
                if (platformItemRotate.haveBack && direction == platformItemRotate.itemPrefab.FacingDirection())
                {
                    body.DOKill();
                    body.localPosition = Vector2.zero;
                    body.DOLocalMove(body.localPosition + (Vector3)targetDir * 0.4f * playerYAdditive, 0.1f).SetEase(Ease.OutBack);
                    if (LocationManager.Instance.GetAboveFloorId(currentPosIndex) == "PIH")
                        body.DOLocalMove(LocationManager.Instance.GetAboveFloorTransform(currentPosIndex).GetComponent<PlatformItemHouse>().GetPositionBasedOnRotation(), 0.1f).SetDelay(0.1f);
                    else
                        body.DOLocalMove(body.localPosition, 0.1f).SetDelay(0.1f);
                    PlayMoveAnimation();
                    return;
                }
                else
                    enableAbove = true;
                body.DOKill();
                body.DOLocalMove(platformItemRotate.GetPositionBasedOnRotation(), 0.2f).SetEase(Ease.OutQuad);
                break;
            // Blocking occupant. A bump toward it triggers Interact when the NPC allows it, except
            // when the input is Down.
            case "NPC":
                FaceDirectionNow(direction);
                if (directionChanged)
                {
                    targetPosIndex = new int[] { targetPosIndex[0] - (int)targetDir.x, targetPosIndex[1] + (int)targetDir.y };
                    moveTarget = new Vector2(targetPosIndex[0] + 0.5f, (-targetPosIndex[1]) + 0.5f);
                }
                else
                {
                    if (!hittingObject)
                    {
                        HitObject();
                        var currentNpc = LocationManager.Instance.GetAboveFloorTileData(targetPosIndex).transform.GetComponent<Npc>();
                        body.DOKill();
                        body.localPosition = Vector2.zero;
                        body.DOLocalMove(body.localPosition + (Vector3)targetDir * 0.4f * playerYAdditive, 0.1f).SetEase(Ease.OutBack);
                        body.DOLocalMove(body.localPosition, 0.1f).SetDelay(0.1f);
                        PlayMoveAnimation();
                        if (direction != Direction.Down)
                            if (currentNpc.canInteract)
                                currentNpc.Interact();
                    }
                    return;
                }
                break;
            // Cells held by either id, one of which is this class's default GridId, are blocking
            // occupants handled like the id B case.
            case "P": case "PF":
                if (isMoving && !directionChanged)
                    return;
                FaceDirectionNow(direction);
                if (directionChanged)
                {
                    targetPosIndex = new int[] { targetPosIndex[0] - (int)targetDir.x, targetPosIndex[1] + (int)targetDir.y };
                    moveTarget = new Vector2(targetPosIndex[0] + 0.5f, (-targetPosIndex[1]) + 0.5f);
                }
                else
                {
                    if (!hittingObject)
                    {
                        HitObject();
                        body.DOKill();
                        body.localPosition = Vector2.zero;
                        body.DOLocalMove(body.localPosition + (Vector3)targetDir * 0.4f * playerYAdditive, 0.1f).SetEase(Ease.OutBack);
                        if (LocationManager.Instance.GetAboveFloorId(currentPosIndex) == "PIH")
                            body.DOLocalMove(LocationManager.Instance.GetAboveFloorTransform(currentPosIndex).GetComponent<PlatformItemHouse>().GetPositionBasedOnRotation(), 0.1f).SetDelay(0.1f);
                        else
                        {
                            body.DOLocalMove(body.localPosition, 0.1f).SetDelay(0.1f);
                            MasterAudio.PlaySound3DAtVector3AndForget("player_hitWall", cachedTransform.position, 1f);
                        }
                        PlayMoveAnimation();
                    }
                    return;
                }
                break;
            // Only from rest. The entry coroutine starts and the step continues toward the
            // minecart's cell.
            case "MI":
                if (isMoving)
                    return;
                print("ASIDJSAIJDIJASID");
                var currentMinecart = LocationManager.Instance.GetAboveFloorTileData(targetPosIndex).transform.GetComponent<MinecartObject>();
                StartCoroutine(EnterMinecart(currentMinecart));
                break;
        }

        // Second pass: the floor layer at the target. A closed door bumps. An open door in a
        // checkpoint location starts the stage transition if Energy is above zero and locks
        // movement. Otherwise it bumps. In stages, the door leads to a checkpoint or treasure room
        // depending on the stage's transition setting.
        switch (LocationManager.Instance.GetFloorId(targetPosIndex))
        {
            case "DO":
                if (isMoving && !directionChanged)
                    return;
                FaceDirectionNow(direction);
                Door currentDoor = LocationManager.Instance.GetFloorTileData(targetPosIndex).transform.GetComponent<Door>();
                // Inside the hittingObject window, the door request is dropped entirely.
                if (!hittingObject)
                {
                    if (!currentDoor.open)
                    {
                        MasterAudio.PlaySound3DAtVector3AndForget("player_hitWall", cachedTransform.position, 1f);
                        HitObject();
                        body.DOKill();
                        body.localPosition = Vector2.zero;
                        body.DOLocalMove(body.localPosition + (Vector3)targetDir * 0.4f * playerYAdditive, 0.1f).SetEase(Ease.OutBack);
                        body.DOLocalMove(body.localPosition, 0.1f).SetDelay(0.1f);
                        PlayMoveAnimation();
                        return;
                    }
                    else
                    {
                        if (LocationManager.Instance.currentLocation.type == Location.Type.Checkpoint)
                        {
                            if (SaveManager.Instance.Energy > 0)
                            {
                                LocationManager.Instance.StartCoroutine(LocationManager.Instance.MoveToStage(currentDoor));
                                canMove = false;
                            }
                            else
                            {
                                body.DOKill();
                                body.localPosition = Vector2.zero;
                                body.DOLocalMove(body.localPosition + (Vector3)targetDir * 0.4f * playerYAdditive, 0.1f).SetEase(Ease.OutBack);
                                body.DOLocalMove(body.localPosition, 0.1f).SetDelay(0.1f);
                                PlayMoveAnimation();
                                return;
                            }
                        }
                        else if (LocationManager.Instance.currentStage.stageTransition == Stage.StageTransitionInfo.NextLocationIsCheckpoint)
                        {
                            MasterAudio.StopAllOfSound("misc_door_checkpoint_entrance_particle_loop");
                            LocationManager.Instance.StartCoroutine(LocationManager.Instance.MoveToCheckpoint(false, currentDoor));
                        }
                        else if (LocationManager.Instance.currentStage.stageTransition == Stage.StageTransitionInfo.NextLocationIsTreasureRoom)
                        {
                            MasterAudio.StopAllOfSound("misc_door_checkpoint_entrance_particle_loop");
                            LocationManager.Instance.StartCoroutine(LocationManager.Instance.MoveToTreasureRoom());
                        }
                    }
                }
                else
                    return;
                break;
            // Entering a cell with floor id BE is blocked only for Down inputs without a turn.
            // Other directions pass through.
            case "BE":
                if (isMoving && !directionChanged)
                    return;
                FaceDirectionNow(direction);
                if(directionChanged)
                {
                    targetPosIndex = new int[] { targetPosIndex[0] - (int)targetDir.x, targetPosIndex[1] + (int)targetDir.y };
                    moveTarget = new Vector2(targetPosIndex[0] + 0.5f, (-targetPosIndex[1]) + 0.5f);
                }
                else
                {
                if (direction == Direction.Down)
                {
                    MasterAudio.PlaySound3DAtVector3AndForget("player_hitWall", cachedTransform.position, 1f);
                    body.DOKill();
                    body.localPosition = Vector2.zero;
                    body.DOLocalMove(body.localPosition + (Vector3)targetDir * 0.4f * playerYAdditive, 0.1f).SetEase(Ease.OutBack);
                    body.DOLocalMove(body.localPosition, 0.1f).SetDelay(0.1f);
                    PlayMoveAnimation();
                    return;
                }
                }
                break;
            default:
                break;
        }

        // A turn replaces the step in flight. Pending repeats and the step tween are cancelled and
        // isMoving is cleared, so Move starts a fresh tween from wherever the transform is now.
        if (directionChanged)
        {
            CancelInvoke("MoveAgain");
            DOTween.Kill(MoveTweenId);
            isMoving = false;
            cachedTransform.SetScale(1);
        }

        // Any input reaching this point mid-step without a turn (same direction, or a rejected
        // perpendicular turn) is dropped.
        if (isMoving && !directionChanged)
            return;

        // Third pass, floor again, for cases checked only after a turn has cancelled the old step.
        // BEX blocks like a wall. A floor trap that is dealing damage hurts the avatar, but the
        // step still proceeds.
        switch (LocationManager.Instance.GetFloorId(targetPosIndex))
        {
            case "BEX":
                if (isMoving && !directionChanged)
                    return;
                FaceDirectionNow(direction);
                if (directionChanged)
                {
                    targetPosIndex = new int[] { targetPosIndex[0] - (int)targetDir.x, targetPosIndex[1] + (int)targetDir.y };
                    moveTarget = new Vector2(targetPosIndex[0] + 0.5f, (-targetPosIndex[1]) + 0.5f);
                }
                else if (!hittingObject)
                {
                    HitObject();
                    body.DOKill();
                    body.localPosition = Vector3.zero;
                    body.DOLocalMove(body.localPosition + (Vector3)targetDir * 0.4f * playerYAdditive, 0.1f).SetEase(Ease.OutBack);
                    if (LocationManager.Instance.GetAboveFloorId(currentPosIndex) == "PIH")
                        body.DOLocalMove(LocationManager.Instance.GetAboveFloorTransform(currentPosIndex).GetComponent<PlatformItemHouse>().GetPositionBasedOnRotation(), 0.1f).SetDelay(0.1f);
                    else
                    {
                        body.DOLocalMove(body.localPosition, 0.1f).SetDelay(0.1f);
                        MasterAudio.PlaySound3DAtVector3AndForget("player_hitWall", cachedTransform.position, 1f);
                    }
                    PlayMoveAnimation();
                }
                return;
            case "FT":
                FaceDirectionNow(direction);
                var floorTrap = LocationManager.Instance.GetFloorTileData(targetPosIndex).transform.GetComponent<FloorTrap>();
                if (floorTrap.dealingDamage)
                    ReceiveAttack(Vector2.zero, 1, "Spike Forest Boss");
                break;

        }

        // A destructible prop is hit from rest and the step then continues into its cell. The hop
        // animation is skipped while mounted.
        switch (LocationManager.Instance.GetAboveFloorId(targetPosIndex))
        {
            case "DP":
                if (isMoving)
                    return;
                var currentProp = LocationManager.Instance.GetAboveFloorTileData(targetPosIndex).transform.GetComponent<DestructibleProp>();
                if (!currentProp.destroyed)
                {
                    if (!mountEnabled)
                    {
                        body.DOKill();
                        body.localPosition = Vector2.zero;
                        body.DOLocalMove(body.localPosition + (Vector3)targetDir * 0.2f * playerYAdditive, 0.1f).SetEase(Ease.InOutQuad).SetLoops(2, LoopType.Yoyo);
                    }
                    currentProp.Hit();
                    LocationManager.Instance.CutEffect(moveTarget);
                }
                break;
        }

        // Any item on the target cell is collected before the avatar arrives.
        CheckForCollectible(targetPosIndex);

        // Standing on a cell with floor id BE, an Up input without a turn is refused. With a turn,
        // the target is pushed one row down (index + 1, world y - 1).
        switch (LocationManager.Instance.GetFloorId(currentPosIndex))
        {
            case "BE":
                switch (direction)
                {
                    case Direction.Up:
                        if (directionChanged)
                        {
                        targetPosIndex[1] = targetPosIndex[1] + 1;
                        moveTarget = new Vector2(moveTarget.x, moveTarget.y-1);
                        }
                        else
                            return;
                        break;
                }
                break;

        }

        // The MoveX call sets direction, moveDirection, facing and the step animation. TurnBack
        // cancels a pending hole check and fall tween when the new direction reverses the previous
        // one.
        switch (direction)
        {
            case Direction.Down:
                MoveDown(directionChanged);
                if (lastDirection == Direction.Up)
                    TurnBack();
                break;
            case Direction.Up:
                MoveUp(directionChanged);
                if (lastDirection == Direction.Down)
                    TurnBack();
                break;
            case Direction.Left:
                MoveLeft(directionChanged);
                if (lastDirection == Direction.Right)
                    TurnBack();
                break;
            case Direction.Right:
                MoveRight(directionChanged);
                if (lastDirection == Direction.Left)
                    TurnBack();
                break;
        }

        // Commits the step. enableAbove is true only for the PIH case.
        Move(currentPosIndex, targetPosIndex, moveTarget, enableAbove);

    }

    /// <summary>
    /// Commits a step. It updates globalDirection and the move targets, moves the grid registration
    /// from currentPosIndex to targetPosIndex, and tweens the transform for a duration proportional
    /// to the remaining distance. TryMove, Attack and Knockback all end here.
    /// </summary>
    protected virtual void Move(int[] currentPosIndex, int[] targetPosIndex, Vector2 targetPos, bool dontOverrideIndex = false)
    {
        // A body left offset by a platform or bump is pulled back to the origin when the
        // destination has no occupant.
        if (LocationManager.Instance.AboveFloorIsEmpty(targetPosIndex) && body.localPosition != Vector3.zero)
        {
            body.DOKill();
            body.DOLocalMove(Vector3.zero, 0.1f).SetEase(Ease.OutQuad);
            body.SetScale(1);
        }


        // Each step replaces only its own axis. moveDirection already holds the new step, so its
        // off-axis component is zero and the other axis is kept. Example: Right then Down gives
        // (1, gy), then (1, -1).
        switch (direction)
        {
            case Direction.Down:
                globalDirection = new Vector2(globalDirection.x - moveDirection.x, -1);
                break;
            case Direction.Up:
                globalDirection = new Vector2(globalDirection.x - moveDirection.x, 1);
                break;
            case Direction.Left:
                globalDirection = new Vector2(-1, globalDirection.y - moveDirection.y);
                break;
            case Direction.Right:
                globalDirection = new Vector2(1, globalDirection.y - moveDirection.y);
                break;
        }

        lastDirection = direction;

        if (!directionChanged)
        {
            nextMoveTargetBeforeChangeDirection = lastMoveTarget;
        }
        else
            lastMoveDirection = moveDirection;

        nextMoveTarget = targetPos;
        lastMoveTarget = nextMoveTarget;
        // dontOverrideIndex is forwarded to the grid. A fresh array is stored so the avatar never
        // shares the caller's index array.
        LocationManager.Instance.ChangeObjectPosition(currentPosIndex, targetPosIndex, GridId, dontOverrideIndex);
        this.currentPosIndex = new int[] { targetPosIndex[0], targetPosIndex[1] };
        isMoving = true;
        CancelInvoke("DisablePlayerTarget");
        CancelInvoke("EndMove");
        DOTween.Kill(MoveTweenId);
        // Duration = seconds per unit × distance still to cover, capped at 1.5 s. Examples: 0.2 s
        // over 1 unit gives 0.2 s; after a turn with half a unit left, 0.1 s.
        recalculatedMoveTime = Mathf.Clamp((currentMoveTime * Vector2.Distance(targetPos, cachedTransform.localPosition)), 0f, 1.5f);
        // While pushing a stone, EndMove is scheduled by timer instead of OnComplete, once at
        // moveTime and again at moveTimePushingStone + 0.03.
        if (currentMoveTime == moveTimePushingStone)
        {
            cachedTransform.DOLocalMove(targetPos, recalculatedMoveTime).SetEase(currentMovementCurve).SetId(MoveTweenId);
            Invoke("EndMove", moveTime);
            Invoke("EndMove", moveTimePushingStone + 0.03f);
        }
        else
            cachedTransform.DOLocalMove(targetPos, recalculatedMoveTime).SetEase(currentMovementCurve).SetId(MoveTweenId).OnComplete(EndMove);
        Invoke("DisablePlayerTarget", 0.2f);
        // Moving Up, the sorting order for the new row is applied halfway through the tween. Other
        // directions apply it at once.
        if (direction == Direction.Up)
            Invoke("UpdatePlayerDepth", recalculatedMoveTime / 2);
        else
            UpdatePlayerDepth();
    }

    /// <summary>
    /// Teleport-out effect. The sprites squash, then stretch to zero width and 8 high. They flash
    /// fully white over 0.3 s, and the shadow fades. When mounted, the mount's middle sprite
    /// flashes too and its other two sprites are hidden.
    /// </summary>
    public void PlayTeleportAnimation()
    {
        MasterAudio.PlaySound3DAtVector3AndForget("misc_portal_enter", cachedTransform.position, 1f);
        scaleBeforeTeleport = spritesParent.localScale;
        // The horizontal sign of the current scale is kept, so facing survives the squash.
        spritesParent.DOScale(new Vector3(spritesParent.localScale.x * 1.1f, 0.7f), 0.15f).SetEase(Ease.InBack).SetDelay(0.1f);
        spritesParent.DOScale(new Vector3(0, 8), 0.4f).SetEase(Ease.InOutQuad).SetDelay(0.25f);
        spriteShadow.DOFade(0, 0.2f);
        foreach (var sprite in sprites)
        {
            // _FlashAmount is a material float tweened through a getter and setter, because
            // DOTween has no built-in shortcut for custom shader properties.
            DOTween.To(() => {
                return sprite.material.GetFloat("_FlashAmount");
            }, x => sprite.material.SetFloat("_FlashAmount", x), 1, 0.3f).SetDelay(0.1f);
        }
        if (mountEnabled)
        {
            DOTween.To(() => {
                return spritesMount[1].material.GetFloat("_FlashAmount");
            }, x => spritesMount[1].material.SetFloat("_FlashAmount", x), 1, 0.3f).SetDelay(0.1f);
            spritesMount[0].enabled = false;
            spritesMount[2].enabled = false;
            spriteShadowMount.GetComponent<SpriteRenderer>().DOFade(0, 0.2f);
        }
    }

    /// <summary>
    /// Reverses PlayTeleportAnimation. It restores the saved facing sign at full height, fades the
    /// shadows back in and clears the flash. globalDirection is also reset to zero.
    /// </summary>
    public void ArrivePortalAnimation()
    {
        MasterAudio.PlaySound3DAtVector3AndForget("misc_portal_arrive", cachedTransform.position, 1f);
        spritesParent.DOScale(new Vector2(scaleBeforeTeleport.x, 1), 0.45f).SetEase(Ease.InOutBounce);
        spriteShadow.DOFade(1, 0.2f).SetDelay(0.3f);
        globalDirection = Vector2.zero;
        foreach (var sprite in sprites)
        {
            DOTween.To(() => {
                return sprite.material.GetFloat("_FlashAmount");
            }, x => sprite.material.SetFloat("_FlashAmount", x), 0, 0.35f).SetDelay(0.25f);
        }
        if (mountEnabled)
        {
            spritesMount[0].enabled = true;
            spritesMount[2].enabled = true;
            DOTween.To(() => {
                return spritesMount[1].material.GetFloat("_FlashAmount");
            }, x => spritesMount[1].material.SetFloat("_FlashAmount", x), 0, 0.35f).SetDelay(0.25f);
            // The mount shadow fades back to 0.32 alpha rather than fully opaque.
            spriteShadowMount.GetComponent<SpriteRenderer>().DOFade(0.32f, 0.2f).SetDelay(0.3f);
        }
    }

    private void DisablePlayerTarget()
    {

    }

    /// <summary>
    /// Collects an item drop if the collectible layer holds one at the given cell, and turns the
    /// avatar toward the step direction.
    /// </summary>
    private void CheckForCollectible(int[] targetPosIndex)
    {
        switch (LocationManager.Instance.GetCollectibleTileData(targetPosIndex).id)
        {
            case "IT":
                FaceDirectionNow(direction);
                LocationManager.Instance.GetCollectibleTileData(targetPosIndex).transform.GetComponent<ItemDrop>().Collect();
                break;
        }

    }

    //________________________________________________________

    //______________________________________________________
    #region ATTACKS

    public int[] GetAttackIndexPosition()
    {
        // Attack direction y is negated because rows grow downward. Example: an attack Up (0,1)
        // from (3,4) targets (3,3).
        return new int[] { currentPosIndex[0] + (int)attackDir.x, currentPosIndex[1] - (int)attackDir.y };
    }

    /// <summary>
    /// Runs one attack and decides what follows. A killed non-boss enemy makes the avatar step into
    /// its cell. A surviving target makes the avatar snap back to attackOrigin. EndAttack is
    /// scheduled shortly before that motion ends.
    /// </summary>
    private void Attack(Vector3 attackOrigin, Vector2 attackDirection, Transform enemy)
    {
        // In a minecart the enemy is hit for 99 and nothing else happens: no cooldown, animation
        // or flags.
        if (isInsideMinecart)
        {
            if (enemy != null)
                enemy.GetComponent<Enemy>().ReceiveAttack(attackDirection, 99, false);
            return;
        }

        // With no enemy, the avatar simply steps one cell in the attack direction.
        if (enemy == null)
        {
            Vector2 moveTarget = attackOrigin + (Vector3)attackDirection * GameManager.tileDistance;
            int[] targetPosIndex = new int[] { currentPosIndex[0] + (int)attackDirection.x, currentPosIndex[1] - (int)attackDirection.y };
            Move(currentPosIndex, targetPosIndex, moveTarget);
            CheckForCollectible(currentPosIndex);
            print("ENEMY NULL MOVE");
            return;
        }
        if (!canAttack || attacking)
            return;
        float extraMoveTime = currentMoveTime;
        // The cooldown is started before the effects run. EnableAttack restores canAttack after
        // attackCooldown seconds.
        Invoke("EnableAttack", attackCooldown);
        FaceDirectionNow(direction);
        attacking = true;
        canAttack = false;
        body.DOKill();
        body.SetScale(1);
        DOTween.Kill(MoveTweenId);
        body.localPosition = Vector2.zero;
        body.DOScale(new Vector2(1.1f, 0.925f), currentMoveTime / 2).SetLoops(2, LoopType.Yoyo).SetEase(Ease.OutBack);
        // Lunges 0.4 units toward the target, or 1.0 when attacking downward, over half the move
        // time. It returns over the second half.
        body.DOLocalMove(body.localPosition + (Vector3)attackDirection * 0.4f * (attackDirection.y == -1 ? 2.5f : 1), currentMoveTime / 2).SetEase(Ease.OutBack);
        body.DOLocalMove(body.localPosition, currentMoveTime / 2).SetDelay(currentMoveTime / 2);
        PlayMoveAnimation();
        Enemy currentEnemy = enemy.GetComponent<Enemy>();
        // The effect and scratch sound play only when the target reports that the hit landed.
        if (HitEnemy(currentEnemy, attackDirection))
        {
            LocationManager.Instance.AttackEffect(attackOrigin + (Vector3)attackDirection * GameManager.tileDistance);
            MasterAudio.PlaySound3DAtVector3AndForget("player_attack_scratch", cachedTransform.position, 1f);
        }
        UpdatePlayerDepth();
        // Bosses never cause the follow-up step, even when dead. The step reuses Move, so
        // extraMoveTime becomes the duration computed there.
        if (currentEnemy.dead && !currentEnemy.isBoss)
        {
            Vector2 moveTarget = attackOrigin + (Vector3)attackDirection * GameManager.tileDistance;
            int[] targetPosIndex = new int[] { currentPosIndex[0] + (int)attackDirection.x, currentPosIndex[1] - (int)attackDirection.y };
            Move(currentPosIndex, targetPosIndex, moveTarget);
            extraMoveTime = recalculatedMoveTime;
            CheckForCollectible(currentPosIndex);

            // In a completed time-attack stage with id 2, the final kill drops the time scale to
            // 0.1 for about 2.2 s. The tweens use SetUpdate(true) so they run on unscaled time
            // while the game is slowed.
            if (LocationManager.Instance.currentLocation.type == Location.Type.TimeAttackStage && TimeAttackManager.Instance.currentStageId == 2 && LocationManager.Instance.currentStage.completed)
            {
                DOTween.To(() => Time.timeScale, x => Time.timeScale = x, 0.1f, 0.05f).SetUpdate(true);
                DOTween.To(() => Time.timeScale, x => Time.timeScale = x, 1, 0.3f).SetDelay(2.2f).SetUpdate(true);
            }
        }
        else
        {
            // The step direction and both move targets are reset to the attack origin, so the next
            // TryMove offsets from the cell the avatar is still on.
            lastMoveDirection = moveDirection;
            nextMoveTarget = attackOrigin;
            lastMoveTarget = attackOrigin;
            cachedTransform.DOLocalMove(nextMoveTarget, 0.15f).OnComplete(EndMove).SetId(MoveTweenId);
            extraMoveTime = 0.15f;
        }
        // Fires 0.02 s before the follow-up motion finishes, which releases attacking and isMoving
        // just before EndMove.
        Invoke("EndAttack", extraMoveTime - 0.02f);

    }

    /// <summary>
    /// Virtual so a derived avatar can change the damage. Here it deals 1 and returns the enemy's
    /// result.
    /// </summary>
    protected virtual bool HitEnemy(Enemy enemy, Vector2 attackDirection)
    {
        return enemy.ReceiveAttack(attackDirection, 1);
    }

    /// <summary>
    /// Releases both flags set by Attack, so TryMove accepts input again.
    /// </summary>
    private void EndAttack()
    {
        attacking = false;
        isMoving = false;
    }

    /// <summary>
    /// Applies one hit unless the avatar is protected. It locks control for damageCooldownTime,
    /// lowers HP unless invencible is set, and knocks the avatar back one cell if that cell is
    /// free. Returns true only when knockback moved the avatar. A hit that empties HP starts Die
    /// with attackOrigin as the cause.
    /// </summary>
    public virtual bool ReceiveAttack(Vector2 dir, float intensity = 1, string attackOrigin = "")
    {
        bool knockbackApplied = false;
        if (canReceiveAttack && !invulnerable)
        {
            // Pending repeats and cooldown restores are cancelled, so they cannot re-enable
            // control during the hit lock.
            CancelInvoke("MoveAgain");
            CancelInvoke("EnableAttack");
            LocationManager.Instance.hpLost++;
            canMove = false;
            canAttack = false;
            canReceiveAttack = false;
            // isMoving is forced on, so TryMove and Move treat the avatar as busy until
            // EndReceiveAttack clears it.
            isMoving = true;
            MasterAudio.PlaySound3DAtVector3AndForget("player_damage", cachedTransform.position, 1f);
            Invoke("EndReceiveAttack", damageCooldownTime);
            if (!invencible)
                HP--;
            foreach (var sprite in sprites)
            {
                // Two yoyo loops of 0.125 s flash the sprites white and back. FlashTweenId lets
                // Reset and Revive cut the flash short.
                DOTween.To(() => {
                    return sprite.material.GetFloat("_FlashAmount");
                }, x => sprite.material.SetFloat("_FlashAmount", x), 1, 0.125f).SetLoops(2, LoopType.Yoyo).SetId(FlashTweenId);
            }
            body.DOKill();
            body.SetScale(1);
            body.DOScale(new Vector2(0.8f, 1.1f), 0.1f).SetEase(Ease.OutBack);
            body.DOScale(Vector2.one, 0.1f).SetEase(Ease.OutBack).SetDelay(0.1f);

            if (dir != Vector2.zero)
            {
                int[] knockbackTargetPosIndex = new int[] { currentPosIndex[0] + (int)dir.x, currentPosIndex[1] - (int)dir.y };

                // Knockback needs a cell with no occupant, or one holding a destructible prop, and
                // a floor that is not a door. Otherwise the body only jolts 0.35 units and
                // returns.
                knockbackApplied = (LocationManager.Instance.AboveFloorIsEmpty(knockbackTargetPosIndex) || LocationManager.Instance.GetAboveFloorId(knockbackTargetPosIndex) == "DP") && LocationManager.Instance.GetFloorId(knockbackTargetPosIndex) != "DO";

                if (knockbackApplied)
                {
                    StartCoroutine(Knockback(dir, intensity, knockbackTargetPosIndex));
                    // The grid registration is moved right away, so the destination counts as
                    // occupied during the frame the coroutine waits.
                    LocationManager.Instance.ChangeObjectPosition(currentPosIndex, knockbackTargetPosIndex, GridId);
                }
                else
                {
                    body.localPosition = Vector2.zero;
                    body.DOLocalMove(body.localPosition + (Vector3)dir * 0.35f, 0.15f).SetLoops(2, LoopType.Yoyo);
                }
            }
            if (HP <= 0)
            {
                causeOfDeath = attackOrigin;
                StartCoroutine(Die());
            }
        }
        return knockbackApplied;
    }

    /// <summary>
    /// Forces knockback to a given cell without damage and locks control for damageCooldownTime.
    /// EndKnockback then restores control.
    /// </summary>
    public void KnockbackAndStun(Vector2 knockbackDir, float intensity, int[] targetPosIndex)
    {
        canMove = false;
        canAttack = false;
        canReceiveAttack = false;
        isMoving = true;
        StartCoroutine(Knockback(knockbackDir, intensity, targetPosIndex));
        Invoke("EndKnockback", damageCooldownTime);
    }

    /// <summary>
    /// Clears the destination before moving. A destructible prop there is hit and an item there is
    /// collected. After one frame, the avatar moves one tile from nextMoveTarget along the
    /// knockback axis. Only the x component is used when it is non-zero.
    /// </summary>
    public IEnumerator Knockback(Vector2 knockbackDir, float intensity, int[] targetPosIndex)
    {
        switch (LocationManager.Instance.GetAboveFloorId(targetPosIndex))
        {
            case "DP":
                LocationManager.Instance.GetAboveFloorTileData(targetPosIndex).transform.GetComponent<DestructibleProp>().Hit();
                break;
        }
        switch (LocationManager.Instance.GetCollectibleTileId(targetPosIndex))
        {
            case "IT":
                LocationManager.Instance.GetCollectibleTileData(targetPosIndex).transform.GetComponent<ItemDrop>().Collect();
                break;
        }
        yield return new WaitForEndOfFrame();
        Vector3 knockbackTarget = PositionTransform;
        if (knockbackDir.x != 0)
        {
            knockbackTarget = new Vector3(nextMoveTarget.x + (GameManager.tileDistance * knockbackDir.x), nextMoveTarget.y, 0);
        }
        else
        {
            knockbackTarget = new Vector3(nextMoveTarget.x, nextMoveTarget.y + ( GameManager.tileDistance * knockbackDir.y), 0);
        }
        Move(currentPosIndex, targetPosIndex, knockbackTarget);
    }



    /// <summary>
    /// Ends the hit lock. It restores every control flag and calls MoveAgain directly, so a held
    /// input can resume at once.
    /// </summary>
    private void EndReceiveAttack()
    {
        ResetMoveDirection();
        canMove = true;
        canAttack = true;
        attacking = false;
        isMoving = false;
        canReceiveAttack = true;
        CancelInvoke("MoveAgain");
        MoveAgain();
    }

    /// <summary>
    /// Same restore as EndReceiveAttack, for KnockbackAndStun.
    /// </summary>
    public void EndKnockback()
    {
        canMove = true;
        canAttack = true;
        attacking = false;
        isMoving = false;
        canReceiveAttack = true;
        CancelInvoke("MoveAgain");
        MoveAgain();
    }

    private void ResetMoveDirection()
    {
    }
    #endregion

    /// <summary>
    /// Delays MoveAgain until the end of the current frame.
    /// </summary>
    private IEnumerator TryMoveAgain()
    {
        yield return new WaitForEndOfFrame();
        MoveAgain();
    }
    /// <summary>
    /// Runs once per life; the dead flag guards re-entry. It blocks restarting, shrinks the body
    /// over 0.25 s and deactivates it, frees the grid cell, and grows the ghost in its place with
    /// the current facing.
    /// </summary>
    protected virtual IEnumerator Die()
    {
        if (!dead)
        {
            LocationManager.Instance.canRestart = false;
            dead = true;
            yield return new WaitForEndOfFrame();
            body.DOScale(0, 0.25f).SetEase(Ease.InBack);
            Invoke("AnimationDieEnd", 0.25f);
            LocationManager.Instance.RemoveObjectFromPosition(currentPosIndex);
            // The ghost sorts 10 steps into the row's band.
            ghostSpriteRenderer.UpdateSpriteDepth(currentPosIndex[1], 10);
            ghost.SetScale(0);
            ghost.gameObject.SetActive(true);
            // The ghost takes the opposite x sign of spritesParent.
            ghost.DOScale(new Vector2(-spritesParent.localScale.x, 1), 0.35f);
        }
    }

    private void AnimationDieEnd()
    {
        body.gameObject.SetActive(false);
    }

    #region DIRECTIONS AND MOVEMENTS

    /// <summary>
    /// Only Left and Right change the sprite; Up and Down keep the current horizontal facing. Right
    /// flips the parent's x scale to -1, and Left restores 1.
    /// </summary>
    public void FaceDirectionNow(Direction dir)
    {
        switch (dir)
        {
            case Direction.Up:
                break;
            case Direction.Right:
                spritesParent.localScale = new Vector2(-1, 1);
                break;
            case Direction.Down:
                break;
            case Direction.Left:
                spritesParent.localScale = Vector2.one;
                break;
        }
    }

    /// <summary>
    /// Cancels a pending hole check and any tween with id Fall, when the avatar reverses.
    /// </summary>
    private void TurnBack()
    {
        CancelInvoke("CheckHole");
        DOTween.Kill("Fall");
    }

    /// <summary>
    /// Sorting is derived from the row, so lower rows draw over higher ones. The shadow sits at
    /// offset 4 and each body sprite at i + 5 within the row's band. The mount and minecart, when
    /// present, re-sort themselves on the same row.
    /// </summary>
    private void UpdatePlayerDepth()
    {
        spriteShadow.UpdateSpriteDepth(currentPosIndex[1], 4);
        for (int i = 0; i < sprites.Length; i++)
        {
            sprites[i].UpdateSpriteDepth(currentPosIndex[1], i + 5);
        }

        if (mountEnabled)
            currentMount.UpdateSpriteDepth(currentPosIndex[1]);

        if (isInsideMinecart)
            currentMinecartObject.UpdateDepth(currentPosIndex[1]);
    }

    /// <summary>
    /// Sets raw sorting orders from a given base instead of the row helper. Player sprites get base
    /// + i + 5, and mount sprites get base + i + 1 so they stay underneath. Example: base 100 gives
    /// the body 105 and up, and a three-sprite mount 101 to 103.
    /// </summary>
    public void UpdatePlayerDepthByValue(int posIndex)
    {
        for (int i = 0; i < sprites.Length; i++)
        {
            sprites[i].sortingOrder = posIndex + i + 5;
        }
        if (mountEnabled)
        {
            for (int i = 0; i < spritesMount.Length; i++)
            {
                spritesMount[i].sortingOrder = posIndex + i + 1;
            }
        }
    }

    /// <summary>
    /// Finishes a step. In a minecart it either stops, when the end flag is set, or immediately
    /// requests the next step in the same direction. On foot it clears isMoving, logs the first
    /// move in a workshop stage, chains another step while a touch is held and restores animator
    /// speed.
    /// </summary>
    private void EndMove()
    {
        if (isInsideMinecart)
        {
            // The flag is consumed, so only the step that reaches the end stops the ride.
            if (reachedMinecartEnd)
            {
                reachedMinecartEnd = false;
                return;
            }
            else
            {
                isMoving = false;
                TryMove(direction);
            }
        }
        else
        {
            isMoving = false;
            if (!hasMovedSinceStart)
            {

                if (LocationManager.Instance.currentLocation.type == Location.Type.WorkshopStage)
                {
                    SaveManager.Instance.LogPlayedStage(WorkshopManager.Instance.loadedStageData);
                }
                hasMovedSinceStart = true;
            }

            CancelInvoke("MoveAgain");
            // Repeats only while a touch is still held. Otherwise the held direction and the
            // sequence count are cleared.
            if (!InputManager.Instance.releasedTouch && !dead && Input.touchCount > 0)
            {
                if (currentDelayNextMove > 0)
                    Invoke("MoveAgain", currentDelayNextMove);
                else
                    MoveAgain();
            }
            else
            {
                direction = Direction.None;
                qtyMovesInSequence = 0;
            }
            // Turns play the step animation at 1.3× speed, so speed is reset to normal on every
            // active animator once the step ends.
            if (animators[0].speed != 1)
            {
                for (int i = 0; i < animators.Length; i++)
                {
                    if (!animators[i].gameObject.activeSelf)
                        continue;
                    animators[i].speed = 1;
                }
            }
        }
    }

    /// <summary>
    /// Timer end of the stone-push lock. It re-enables movement and drops back to the normal or
    /// mounted move time.
    /// </summary>
    private void EnableMoveAgain()
    {
        canMove = true;
        ResetMoveTime();
    }

    public void ResetMoveTime()
    {
        // Mounted movement uses moveTimeMount. Otherwise moveTime is used, which also undoes the
        // pushing-stone speed.
        currentMoveTime = mountEnabled ? moveTimeMount : moveTime;
    }
    public virtual void MoveAgain()
    {
    }

    /// <summary>
    /// Triggers the step animation on every active animator at the given speed, squashes the shadow
    /// to 0.6 and back, and plays the jump sound at once with the landing step delayed by half the
    /// move time. Nothing plays while in a minecart.
    /// </summary>
    private void PlayMoveAnimation(float speed = 1f)
    {
        if (isInsideMinecart)
            return;
        for (int i = 0; i < animators.Length; i++)
        {
            if (!animators[i].gameObject.activeSelf)
                continue;
            animators[i].speed = speed;
            animators[i].SetTrigger("Move");
        }
        transformShadow.DOKill();
        transformShadow.SetScale(1);
        transformShadow.DOScale(0.6f, 0.12f).SetEase(currentMovementCurve).SetLoops(2, LoopType.Yoyo);
        if (playNextMoveSound)
        {
            MasterAudio.PlaySound3DAtVector3AndForget("player_step_jump", cachedTransform.position, 1.0f);
            MasterAudio.PlaySound3DAtVector3AndForget("player_step", cachedTransform.position, 1.0f, null, currentMoveTime / 2);
        }
        else
            playNextMoveSound = true;
    }

    private void MoveUp(bool directionChanged)
    {
        direction = Direction.Up;
        moveDirection = new Vector2(0,1);
        // While mounted, no step animation is played here. Turns play it at 1.3× speed.
        if (!mountEnabled)
            PlayMoveAnimation(directionChanged ? 1.3f : 1f);
    }
    public void MoveRight(bool directionChanged)
    {
        direction = Direction.Right;
        // Unlike FaceDirectionNow, the MoveX methods also set direction and moveDirection, which
        // Move reads right after.
        spritesParent.localScale = new Vector2(-1, 1);
        moveDirection = new Vector2(1,0);
        if (!mountEnabled)
            PlayMoveAnimation(directionChanged ? 1.3f : 1f);
    }

    private void MoveDown(bool directionChanged)
    {
        direction = Direction.Down;
        moveDirection = new Vector2(0, -1);
        if (!mountEnabled)
            PlayMoveAnimation(directionChanged ? 1.3f : 1f);
    }

    public void MoveLeft(bool directionChanged)
    {
        direction = Direction.Left;
        spritesParent.localScale = Vector2.one;
        moveDirection = new Vector2(-1, 0);
        if (!mountEnabled)
            PlayMoveAnimation(directionChanged ? 1.3f : 1f);
    }

    #endregion

    #region SPECIALS

    /// <summary>
    /// Sets canMove directly, outside the timed locks; a later lock or unlock can overwrite it.
    /// </summary>
    public void SetEnableMove(bool enable)
    {
        canMove = enable;
    }

    public void RecoverHP()
    {
        HP = maxHp;
    }

    /// <summary>
    /// Puts the avatar to sleep for time seconds, unless it is already frozen or invulnerable. It
    /// tints the sprites, slows the animators to 0.7, sends the head slot (index 4) the Sleep
    /// trigger and restarts Idle on the rest. TryMove refuses input until Unfreeze runs.
    /// </summary>
    public void Freeze(float time)
    {
        if (!freezed && !invulnerable)
        {
            particleSleeping.Play();
            body.DOScale(1.2f, 0.1f).SetEase(Ease.OutBack).SetDelay(0.15f);
            body.DOScale(1f, 0.1f).SetEase(Ease.InOutQuad).SetDelay(0.25f);
            for (int i = 0; i < sprites.Length; i++)
            {
                sprites[i].DOColor(new Color(0.9f, 0.87f, 1), 0.1f).SetDelay(0.15f);
            }
            for (int i = 0; i < animators.Length; i++)
            {
                if (!animators[i].gameObject.activeSelf)
                    continue;
                animators[i].speed = 0.7f;
                if (i == 4)
                    animators[i].SetTrigger("Sleep");
                else
                {
                    // Idle is restarted from frame 0 in both branches. If it is already playing,
                    // it is replayed by layer state rather than by name.
                    if (animators[i].GetCurrentAnimatorStateInfo(0).IsName("Idle"))
                        animators[i].Play(0, -1, 0f);
                    else
                        animators[i].Play("Idle", -1, 0f);
                }

            }
            freezed = true;
            Invoke("Unfreeze", time);
        }
    }

    /// <summary>
    /// Reverses Freeze. It stops and clears the particles, restores colour and speed, wakes the
    /// head slot and calls MoveAgain, so held input resumes.
    /// </summary>
    private void Unfreeze()
    {
        particleSleeping.Stop();
        particleSleeping.Clear();
        freezed = false;
        for (int i = 0; i < sprites.Length; i++)
        {
            sprites[i].DOColor(Color.white, 0.1f);
        }
        for (int i = 0; i < animators.Length; i++)
        {
            if (!animators[i].gameObject.activeSelf)
                continue;
            animators[i].speed = 1;
            if (i == 4)
                animators[i].SetTrigger("Awake");
            else
                animators[i].Play(0, -1, 0f);
        }
        ResetMoveDirection();
        MoveAgain();
    }
    #endregion

    public void ToggleInvencible()
    {
        invencible = !invencible;
    }

    public virtual IEnumerator EnterMinecart(MinecartObject minecart)
    {
        yield break;
    }

    /// <summary>
    /// Turns a moving minecart. A rail id chosen from the direction before the turn is written at
    /// the target cell, and the cart tilts briefly. After one move time, the minecart's direction
    /// changes and stepping continues.
    /// </summary>
    public IEnumerator ChangeMinecartDirection(Direction targetDirection, int[] targetPosIndex)
    {
        print("CHANGE DIR: " + targetDirection.ToString());

        string invertedRailDirectionId = string.Empty;

        switch (direction)
        {
            case Direction.Left:
                invertedRailDirectionId = "RR";
                break;
            case Direction.Up:
                invertedRailDirectionId = "RD";
                break;
            case Direction.Right:
                invertedRailDirectionId = "RL";
                break;
            case Direction.Down:
                invertedRailDirectionId = "RU";
                break;
        }

        // Tilt angle = (y - x) × 20, so moving Right (1,0) tilts -20° and moving Up (0,1) tilts
        // +20°. The two yoyo loops bring it back.
        cachedTransform.DORotate(new Vector3(0, 0, (moveDirection.y - moveDirection.x) * 20), 0.03f, RotateMode.Fast).SetEase(Ease.Linear).SetDelay(currentMoveTime * 0.8f).SetLoops(2, LoopType.Yoyo);

        LocationManager.Instance.currentStage.SetTile(invertedRailDirectionId, cachedTransform, targetPosIndex[0], targetPosIndex[1]);

        // The new direction is stored before the wait, so any TryMove during the wait already uses
        // it.
        direction = targetDirection;
        yield return new WaitForSeconds(currentMoveTime);
        currentMinecartObject.ChangeDirection(direction);
        TryMove(direction);
    }

    public virtual IEnumerator InvertMinecartDirection(int[] targetPosIndex)
    {
        yield return new WaitForSeconds(0f);
    }

    /// <summary>
    /// Time-attack teleport effect. Going in, the body stays visible for 0.75 s and is then hidden,
    /// with a sound delayed by 0.18 s. Going out, the body is hidden for 0.3 s, shown again, and
    /// the effect object is disabled 0.5 s later.
    /// </summary>
    public IEnumerator PlayTimeAttackTeleport(bool forward)
    {
        animatorTeleportTimeAttack.gameObject.SetActive(true);
        if (forward)
        {
            // Only the forward effect is re-sorted, to the top slot of the current row's band.
            animatorTeleportTimeAttack.GetComponent<SpriteRenderer>().UpdateSpriteDepth(currentPosIndex[1], Extensions.layersDistance - 1);
            MasterAudio.PlaySound3DAtVector3AndForget("misc_timeAttackTeleport_in", cachedTransform.position, 1f, null, 0.18f, null, null);
        }
        else
        {
            MasterAudio.PlaySound3DAtVector3AndForget("misc_timeAttackTeleport_out", cachedTransform.position, 1f, null, 0, null, null);
        }
        body.gameObject.SetActive(forward);
        animatorTeleportTimeAttack.SetTrigger(forward ? "TeleportIn" : "TeleportOut");
        yield return new WaitForSeconds(forward ? 0.75f : 0.3f);
        body.gameObject.SetActive(!forward);
        if (!forward)
        {
            yield return new WaitForSeconds(0.5f);
            animatorTeleportTimeAttack.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Restarts Idle from frame 0 on every active animator; inactive equipment slots are skipped.
    /// </summary>
    public void ResetAnimators()
    {
        for (int i = 0; i < animators.Length; i++)
        {
            if (!animators[i].gameObject.activeSelf)
                continue;
            animators[i].Play("Idle", -1, 0f);
        }
    }

    #endregion
    //_________________________________________________________________________

    public void SetActiveState(bool active)
    {
        // Dims or restores the avatar. The animators are disabled and the matching sprites drawn
        // at half alpha when inactive. Each animator index also indexes sprites.
        for (int i = 0; i < animators.Length; i++)
        {
            animators[i].enabled = active;
            sprites[i].SetAlpha(active ? 1 : 0.5f);
        }
    }

    /// <summary>
    /// Starts a self-rescheduling loop of random steps that lasts until StopRandomMove cancels it.
    /// </summary>
    public void BeginRandomMove()
    {
        RandomMove();
    }

    public void StopRandomMove()
    {
        CancelInvoke("RandomMove");
    }

    /// <summary>
    /// Picks a random axis and sign for a neighbouring cell up to four times. The first cell with
    /// no occupant becomes a TryMove in the direction mapped from that axis and sign. The loop
    /// always reschedules itself.
    /// </summary>
    private void RandomMove()
    {
        int dir = 1;
        string line = "x";
        int[] newIndex = new int[] { currentPosIndex[0], currentPosIndex[1] };
        for (int i = 0; i < 4; i++)
        {
            dir = UnityEngine.Random.Range(0, 2) == 1 ? 1 : -1;
            line = UnityEngine.Random.Range(0, 2) == 1 ? "x" : "y";
            newIndex = new int[] { line == "x" ? currentPosIndex[0] + dir : currentPosIndex[0], line == "y" ? currentPosIndex[1] + dir : currentPosIndex[1] };
            if (LocationManager.Instance.AboveFloorIsEmpty(newIndex))
            {
                Direction currentDirection = Direction.Left;
                if (line == "x")
                {
                    currentDirection = dir == 1 ? Direction.Right : Direction.Left;
                }
                else if (line == "y")
                {
                    currentDirection = dir == 1 ? Direction.Up : Direction.Down;
                }
                TryMove(currentDirection);
                break;
            }
        }
        // The integer overload excludes its upper bound, so the next attempt comes after 2 or 3
        // seconds.
        Invoke("RandomMove", (float)UnityEngine.Random.Range(2, 4));
    }

    /// <summary>
    /// Pops the whole transform to 1.18 and back after 0.1 s, starting from unit scale, so repeated
    /// hits do not compound.
    /// </summary>
    public void AnimateReceiveHit()
    {
        cachedTransform.SetScale(1);
        cachedTransform.DOScale(1.18f, 0.1f).SetEase(Ease.InOutQuad).SetLoops(2, LoopType.Yoyo).SetDelay(0.1f);
    }

    /// <summary>
    /// Equipment slot 3. A custom colour applies a colour swap on that slot's sprite; otherwise the
    /// sprite gets the default flash material, so the hit flash keeps working.
    /// </summary>
    public void SetShirt(PlayerEquipment equipedShirt)
    {
        animators[3].runtimeAnimatorController = equipedShirt.animatorController;
        animators[3].gameObject.SetActive(true);
        if (equipedShirt.customColor)
            ColorSwapTool.Instance.ChangeToTargetColors(sprites[3], equipedShirt.listColorSwap);
        else
            sprites[3].material = ColorSwapTool.Instance.materialSpriteDefaultFlash;
    }

    public void RemoveShirt()
    {
        animators[3].runtimeAnimatorController = null;
        animators[3].gameObject.SetActive(false);
    }

    public void SetPants(PlayerEquipment equipedPants)
    {
        animators[1].runtimeAnimatorController = equipedPants.animatorController;
        animators[1].gameObject.SetActive(true);
        if (equipedPants.customColor)
            ColorSwapTool.Instance.ChangeToTargetColors(sprites[1], equipedPants.listColorSwap);
        else
            sprites[1].material = ColorSwapTool.Instance.materialSpriteDefaultFlash;
    }

    public void RemovePants()
    {
        animators[1].runtimeAnimatorController = null;
        animators[1].gameObject.SetActive(false);
    }

    public void SetShoes(PlayerEquipment equipedShoes)
    {
        animators[2].runtimeAnimatorController = equipedShoes.animatorController;
        animators[2].gameObject.SetActive(true);
        if (equipedShoes.customColor)
            ColorSwapTool.Instance.ChangeToTargetColors(sprites[2], equipedShoes.listColorSwap);
        else
            sprites[2].material = ColorSwapTool.Instance.materialSpriteDefaultFlash;
    }

    public void RemoveShoes()
    {
        animators[2].runtimeAnimatorController = null;
        animators[2].gameObject.SetActive(false);
    }

    /// <summary>
    /// Body and head share one swap list, so both slots always get the same colours.
    /// </summary>
    public void SetAvatar(PlayerAvatar avatar)
    {
        animators[0].runtimeAnimatorController = avatar.animatorControllerBody;
        animators[4].runtimeAnimatorController = avatar.animatorControllerHead;
        if (avatar.customColor)
        {
            ColorSwapTool.Instance.ChangeToTargetColors(sprites[0], avatar.listColorSwap);
            ColorSwapTool.Instance.ChangeToTargetColors(sprites[4], avatar.listColorSwap);
        }
        else
        {
            sprites[0].material = ColorSwapTool.Instance.materialSpriteDefaultFlash;
            sprites[4].material = ColorSwapTool.Instance.materialSpriteDefaultFlash;
        }
    }

    public void SetMount(PlayerEquipment equipedMount)
    {
        return;
    }

    public void RemoveMount()
    {
        return;
    }

    /// <summary>
    /// Toggles the mount over about 0.3 s with movement locked. Mounting parents spritesParent
    /// under the mount, and the mount under body, so the rider follows the mount's animation.
    /// Dismounting restores the hierarchy and hides the mount.
    /// </summary>
    public IEnumerator SetMount()
    {
        canMove = false;
        yield return new WaitForSeconds(0.1f);
        mountEnabled = !mountEnabled;
        if (mountEnabled)
        {
            PlayMoveAnimation();
            spritesParent.DOLocalMoveY(-0.25f, 0.2f).SetEase(Ease.OutBack);
            yield return new WaitForSeconds(0.1f);
            currentMount.Show(cachedTransform.localPosition);
            yield return new WaitForSeconds(0.1f);
            currentMount.transform.parent = body;
            spritesParent.parent = currentMount.transform;
        }
        else
        {
            spritesParent.parent = body;
            currentMount.transform.parent = null;
            PlayMoveAnimation();
            spritesParent.DOLocalMoveY(-0.5f, 0.2f).SetEase(Ease.OutBack);
            yield return new WaitForSeconds(0.1f);
            currentMount.Hide();
        }
        // Mounted movement uses the mount move time, no pause between chained steps and a linear
        // curve instead of the hop curve.
        currentMoveTime = mountEnabled ? moveTimeMount : moveTime;
        currentDelayNextMove = mountEnabled ? 0 : delayNextMove;
        currentMovementCurve = mountEnabled ? AnimationCurve.Linear(0, 0, 1, 1) : curveMove;

        if (mountEnabled)
            currentMount.UpdateSpriteDepth(currentPosIndex[1]);
        canMove = true;
    }

    /// <summary>
    /// Queues a slide two units past nextMoveTarget in the given direction. It starts after one
    /// move time plus the repeat delay and plays the step animation when it begins. No grid
    /// registration changes.
    /// </summary>
    public void AnimationMoveToDirection(Vector2 direction)
    {
        cachedTransform.DOLocalMove(nextMoveTarget + (Vector3)direction * 2, currentMoveTime).SetEase(currentMovementCurve).SetDelay(currentMoveTime + currentDelayNextMove).OnStart(() =>
        {
            PlayMoveAnimation();
        });
    }
}

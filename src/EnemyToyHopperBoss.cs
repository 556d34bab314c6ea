/*
 * Drives a boss that hops one grid cell at a time toward the player and lunges when the player
 * stands next to it. Control moves through a cycle of timed callbacks: TryMove picks a step from a
 * path search, ChangePosition commits or cancels the step partway through the hop, and EndMove
 * either schedules the next TryMove or starts an attack. PrepareAttack, Attack and EndAttack form
 * a wind-up, lunge and recovery sequence. EndAttack repeats the attack while the player is still
 * in the same cell. ReceiveAttack interrupts a hop, sends the boss back to its last committed cell
 * and queues a counterattack toward the side the hit came from. The flags isMoving, attacking and
 * willAttack are shared between these callbacks so that moves and attacks do not overlap.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using NesScripts.Controls.PathFind;
using DarkTonic.MasterAudio;

public class EnemyToyHopperBoss : Enemy
{
    private float currentMoveTime;
    private bool followingPath;
    private bool returningToStartPosition;

    /// <summary>
    /// Coin table handed to GetCoinDrop in OnDie; the result is doubled when the player will be
    /// lucky.
    /// </summary>
    private CoinDropRate[] coinDrops = new CoinDropRate[] {
        new CoinDropRate(1, 30),
        new CoinDropRate(2, 70),
        };

    public AnimationCurve curveMove;
    public float moveTime = 0.2f;
    public float moveTimeFollowing = 0.15f;
    public float moveDelay = 1;

    public Transform heartsParent;
    public SpriteRenderer[] spriteRendererHearts;
    public Sprite spritesEmptyHearth;

    private Vector2 moveDirection;
    private Extensions.Direction direction;
    private int[] targetPosIndex;
    private int[] startPosIndex;
    private Vector3 startPosition;
    private Vector3 targetPosition;
    /// <summary>
    /// World position of the last cell the boss actually committed to. Cancelled hops slide back to
    /// this point.
    /// </summary>
    private Vector3 lastTargetPosition;
    /// <summary>
    /// Grid step of the pending attack in world axes, where +y points up. Attack and EndAttack
    /// subtract its y from the row index, because rows grow downward.
    /// </summary>
    private Vector3 attackDir;

    private bool isMoving;
    private bool attacking;
    private bool willAttack;
    private bool following;
    private int blinksRemaining;

    public override void Awake()
    {
        // Gives targetPosIndex a value before any move has run.
        targetPosIndex = new int[] { currentPosIndex[0], currentPosIndex[1] };
        // Collapses the hearts display to zero height. ReceiveAttack later scales it up to show
        // it.
        heartsParent.localScale = Vector2.right;
        followingPath = true;
    }

    public override void Start()
    {
        maxHp = hp;
    }

    public override void WakeUp()
    {
        currentMoveTime = moveTime;
        startPosIndex = new int[] { currentPosIndex[0], currentPosIndex[1] };
        startPosition = transform.localPosition;
        lastTargetPosition = startPosition;

        targetPosition = startPosition;
        spriteRenderer.UpdateSpriteDepth(currentPosIndex[1], 3);
        // Starts the movement loop. Every later TryMove comes from an Invoke in this class.
        Invoke("TryMove", startDelay);
    }

    private void TryMove()
    {
        if (!isMoving && !dead)
        {
            if (GameManager.Instance.player.dead)
            {
                // While the player is dead the boss waits, polling once per second.
                Invoke("TryMove", 1f);
                return;
            }
            if (followingPath || returningToStartPosition)
            {
                followingPath = false;
                returningToStartPosition = false;
            }

            List<Point> method = LocationManager.Instance.currentLocation.FindPath(currentPosIndex, GameManager.Instance.player.currentPosIndex);
            // Takes the first step of the path to the player. The row difference is flipped
            // (current minus next) so that a positive value means upward, matching moveDirection.
            // If there is no path, the boss steps sideways toward the player's column. For
            // example, at column 4 with the player at column 7, it steps Right.
            direction = method.Count > 0 ?
            Extensions.ToDirection(new int[] { method[0].x - currentPosIndex[0], currentPosIndex[1] - method[0].y }) :
            (GameManager.Instance.player.currentPosIndex[0] > currentPosIndex[0] ? Extensions.Direction.Right : Extensions.Direction.Left);

            currentMoveTime = moveTimeFollowing;
            following = true;
            // Faces the player only when a path exists. Without a path, MoveLeft or MoveRight
            // below sets the facing instead.
            if (method.Count > 0)
            {
                if (GameManager.Instance.player.currentPosIndex[0] > currentPosIndex[0])
                {
                    spriteRenderer.flipX = false;
                    spriteShadow.flipX = false;
                }
                else
                {
                    spriteRenderer.flipX = true;
                    spriteShadow.flipX = true;
                }
            }

            // Turns the chosen direction into the neighbouring cell. Down adds 1 to the row while
            // moveDirection.y is -1, because grid rows increase downward.
            targetPosIndex = new int[] { currentPosIndex[0], currentPosIndex[1] };
            switch (direction)
            {
                case Extensions.Direction.Down:
                    MoveDown();
                    targetPosIndex[1] += 1;
                    break;
                case Extensions.Direction.Up:
                    MoveUp();
                    targetPosIndex[1] -= 1;
                    break;
                case Extensions.Direction.Left:
                    MoveLeft();
                    targetPosIndex[0] -= 1;
                    break;
                case Extensions.Direction.Right:
                    MoveRight();
                    targetPosIndex[0] += 1;
                    break;
            }

            string id = LocationManager.Instance.GetAboveFloorTileData(targetPosIndex).id;
            // If the player already occupies the next cell, the boss attacks in place instead of
            // hopping.
            if (id == "P")
            {
                attackDir = moveDirection;
                PrepareAttack();
            }
            else if (LocationManager.Instance.AboveFloorIsEmpty(targetPosIndex))
            {
                isMoving = true;
                animator.SetTrigger("Follow");
                MasterAudio.PlaySound3DAtVector3AndForget("enemy_toyHopper_step_jump", transform.position);
                MasterAudio.PlaySound3DAtVector3AndForget("enemy_toyHopper_step", transform.position, 1f, null, 0.39f);
                // The hop covers one tile in world space, scaled by tileDistance. EndMove runs
                // when the tween finishes.
                targetPosition = transform.localPosition + new Vector3(moveDirection.x, moveDirection.y, 0) * GameManager.tileDistance;
                transform.DOLocalMove(targetPosition, currentMoveTime, false).SetEase(curveMove).OnComplete(EndMove);
                shadowTransform.DOKill();
                shadowTransform.SetScale(1);
                // The two yoyo loops of half the move time each shrink the shadow to 0.6 and back
                // over exactly one hop.
                shadowTransform.DOScale(0.6f, currentMoveTime * 0.5f).SetEase(Ease.InOutQuad).SetLoops(2, LoopType.Yoyo);
                // The grid occupancy is only switched 60% of the way through the hop. For example,
                // with moveTimeFollowing at 0.15 the check runs 0.09 s in, so a cell taken in the
                // meantime can still cancel the step.
                Invoke("ChangePosition", currentMoveTime * 0.6f);

            }
            else
                Invoke("TryMove", moveDelay);
        }
    }

    private void ChangePosition()
    {
        // A cell that became occupied mid-hop aborts the jump. The boss slides back over half the
        // move time, and EndMove still fires through OnComplete.
        if (!LocationManager.Instance.AboveFloorIsEmpty(targetPosIndex))
        {
            transform.DOKill();
            targetPosition = lastTargetPosition;
            transform.DOLocalMove(targetPosition, currentMoveTime / 2).SetEase(Ease.InOutQuad).OnComplete(EndMove);
        }
        else
        {
            string id = LocationManager.Instance.GetAboveFloorTileData(targetPosIndex).id;
            // The player stepped into the target cell during the hop. The boss goes back, and
            // willAttack makes EndMove start an attack instead of another move.
            if (id == "P")
            {
                transform.DOKill();
                targetPosition = lastTargetPosition;
                attackDir = moveDirection;
                willAttack = true;
                transform.DOLocalMove(targetPosition, currentMoveTime / 2).SetEase(Ease.InOutQuad).OnComplete(EndMove);
            }
            else
            {
                // Commits the step: moves the "E" marker in the location grid, remembers the new
                // world cell, and re-sorts the sprite depth by the new row.
                LocationManager.Instance.ChangeObjectPosition(currentPosIndex, targetPosIndex, "E", false);
                lastTargetPosition = targetPosition;
                currentPosIndex = new int[] { targetPosIndex[0], targetPosIndex[1] };
                spriteShadow.UpdateSpriteDepth(currentPosIndex[1], 2);
                spriteRenderer.UpdateSpriteDepth(currentPosIndex[1], 3);
            }
        }
    }

    /// <summary>
    /// MoveUp and MoveDown leave the sprite's facing unchanged. Only horizontal moves flip it.
    /// </summary>
    void MoveUp()
    {
        direction = Extensions.Direction.Up;
        moveDirection = new Vector2(0, 1);
    }

    void MoveRight()
    {
        spriteRenderer.flipX = false;
        spriteShadow.flipX = false;
        direction = Extensions.Direction.Right;
        moveDirection = new Vector2(1, 0);
    }

    void MoveDown()
    {
        direction = Extensions.Direction.Down;
        moveDirection = new Vector2(0, -1);
    }

    void MoveLeft()
    {
        spriteRenderer.flipX = true;
        spriteShadow.flipX = true;
        direction = Extensions.Direction.Left;
        moveDirection = new Vector2(-1, 0);
    }

    public void PrepareAttack()
    {
        // The attacking guard stops repeated hits or chained calls from restarting a wind-up that
        // is already running.
        if (!attacking)
        {
            // Vertical attacks keep the current facing.
            if (attackDir.x == -1)
            {
                spriteRenderer.flipX = true;
                spriteShadow.flipX = true;
            }
            else if (attackDir.x == 1)
            {
                spriteRenderer.flipX = false;
                spriteShadow.flipX = false;
            }

            MasterAudio.PlaySound3DAtVector3AndForget("enemy_alert_start", transform.position);
            MasterAudio.PlaySound3DAtVector3AndForget("enemy_toyHopper_attack_pre", transform.position, 1f, null, 0.4f);
            balloonExclamation.SetTrigger("Show");
            attacking = true;
            willAttack = false;
            // Stops a pending move so that it cannot start during the wind-up.
            CancelInvoke("TryMove");
            body.DOScale(0.75f, 0.3f).SetDelay(0.4f);
            // Wind-up: after a 0.4 s alert, the body shrinks and pulls back 0.42 away from the
            // attack direction over 0.3 s.
            body.DOLocalMove(body.localPosition - attackDir * 0.42f, 0.3f, false).SetEase(Ease.OutBack).SetDelay(0.4f);
            // Attack runs at 0.7 s, exactly when the pull-back tween ends.
            Invoke("Attack", 0.4f + 0.3f);
        }
    }

    private void Attack()
    {
        MasterAudio.PlaySound3DAtVector3AndForget("enemy_toyHopper_attack", transform.position);
        MasterAudio.PlaySound3DAtVector3AndForget("enemy_alert_end", transform.position);

        balloonExclamation.SetTrigger("Hide");
        body.DOScale(1.1f, 0.25f).SetEase(Ease.OutBack);
        // The lunge moves the body 0.65 toward the target and then returns it to the origin after
        // 0.25 s, for 0.4 s in total.
        body.DOLocalMove(Vector3.zero + attackDir * 0.65f, 0.25f, false);
        body.DOScale(1, 0.15f).SetDelay(0.25f);
        body.DOLocalMove(Vector3.zero, 0.15f, false).SetDelay(0.25f);

        // Damage (2) lands only if the player is still in the targeted cell when the lunge
        // happens.
        if (LocationManager.Instance.GetAboveFloorTileData(new int[] { currentPosIndex[0]+(int)attackDir.x, currentPosIndex[1]-(int)attackDir.y }).id == "P")
            GameManager.Instance.player.ReceiveAttack(attackDir, 2, "Toy Hopper Boss");

        // When attacking downward, the sprite temporarily takes the depth of the row below so that
        // it draws over whatever stands there. EndAttack restores it.
        if (attackDir.y < 0)
            spriteRenderer.UpdateSpriteDepth(currentPosIndex[1] - (int)attackDir.y, 3);

        Invoke("EndAttack", 0.45f);
        // TryMove is scheduled at 1 s, but if EndAttack re-attacks at 0.45 s, PrepareAttack
        // cancels it.
        Invoke("TryMove", 1);
    }

    private void EndAttack()
    {
        attacking = false;

        if (attackDir.y < 0)
            spriteRenderer.UpdateSpriteDepth(currentPosIndex[1], 3);


        // Checks the same cell again. A player who is still there gets hit again without the boss
        // moving.
        string id = LocationManager.Instance.GetAboveFloorTileData(new int[] { currentPosIndex[0] + (int)attackDir.x, currentPosIndex[1] - (int)attackDir.y }).id;
        if (id == "P")
            PrepareAttack();

    }

    public void EndMove()
    {
        isMoving = false;
        // willAttack is set by ChangePosition or ReceiveAttack when an attack has to wait for a
        // hop to finish.
        if (willAttack)
            PrepareAttack();
        else
            Invoke("TryMove", moveDelay);
    }

    public override bool ReceiveAttack(Vector3 dir, int damage = 1, bool isCritical = false)
    {
        if (!invulnerable)
        {
            OnReceiveAttack();
            direction = Extensions.Direction.None;
            Invoke("EndDamage", 1);
            // The critical effect only plays when hp before the damage is at least 2.
            if (isCritical && hp >= 2)
            {
                GameManager.Instance.ingameUI.AnimateCritical(transform.GetLocalPositionCustomY(1));
            }

            // hp is clamped at 0, so overkill damage still lands in the case 0 branch.
            hp = Mathf.Clamp(hp - damage, 0, 999);
            switch (hp)
            {
                // The hearts display appears only once the boss is down to 1 hp.
                case 1:
                    {
                        heartsParent.gameObject.SetActive(true);
                        heartsParent.DOScaleY(1, 0.5f).SetEase(Ease.OutBack);
                    }
                    break;
                case 0:
                    {
                        spriteRendererHearts[0].sprite = spritesEmptyHearth;
                        for (int i = 0; i < spriteRendererHearts.Length; i++)
                            spriteRendererHearts[i].DOFade(0, 0.3f);
                    }
                    break;

            }

            // Flashes the material to full and back, taking 0.25 s across the two loops.
            DOTween.To(
               () => { return spriteRenderer.material.GetFloat("_FlashAmount"); },
               (x) => { spriteRenderer.material.SetFloat("_FlashAmount", x); }, 1, 0.125f).SetLoops(2, LoopType.Yoyo);
            // Resets the body before the hit reaction, so a wind-up or lunge in progress is
            // discarded.
            body.DOKill();
            body.SetScale(1);
            body.localPosition = Vector3.zero;
            body.DOScale(new Vector2(0.8f, 1.1f), 0.1f).SetLoops(2, LoopType.Yoyo).SetEase(Ease.OutBack);
            body.DOLocalMove(body.localPosition + dir * 0.35f, 0.15f, false).SetLoops(2, LoopType.Yoyo);

            CameraController.Shake(0.08f, 2.5f, 0);

            if (hp <= 0)
                Die();
            else
            {
                if (particleHit != null)
                    particleHit.Play();

                // Interrupts a hop. The slide-back tween has no OnComplete and ChangePosition is
                // cancelled, so EndMove will not run and isMoving has to be cleared here.
                if (isMoving)
                {
                    transform.DOKill();
                    CancelInvoke("ChangePosition");
                    targetPosition = lastTargetPosition;
                    transform.DOLocalMove(targetPosition, currentMoveTime / 2).SetEase(Ease.InOutQuad);
                    isMoving = false;
                }

                // Counterattacks toward -dir, the side the hit came from, unless an attack is
                // already under way. Cancelling TryMove leaves the attack sequence to schedule the
                // next move.
                if (!attacking)
                {

                    CancelInvoke("TryMove");
                    attackDir = -dir;
                    if (isMoving)
                        willAttack = true;
                    else
                        Invoke("PrepareAttack", 0.4f);
                }
            }

            return true;
        }
        return false;

    }

    public override void OnDie()
    {
        base.OnDie();
        heartsParent.gameObject.SetActive(false);
        // Cancels every pending callback so that no move or attack starts after death.
        CancelInvoke("PrepareAttack");
        CancelInvoke("Attack");
        CancelInvoke("EndAttack");
        CancelInvoke("ChangePosition");
        CancelInvoke("TryMove");
        transform.DOKill();
        balloonExclamation.SetTrigger("Hide");
        if (!dontDropCoins)
        {
            int qty = (GameManager.Instance.player.WillHaveLucky() ? 2 : 1) * GetCoinDrop(coinDrops);
            ItemManager.Instance.DropCoins(ItemManager.CoinType.Bronze, transform.localPosition, currentPosIndex, qty);
        }
    }
}

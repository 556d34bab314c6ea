/*
 * Drives a small enemy that hops one grid tile at a time toward the player and, when the player
 * holds the next tile, winds up and lunges for two damage. TryMove picks the step and starts a
 * jump tween, ChangePosition commits or cancels the grid move mid-air, and EndMove schedules
 * either the next TryMove or the attack. PrepareAttack, Attack and EndAttack form a timed Invoke
 * chain. ReceiveAttack can interrupt a jump and answers with a counterattack. The isMoving,
 * attacking and willAttack flags keep these chains from overlapping.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using NesScripts.Controls.PathFind;
using DarkTonic.MasterAudio;

public class EnemyToyMatryoshkaSmall : Enemy
{
    /// <summary>
    /// Jump duration: moveTime on wake-up, then moveTimeFollowing from every TryMove. Reverted
    /// jumps use half of it.
    /// </summary>
    private float currentMoveTime = 0;
    private bool followingPath = false;
    private bool returningToStartPosition = false;

    public AnimationCurve curveMove = null;
    public Transform heartsParent = null;
    public SpriteRenderer[] spriteRendererHearts = null;
    public Sprite spritesEmptyHearth = null;

    public float moveTime = 0.2f, moveTimeFollowing = 0.15f;
    public float moveDelay = 1;

    /// <summary>
    /// World-space unit step of the current move. Its y is +1 for Up and -1 for Down, the opposite
    /// sign to the grid row index, which grows downward.
    /// </summary>
    private Vector2 moveDirection = new Vector2(0, 0);
    private Extensions.Direction direction;
    private int[] targetPosIndex;
    private int[] startPosIndex;
    /// <summary>
    /// lastTargetPosition is the local position of the last committed tile and is the return point
    /// when a jump is aborted.
    /// </summary>
    private Vector3 startPosition, targetPosition, lastTargetPosition, attackDir;
    /// <summary>
    /// willAttack is set when a jump is cancelled because the player took the tile. EndMove turns
    /// it into PrepareAttack instead of another TryMove.
    /// </summary>
    private bool isMoving = false, attacking = false, willAttack = false, following = false;
    private int blinksRemaining = 0;

    /// <summary>
    /// Table passed to GetCoinDrop on death; the result is doubled when the player will have luck.
    /// </summary>
    private CoinDropRate[] coinDrops = new CoinDropRate[] { new CoinDropRate(1, 30), new CoinDropRate(2, 70) };

    public override void Awake()
    {
        targetPosIndex = new int[] { currentPosIndex[0], currentPosIndex[1] };
        // A scale of (1, 0) collapses the hearts vertically until ReceiveAttack grows Y back to 1.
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
        // The first hop waits startDelay. After that the loop keeps itself going through EndMove
        // or Attack.
        Invoke(nameof(TryMove), startDelay);
    }

    private void TryMove()
    {
        // Calls that arrive mid-jump or after death are dropped without rescheduling. EndMove or
        // OnDie takes over from there.
        if (isMoving || dead) return;

        if (followingPath || returningToStartPosition)
        {
            followingPath = false;
            returningToStartPosition = false;
        }

        // Only the first point of this path is used, as the next step.
        List<Point> totalPath = LocationManager.Instance.currentLocation.FindPath(currentPosIndex, GameManager.Instance.player.currentPosIndex);
        // The row difference is negated because rows grow downward. For example, from (3,5) to a
        // first point (3,4) gives (0,1), matching moveDirection for Up. With no path, it steps
        // horizontally toward the player's column.
        direction = totalPath.Count > 0 ? Extensions.ToDirection(new int[] { totalPath[0].x - currentPosIndex[0], currentPosIndex[1] - totalPath[0].y }) :
            GameManager.Instance.player.currentPosIndex[0] > currentPosIndex[0] ? Extensions.Direction.Right : Extensions.Direction.Left;
        currentMoveTime = moveTimeFollowing;
        following = true;

        // Faces the player when a path exists. MoveLeft and MoveRight below re-flip for horizontal
        // steps.
        if (totalPath.Count > 0)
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

        // Copied so changing the target never alters currentPosIndex.
        targetPosIndex = new int[] { currentPosIndex[0], currentPosIndex[1] };
        switch (direction)
        {
            case Extensions.Direction.Down: MoveDown(); targetPosIndex[1]++; break;
            case Extensions.Direction.Up: MoveUp(); targetPosIndex[1]--; break;
            case Extensions.Direction.Left: MoveLeft(); targetPosIndex[0]--; break;
            case Extensions.Direction.Right: MoveRight(); targetPosIndex[0]++; break;
        }

        string aboveTileId = LocationManager.Instance.GetAboveFloorTileData(targetPosIndex).id;

        // Attack checks the same "P" id before damaging the player. An adjacent player is attacked
        // instead of stepped on.
        if (aboveTileId == "P")
        {
            attackDir = moveDirection;
            PrepareAttack();
        }
        else if (!LocationManager.Instance.AboveFloorIsEmpty(targetPosIndex))
        {
            // Another object blocks the tile, so the enemy waits moveDelay and retries.
            Invoke(nameof(TryMove), moveDelay);
        }
        else
        {
            //Pula
            isMoving = true;
            animator.SetTrigger("Move");
            MasterAudio.PlaySound3DAtVector3AndForget("enemy_toyMatryoshkaSmall_step_jump", transform.position);
            MasterAudio.PlaySound3DAtVector3AndForget("enemy_toyMatryoshkaSmall_step", transform.position, 1f, null, 0.39f);

            targetPosition = transform.localPosition + new Vector3(moveDirection.x, moveDirection.y, 0) * GameManager.tileDistance;
            transform.DOLocalMove(targetPosition, currentMoveTime).SetEase(curveMove).OnComplete(EndMove);

            shadowTransform.DOKill();
            shadowTransform.SetScale(1);
            // The shadow shrinks to 0.6 over 60% of the jump and yoyos back. With 0.15 s it is
            // smallest at 0.09 s and restored at 0.18 s.
            shadowTransform.DOScale(0.6f, currentMoveTime * 0.6f).SetEase(curveMove).SetLoops(2, LoopType.Yoyo);
            // The grid position is committed at the same 60% point, while still in the air.
            Invoke(nameof(ChangePosition), currentMoveTime * 0.6f);
        }
    }

    private void ChangePosition()
    {
        // The tile is checked again because something may have entered it during the first part of
        // the jump. If it is taken, the body slides back in half the move time, and EndMove still
        // fires.
        if (!LocationManager.Instance.AboveFloorIsEmpty(targetPosIndex))
        {
            transform.DOKill();
            targetPosition = lastTargetPosition;
            transform.DOLocalMove(targetPosition, currentMoveTime / 2).SetEase(Ease.InOutQuad).OnComplete(EndMove);
        }
        else
        {
            string aboveTileId = LocationManager.Instance.GetAboveFloorTileData(targetPosIndex).id;

            // The player stepped in. The jump is aborted, and EndMove starts the attack from the
            // original tile.
            if (aboveTileId == "P")
            {
                transform.DOKill();
                targetPosition = lastTargetPosition;
                attackDir = moveDirection;
                willAttack = true;
                transform.DOLocalMove(targetPosition, currentMoveTime / 2).SetEase(Ease.InOutQuad).OnComplete(EndMove);
            }
            else
            {
                // Occupancy moves before the tween ends, so others see the tile as taken for the
                // rest of the jump.
                LocationManager.Instance.ChangeObjectPosition(currentPosIndex, targetPosIndex, "E");
                
                lastTargetPosition = targetPosition;
                // Copied so later changes to targetPosIndex are not shared.
                currentPosIndex = new int[] { targetPosIndex[0], targetPosIndex[1] };

                // Sorting depth follows the row, so lower rows draw in front.
                spriteShadow.UpdateSpriteDepth(currentPosIndex[1], 2);
                spriteRenderer.UpdateSpriteDepth(currentPosIndex[1], 3);
            }


        }
    }

    void MoveUp()
    {
        direction = Extensions.Direction.Up;
        // The Move helpers set the grid direction and the world step. The horizontal ones also
        // flip both sprites.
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
        // Re-entry is ignored while an attack chain is running.
        if (attacking) return;

        //Flip
        if (attackDir.x == -1)
        {
            spriteRenderer.flipX = true;
            spriteShadow.flipX = true;
        } else if (attackDir.x == 1)
        {
            spriteRenderer.flipX = false;
            spriteShadow.flipX = false;
        }

        //sounds
        MasterAudio.PlaySound3DAtVector3AndForget("enemy_alert_start", transform.position);
        MasterAudio.PlaySound3DAtVector3AndForget("enemy_toyMatryoshkaSmall_attack_pre", transform.position, 1, null, 0.4f);

        balloonExclamation.SetTrigger("Show");
        attacking = true;
        willAttack = false;
        // Stops any pending hop during the wind-up. This includes the TryMove that Attack
        // schedules when EndAttack re-arms.
        CancelInvoke(nameof(TryMove));

        // After 0.4 s, the body shrinks and pulls 0.42 back against attackDir over 0.3 s. Attack
        // at 0.7 s fires as this ends.
        body.DOScale(0.75f, 0.3f).SetDelay(0.4f);
        body.DOLocalMove(body.localPosition - attackDir * 0.42f, 0.3f).SetDelay(0.4f).SetEase(Ease.OutBack);

        Invoke(nameof(Attack), 0.7f);
    }

    void Attack()
    {
        MasterAudio.PlaySound3DAtVector3AndForget("enemy_toyMatryoshkaSmall_attack", transform.position);
        MasterAudio.PlaySound3DAtVector3AndForget("enemy_alert_end", transform.position);
        
        balloonExclamation.SetTrigger("Hide");

        body.DOScale(1.1f, 0.25f).SetEase(Ease.OutBack);
        // Lunges 0.65 toward attackDir, then returns to rest starting at 0.25 s.
        body.DOLocalMove(Vector3.zero + (attackDir * 0.65f), 0.25f);
        body.DOScale(1f, 0.15f).SetDelay(0.25f);
        body.DOLocalMove(Vector3.zero, 0.15f).SetDelay(0.25f);

        // The target cell is re-read at hit time as column + x, row − y. For example, attackDir
        // (0,-1) from row 5 checks row 6. The player is hurt only if still there.
        if (LocationManager.Instance.GetAboveFloorTileData(new int[] { currentPosIndex[0] + (int)attackDir.x, currentPosIndex[1] - (int)attackDir.y }).id == "P")
        {
            GameManager.Instance.player.ReceiveAttack(attackDir, 2, "Toy Matryoshka Small");
        }

        // A downward lunge borrows the next row's depth so it draws over that row. EndAttack
        // restores it.
        if (attackDir.y < 0)
        {
            spriteRenderer.UpdateSpriteDepth(currentPosIndex[1] - (int)attackDir.y, 3);
        }

        // EndAttack runs at 0.45 s and TryMove at 1 s. A re-arm in EndAttack cancels that TryMove.
        Invoke(nameof(EndAttack), 0.45f);
        Invoke(nameof(TryMove), 1);
    }

    private void EndAttack()
    {
        attacking = false;
        if (attackDir.y < 0)
        {
            spriteRenderer.UpdateSpriteDepth(currentPosIndex[1], 3);
        }

        string aboveTileId = LocationManager.Instance.GetAboveFloorTileData(new int[] { currentPosIndex[0] + (int)attackDir.x, currentPosIndex[1] - (int)attackDir.y }).id;
        // If the player is still adjacent, another attack is chained.
        if (aboveTileId == "P")
            PrepareAttack();
    }

    public void EndMove()
    {
        // Runs at the end of both completed and reverted jump tweens.
        isMoving = false;
        if (willAttack)
        {
            PrepareAttack();
        }
        else
        {
            Invoke(nameof(TryMove), moveDelay);
        }
    }

    public override bool ReceiveAttack(Vector3 dir, int damage = 1, bool isCritical = false)
    {
        if (invulnerable) return false;

        OnReceiveAttack();

        direction = Extensions.Direction.None;
        Invoke("EndDamage", 1f);

        //Type
        if (isCritical && hp >= 2)
        {
            GameManager.Instance.ingameUI.AnimateCritical(transform.GetLocalPositionCustomY(1));
        }

        // Clamped so hp never goes below 0. The switch below reacts to the exact remaining value.
        hp = Mathf.Clamp(hp - damage, 0, 999);

        switch (hp)
        {
            // Reaching 1 hp reveals the hearts. Reaching 0 empties the first heart and fades them
            // all.
            case 1:
                heartsParent.gameObject.SetActive(true);
                heartsParent.DOScaleY(1, 0.5f).SetEase(Ease.OutBack);
                break;
            case 0:
                spriteRendererHearts[0].sprite = spritesEmptyHearth;
                for (int i = 0; i < spriteRendererHearts.Length; i++)
                    spriteRendererHearts[i].DOFade(0, 0.3f);
                break;
        }

        // Drives the material's flash parameter to 1 and back over 0.25 s in total.
        DOTween.To(() => spriteRenderer.material.GetFloat("_FlashAmount"), x => spriteRenderer.material.SetFloat("_FlashAmount", x), 1, 0.125f).SetLoops(2, LoopType.Yoyo);

        // Wind-up or lunge tweens may leave the body offset, so it is reset before the knockback
        // starts from rest.
        body.DOKill();
        body.SetScale(1);
        body.localPosition = Vector3.zero;
        body.DOScale(new Vector2(0.8f, 1.1f), 0.1f).SetLoops(2, LoopType.Yoyo).SetEase(Ease.OutBack);
        body.DOLocalMove(body.localPosition + (dir * 0.35f), 0.15f).SetLoops(2, LoopType.Yoyo);

        CameraController.Shake(0.08f, 2.5f, 0f);

        if (hp <= 0)
        {
            Die();
        } else
        {
            if (particleHit != null)
                particleHit.Play();

            // A hit mid-jump cancels a pending commit and slides to lastTargetPosition. That is
            // the new tile if ChangePosition already ran, otherwise the old one. No EndMove
            // follows, so the attack chain resumes movement.
            if (isMoving)
            {
                transform.DOKill();
                CancelInvoke(nameof(ChangePosition));
                targetPosition = lastTargetPosition;
                transform.DOLocalMove(targetPosition, currentMoveTime / 2).SetEase(Ease.InOutQuad);
                isMoving = false;
            }
            if (!attacking)
            {
                CancelInvoke(nameof(TryMove));
                // The counterattack points back along the incoming hit and starts after 0.4 s.
                attackDir = -dir;
                if (isMoving)
                {
                    willAttack = true;
                } else
                {
                    Invoke(nameof(PrepareAttack), 0.4f);
                }
            }



        }

        return true;
    }

    public override void OnDie()
    {
        base.OnDie();
        // Every pending Invoke is cancelled so none acts on the dead enemy.
        heartsParent.gameObject.SetActive(false);

        CancelInvoke(nameof(PrepareAttack));
        CancelInvoke(nameof(Attack));
        CancelInvoke(nameof(EndAttack));
        CancelInvoke(nameof(ChangePosition));
        CancelInvoke(nameof(TryMove));

        transform.DOKill();
        balloonExclamation.SetTrigger("Hide");
        if (!dontDropCoins)
        {
            // For example, a GetCoinDrop of 2 with luck drops 4 bronze coins.
            int coinsToDrop = (GameManager.Instance.player.WillHaveLucky() ? 2 : 1) * GetCoinDrop(coinDrops);
            ItemManager.Instance.DropCoins(ItemManager.CoinType.Bronze, transform.localPosition, currentPosIndex, coinsToDrop, 1);
        }
    }
}

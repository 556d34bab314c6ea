/*
 * Drives an enemy that patrols a fixed list of directions one tile per jump, waiting attackDelay
 * between jumps, and on each landing damages the player if they are within one tile. Each cycle
 * runs as the PrepareAttack coroutine: a warning, a 0.4 s wind-up, then a jump tween. During the
 * jump, ChangePosition commits the grid move, and EndMove starts the next cycle. A non-looping
 * path is walked back and forth through pathIncrementDirection. A hit during the waiting phase
 * restarts the cycle as a quick jump in place.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using DarkTonic.MasterAudio;

public class EnemyToyRobot : Enemy
{
    public AnimationCurve curveMove = null;
    public Sprite spriteNormal = null, spriteAwake = null;
    public ParticleSystem particleAttack = null, particleSleeping = null;
    public Transform heartsParent = null;
    public SpriteRenderer[] spriteRendererHearts = null;
    public Sprite spritesEmptyHearth = null;

    public float moveTime = 0.2f;
    public float attackDelay = 1;
    private Vector2 moveDirection = new Vector2(0, 0);
    /// <summary>
    /// pathIndex is the index of the next step in path. pathIncrementDirection is +1 going forward
    /// and -1 walking a non-looping path back.
    /// </summary>
    private int pathIndex = 0;
    private Extensions.Direction direction = Extensions.Direction.None;
    private int[] targetPosIndex;
    private Vector3 startPosition, targetPosition, lastTargetPosition, attackDir;
    /// <summary>
    /// preparingAttack is true only during the coroutine's first wait. attackInTheSameFloor makes
    /// the next jump stay in place.
    /// </summary>
    private bool isMoving = false, preparingAttack = false, willDamagePlayer = false, attackInTheSameFloor = false;

    /// <summary>
    /// The handle is kept so ReceiveAttack and OnDie can stop a running cycle.
    /// </summary>
    private Coroutine prepareAttackCoroutine;

    private CoinDropRate[] coinDrops = new CoinDropRate[] { new CoinDropRate(2, 40), new CoinDropRate(3, 60) };
    private int pathIncrementDirection = 1;

    public override void Awake()
    {
        base.Awake();
        targetPosIndex = new int[] { currentPosIndex[0], currentPosIndex[1] };
        // Hearts are collapsed vertically until damage reveals them.
        heartsParent.localScale = Vector2.right;
    }

    public override void WakeUp()
    {
        startPosition = transform.localPosition;
        lastTargetPosition = startPosition;
        targetPosition = startPosition;

        // The first cycle starts after startDelay.
        prepareAttackCoroutine = StartCoroutine(PrepareAttack(startDelay));
    }

    IEnumerator PrepareAttack(float delay = 0)
    {
        preparingAttack = true;
        yield return new WaitForSeconds(delay);
        preparingAttack = false;
        particleSleeping.Stop();
        MasterAudio.PlaySound3DAtVector3AndForget("enemy_alert_start", transform.position);
        balloonExclamation.SetTrigger("Show");

        // Direction is chosen only when no jump tween is running.
        if (!isMoving)
        {
            if (path.Length > 0)
            {
                // Walking back uses the opposite of the step that led here. For path [Right,
                // Right, Up], returning at index 2 gives Down, which undoes the Up.
                direction = pathIncrementDirection == 1 ? path[pathIndex] : Extensions.OpositeDirection(path[pathIndex]);
            } else
            {
                // With an empty path the robot only jumps in place.
                attackInTheSameFloor = true;
            }
            targetPosIndex = new int[] { currentPosIndex[0], currentPosIndex[1] };
            switch (direction)
            {
                case Extensions.Direction.Down: MoveDown(); targetPosIndex[1]++; break;
                case Extensions.Direction.Up: MoveUp(); targetPosIndex[1]--; break;
                case Extensions.Direction.Left: MoveLeft(); targetPosIndex[0]--; break;
                case Extensions.Direction.Right: MoveRight(); targetPosIndex[0]++; break;
            }
        }

        yield return new WaitForSeconds(0.4f);

        if (!isMoving)
        {
            isMoving = true;

            MasterAudio.PlaySound3DAtVector3AndForget("enemy_toyRobot_step_jump", transform.position);
            MasterAudio.PlaySound3DAtVector3AndForget("enemy_alert_end", transform.position);
            //Jump
            animator.SetTrigger("Jump");
            balloonExclamation.SetTrigger("Hide");

            // When the player holds the target tile, the robot jumps in place rather than onto
            // them. EndMove's neighbourhood check then hurts the player.
            if (LocationManager.Instance.IsPlayer(targetPosIndex))
                attackInTheSameFloor = true;

            if (attackInTheSameFloor)
            {
                attackDir = Vector2.zero;
                attackInTheSameFloor = false;
                // No tween runs here, so EndMove is invoked directly after moveTime.
                Invoke(nameof(EndMove), moveTime);
            } else
            {
                attackDir = moveDirection;
                targetPosition = transform.localPosition + new Vector3(moveDirection.x, moveDirection.y, 0) * GameManager.tileDistance;
                transform.DOLocalMove(targetPosition, moveTime).SetEase(curveMove).OnComplete(EndMove);

                shadowTransform.DOKill();
                shadowTransform.SetScale(1);
                // The shadow shrinks over half the jump and returns over the other half.
                shadowTransform.DOScale(0.6f, moveTime / 2).SetEase(curveMove).SetLoops(2, LoopType.Yoyo);
                // The grid position is committed 60% into the jump.
                Invoke(nameof(ChangePosition), moveTime * 0.6f);

                //Flip
                if (attackDir.x == -1)
                {
                    spriteRenderer.flipX = true;
                }
                else if (attackDir.x == 1)
                {
                    spriteRenderer.flipX = false;
                }
            }



            // The attack sound and particles play 0.35 s into the jump.
            yield return new WaitForSeconds(0.35f);

            MasterAudio.PlaySound3DAtVector3AndForget("enemy_toyRobot_attack", transform.position);
            particleAttack.Play();

        }
    }

    private void ChangePosition()
    {
        // The tile is checked again mid-air. If it is blocked or holds the player, the jump
        // reverts, and pathIndex is not advanced, so the same step is retried next cycle.
        if (!LocationManager.Instance.AboveFloorIsEmpty(targetPosIndex) ||
            LocationManager.Instance.IsPlayer(targetPosIndex))
        {
            transform.DOKill();
            targetPosition = lastTargetPosition;
            transform.DOLocalMove(targetPosition, moveTime / 2).SetEase(Ease.InOutQuad).OnComplete(EndMove);
        } else
        {
            LocationManager.Instance.ChangeObjectPosition(currentPosIndex, targetPosIndex, "E");

            lastTargetPosition = targetPosition;
            currentPosIndex = new int[] { targetPosIndex[0], targetPosIndex[1] };

            // The index advances only after a committed step.
            pathIndex += pathIncrementDirection;

            // For a non-looping path of length 3, forward steps use indices 0, 1 and 2. Reaching 3
            // sets the index to 2 with direction -1, so steps 2, 1 and 0 are reversed. Dropping to
            // -1 resets it to 0 going forward. A looping path wraps to 0.
            if (pathIndex == path.Length)
            {
                if (isLoop)
                {
                    pathIndex = 0;
                    pathIncrementDirection = 1;
                } else
                {
                    pathIndex--;
                    pathIncrementDirection = -1;
                }
            } else if (pathIndex < 0 && !isLoop)
            {
                pathIndex = 0;
                pathIncrementDirection = 1;
            }

            // Depths follow the new row: particles 8, shadow 2, sprite 9.
            particleAttack.UpdateParticleDepth(currentPosIndex[1], 8);
            spriteShadow.UpdateSpriteDepth(currentPosIndex[1], 2);
            spriteRenderer.UpdateSpriteDepth(currentPosIndex[1], 9);
        }

    }


    public void EndMove()
    {
        isMoving = false;

        // Landing damages a player within one tile for 1, whether the jump was committed, reverted
        // or made in place.
        if (LocationManager.Instance.IsPlayerInNeighborhood(currentPosIndex, 1, false))
            GameManager.Instance.player.ReceiveAttack(Vector3.zero, 1, "ToyRobot");
 
           // The next cycle waits attackDelay before its warning.
           prepareAttackCoroutine =  StartCoroutine(PrepareAttack(attackDelay));
            MasterAudio.PlaySound3DAtVector3AndForget("enemy_toyRobot_step", transform.position);
    }

    void MoveUp()
    {
        direction = Extensions.Direction.Up;
        moveDirection = new Vector2(0, 1);
    }

    void MoveRight()
    {
        spriteRenderer.flipX = false;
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
        direction = Extensions.Direction.Left;
        moveDirection = new Vector2(-1, 0);
    }

    private void EndAttack()
    {
    }
    public override bool ReceiveAttack(Vector3 dir, int damage = 1, bool isCritical = false)
    {
        if (invulnerable) return false;

        direction = Extensions.Direction.None;

        Invoke("EndDamage", 1f);

        //Type
        if (isCritical && hp >= 2)
        {
            GameManager.Instance.ingameUI.AnimateCritical(transform.GetLocalPositionCustomY(1));
        }

        hp = Mathf.Clamp(hp - damage, 0, 999);

        // At 2 hp the hearts are revealed. At 1 hp the second heart empties, and the hearts pulse,
        // or are revealed if hp skipped past 2. At 0 hp the first heart empties and all hearts
        // fade.
        switch (hp)
        {
            case 2:
                heartsParent.gameObject.SetActive(true);
                heartsParent.DOScaleY(1, 0.5f).SetEase(Ease.OutBack);
                break;
            case 1:
                spriteRendererHearts[1].sprite = spritesEmptyHearth;
                if (heartsParent.gameObject.activeSelf)
                {
                    heartsParent.DOScale(1.4f, 0.1f).SetEase(Ease.Linear).SetLoops(2, LoopType.Yoyo);
                }
                else
                {
                    heartsParent.gameObject.SetActive(true);
                    heartsParent.DOScaleY(1, 0.5f).SetEase(Ease.OutBack);
                }
                break;
            case 0:
                spriteRendererHearts[0].sprite = spritesEmptyHearth;
                for (int i = 0; i < spriteRendererHearts.Length; i++)
                    spriteRendererHearts[i].DOFade(0, 0.3f);
                break;
        }

        DOTween.To(() => spriteRenderer.material.GetFloat("_FlashAmount"), x => spriteRenderer.material.SetFloat("_FlashAmount", x), 1, 0.125f).SetLoops(2, LoopType.Yoyo);

        body.DOScale(new Vector2(0.8f, 1.1f), 0.1f).SetLoops(2, LoopType.Yoyo).SetEase(Ease.OutBack);
        body.DOLocalMove(body.localPosition + (dir * 0.35f), 0.15f).SetLoops(2, LoopType.Yoyo);

        // A critical hit doubles the shake duration to 0.16 and raises the strength to 4.5.
        CameraController.Shake(0.08f + (isCritical ? 0.08f : 0), 2.5f + (isCritical ? 2 : 0), 0f);

        if (hp <= 0)
        {
            Die();
        }
        else
        {
            if (particleHit != null)
                particleHit.Play();

            // A hit during the wait restarts the cycle after 0.3 s as a jump in place that strikes
            // neighbours. Hits during the wind-up or the jump leave the cycle running.
            if (preparingAttack)
            {
                if (prepareAttackCoroutine != null)
                    StopCoroutine(prepareAttackCoroutine);

                attackInTheSameFloor = true;
                prepareAttackCoroutine = StartCoroutine(PrepareAttack(0.3f));
            }

        }

        return true;
    }

    public override void OnDie()
    {
        base.OnDie();

        // The running cycle and pending callbacks are stopped. The "E" entry is then cleared so
        // the tile is free.
        if (prepareAttackCoroutine != null)
            StopCoroutine(prepareAttackCoroutine);
        heartsParent.gameObject.SetActive(false);
        particleSleeping.Stop();

        CancelInvoke(nameof(ChangePosition));
        CancelInvoke(nameof(EndMove));
        transform.DOKill();
        balloonExclamation.SetTrigger("Hide");
        LocationManager.Instance.RemoveObjectFromPosition(currentPosIndex, "E");

        // For example, a GetCoinDrop of 3 with luck drops 6 bronze coins.
        int coinsToDrop = (GameManager.Instance.player.WillHaveLucky() ? 2 : 1) * GetCoinDrop(coinDrops);
        ItemManager.Instance.DropCoins(ItemManager.CoinType.Bronze, transform.localPosition, currentPosIndex, coinsToDrop, 1);
    }


}

/*
 * Drives a grid enemy that sleeps between steps. Each cycle it wakes and shows an alert, then
 * either jumps one tile along its path or stays put, puffs poison, and puts the player to sleep if
 * they are next to it when the move ends. PrepareAttack starts the jump, ChangePosition commits or
 * cancels the grid move partway through, and EndMove schedules the next PrepareAttack. These steps
 * share their state through fields such as isMoving, targetPosIndex and pathIndex, and
 * ReceiveAttack can restart the cycle early while the enemy is still waiting.
 */
using UnityEngine;
using DG.Tweening;
using System.Collections;
using DarkTonic.MasterAudio;

public class EnemySleepyMushroom : Enemy
{
    public AnimationCurve curveMove;
    public float moveTime = 0.2f;
    public Sprite spriteNormal, spriteAwake;
    public ParticleSystem particlePoison, particleSleeping;

    /// <summary>
    /// Health bar for the last two hit points; it stays invisible until hp first drops to 2 or 1.
    /// </summary>
    public Transform heartsParent;
    public SpriteRenderer[] spriteRendererHearts;
    public Sprite spritesEmptyHearth;

    Vector2 moveDirection;
    private int pathIndex;
    /// <summary>
    /// Grid cell the current step aims at, as column and row; rows grow downward, so Down adds 1 to
    /// index 1 while moveDirection.y is -1.
    /// </summary>
    private int[] targetPosIndex;
    private Vector3 startPosition;
    private Vector3 targetPosition;
    /// <summary>
    /// World position of the last committed cell; ChangePosition slides back here when the
    /// destination turns out to be blocked.
    /// </summary>
    private Vector3 lastTargetPosition;
    private Vector3 attackDir;
    private bool isMoving = false;
    /// <summary>
    /// True only during the opening wait of PrepareAttack; ReceiveAttack uses it to cut that wait
    /// short.
    /// </summary>
    private bool preparingAttack = false;
    private float attackDelay = 1.8f;
    private IEnumerator prepareAttackCoroutine;
    private bool willDamagePlayer = false;

    public float startMoveDelay = 1f;
    /// <summary>
    /// When set, the next jump lands in place instead of moving; PrepareAttack clears it once used.
    /// </summary>
    private bool attackInTheSameFloor = false;

    Extensions.Direction direction = Extensions.Direction.None;
    /// <summary>
    /// +1 walks path forward; -1 walks it backward by taking the opposite of each entry.
    /// </summary>
    private int pathIncrementDirection = 1;

    private CoinDropRate[] coinDrops = new[]
    {
        new CoinDropRate(2, 10),
        new CoinDropRate(3, 90),
    };

    public override void Awake()
    {
        base.Awake();

        targetPosIndex = new int[2] { currentPosIndex[0], currentPosIndex[1] };
        // Vector2.right gives scale (1,0,0), so the hearts stay flat and unseen until
        // ReceiveAttack tweens Y to 1.
        heartsParent.localScale = Vector2.right;
    }

    public override void WakeUp()
    {
        startPosition = transform.localPosition;
        lastTargetPosition = startPosition;
        targetPosition = startPosition;
        // The running coroutine is kept so ReceiveAttack and OnDie can stop it.
        prepareAttackCoroutine = PrepareAttack(startDelay);
        StartCoroutine(prepareAttackCoroutine);
    }

    IEnumerator PrepareAttack(float delay = 0f)
    {
        preparingAttack = true;
        yield return new WaitForSeconds(delay);
        preparingAttack = false;
        particleSleeping.Stop();

        MasterAudio.PlaySound3DAtVector3AndForget("enemy_sleepyMushroom_awake", transform.position);
        MasterAudio.PlaySound3DAtVector3AndForget("enemy_alert_start", transform.position);

        balloonExclamation.SetTrigger("Show");
        animator.SetTrigger("Prepare");

        if (!isMoving)
        {
            // With an empty path the enemy never changes cell, and direction keeps its previous
            // value.
            if (path.Length > 0)
                direction = pathIncrementDirection == 1 ? path[pathIndex] : path[pathIndex].OpositeDirection();
            else
                attackInTheSameFloor = true;

            targetPosIndex = new int[2] { currentPosIndex[0], currentPosIndex[1] };
            switch (direction)
            {
                case Extensions.Direction.None:
                    break;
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
        }
        yield return new WaitForSeconds(0.4f);

        if (!isMoving)
        {
            isMoving = true;

            MasterAudio.PlaySound3DAtVector3AndForget("enemy_sleepyMushroom_step_jump", transform.position);
            MasterAudio.PlaySound3DAtVector3AndForget("enemy_alert_end", transform.position);

            animator.SetTrigger("Jump");
            balloonExclamation.SetTrigger("Hide");

            // A player standing on the destination turns the jump into an in-place attack, so the
            // enemy never lands on them.
            if (LocationManager.Instance.IsPlayer(targetPosIndex))
                attackInTheSameFloor = true;

            if (attackInTheSameFloor)
            {

                attackDir = Vector2.zero;
                attackInTheSameFloor = false;
                Invoke(nameof(EndMove), moveTime);
            }
            else
            {
                attackDir = moveDirection;
                // moveDirection is a unit vector, so this is exactly one tile; for example, Left
                // gives (-1,0,0) times tileDistance.
                targetPosition = transform.localPosition + new Vector3(moveDirection.x, moveDirection.y, 0) * GameManager.tileDistance;
                transform.DOLocalMove(targetPosition, moveTime).SetEase(curveMove).OnComplete(EndMove);

                shadowTransform.DOKill();
                shadowTransform.SetScale(1);
                // Two yoyo loops of moveTime/2 shrink the shadow to 0.6 and back over the whole
                // jump.
                shadowTransform.DOScale(0.6f, moveTime / 2).SetEase(curveMove).SetLoops(2, LoopType.Yoyo);

                // The grid cell changes at 60% of the jump, so the occupancy check happens mid-air
                // and can still abort the landing.
                Invoke(nameof(ChangePosition), moveTime * 0.6f);

                if (attackDir.x == -1)
                    spriteRenderer.flipX = true;
                else if (attackDir.x == 1)
                    spriteRenderer.flipX = false;
            }

            yield return new WaitForSeconds(0.35f);
            MasterAudio.PlaySound3DAtVector3AndForget("enemy_sleepyMushroom_poison", transform.position);
            particlePoison.Play();
        }
    }

    void PlayParticle()
    {
        particlePoison.Play();
    }

    void ChangePosition()
    {
        // On a blocked or player-occupied cell, the tween is killed and the enemy slides back in
        // half of moveTime. pathIndex is not advanced, so the next cycle retries the same step.
        if (!LocationManager.Instance.AboveFloorIsEmpty(targetPosIndex) || LocationManager.Instance.IsPlayer(targetPosIndex))
        {
            transform.DOKill();

            targetPosition = lastTargetPosition;
            transform.DOLocalMove(targetPosition, moveTime / 2).SetEase(Ease.InOutQuad).OnComplete(EndMove);
            return;
        }

        LocationManager.Instance.ChangeObjectPosition(currentPosIndex, targetPosIndex, "E", false);

        lastTargetPosition = targetPosition;
        currentPosIndex = new int[] { targetPosIndex[0], targetPosIndex[1] };
        pathIndex += pathIncrementDirection;
        // With a 3-step non-looping path, indices run 0, 1, 2 and reach 3, then drop back to 2
        // with direction -1, so the next step undoes path[2]. On the way back, -1 resets to 0 with
        // direction +1. A looping path wraps to 0 instead.
        if (pathIndex == path.Length)
        {
            if (isLoop)
            {
                pathIndex = 0;
                pathIncrementDirection = 1;
            }
            else
            {
                pathIndex -= 1;
                pathIncrementDirection = -1;
            }
        }
        else if (pathIndex < 0)
        {
            if (!isLoop)
            {
                pathIndex = 0;
                pathIncrementDirection = 1;
            }
        }

        // Sorting depth follows the row, so sprites lower on the grid draw in front.
        particlePoison.UpdateParticleDepth(currentPosIndex[1]);
        spriteShadow.UpdateSpriteDepth(currentPosIndex[1], Extensions.Depth.Floor);
        spriteRenderer.UpdateSpriteDepth(currentPosIndex[1], Extensions.Depth.Character);
    }

    /// <summary>
    /// Runs after every jump, whether in place, landed or aborted. Clearing isMoving lets the next
    /// PrepareAttack move. The next cycle begins after attackDelay (1.8 s), and the sleep pose
    /// returns after 1 s, before that.
    /// </summary>
    public void EndMove()
    {
        isMoving = false;
        // The neighbourhood test uses the committed cell, which an aborted move has left
        // unchanged.
        if (LocationManager.Instance.IsPlayerInNeighborhood(currentPosIndex))
            GameManager.Instance.player.Sleep(1.5f);

        prepareAttackCoroutine = PrepareAttack(attackDelay);
        StartCoroutine(prepareAttackCoroutine);

        MasterAudio.PlaySound3DAtVector3AndForget("enemy_sleepyMushroom_step", transform.position);
        Invoke(nameof(Sleep), 1f);
    }

    void Sleep()
    {
        MasterAudio.PlaySound3DAtVector3AndForget("enemy_sleepyMushroom_sleep", transform.position);
        animator.SetTrigger("Sleep");
        particleSleeping.Play();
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

    void EndAttack()
    {

    }

    public override bool ReceiveAttack(Vector3 dir, int damage = 1, bool isCritical = false)
    {
        if (!invulnerable)
        {
            direction = Extensions.Direction.None;

            Invoke("EndDamage", 1f);
            // The critical popup needs hp of at least 2 before damage, so a hit taken at 1 hp
            // shows none.
            if (isCritical && hp >= 2)
            {
                GameManager.Instance.ingameUI.AnimateCritical(transform.GetLocalPositionCustomY(1));
            }

            hp = Mathf.Clamp(hp - damage, 0, 999);
            // Reaching 2 reveals the bar. Reaching 1 empties the second heart and reveals the bar
            // if a bigger hit skipped 2. Reaching 0 empties the first heart and fades both.
            switch (hp)
            {
                case 2:
                    heartsParent.gameObject.SetActive(true);
                    heartsParent.DOScaleY(1, .5f).SetEase(Ease.OutBack);
                    break;
                case 1:
                    spriteRendererHearts[1].sprite = spritesEmptyHearth;
                    if (heartsParent.gameObject.activeSelf)
                    {
                        heartsParent.DOScale(1.4f, .1f).SetEase(Ease.Linear).SetLoops(2, LoopType.Yoyo);
                    }
                    else
                    {
                        heartsParent.gameObject.SetActive(true);
                        heartsParent.DOScaleY(1, .5f).SetEase(Ease.OutBack);
                    }

                    break;
                case 0:
                    spriteRendererHearts[0].sprite = spritesEmptyHearth;
                    for (int i = 0; i < spriteRendererHearts.Length; i++)
                    {
                        spriteRendererHearts[i].DOFade(0, .3f);
                    }
                    break;
            }


            // Tweens the material's _FlashAmount to 1 and back over 0.25 s as a hit flash.
            DOTween.To(() => spriteRenderer.material.GetFloat("_FlashAmount"), x => spriteRenderer.material.SetFloat("_FlashAmount", x), 1, 0.125f).SetLoops(2, LoopType.Yoyo);
            body.DOScale(new Vector2(0.8f, 1.1f), .1f).SetLoops(2, LoopType.Yoyo).SetEase(Ease.OutBack);
            body.DOLocalMove(body.localPosition + dir * 0.35f, 0.15f).SetLoops(2, LoopType.Yoyo);
            // A critical doubles the shake, giving 0.16 and 4.5 instead of 0.08 and 2.5.
            CameraController.Shake(0.08f + (isCritical ? 0.08f : 0), 2.5f + (isCritical ? 2 : 0));

            if (hp <= 0)
                Die();
            else
            {
                if (particleHit != null)
                    particleHit.Play();

                // A hit during the wait restarts it with a 0.3 s delay and forces an in-place
                // attack, so the enemy wakes and puffs poison where it stands.
                if (preparingAttack)
                {
                    StopCoroutine(prepareAttackCoroutine);
                    attackInTheSameFloor = true;
                    prepareAttackCoroutine = PrepareAttack(0.3f);
                    StartCoroutine(prepareAttackCoroutine);
                }
            }
            return true;

        }
        return false;
    }

    public override void OnDie()
    {
        base.OnDie();

        // Stopping the cycle, pending steps and tweens keeps a dead enemy from moving or
        // reclaiming a grid cell.
        StopCoroutine(prepareAttackCoroutine);

        heartsParent.gameObject.SetActive(false);
        particleSleeping.Stop();
        CancelInvoke(nameof(ChangePosition));
        CancelInvoke(nameof(EndMove));
        transform.DOKill();
        balloonExclamation.SetTrigger("Hide");
        // Frees the cell so other objects can enter it.
        LocationManager.Instance.RemoveObjectFromPosition(currentPosIndex, "E");

        // The amount GetCoinDrop returns for the coinDrops table is doubled when WillHaveLucky
        // returns true.
        int totalCoinDrop = (GameManager.Instance.player.WillHaveLucky() ? 2 : 1) * GetCoinDrop(coinDrops);
        ItemManager.Instance.DropCoins(ItemManager.CoinType.Bronze, transform.localPosition, currentPosIndex, totalCoinDrop);
    }
}

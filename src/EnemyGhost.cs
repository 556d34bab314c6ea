/*
 * Drives a ghost enemy that walks a fixed list of one-tile steps while almost invisible, and
 * flashes into view to poison every tile around it when the player is next to it. WakeUp schedules
 * TryMove. TryMove either starts an attack or tweens one tile and schedules ChangePosition, which
 * commits the grid move or bounces back; EndMove then schedules the next TryMove. An attack runs
 * PrepareToAppear, then Appear, then Attack, then AnimateDisappear, and EndDisappear resumes
 * walking. The isMoving, attacking and disappearing flags keep these chains from overlapping, and
 * the player-move event can start an attack between steps.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using DarkTonic.MasterAudio;

public class EnemyGhost : Enemy 
{
    /// <summary>
    /// Seconds each one-tile tween lasts; ChangePosition fires at 60% of it.
    /// </summary>
    public float moveTime = 0.2f;
    /// <summary>
    /// Pause after a finished step before the next one, and the retry delay when the target tile is
    /// occupied.
    /// </summary>
    public float moveDelay = 1.8f;
    public float startMoveDelay = 1.0f;

    [Space]
    public AnimationCurve curveMove;
    public Sprite spriteNormal;
    public Sprite spriteAwake;
    public ParticleSystem particlePoison;

    [Space(10)]
    public Transform heartsParent;
    public SpriteRenderer[] spriteRendererHearts;
    public Sprite spritesEmptyHearth;

    private Vector2 moveDirection;
    private int pathIndex;
    /// <summary>
    /// Grid cell [x, y] of the step in progress; grid y grows downward, so Down increments index 1
    /// while moveDirection.y is -1.
    /// </summary>
    private int[] targetPosIndex;
    private Vector3 startPosition;
    private Vector3 targetPosition;
    /// <summary>
    /// Local position of the last committed cell, used as the bounce-back point when a step is
    /// refused.
    /// </summary>
    private Vector3 lastTargetPosition;
    private Vector3 attackDir;

    private Extensions.Direction direction = Extensions.Direction.None;

    private bool isMoving = false;
    private bool preparingAttack = false;
    private bool attacking = false;

    private bool disappearing = false;
    private Coroutine animateDisappearCoroutine;

    /// <summary>
    /// +1 while walking the path forward, -1 while retracing a non-loop path backward.
    /// </summary>
    private int pathIncrementDirection = 1;

    private bool willDamagePlayer;
    private bool attackInTheSameFloor;

    /// <summary>
    /// Passed to GetCoinDrop in OnDie to pick the coin count.
    /// </summary>
    private CoinDropRate[] coinDrops = new CoinDropRate[2] {
        new CoinDropRate(2, 10),
        new CoinDropRate(3, 90)
    };

    private void OnEnable()
    {
        // Lets the ghost react to the player stepping next to it even while it is idle between
        // steps.
        EventManager.StartListening("PlayerChangePosition", OnPlayerMove);
    }

    private void OnDisable()
    {
        EventManager.StopListening("PlayerChangePosition", OnPlayerMove);
    }

    // Ghost won't spawn normally, he has it's own spawn logic, defined in OnPlayerMove method.
    public override void PrepareToSpawn(float delayToAnimate)
    {
    }

    private void OnPlayerMove()
    {
        // PrepareToAppear ignores the call while attacking or disappearing, so repeated events
        // during an attack do nothing.
        if (LocationManager.Instance.IsPlayerInNeighborhood(currentPosIndex))
        {
            PrepareToAppear();
        }
    }

    public override void Awake()
    {
        base.Awake();

        // Matches the faded alpha used in AnimateDisappear, so the ghost starts in its hidden
        // look.
        spriteRenderer.SetAlpha(0.12f);
        targetPosIndex = new int[2] { currentPosIndex[0], currentPosIndex[1] };
        // Heart bar starts flattened and is only revealed by ReceiveAttack when hp drops to 1.
        heartsParent.localScale = new Vector3(1, 0, 1);

        // this enemy don't has totemRedImage manipulation, so it must be scaled to one here, after it was scaled to zero in 'Enemy.Awake()'
        transform.localScale = Vector3.one;
    }

    public override void WakeUp()
    {
        isHidden = true;

        startPosition = transform.localPosition;
        lastTargetPosition = startPosition;
        targetPosition = startPosition;

        if (LocationManager.Instance.currentStage.world == LocationManager.World.Cave)
        {
            spriteRenderer.color = new Color(0.7f, 0.7f, 0.7f);
        }

        // With an empty path no step is ever scheduled; the ghost stays put but can still attack
        // through OnPlayerMove.
        if (path.Length > 0)
        {
            Invoke("TryMove", startDelay);
        }
    }

    private void TryMove()
    {
        if (!isMoving && !attacking)
        {
            // Backward walking replays each step reversed. Example: path [Right, Down] non-loop
            // walks Right, Down, then Up, Left, then Right again.
            direction = pathIncrementDirection == 1 ? path[pathIndex] : path[pathIndex].OpositeDirection();

            // Fresh array so changing the target cell never alters currentPosIndex.
            targetPosIndex = new int[2] { currentPosIndex[0], currentPosIndex[1] };

            // A direction matching no case leaves the target on the current cell and keeps the
            // previous moveDirection.
            switch (direction)
            {
                case Extensions.Direction.Down:
                    MoveDown();
                    targetPosIndex[1]++;
                    break;
                case Extensions.Direction.Up:
                    MoveUp();
                    targetPosIndex[1]--;
                    break;
                case Extensions.Direction.Left:
                    MoveLeft();
                    targetPosIndex[0]--;
                    break;
                case Extensions.Direction.Right:
                    MoveRight();
                    targetPosIndex[0]++;
                    break;
            }

            // if floor above is not empty (ex: PortalEnter,  Merchant, A key, etc)
            if (!LocationManager.Instance.AboveFloorIsEmpty(targetPosIndex))
            {
                // wait for move delay and try to move again (maybe in the next cycle the path will be clear)
                Invoke("TryMove", moveDelay);
                return;
            }

            // No step is tweened while the player is adjacent; walking resumes from EndDisappear
            // after the attack.
            if (LocationManager.Instance.IsPlayerInNeighborhood(currentPosIndex))
            {
                // if ghost is alreday attacking, must finish it's attack, then try to move to another position (TryMove was invoked at the end of 'Attack()' coroutine)
                if (!attacking)
                {
                    PrepareToAppear();
                }
            }
            else
            {
                isMoving = true;

                // Scene y is the opposite of grid y, so moveDirection already carries the sign
                // flip.
                targetPosition = transform.localPosition + new Vector3(moveDirection.x, moveDirection.y, 0) * GameManager.tileDistance;

                transform.DOLocalMove(targetPosition, moveTime, false).SetEase(curveMove).OnComplete(EndMove);

                shadowTransform.DOKill();
                shadowTransform.SetScale(1.0f);
                // Shadow shrinks to 0.6 and back, spanning 1.2 × moveTime in total.
                shadowTransform.DOScale(0.6f, moveTime * 0.6f).SetEase(curveMove).SetLoops(2, LoopType.Yoyo);

                // Grid commit happens mid-tween (0.12 s with the default 0.2 s) so the occupancy
                // check sees the latest board.
                Invoke("ChangePosition", moveTime * 0.6f);
            }
        }
    }

    private void PrepareToAppear()
    {
        if (!attacking && !disappearing)
        {
            balloonExclamation.SetTrigger("Show");
            MasterAudio.PlaySound3DAtVector3AndForget("enemy_alert_start", transform.position);

            // Faces the player: flipped when the ghost is to the player's right.
            spriteRenderer.flipX = (currentPosIndex[0] > GameManager.Instance.player.currentPosIndex[0]);

            // Set before the 0.8 s warning so TryMove and EndMove stay blocked until EndDisappear
            // clears it.
            attacking = true;
            Invoke("Appear", 0.8f);
        }
    }

    private void Appear()
    {
        // If killed during the warning, nothing runs and the attack chain ends here.
        if (!dead)
        {
            // Registers the ghost on its cell before it becomes visible and attacks.
            LocationManager.Instance.PutObjectOnPosition(currentPosIndex, "E", transform);
            balloonExclamation.SetTrigger("Hide");
            MasterAudio.PlaySound3DAtVector3AndForget("enemy_alert_end", transform.position);

            StartCoroutine(Attack());
        }
    }

    
    private IEnumerator Attack()
    {
        yield return new WaitForSeconds(0.1f);

        MasterAudio.PlaySound3DAtVector3AndForget("enemy_ghost_attack", transform.position);

        spriteRenderer.DOFade(1.0f, 0.2f);
        body.DOScale(1.2f, 0.1f).SetEase(Ease.InOutQuad).SetLoops(2, LoopType.Yoyo);
        particlePoison.Play();

        yield return new WaitForSeconds(0.1f);

        int qty = 0;
        // qty counts every neighbor tile, so prop hits are staggered by index: the third tile gets
        // a 0.06 s delay.
        foreach (TileInfo.Data d in LocationManager.Instance.GetNeighborhoodAboveTiles(currentPosIndex))
        {
            if (dead)
                break;

            switch (d.id)
            {
                case "P":
                    GameManager.Instance.player.ReceiveAttack(Vector2.zero, 1, "Ghost");
                    break;
                case "DP":
                    d.transform.GetComponent<DestructibleProp>().Hit(false, qty * 0.03f);
                    break;
            }

            qty++;
        }

        // Visible and hittable for one second before fading out again.
        isHidden = false;
        animateDisappearCoroutine = StartCoroutine(AnimateDisappear(1));
    }

    private IEnumerator AnimateDisappear(float delay = 0)
    {
        yield return new WaitForSeconds(delay);

        disappearing = true;
        MasterAudio.PlaySound3DAtVector3AndForget("enemy_ghost_disappear", transform.position);

        // The 0.8 s fade lines up with the 0.2 s + 0.6 s waits, so EndDisappear runs as the fade
        // ends.
        spriteRenderer.DOFade(0.12f, 0.8f);

        yield return new WaitForSeconds(0.2f);

        isHidden = true;

        yield return new WaitForSeconds(0.6f);
        EndDisappear();
    }

    private void EndDisappear()
    {
        attacking = false;
        disappearing = false;
        // Walking resumes at once, not after moveDelay.
        TryMove();
    }

    private void ChangePosition()
    {
        // Refused if the cell is now occupied or the player stepped into it; the ghost slides back
        // in half the move time without touching the grid.
        if (!LocationManager.Instance.AboveFloorIsEmpty(targetPosIndex) || LocationManager.Instance.IsPlayer(targetPosIndex))
        {
            transform.DOKill();
            targetPosition = lastTargetPosition;

            transform.DOLocalMove(targetPosition, moveTime / 2.0f, false).SetEase(Ease.InOutQuad).OnComplete(EndMove);
        }
        else
        {
            // Commit order matters: the occupancy record moves from the old cell before
            // currentPosIndex is replaced.
            LocationManager.Instance.ChangeObjectPosition(currentPosIndex, targetPosIndex, "E");
            lastTargetPosition = targetPosition;
            currentPosIndex = new int[2] { targetPosIndex[0], targetPosIndex[1] };

            pathIndex += pathIncrementDirection;
            if (pathIndex == path.Length)
            {
                // if it is a loop path, path index back to the beginning, else begin to invert the path, from the end to the beginning
                if (isLoop)
                {
                    pathIndex = 0;
                    pathIncrementDirection = 1;
                }
                else
                {
                    // After the last step index equals path.Length; stepping back one makes the
                    // last step the first one replayed in reverse.
                    pathIndex--;
                    pathIncrementDirection = -1;
                }
            }
            else if (pathIndex < 0 && !isLoop)
            {
                pathIndex = 0;
                pathIncrementDirection = 1;
            }

            // Sorting depth follows the grid row so the ghost layers correctly against neighbors.
            particlePoison.UpdateParticleDepth(currentPosIndex[1], 8);
            spriteShadow.UpdateSpriteDepth(currentPosIndex[1]);
            spriteRenderer.UpdateSpriteDepth(currentPosIndex[1], 9);
        }
    }

    public void EndMove()
    {
        // During an attack the attack chain calls TryMove itself, so no extra step is scheduled
        // here.
        if (!attacking)
        {
            Invoke("TryMove", moveDelay);
        }

        isMoving = false;
    }

    private void MoveUp()
    {
        direction = Extensions.Direction.Up;
        moveDirection = new Vector2(0f, 1f);
    }

    private void MoveRight()
    {
        // Only horizontal moves change facing; vertical ones keep the last one.
        spriteRenderer.flipX = false;

        direction = Extensions.Direction.Right;
        moveDirection = new Vector2(1f, 0f);
    }

    private void MoveDown()
    {
        direction = Extensions.Direction.Down;
        moveDirection = new Vector2(0f, -1f);
    }

    private void MoveLeft()
    {
        spriteRenderer.flipX = true;

        direction = Extensions.Direction.Left;
        moveDirection = new Vector2(-1f, 0f);
    }

    public override bool ReceiveAttack(Vector3 dir, int damage = 1, bool isCritical = false)
    {
        if (!invulnerable)
        {
            direction = Extensions.Direction.None;

            Invoke("EndDamage", 1f);

            // Critical popup only when the ghost survives at least this check with hp of 2 or more
            // before damage.
            if (isCritical && hp >= 2)
                GameManager.Instance.ingameUI.AnimateCritical(transform.GetLocalPositionCustomY());

            hp = Mathf.Clamp(hp - damage, 0, 999);

            // Example: hp 2 hit for 1 gives hp 1 and the heart bar scales in; hp 1 hit gives 0 and
            // every heart fades. A hit from 2 straight to 0 never shows the bar.
            switch (hp)
            {
                case 1:
                    heartsParent.gameObject.SetActive(true);
                    heartsParent.DOScaleY(1f, 0.5f).SetEase(Ease.OutBack);
                    break;
                case 0:
                    spriteRendererHearts[0].sprite = spritesEmptyHearth;

                    for (int i = 0; i < spriteRendererHearts.Length; i++)
                    {
                        spriteRendererHearts[i].DOFade(0, 0.3f);
                    }
                    break;
            }

            // Pulses the material's _FlashAmount to 1 and back for the hit flash.
            DOTween.To(
                () => { return spriteRenderer.material.GetFloat("_FlashAmount"); },
                (float x) => { spriteRenderer.material.SetFloat("_FlashAmount", x); },
                1, 0.125f).SetLoops(2, LoopType.Yoyo);

            body.DOScale(new Vector2(0.8f, 1.1f), 0.1f).SetEase(Ease.OutBack).SetLoops(2, LoopType.Yoyo);
            // Knockback nudges only the body child, 0.35 units along the hit direction and back.
            body.DOLocalMove(body.localPosition + dir * 0.35f, 0.15f, false).SetLoops(2, LoopType.Yoyo);

            CameraController.Shake(0.08f, 2.5f);

            if (hp <= 0)
            {
                Die();
            }
            else
            {
                if(particleHit != null)
                    particleHit.Play();

                // A surviving ghost fades out again 0.2 s after the hit; the previous fade timer
                // is replaced so only one EndDisappear runs.
                if (!disappearing)
                {
                    if (animateDisappearCoroutine != null)
                        StopCoroutine(animateDisappearCoroutine);

                    animateDisappearCoroutine = StartCoroutine(AnimateDisappear(0.2f));
                }
            }
            return true;
        }
        return false;
    }

    #region sets

    public override void OnDie()
    {
        // Stopping the fade prevents EndDisappear from calling TryMove on a dead ghost.
        if (animateDisappearCoroutine != null)
            StopCoroutine(animateDisappearCoroutine);

        spriteRenderer.DOKill();
        base.OnDie();

        heartsParent.gameObject.SetActive(false);

        EventManager.StopListening("PlayerChangePosition", OnPlayerMove);
        OnDisable();

        // Cancels every scheduled step callback so the dead ghost never moves or re-registers.
        CancelInvoke("TryMove");
        CancelInvoke("ChangePosition");
        CancelInvoke("EndMove");
        transform.DOKill();

        balloonExclamation.SetTrigger("Hide");

        // Frees the grid cell the ghost occupied.
        LocationManager.Instance.RemoveObjectFromPosition(currentPosIndex, "E");

        if (dontDropCoins == false)
        {
            // Lucky players get twice the rolled coin count.
            int qty = (GameManager.Instance.player.WillHaveLucky() ? 2 : 1) * GetCoinDrop(coinDrops);
            ItemManager.Instance.DropCoins(ItemManager.CoinType.Bronze, transform.localPosition, currentPosIndex, qty);
        }
    }
    #endregion
}

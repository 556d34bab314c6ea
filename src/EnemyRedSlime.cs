/*
 * Drives a grid enemy that hops tile by tile along a list of directions and strikes at the tile
 * marked "P" when that tile is its next step. TryMove picks the step and starts the hop tween.
 * ChangePosition commits the grid move mid-hop or sends the slime back. EndMove then either queues
 * the next TryMove or starts an attack. PrepareAttack, Attack and EndAttack form a timed wind-up,
 * strike and repeat-check chain run through Invoke, sharing attackDir and the attacking flag.
 * ReceiveAttack interrupts a hop, updates the heart display and hits back toward the attacker;
 * OnDie cancels the pending Invokes and drops coins.
 */
using DarkTonic.MasterAudio;
using DG.Tweening;
using static Extensions;
using UnityEngine;

public class EnemyRedSlime : Enemy
{
    /// <summary>
    /// Easing shared by the hop tween and the shadow squash, so the shadow shrinks and regrows in
    /// step with the jump.
    /// </summary>
    public AnimationCurve curveMove;

    public Transform heartsParent;
    public SpriteRenderer[] spriteRendererHearts;
    public Sprite spritesEmptyHearth;

    Direction direction;
    Vector2 moveDirection;
    /// <summary>
    /// Index into path of the next step; together with pathIncrementDirection it walks the path
    /// forward, then backward for non-looping paths.
    /// </summary>
    int pathIndex;
    /// <summary>
    /// Grid cell [column, row] of the current step; rows grow downward, so Up subtracts 1 from the
    /// row.
    /// </summary>
    int[] targetPosIndex;

    public float moveTime = 0.2f;

    Vector3 startPosition;
    Vector3 targetPosition;
    /// <summary>
    /// Local position of the last committed cell, the return target when a hop is refused or
    /// interrupted.
    /// </summary>
    Vector3 lastTargetPosition;
    /// <summary>
    /// World-space unit direction of the pending or current attack; the matching grid row offset is
    /// its negated y.
    /// </summary>
    Vector3 attackDir;

    int pathIncrementDirection = 1;
    bool isMoving;
    public float moveDelay = 1f;
	bool attacking;

	/// <summary>
	/// Set when a hop is reversed because the player blocks it; EndMove then calls PrepareAttack
	/// instead of queuing TryMove.
	/// </summary>
	bool willAttack;
	/// <summary>
	/// True while facing up; PrepareAttack compares it with the attack's vertical direction to
	/// decide whether LookFront must fire.
	/// </summary>
	bool lookingBack;


	int blinksRemaining;

	CoinDropRate[] coinDrops = new CoinDropRate[2] { new CoinDropRate(1, 40), new CoinDropRate(2, 60) };

    public override void Awake()
    {
        base.Awake();
        // A fresh array, so later edits to targetPosIndex leave currentPosIndex untouched.
        targetPosIndex = new int[2] { currentPosIndex[0], currentPosIndex[1] };

        // Collapses the heart row to zero height; ReceiveAttack grows its Y scale back to 1 when
        // hp reaches 1.
        heartsParent.localScale = Vector2.right;
    }

    public override void WakeUp()
    {
        startPosition = transform.localPosition;
        lastTargetPosition = startPosition;
        targetPosition = startPosition;
        if (LocationManager.Instance.currentStage.world == LocationManager.World.Cave)
		{
            spriteRenderer.color = new Color(0.7f, 0.7f, 0.7f);
        }
        // With an empty path TryMove is never scheduled here or after an attack, so the slime only
        // acts when hit.
        if (path.Length> 0) Invoke("TryMove", startDelay);
    }

    void TryMove()
    {
		// A hop already under way makes this call do nothing; EndMove queues the next attempt.
		if (!isMoving)
        {
            // Walking backward replays each stored step in the opposite direction, retracing the
            // route.
            direction = pathIncrementDirection == 1 ? path[pathIndex] : path[pathIndex].OpositeDirection();
            targetPosIndex = new int[2] { currentPosIndex[0], currentPosIndex[1] };

            switch (direction)
            {
                case Direction.Down: 
					lookingBack = false;
					MoveDown();
					targetPosIndex[1] += 1;
                    break;
                case Direction.Up:
					lookingBack = true;
					MoveUp();
                    targetPosIndex[1] -= 1;
                    break;
                case Direction.Left:
                    MoveLeft();
                    targetPosIndex[0] -= 1;
                    break;
                case Direction.Right:
                    MoveRight();
                    targetPosIndex[0] += 1;
                    break;
            }

            // The destination is checked before moving: if the player stands there, the slime
            // attacks in place instead of hopping.
            var aboveFlorTileData = LocationManager.Instance.GetAboveFloorTileData(targetPosIndex);

            if (aboveFlorTileData.id == "P")
            {
                attackDir = moveDirection;
                PrepareAttack();
            }
            else
            {
                isMoving = true;

                animator.SetTrigger("Move");
                MasterAudio.PlaySound3DAtVector3AndForget("enemy_redSlime_step_jump", transform.position);


                // Example: moveDirection (1, 0) puts the target one tileDistance to the right in
                // local space.
                targetPosition = transform.localPosition + new Vector3(moveDirection.x, moveDirection.y, 0) * GameManager.tileDistance;

                transform.DOLocalMove(targetPosition, moveTime).SetEase(curveMove).OnComplete(EndMove);
                shadowTransform.DOKill();
                shadowTransform.SetScale(1f);
                // The shadow shrinks to 0.6 over 0.6 * moveTime and yoyos back, 1.2 * moveTime in
                // total.
                shadowTransform.DOScale(0.6f, moveTime * 0.6f).SetEase(curveMove).SetLoops(2, LoopType.Yoyo);
                // The grid move is decided at the peak of the jump; with the default moveTime of
                // 0.2 that is 0.12 s in.
                Invoke("ChangePosition", moveTime * 0.6f);
            }
		}
    }

    /// <summary>
    /// Decides mid-hop whether the hop lands. An occupied cell or the player sends the slime back
    /// to lastTargetPosition. Otherwise grid occupancy, path index and sprite depth move to the new
    /// cell.
    /// </summary>
    void ChangePosition()
    {
        if (!LocationManager.Instance.AboveFloorIsEmpty(targetPosIndex))
        {
            // Killing the forward tween drops its EndMove callback; the return tween supplies its
            // own.
            transform.DOKill();
            targetPosition = lastTargetPosition;
            transform.DOLocalMove(targetPosition, moveTime / 2).SetEase(Ease.InOutQuad).OnComplete(EndMove);
            return;
        }


        var aboveFloorTile = LocationManager.Instance.GetAboveFloorTileData(targetPosIndex).id;

        if (aboveFloorTile == "P")
        {
            transform.DOKill();
            targetPosition = lastTargetPosition;

            attackDir = moveDirection;

            willAttack = true;
            transform.DOLocalMove(targetPosition, moveTime / 2).SetEase(Ease.InOutQuad).OnComplete(EndMove);
        }
        else
        {
            // Moves this enemy's "E" entry in the location grid from the old cell to the new one.
            LocationManager.Instance.ChangeObjectPosition(currentPosIndex, targetPosIndex, "E");

            lastTargetPosition = targetPosition;

            currentPosIndex = new int[2] { targetPosIndex[0], targetPosIndex[1] };

            // Example for a 3-step non-looping path: indexes run 0, 1, 2, reach 3 and fall back to
            // 2 with direction -1, then run 2, 1, 0, reach -1 and reset to 0 with direction 1.
            pathIndex += pathIncrementDirection;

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
            else if (pathIndex < 0 && !isLoop)
            {
                pathIndex = 0;

                pathIncrementDirection = 1;
            }


            // Depth is recomputed from the new row for both the shadow and the body.
            spriteShadow.UpdateSpriteDepth(currentPosIndex[1], 2);
            spriteRenderer.UpdateSpriteDepth(currentPosIndex[1]);
        }
    }

    /// <summary>
    /// The Move methods set the step's world direction; only the horizontal ones change flipX, so
    /// vertical steps keep the last horizontal facing.
    /// </summary>
    void MoveUp()
    {
		direction = Direction.Up;
		moveDirection = new Vector2(0, 1);

    }

    void MoveRight()
    {
        spriteRenderer.flipX = false;
        direction = Direction.Right;
        moveDirection = new Vector2(1, 0);

    }

    void MoveDown()
    {
        direction = Direction.Down;
        // World y is -1 for Down while the grid row rises by 1; the two axes run opposite
        // throughout the class.
        moveDirection = new Vector2(0, -1);
    }

    void MoveLeft()
    {
        spriteRenderer.flipX = true;
        direction = Direction.Left;
        moveDirection = new Vector2(-1, 0);
    }

    /// <summary>
    /// Does nothing while an attack is running, so the Attack/EndAttack chain is never started
    /// twice at once.
    /// </summary>
    public void PrepareAttack()
    {

        if (!attacking)
        {
            if (attackDir.x == -1) spriteRenderer.flipX = true;
            else if (attackDir.x == 1) spriteRenderer.flipX = false;

            // LookFront switches between the front and back views, so it fires only when the
            // attack's vertical direction differs from the current view.
            if (lookingBack && attackDir.y == -1) { animator.SetTrigger("LookFront"); lookingBack = false; }
            else if (!lookingBack && attackDir.y == 1) { animator.SetTrigger("LookFront"); lookingBack = true; }

            MasterAudio.PlaySound3DAtVector3AndForget("enemy_alert_start", transform.position);

            MasterAudio.PlaySound3DAtVector3AndForget("enemy_redSlime_attack_pre", transform.position,
                delaySoundTime: 0.4f);
            balloonExclamation.SetTrigger("Show");
			attacking = true;
			willAttack = false;
            // Cancels any queued hop so the slime stays put during the attack; Attack reschedules
            // TryMove.
            CancelInvoke("TryMove");

            // The wind-up starts after 0.4 s, matching the delayed pre-attack sound, and ends at
            // 0.7 s when Attack runs.
            body.DOScale(0.75f, 0.3f).SetDelay(0.4f);
            body.DOLocalMove(body.localPosition - attackDir * 0.42f, 0.3f).SetEase(Ease.OutBack).SetDelay(0.4f);

            Invoke("Attack", 0.7f);
        }

    }

	/// <summary>
	/// Lunges the body 0.65 toward attackDir and returns within 0.4 s. The player takes 2 damage
	/// only if the adjacent cell still holds "P" at this moment.
	/// </summary>
	void Attack()
    {
        MasterAudio.PlaySound3DAtVector3AndForget("enemy_redSlime_attack", transform.position);
        MasterAudio.PlaySound3DAtVector3AndForget("enemy_alert_end", transform.position);

        balloonExclamation.SetTrigger("Hide");
        body.DOScale(1.1f, 0.25f).SetEase(Ease.OutBack);
        body.DOLocalMove(Vector3.zero + attackDir * 0.65f, 0.25f);

        body.DOScale(1f, 0.15f).SetDelay(0.25f);
        body.DOLocalMove(Vector3.zero, 0.15f).SetDelay(0.25f);

        //Check attack hit:
        if (LocationManager.Instance.GetAboveFloorTileData(new int[2] {
            currentPosIndex[0] + (int)attackDir.x,
            currentPosIndex[1] - (int)attackDir.y }).id == "P")
        {
            // The checked row is the current row minus attackDir.y; for example attackDir (0, -1)
            // checks the row below.
            GameManager.Instance.player.ReceiveAttack(attackDir, 2, "Red Slime");
        }


        // A downward lunge overlaps the row below, so the body's depth uses that row until
        // EndAttack restores it.
        if (attackDir.y < 0) spriteRenderer.UpdateSpriteDepth(currentPosIndex[1] - (int)attackDir.y);

        Invoke("EndAttack", 0.45f);

        // Path-less slimes stay still after attacking; the others resume hopping 1 s later.
        if (path.Length > 0) Invoke("TryMove", 1f);
    }


	/// <summary>
	/// Clears attacking and, if the player still stands in the attacked cell, starts another
	/// wind-up at once.
	/// </summary>
	void EndAttack()
	{
        attacking = false;
        if (attackDir.y < 0) spriteRenderer.UpdateSpriteDepth(currentPosIndex[1]);


        var aboveFlorTile = LocationManager.Instance.GetAboveFloorTileData(new int[2] {
            currentPosIndex[0] + (int)attackDir.x,
            currentPosIndex[1] - (int)attackDir.y }).id;

        if (aboveFlorTile == "P")
        {
            PrepareAttack();
        }
    }

    /// <summary>
    /// Runs when a hop or a return tween finishes.
    /// </summary>
    public void EndMove()
    {
        isMoving = false;

        MasterAudio.PlaySound3DAtVector3AndForget("enemy_redSlime_step", transform.position);

        if(willAttack)
        {
            PrepareAttack();

        }
        else
            Invoke("TryMove", moveDelay);
    }

    /// <summary>
    /// Toggles alpha between 0 and 1 every 0.075 s, one toggle per remaining blink, resetting RGB
    /// to white each time.
    /// </summary>
    void Blink()
    {
		spriteRenderer.color = new Color(1f, 1f, 1f, spriteRenderer.color.a == 1f ? 0 : 1);
		blinksRemaining -= 1;
		if (blinksRemaining > 0) Invoke("Blink", 0.075f);
    }


    /// <summary>
    /// Returns false with no effect while invulnerable; otherwise it applies damage, plays the hit
    /// effects and either dies or hits back.
    /// </summary>
    public override bool ReceiveAttack(Vector3 dir, int damage = 1, bool isCritical = false)
    {
        if (!invulnerable)
        {
            OnReceiveAttack();
            direction = Direction.None;
            Invoke("EndDamage", 1f);

            // The critical popup shows only when hp before this hit is at least 2.
            if (isCritical && hp >=2)
            {
                GameManager.Instance.ingameUI.AnimateCritical(transform.GetLocalPositionCustomY(0.8f));
            }

            // hp never drops below 0; for example hp 3 with damage 2 leaves 1, which reveals the
            // hearts.
            hp = Mathf.Clamp(hp - damage, 0, 999);

            switch (hp)
            {
                case 1:
                    heartsParent.gameObject.SetActive(true);
                    heartsParent.DOScaleY(1f, 0.5f).SetEase(Ease.OutBack);
                    break;
                case 0:
                    // Only the first heart gets the empty sprite before every heart fades out.
                    spriteRendererHearts[0].sprite = spritesEmptyHearth;
                    for (int i = 0; i < spriteRendererHearts.Length; ++i)
                    {
                        spriteRendererHearts[i].DOFade(0, 0.3f);
                    }
                    break;
            }

            // Tweens the material's _FlashAmount to 1 and back, 0.25 s in total.
            DOTween.To(() => spriteRenderer.material.GetFloat("_FlashAmount"), x => spriteRenderer.material.SetFloat("_FlashAmount", x), 1f, 0.125f).SetLoops(2, LoopType.Yoyo);

            // Clears any wind-up or lunge tween and resets the body to scale 1 at the origin, so
            // the hit reaction starts from there.
            body.DOKill();
            body.SetScale(1f);
            body.localPosition = Vector3.zero;
            body.DOScale(new Vector3(0.8f, 1.1f, 1f), 0.1f).SetEase(Ease.OutBack).SetLoops(2, LoopType.Yoyo);
            body.DOLocalMove(body.localPosition + dir * 0.35f, 0.15f).SetLoops(2, LoopType.Yoyo);

            // Critical hits double the shake duration (0.16 instead of 0.08) and raise its second
            // argument from 2.5 to 4.5.
            CameraController.Shake(0.08f + (isCritical ? 0.08f : 0f), 2.5f + (isCritical? 2:0));

            if (hp <= 0) Die();
            else
            {
                if (particleHit != null) particleHit.Play();


                // An interrupted hop goes back to the last committed cell, and cancelling
                // ChangePosition keeps the grid on the old cell. This return tween has no EndMove,
                // so hopping resumes through the TryMove that Attack schedules.
                if (isMoving)
                {
                    transform.DOKill();
                    CancelInvoke("ChangePosition");
                    targetPosition = lastTargetPosition;

                    transform.DOLocalMove(targetPosition, moveTime / 2).SetEase(Ease.InOutQuad);
                    isMoving = false;
                }


                // attackDir is the reverse of the hit direction, so the counterattack aims back
                // toward the attacker; PrepareAttack runs 0.4 s later.
                if (!attacking)
                {
                    CancelInvoke("TryMove");
                    attackDir = -dir;
                    if (isMoving)
                        willAttack = true;
                    else Invoke("PrepareAttack", 0.4f);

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

        // Every pending step of the move and attack chains is cancelled, so no Invoke fires on the
        // dead slime.
        CancelInvoke("PrepareAttack");
        CancelInvoke("Attack");
        CancelInvoke("EndAttack");
        CancelInvoke("ChangePosition");
        CancelInvoke("TryMove");

        transform.DOKill();
        balloonExclamation.SetTrigger("Hide");

        if (!dontDropCoins)
        {
            // The coin count comes from GetCoinDrop over coinDrops and is doubled when
            // WillHaveLucky returns true.
            int amount = (GameManager.Instance.player.WillHaveLucky() ? 2 : 1) * GetCoinDrop(coinDrops);
            ItemManager.Instance.DropCoins(ItemManager.CoinType.Bronze, transform.localPosition, currentPosIndex, amount);
        }
    }
}

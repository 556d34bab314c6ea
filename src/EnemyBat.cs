/*
 * Drives a grid-based bat enemy that walks a list of directions, chases the player when the
 * location manager reports the player nearby, walks back to its start cell once the player leaves,
 * and lunges at the player when the player holds the cell it is about to enter. Control passes
 * through Invoke timers. WakeUp schedules TryMove, which picks a step and either starts a move
 * tween or calls PrepareAttack. ChangePosition, at 60% of the tween, commits the grid move or
 * bounces back, and EndMove schedules the next TryMove or an attack. The flags isMoving, attacking
 * and willAttack keep these timers from overlapping, and ReceiveAttack and OnDie cancel pending
 * calls.
 */
using UnityEngine;
using DG.Tweening;
using static Extensions;
using System.Collections.Generic;
using System.Linq;
using NesScripts.Controls.PathFind;
using DarkTonic.MasterAudio;

public class EnemyBat : Enemy {

    /// <summary>
    /// Step chosen by TryMove for the current move; a received hit sets it to None.
    /// </summary>
    Direction direction;

    public Transform heartsParent;
    public SpriteRenderer[] spriteRendererHearts;
    public Sprite spritesEmptyHearth;

    bool followingPath;
    public Transform spriteFollowing;

    int pathIndex;
    /// <summary>
    /// 1 walks the path forward; -1 walks a non-looping path backward, replaying each entry with
    /// OpositeDirection.
    /// </summary>
    int pathIncrementDirection = 1;
    bool returningToStartPosition;
    /// <summary>
    /// Grid cell being entered, stored as {column, row}; rows grow downward, so a Down step
    /// increments index 1.
    /// </summary>
    int[] targetPosIndex;
    int[] startPosIndex;

    Vector3 startPosition;
    Vector3 targetPosition;
    Vector3 lastTargetPosition;
    Vector2 moveDirection;
    Vector3 attackDir;

    public float moveTime = 0.2f;
    public float moveTimeFollowing = 0.15f;
    float currentMoveTime;
    public AnimationCurve curveMove;

    bool isMoving;
    bool attacking;
    bool willAttack;
    public float moveDelay = 1f;

    int blinksRemaining;

    Enemy.CoinDropRate[] coinDrops = {
        new Enemy.CoinDropRate(1, 40),
        new Enemy.CoinDropRate(2, 60)
    };
    bool lookingBack;

    public SpriteRenderer spritePath;

    public override void Awake() {
        base.Awake();

        // Copied rather than assigned, because TryMove mutates targetPosIndex in place and would
        // otherwise move currentPosIndex too.
        targetPosIndex = new int[] { currentPosIndex[0], currentPosIndex[1] };

        // Vector2.right collapses the hearts to zero height; ReceiveAttack grows Y back to 1 when
        // hp drops to 1.
        heartsParent.localScale = Vector2.right;
        followingPath = true;

        spriteFollowing.SetScale(0);
    }

    public override void WakeUp() {
        currentMoveTime = moveTime;
        // The start cell and position recorded here are where the bat returns after a chase and
        // where the patrol restarts.
        startPosIndex = new int[] { currentPosIndex[0], currentPosIndex[1] };
        startPosition = transform.localPosition;
        lastTargetPosition = startPosition;
        targetPosition = startPosition;
        // With an empty path, no movement loop is scheduled here.
        if (path.Length > 0) {
            Invoke("TryMove", startDelay);
        }
    }

    void TryMove() {

        // Stops a second move tween from starting while one is still running.
        if (!isMoving) {

            if (LocationManager.Instance.IsPlayerInNeighborhood(currentPosIndex, 3)) {

                // The chase transition (trigger, sound, indicator) runs once, when patrol or
                // return mode is left.
                if (followingPath || returningToStartPosition) {
                    followingPath = false;
                    returningToStartPosition = false;
                    animator.SetTrigger("Follow");
                    MasterAudio.PlaySound3DAtVector3AndForget("enemy_bat_follow", transform.position);
                    spriteFollowing.DOScale(1, 0.2f).SetEase(Ease.OutBack);
                }

                List<Point> foundPath = LocationManager.Instance.currentLocation.FindPath(currentPosIndex, GameManager.Instance.player.currentPosIndex);
                // Step toward the first path point; the row difference is negated so a smaller row
                // gives a positive y. For example, a bat at (4,5) whose first point is (4,4)
                // yields {0,1}. With no path, it faces the player horizontally.
                direction = foundPath.Count > 0 ? Extensions.ToDirection(new int[] { foundPath[0].x - currentPosIndex[0], currentPosIndex[1] - foundPath[0].y }) : GameManager.Instance.player.currentPosIndex[0] > currentPosIndex[0] ? Direction.Right : Direction.Left;
                currentMoveTime = moveTimeFollowing;

                if (foundPath.Count > 0) {
                    if (GameManager.Instance.player.currentPosIndex[0] > currentPosIndex[0]) {
                        spriteRenderer.flipX = false;
                        spriteShadow.flipX = false;
                    } else {
                        spriteRenderer.flipX = true;
                        spriteShadow.flipX = true;
                    }
                }
            } else {

                currentMoveTime = moveTime;

                if (followingPath) {
                    // While walking backward, the entry at pathIndex is reversed, so the bat
                    // retraces the step that led it there.
                    direction = pathIncrementDirection == 1 ? path[pathIndex] : path[pathIndex].OpositeDirection();
                } else {
                    if (!returningToStartPosition) {
                        returningToStartPosition = true;
                        animator.SetTrigger("Idle");
                        spriteFollowing.DOScale(0, 0.2f);
                    }

                    if (returningToStartPosition) {
                        // Reaching the start cell resets the patrol to index 0, moving forward.
                        if (currentPosIndex.SequenceEqual(startPosIndex)) {
                            followingPath = true;
                            returningToStartPosition = false;
                            pathIndex = 0;
                            pathIncrementDirection = 1;
                            direction = path[pathIndex];
                        } else {
                            List<Point> foundPath = LocationManager.Instance.currentLocation.FindPath(currentPosIndex, startPosIndex);
                            // When no path home is found, the bat tries Up.
                            direction = foundPath.Count > 0 ? Extensions.ToDirection(new int[] { foundPath[0].x - currentPosIndex[0], currentPosIndex[1] - foundPath[0].y }) : Direction.Up;
                        }
                    }
                }
            }

            targetPosIndex = new int[] { currentPosIndex[0], currentPosIndex[1] };

            // Down increments the row while moveDirection points to negative y, because grid rows
            // and world y run in opposite directions.
            switch (direction) {
                case Direction.Down:
                    lookingBack = false;
                    MoveDown();
                    targetPosIndex[1]++;
                    break;
                case Direction.Up:
                    lookingBack = true;
                    MoveUp();
                    targetPosIndex[1]--;
                    break;
                case Direction.Left:
                    MoveLeft();
                    targetPosIndex[0]--;
                    break;
                case Direction.Right:
                    MoveRight();
                    targetPosIndex[0]++;
                    break;
            }

			// A target tile with id "P" holds the player, so the bat attacks instead of moving.
			// Any other occupant makes it wait moveDelay and retry.
			string idAux = LocationManager.Instance.GetAboveFloorTileData(targetPosIndex).id;
			if (idAux == "P") {
                attackDir = moveDirection;
                PrepareAttack();
            }
			else if (!LocationManager.Instance.AboveFloorIsEmpty(targetPosIndex)) {
                Invoke("TryMove", moveDelay);
				return;
			}
            else {
                isMoving = true;
                MasterAudio.PlaySound3DAtVector3AndForget("enemy_bat_move", transform.position);
                // World target is the current position plus one tile in moveDirection.
                targetPosition = transform.localPosition + new Vector3(moveDirection.x, moveDirection.y, 0) * GameManager.tileDistance;
                transform.DOLocalMove(targetPosition, currentMoveTime).SetEase(curveMove).OnComplete(EndMove);
                // Grid occupancy is committed at 60% of the tween, so the cell is rechecked late
                // in the move.
                Invoke("ChangePosition", currentMoveTime * 0.6f);
            }
        }
    }

    void ChangePosition() {
        // The target cell may have filled during the first part of the move. If so, the bat slides
        // back to lastTargetPosition at half the move time.
        if (!LocationManager.Instance.AboveFloorIsEmpty(targetPosIndex)) {
            transform.DOKill();
            targetPosition = lastTargetPosition;
            transform.DOLocalMove(targetPosition, currentMoveTime / 2).SetEase(Ease.InQuad).OnComplete(EndMove);
        }
        else {
			string idAux  = LocationManager.Instance.GetAboveFloorTileData(targetPosIndex).id;
			// The player stepped into the target cell mid-move. The bat bounces back and flags
			// willAttack, so EndMove starts the attack.
			if (idAux == "P") {
                transform.DOKill();
                targetPosition = lastTargetPosition;
                attackDir = moveDirection;
                willAttack = true;
                transform.DOLocalMove(targetPosition, currentMoveTime / 2).SetEase(Ease.InQuad).OnComplete(EndMove);
            }
            else {
				// Commits the move in the grid; lastTargetPosition becomes the point later
				// bounce-backs return to.
				LocationManager.Instance.ChangeObjectPosition(currentPosIndex, targetPosIndex, "E");
                lastTargetPosition = targetPosition;

				currentPosIndex = new int[] { targetPosIndex[0], targetPosIndex[1] };

                // For a non-looping path of length 3, the index runs 0,1,2, reaches 3, drops back
                // to 2 and reverses. It then runs 1,0, reaches -1, resets to 0 and goes forward
                // again. A looping path wraps from 3 to 0.
                pathIndex += pathIncrementDirection;
                if (pathIndex == path.Length) {
                    if (isLoop) {
                        pathIndex = 0;
                        pathIncrementDirection = 1;
                    } else {
                        pathIndex--;
                        pathIncrementDirection = -1;
                    }
                } else if ((!isLoop && pathIndex < 0)) {
                    pathIndex = 0;
                    pathIncrementDirection = 1;
                }
                // Draw order follows the row, with the shadow one layer beneath the sprite.
                spriteShadow.UpdateSpriteDepth(currentPosIndex[1], 2);
                spriteRenderer.UpdateSpriteDepth(currentPosIndex[1], 3);
            }
        }
    }

    void MoveUp() {
        direction = Direction.Up;
        moveDirection = new Vector2(0, 1);
    }

    void MoveRight() {
        spriteRenderer.flipX = false;
        spriteShadow.flipX = false;
        direction = Direction.Right;
        moveDirection = new Vector2(1, 0);
    }

    void MoveDown() {
        direction = Direction.Down;
        moveDirection = new Vector2(0, -1);
    }

    void MoveLeft() {
        spriteRenderer.flipX = true;
        spriteShadow.flipX = true;
        direction = Direction.Left;
        moveDirection = new Vector2(-1, 0);
    }

    public void PrepareAttack() {

        if (!attacking) {

            // Faces the attack horizontally; a purely vertical attack keeps the current flip.
            if (attackDir.x == -1) {
                spriteRenderer.flipX = true;
                spriteShadow.flipX = true;
            } else if (attackDir.x == 1) {
                spriteRenderer.flipX = false;
                spriteShadow.flipX = false;
            }

            if (lookingBack && attackDir.y == -1) {
                lookingBack = false;
            } else if (!lookingBack && attackDir.y == 1) {
                lookingBack = true;
            }

            MasterAudio.PlaySound3DAtVector3AndForget("enemy_alert_start", transform.position);
            MasterAudio.PlaySound3DAtVector3AndForget("enemy_bat_attack_pre", transform.position, 1f, null, 0.4f);
            balloonExclamation.SetTrigger("Show");
            attacking = true;
            willAttack = false;
            // Drops any pending move so the bat stays in place during the windup.
            CancelInvoke("TryMove");
            // Windup: after a 0.4 s delay the body shrinks and pulls back against attackDir.
            // Attack fires at 0.7 s, as these tweens finish.
            body.DOScale(0.75f, 0.3f).SetDelay(0.4f);
            body.DOLocalMove(body.localPosition - attackDir * 0.42f, 0.3f).SetDelay(0.4f).SetEase(Ease.OutBack);
            Invoke("Attack", 0.7f);
        }
    }

    void Attack() {
        MasterAudio.PlaySound3DAtVector3AndForget("enemy_bat_attack", transform.position);
        MasterAudio.PlaySound3DAtVector3AndForget("enemy_alert_end", transform.position);
        balloonExclamation.SetTrigger("Hide");
        body.DOScale(1.1f, 0.25f).SetEase(Ease.OutBack);
        // Lunge 0.65 toward the target, then return to rest after 0.25 s.
        body.DOLocalMove(Vector3.zero + attackDir * 0.65f, 0.25f);
        body.DOScale(1, 0.15f).SetDelay(0.25f);
        body.DOLocalMove(Vector3.zero, 0.15f).SetDelay(0.25f);

		// The hit lands only if the player still holds the neighbouring cell at lunge time. The
		// column is offset by x and the row by negative y.
		string idAux  = LocationManager.Instance.GetAboveFloorTileData(new int[] { currentPosIndex[0] + (int)attackDir.x, currentPosIndex[1] - (int)attackDir.y }).id;
		if (idAux == "P") {
			GameManager.Instance.player.ReceiveAttack(attackDir, 2, "Bat");
		}

        // A downward lunge draws the bat at the row below so it overlaps the player correctly;
        // EndAttack restores the depth.
        if (attackDir.y < 0) {
            spriteRenderer.UpdateSpriteDepth(currentPosIndex[1] - (int)attackDir.y, 3);
        }

        // EndAttack runs after the 0.4 s lunge-and-return sequence. Without a path, the bat does
        // not resume moving after attacking.
        Invoke("EndAttack", 0.45f);
        if (path.Length > 0) {
            Invoke("TryMove", 1f);
        }
    }

    void EndAttack() {

        // A dead bat must not chain attacks or restore its state.
        if (dead) {
            return;
        }

        attacking = false;
        if (attackDir.y < 0) {
            spriteRenderer.UpdateSpriteDepth(currentPosIndex[1], 3);
        }
		string idAux = LocationManager.Instance.GetAboveFloorTileData(new int[] { currentPosIndex[0] + (int)attackDir.x, currentPosIndex[1] - (int)attackDir.y }).id;
		// If the player is still adjacent in the same direction, the bat chains another attack.
		// PrepareAttack then cancels the TryMove that Attack scheduled.
		if (idAux == "P") {
            PrepareAttack();
        }
    }

    public void EndMove() {
        isMoving = false;
        // willAttack is set when ChangePosition bounced off the player, so the attack starts once
        // the bounce ends.
        if (willAttack) {
            PrepareAttack();
        }
        else {
            Invoke("TryMove", moveDelay);
        }
    }

    void Blink() {
        // Toggles alpha between 0 and 1 every 0.075 s until blinksRemaining reaches 0.
        spriteRenderer.color = new Color(1f, 1f, 1f, spriteRenderer.color.a == 1 ? 0 : 1);
        blinksRemaining--;
        if (blinksRemaining > 0) {
            Invoke("Blink", 0.075f);
        }
    }

    public override bool ReceiveAttack(Vector3 dir, int damage = 1, bool isCritical = false) {
        if (!invulnerable) {
            OnReceiveAttack();
            direction = Direction.None;
            Invoke("EndDamage", 1f);

            // Checked before damage is subtracted, so the critical popup needs at least 2 hp going
            // in.
            if (isCritical && hp >= 2) {
                GameManager.Instance.ingameUI.AnimateCritical(transform.GetLocalPositionCustomY(1));
            }

            hp = Mathf.Clamp(hp - damage, 0, 999);

            // Hearts appear exactly when hp reaches 1. For example, 3 hp and 2 damage leaves 1. At
            // 0, the first heart shows empty and all hearts fade.
            switch (hp) {
                case 1:
                    heartsParent.gameObject.SetActive(true);
                    heartsParent.DOScaleY(1, 0.5f).SetEase(Ease.OutBack);
                    break;
                case 0:
                    spriteRendererHearts[0].sprite = spritesEmptyHearth;
                    for (int i = 0; i < spriteRendererHearts.Length; i++) {
                        spriteRendererHearts[i].DOFade(0, 0.3f);
                    }
                    break;
            }

            // Raises the shader's _FlashAmount to 1 and yoyos it back, a flash of two 0.125 s
            // legs.
            DOTween.To(() => spriteRenderer.material.GetFloat("_FlashAmount"), (x) => spriteRenderer.material.SetFloat("_FlashAmount", x), 1f, 0.125f).SetLoops(2, LoopType.Yoyo);
            // Clears windup and lunge tweens and resets the body before the knockback squash.
            body.DOKill();
            body.SetScale(1);
            body.localPosition = Vector3.zero;
            body.DOScale(new Vector2(0.8f, 1.1f), 0.1f).SetLoops(2, LoopType.Yoyo).SetEase(Ease.OutBack);
            body.DOLocalMove(body.localPosition + dir * 0.35f, 0.15f).SetLoops(2, LoopType.Yoyo);
            CameraController.Shake(0.08f, 2.5f);
            if (hp <= 0) {
                Die();
            } else {
                if (particleHit != null) {
                    particleHit.Play();
                }

                // Hit mid-move: the tween is stopped and ChangePosition cancelled, so the cell is
                // never committed. The slide back has no OnComplete, so EndMove will not run and
                // isMoving is cleared by hand.
                if (isMoving) {
                    transform.DOKill();
                    CancelInvoke("ChangePosition");
                    targetPosition = lastTargetPosition;
                    transform.DOLocalMove(targetPosition, currentMoveTime / 2).SetEase(Ease.InQuad);
                    isMoving = false;
                }

                // A bat that is not already attacking counterattacks toward the hit's source after
                // 0.4 s, instead of resuming its move.
                if (!attacking) {
                    CancelInvoke("TryMove");
                    attackDir = -dir;
                    if (isMoving) {
                        willAttack = true;
                    }
                    else {
                        Invoke("PrepareAttack", 0.4f);
                    }
                }
            }

            // True tells the caller the hit was taken; false means the bat was invulnerable.
            return true;
        }
        return false;
    }

    public override void OnDie() {
        base.OnDie();
        spriteFollowing.DOScale(0, 0.2f);
        heartsParent.gameObject.SetActive(false);
        // Clears every pending timer so no move, attack or damage callback runs on a dead bat.
        CancelInvoke("PrepareAttack");
        CancelInvoke("Attack");
        CancelInvoke("ChangePosition");
        CancelInvoke("TryMove");
        CancelInvoke("EndAttack");
        CancelInvoke("EndDamage");
        transform.DOKill();
        balloonExclamation.SetTrigger("Hide");
        if (!dontDropCoins) {
            // The coin count rolled from coinDrops doubles when the player's WillHaveLucky returns
            // true.
            int total = GetCoinDrop(coinDrops) * ((GameManager.Instance.player.WillHaveLucky() ? 2 : 1));
            ItemManager.Instance.DropCoins(ItemManager.CoinType.Bronze, transform.localPosition, currentPosIndex, total, 1, true);
        }
    }
}

/*
 * Drives a grid enemy that hops one tile at a time along an inherited list of directions. It
 * chases the player by pathfinding when IsPlayerInNeighborhood reports them within range 3, walks
 * back to its start tile once they leave, and attacks whenever the player occupies the tile it is
 * about to enter. Control runs on Invoke timers: TryMove picks a direction and starts a hop tween,
 * ChangePosition commits the tile change 60% into the hop, and EndMove either queues the next
 * TryMove or starts an attack. PrepareAttack, Attack and EndAttack form the wind-up, lunge and
 * recovery, and they chain while the player stays adjacent. The isMoving, attacking and willAttack
 * flags keep hops and attacks from overlapping, and WakeUp must run before the first TryMove
 * because it records the start tile and positions.
 */
using UnityEngine;
using DG.Tweening;
using DarkTonic.MasterAudio;
using System.Collections.Generic;
using System.Linq;
using NesScripts.Controls.PathFind;
using Direction = Extensions.Direction;

public class EnemyToyHopper : Enemy {
    /// <summary>
    /// Drop table handed to GetCoinDrop in OnDie.
    /// </summary>
    [SerializeField]
    CoinDropRate[] coinDrops = new CoinDropRate[] {
        new CoinDropRate(1, 40),
        new CoinDropRate(2, 60)
    };

    /// <summary>
    /// Duration of the current hop, set in TryMove to moveTime when patrolling or to
    /// moveTimeFollowing when chasing; bounce-backs use half of it.
    /// </summary>
    float currentMoveTime;
    public float moveTime = 0.2f;
    public float moveTimeFollowing = 0.15f;
    /// <summary>
    /// Pause between the end of a hop and the next TryMove.
    /// </summary>
    public float moveDelay = 1f;
    /// <summary>
    /// Together with returningToStartPosition this picks the mode: patrolling when this is true,
    /// returning when the other is true, and chasing when both are false.
    /// </summary>
    bool followingDefaultPath;
    bool returningToStartPosition;
    int pathIncrementDirection = 1; //-1 decrement - 1 increment
    public AnimationCurve curveMove;
    public Transform heartsParent;
    public SpriteRenderer[] spriteRendererHearts;
    public Sprite spritesEmptyHearth;
    public Transform spriteFollowing;

    Vector2 moveDirection;
    Direction direction;
    int pathIndex;
    [HideInInspector]
    int[] targetPosIndex;
    int[] startPosIndex;
    Vector3 startPosition;
    Vector3 targetPosition;
    /// <summary>
    /// World position of the last committed tile; hops that are refused or interrupted slide back
    /// here.
    /// </summary>
    Vector3 lastTargetPosition;
    /// <summary>
    /// Unit vector of the attack with y positive for up; tile lookups subtract its y from the row
    /// index because rows grow downward.
    /// </summary>
    Vector3 attackDir;

    bool isMoving;
    bool attacking;
    public SpriteRenderer spritePath;
    /// <summary>
    /// Set when an attack must wait for a slide-back tween to finish; EndMove consumes it.
    /// </summary>
    bool willAttack;
    bool lookingBack;
    /// <summary>
    /// True while chasing; selects the Follow animator trigger instead of Move.
    /// </summary>
    bool following;
    int blinksRemaining;

    /// <summary>
    /// Hearts start collapsed to zero height (scale 1,0,0) so that ReceiveAttack can grow them in
    /// later, and the follow marker starts hidden.
    /// </summary>
    public override void Awake() {
        base.Awake();
        targetPosIndex = new int[] { currentPosIndex[0], currentPosIndex[1] };
        heartsParent.localScale = Vector2.right;
        followingDefaultPath = true;
        spriteFollowing.SetScale(0f);
    }

    /// <summary>
    /// Records the start tile and position that return mode walks back to, and begins the step loop
    /// after startDelay.
    /// </summary>
    public override void WakeUp() {
        currentMoveTime = moveTime;
        startPosIndex = new int[] { currentPosIndex[0], currentPosIndex[1] };
        startPosition = transform.localPosition;
        lastTargetPosition = startPosition;
        targetPosition = startPosition;
        Invoke("TryMove", startDelay);
    }

    /// <summary>
    /// Runs one decision step unless a hop is in progress; a call made while isMoving does nothing
    /// and does not reschedule, because EndMove queues the next one.
    /// </summary>
    void TryMove() {
        if(isMoving == false) {
            if(LocationManager.Instance.IsPlayerInNeighborhood(currentPosIndex, 3, false)) {
                // Only the switch into chase plays the follow sound and pops the marker in, so
                // these do not repeat on every step.
                if(followingDefaultPath || returningToStartPosition) {
                    followingDefaultPath = false;
                    returningToStartPosition = false;
                    MasterAudio.PlaySound3DAtVector3AndForget("enemy_toyHopper_follow", transform.position);
                    MasterAudio.PlaySound3DAtVector3AndForget("enemy_toyHopper_follow", transform.position);
                    spriteFollowing.DOScale(1f, 0.2f).SetEase(Ease.OutBack); 
                }
                List<Point> path = LocationManager.Instance.currentLocation.FindPath(
                    currentPosIndex,
                    GameManager.Instance.player.currentPosIndex);
                // The first pathfinding step becomes a direction. Its row difference is negated
                // because Down increases the row index while moveDirection.y is positive for Up.
                // With no path the enemy steps horizontally toward the player: for example, player
                // column 5 and own column 3 gives Right.
                direction = path.Count > 0 ? new int[] { path[0].x - currentPosIndex[0], currentPosIndex[1] - path[0].y }.ToDirection() : 
                    GameManager.Instance.player.currentPosIndex[0] > currentPosIndex[0] ? Direction.Right : Direction.Left;
                currentMoveTime = moveTimeFollowing;
        
                following = true;
                // Facing follows the player's column; on the fallback, MoveLeft and MoveRight set
                // the facing anyway.
                if(path.Count > 0) {
                    if(GameManager.Instance.player.currentPosIndex[0] > currentPosIndex[0]) {
                        spriteRenderer.flipX = false;
                        spriteShadow.flipX = false;
                    } else {
                        spriteRenderer.flipX = true;
                        spriteShadow.flipX = true;
                    }
                }
            } else {
                currentMoveTime = moveTime;
                following = false;
                 
                // Patrol reads the inherited path array. When walking backward it takes the
                // opposite of each entry, so steps are undone in reverse order.
                if(followingDefaultPath) {
                    if(path.Length > 0) {
                        direction = pathIncrementDirection == 1 ? path[pathIndex] : path[pathIndex].OpositeDirection();
                    } else {
                        direction = Direction.None;
                    }
                } else {
                    // On the first step after losing the player, the enemy enters return mode and
                    // hides the follow marker.
                    if(returningToStartPosition == false) {
                        returningToStartPosition = true;
                        spriteFollowing.DOScale(0f, 0.2f); 
                    }

                    if(returningToStartPosition) {
                        // At the start tile the patrol restarts from index 0 going forward. This
                        // also discards the index drift caused by ChangePosition advancing
                        // pathIndex during chase and return steps.
                        if(currentPosIndex.SequenceEqual(startPosIndex)) {
                            followingDefaultPath = true;
                            returningToStartPosition = false;
                            pathIndex = 0;
                            pathIncrementDirection = 1;
                            if(path.Length > 0) {
                                direction = path[pathIndex];
                            } else {
                                direction = Direction.None;
                            }
                        } else {
                            List<Point> pathReturn = LocationManager.Instance.currentLocation.FindPath(
                                currentPosIndex,
                                startPosIndex);
                            // Without a path back, the enemy tries stepping Up.
                            direction = pathReturn.Count > 0 ? new int[] { pathReturn[0].x - currentPosIndex[0], currentPosIndex[1] - pathReturn[0].y }.ToDirection() : Direction.Up;
                        }
                    }
                }

            }
            // A fresh copy is made so the increments below leave currentPosIndex untouched; with
            // Direction.None no case matches and the target stays on the current tile.
            targetPosIndex = new int[] { currentPosIndex[0], currentPosIndex[1] };
            switch(direction) {   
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

            string aboveNextTileTypeID = LocationManager.Instance.GetAboveFloorTileData(targetPosIndex).id;
            // If the player is on the target tile, the step becomes an attack in that direction;
            // any other occupant makes the enemy retry in 0.3 s without moving.
            if(aboveNextTileTypeID == "P") {
                attackDir = moveDirection;
                PrepareAttack();
            } else if(!LocationManager.Instance.AboveFloorIsEmpty(targetPosIndex)) {
                Invoke("TryMove", 0.3f);
            } else {
                isMoving = true;
                if(following) {
                    animator.SetTrigger("Follow");
                } else {
                    animator.SetTrigger("Move");
                }
                 
                 
                MasterAudio.PlaySound3DAtVector3AndForget("enemy_toyHopper_step_jump", transform.position);  
                MasterAudio.PlaySound3DAtVector3AndForget("enemy_toyHopper_step", transform.position, 1f, null, 0.39f);  

                // Hops one tile in world space; EndMove runs when the tween completes.
                targetPosition = transform.localPosition + new Vector3(moveDirection.x, moveDirection.y, 0) * GameManager.tileDistance;
                transform.DOLocalMove(targetPosition, currentMoveTime, false).SetEase(curveMove).OnComplete(EndMove);
                shadowTransform.DOKill();
                shadowTransform.SetScale(1f);
                // The shadow shrinks to 0.6 and back over the two yoyo halves, which together
                // match the hop duration.
                shadowTransform.DOScale(0.6f, currentMoveTime * 0.5f).SetLoops(2, LoopType.Yoyo).SetEase(Ease.InOutQuad);
                // Grid occupancy is committed 60% into the hop, for example 0.09 s into a 0.15 s
                // chase hop.
                Invoke("ChangePosition", currentMoveTime * 0.6f);
            }
        }
    }

    /// <summary>
    /// Rechecks the target tile, because it may have been taken while the tween ran. If it is
    /// blocked, the tween is replaced by a half-duration slide back to the last committed position,
    /// and EndMove still runs on completion.
    /// </summary>
    void ChangePosition() {
        if(LocationManager.Instance.AboveFloorIsEmpty(targetPosIndex) == false) {
            transform.DOKill();
            targetPosition = lastTargetPosition;

            transform.DOLocalMove(targetPosition, currentMoveTime / 2f, false).SetEase(Ease.InOutQuad).OnComplete(EndMove);
        } else {
            string aboveNextTileTypeID = LocationManager.Instance.GetAboveFloorTileData(targetPosIndex).id;
            // If the player arrived mid-hop, the enemy slides back the same way and lets EndMove
            // start the attack through willAttack.
            if(aboveNextTileTypeID == "P") {
                transform.DOKill();
                targetPosition = lastTargetPosition;
                attackDir = moveDirection;
                willAttack = true;
                transform.DOLocalMove(targetPosition, currentMoveTime / 2f, false).SetEase(Ease.InOutQuad).OnComplete(EndMove);
            } else {  
                // Otherwise the "E" marker moves in the location grid and the target tile becomes
                // the current tile.
                LocationManager.Instance.ChangeObjectPosition(currentPosIndex, targetPosIndex, "E");
                lastTargetPosition = targetPosition;
                currentPosIndex = new int[] { targetPosIndex[0], targetPosIndex[1] };
                // pathIndex advances on every committed step. At the end of the path, a loop
                // restarts at 0; otherwise the index steps back to the last entry and the
                // direction reverses. Example with 4 entries: index 3 going forward becomes 4,
                // which is reset to 3 with direction -1, so the next patrol step is the opposite
                // of entry 3.
                pathIndex += pathIncrementDirection;
                if(pathIndex == path.Length) {
                    if(isLoop) {
                        pathIndex = 0;
                        pathIncrementDirection = 1;
                    } else {
                        pathIndex--;
                        pathIncrementDirection = -1;
                    }
                } else if(pathIndex < 0 && !isLoop) {
                    pathIndex = 0;
                    pathIncrementDirection = 1;
                }
                // Draw order follows the row, with the shadow one layer under the sprite.
                spriteShadow.UpdateSpriteDepth(currentPosIndex[1], 2);
                spriteRenderer.UpdateSpriteDepth(currentPosIndex[1], 3);
            }
        }
    }

    /// <summary>
    /// Each Move method sets the direction and a unit moveDirection with y positive for up; the
    /// horizontal ones also turn the sprite and shadow to face that way.
    /// </summary>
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
     
    /// <summary>
    /// Re-entry is ignored while attacking is set. Faces attackDir and cancels any queued TryMove
    /// so no hop starts during the wind-up. After 0.4 s it squashes the body and pulls it 0.42 back
    /// from attackDir over 0.3 s; Attack fires at 0.7 s, when that pull-back ends.
    /// </summary>
    public void PrepareAttack() {
        if(attacking == false) {
            if(attackDir.x == -1) {
                spriteRenderer.flipX = true;
                spriteShadow.flipX = true;
            } else if(attackDir.x == 1) {
                spriteRenderer.flipX = false;
                spriteShadow.flipX = false;
            }

            if(lookingBack && attackDir.y == -1) {
                lookingBack = false; 
            } else if(lookingBack == false && attackDir.y == 1) {
                lookingBack = true; 
            }

            MasterAudio.PlaySound3DAtVector3AndForget("enemy_alert_start", transform.position);  
            MasterAudio.PlaySound3DAtVector3AndForget("enemy_toyHopper_attack_pre", transform.position, 1f, null, 0.4f);  
  
            balloonExclamation.SetTrigger("Show");
            attacking = true;
            willAttack = false;
            CancelInvoke("TryMove");
            body.DOScale(0.75f, 0.3f).SetDelay(0.4f);
            body.DOLocalMove(body.localPosition - attackDir * 0.42f, 0.3f).SetDelay(0.4f).SetEase(Ease.OutBack);
            Invoke("Attack", 0.7f);

        }
    }

    /// <summary>
    /// Lunges the body 0.65 along attackDir for 0.25 s, then returns it over 0.15 s. Damage of 2
    /// lands only if the player is on the adjacent tile in that direction at this moment.
    /// </summary>
    void Attack() { 
        MasterAudio.PlaySound3DAtVector3AndForget("enemy_toyHopper_attack", transform.position);  
        MasterAudio.PlaySound3DAtVector3AndForget("enemy_alert_end", transform.position);  

        balloonExclamation.SetTrigger("Hide");

        body.DOScale(1.1f, 0.25f).SetEase(Ease.OutBack);
        body.DOLocalMove(Vector3.zero + attackDir * 0.65f, 0.25f);
        body.DOScale(1f, 0.15f).SetDelay(0.25f);
        body.DOLocalMove(Vector3.zero, 0.15f).SetDelay(0.25f);

        if(LocationManager.Instance.GetAboveFloorTileData(new int[] { currentPosIndex[0] + (int)attackDir.x, currentPosIndex[1] - (int)attackDir.y }).id == "P") {
            GameManager.Instance.player.ReceiveAttack(attackDir, 2, "Toy Hopper");
        } 

        // A downward lunge is sorted as the row below, so it draws over that row until EndAttack
        // restores the depth.
        if(attackDir.y < 0) {
            spriteRenderer.UpdateSpriteDepth(currentPosIndex[1] - (int)attackDir.y, 3);
        }
         
        // EndAttack at 0.45 s follows the 0.4 s lunge; movement resumes at 1 s.
        Invoke("EndAttack", 0.45f);
        Invoke("TryMove", 1f);
    }
     
    /// <summary>
    /// Ends the attack and, if the player is still adjacent in the same direction, chains another
    /// one. That PrepareAttack cancels the TryMove queued by Attack, and the next Attack queues a
    /// new one.
    /// </summary>
    void EndAttack() {
        attacking = false;
        if(attackDir.y < 0) {
            spriteRenderer.UpdateSpriteDepth(currentPosIndex[1], 3);
        }
        string aboveNextTileTypeID = LocationManager.Instance.GetAboveFloorTileData(new int[] {
            currentPosIndex[0] + (int)attackDir.x,
            currentPosIndex[1] - (int)attackDir.y
        }).id;
        if(aboveNextTileTypeID == "P") {
            PrepareAttack();
        }
    }

    /// <summary>
    /// Completion callback for hops and for the slide-backs in ChangePosition; the slide-back after
    /// a hit does not call it.
    /// </summary>
    public void EndMove() {
        isMoving = false;
        if(willAttack) {
            PrepareAttack();
        } else {
            Invoke("TryMove", moveDelay);
        }
    }


    /// <summary>
    /// Toggles the sprite between fully opaque and transparent every 0.075 s while the counter
    /// stays above zero after decrementing; a counter of 0 or less still gives one toggle.
    /// </summary>
    void Blink() {
        spriteRenderer.color = new Color(1, 1, 1, spriteRenderer.color.a == 1 ? 0 : 1);
        blinksRemaining -= 1;
        if(blinksRemaining > 0) {
            Invoke("Blink", 0.075f);
        }
    }

    /// <summary>
    /// Returns false and changes nothing while invulnerable. Otherwise EndDamage is queued in 1 s,
    /// and the critical popup shows only if hp was at least 2 before the damage.
    /// </summary>
    public override bool ReceiveAttack(Vector3 dir, int damage = 1, bool isCritical = false) {
        if(invulnerable == false) {
            OnReceiveAttack();
            direction = Direction.None;
            Invoke("EndDamage", 1f);
             
            if(isCritical && hp >= 2) {
                GameManager.Instance.ingameUI.AnimateCritical(transform.GetLocalPositionCustomY(1));
            }
            // hp stays within 0..999. Landing exactly on 1 grows the hearts in from the zero
            // height set in Awake; landing on 0 empties the first heart and fades all of them.
            // Example: hp 3 taking 2 lands on 1 and shows the hearts.
            hp = Mathf.Clamp(hp - damage, 0, 999);
            switch(hp) {
                case 1:
                    heartsParent.gameObject.SetActive(true);
                    heartsParent.DOScaleY(1, 0.5f).SetEase(Ease.OutBack);
                    break;
                case 0:
                    spriteRendererHearts[0].sprite = spritesEmptyHearth;
                    for(int i = 0; i < spriteRendererHearts.Length; i++) {
                        spriteRendererHearts[i].DOFade(0, 0.3f);
                    }
                    break;
            }

            // Flashes the material's _FlashAmount up to 1 and back.
            DOTween.To(() => spriteRenderer.material.GetFloat("_FlashAmount"),
                x => spriteRenderer.material.SetFloat("_FlashAmount", x),
                1f, 0.125f)
                .SetLoops(2, LoopType.Yoyo);

            // Kills every body tween, including any wind-up or lunge in progress, before the
            // recoil along dir.
            body.DOKill();
            body.SetScale(1f);
            body.localPosition = Vector3.zero;
            body.DOScale(new Vector2(0.8f, 1.1f), 0.1f).SetLoops(2, LoopType.Yoyo).SetEase(Ease.OutBack);
            body.DOLocalMove(body.localPosition + dir * 0.35f, 0.15f, false).SetLoops(2, LoopType.Yoyo);
            CameraController.Shake(0.08f, 2.5f);
            if(hp <= 0) {
                Die();
            } else {
                if(particleHit != null) {
                    particleHit.Play();
                }
                // A hit mid-hop stops the tween and the pending ChangePosition, so the grid keeps
                // the old tile; the enemy then slides back without EndMove.
                if(isMoving) {
                    transform.DOKill();
                    CancelInvoke("ChangePosition");
                    targetPosition = lastTargetPosition;
                    transform.DOLocalMove(targetPosition, currentMoveTime / 2f, false).SetEase(Ease.InOutQuad);
                    isMoving = false;
                }
                // If the enemy is not already attacking, pending steps are cancelled and a
                // counterattack is aimed back toward the attacker, opposite dir, starting 0.4 s
                // later.
                if(attacking == false) {
                    CancelInvoke("TryMove");
                    attackDir = -dir;
                    if(isMoving) {
                        willAttack = true;
                    } else {
                        Invoke("PrepareAttack", 0.4f);
                    }
                } 
            }
            return true;
        } else {
            return false;
        }
    }

    /// <summary>
    /// Cancels every callback this class queues and kills the hop tween, so nothing moves or
    /// attacks after death.
    /// </summary>
    public override void OnDie() {
        base.OnDie();
        spriteFollowing.DOScale(0f, 0.2f); 
        heartsParent.gameObject.SetActive(false);
        CancelInvoke("PrepareAttack");
        CancelInvoke("Attack");
        CancelInvoke("EndAttack");
        CancelInvoke("ChangePosition");
        CancelInvoke("TryMove");

        transform.DOKill();
        balloonExclamation.SetTrigger("Hide");
        if(dontDropCoins == false) {
            // The drop from coinDrops doubles when the player WillHaveLucky; for example, 2
            // becomes 4.
            int value = (GameManager.Instance.player.WillHaveLucky() ? 2 : 1) * GetCoinDrop(coinDrops);
            ItemManager.Instance.DropCoins(ItemManager.CoinType.Bronze, transform.localPosition, currentPosIndex, value);
        }
    }
}

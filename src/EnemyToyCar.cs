/*
 * A grid-based enemy that steps one tile at a time along a patrol path, turns to face the player
 * when they line up with it, and charges until something stops it. WakeUp schedules TryMove.
 * TryMove starts a one-tile tween and schedules ChangePosition partway through it to commit the
 * grid move, and EndMove then looks for the player or takes the next step. A sighting starts the
 * PrepareAttack coroutine, which leads to Attack and a tile-by-tile charge (TryMoveAttacking and
 * ChangePositionAttacking), then EndAttack and TryAttackAgain. The shared flags isMoving,
 * attacking and willAttack defer an attack spotted mid-step until EndMove, and after any attack
 * the car walks back to its start tile by path finding.
 */
using DG.Tweening;
using DarkTonic.MasterAudio;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using NesScripts.Controls.PathFind;
using Direction = Extensions.Direction;

public class EnemyToyCar : Enemy {

	public AnimationCurve curveMove;
	public float moveTime = 0.2f;
	public float moveTimeAttacking = 0.1f;
	public float moveDelay = 1.0f;
	/// <summary>
	/// Duration of the current one-tile tween: moveTime while walking, moveTimeAttacking while
	/// charging.
	/// </summary>
	private float currentMoveTime;
	/// <summary>
	/// True while patrolling the authored path; PrepareAttack clears it so that later steps head
	/// back to the start tile.
	/// </summary>
	private bool followingDefaultPath;
	private bool returningToStartPosition;
	/// <summary>
	/// +1 walks the path forward, -1 walks it backward with each step reversed, for non-looping
	/// paths.
	/// </summary>
	private int pathIncrementDirection = 1;
	private Vector2 moveDirection;
	private Direction direction;
	private int pathIndex;

	private int[] targetPosIndex;
	private int[] startPosIndex;	//Start position index is set in case the Enemy was set on a wrong position index.
	private Vector3 startPosition;
	private Vector3 targetPosition;
	/// <summary>
	/// World position of the last committed tile; blocked or interrupted moves tween back here.
	/// </summary>
	private Vector3 lastTargetPosition;
	private Vector3 attackDir;
	private bool isMoving;
	private bool attacking;
	/// <summary>
	/// Set when the player is seen while a step is in progress, so EndMove starts the attack once
	/// the step lands.
	/// </summary>
	private bool willAttack;
	private bool lookingBack;

	public Transform spriteFollowing;

	private CoinDropRate[] coinDrops = new[] {
        new CoinDropRate(1, 30),
        new CoinDropRate(2, 70),
    };

    //////

    public SpriteRenderer spritePath;
	private bool following = false;
	private Direction lastFacingDirection;

	//////

	public Transform heartsParent;
	public SpriteRenderer[] spriteRendererHearts;
	public Sprite spritesEmptyHearth;

	//////

	public override void Awake() {
		base.Awake();
		// A copy rather than the same array, because targetPosIndex is incremented in place and
		// would otherwise move currentPosIndex too.
		targetPosIndex = new int[] {currentPosIndex[0], currentPosIndex[1]};
		// Flattens the hearts to zero height so they stay hidden until ReceiveAttack grows them
		// back when one hit point is left.
		heartsParent.localScale = Vector2.right;
        followingDefaultPath = true;
		spriteFollowing.SetScale(0);
	}

	public override void Start() {
		base.Start();
		direction = startDirection;
		lastFacingDirection = Direction.Down;
		// The facing starts as Down, so a non-None start direction triggers the turn animation
		// toward it.
		if(startDirection != Direction.None) {
			TryRotate(lastFacingDirection);
		}
	}

	public override void WakeUp() {
		currentMoveTime = moveTime;
		// Snapshot of the spawn tile and position; the return-to-start logic in TryMove path-finds
		// back to this index.
		startPosIndex = new int[]{currentPosIndex[0], currentPosIndex[1]};
		startPosition = transform.localPosition;
		lastTargetPosition = startPosition;
		targetPosition = startPosition;
		Invoke("TryMove", startDelay);
	}

	private void OnEnable() {
		// Every player step re-runs the sighting check; OnDisable removes the same listener.
		EventManager.StartListening("PlayerChangePosition", OnPlayerMove);
	}

	private void OnDisable() {
		EventManager.StopListening("PlayerChangePosition", OnPlayerMove);
	}

	private void OnPlayerMove() {
		if(attacking || willAttack || dead) {
			return;
		}
		CheckIfPlayerIsOnSightAndPrepareAttack();
	}

	private bool CheckIfPlayerIsOnSightAndPrepareAttack(bool checkOnlyCurrentPosIndex = false) {
		bool sighted = false;
		// While a step is in progress the destination tile is checked first. If nothing is seen
		// there, the method calls itself with checkOnlyCurrentPosIndex set and checks the tile it
		// is leaving.
		int[] checkIndex = isMoving && !checkOnlyCurrentPosIndex ? targetPosIndex : currentPosIndex;
		if(LocationManager.Instance.IsPlayerInVerticalLine(checkIndex, 5)) {
			// Grid rows grow downward, so a player with a smaller row index is above the car and
			// the world direction is +1 on y.
			attackDir = new Vector3(0, checkIndex[1] > GameManager.Instance.player.currentPosIndex[1] ? 1 : -1, 0);
			// Mid-step it only flags the attack; turning and winding up wait for EndMove.
			if(isMoving) {
				willAttack = true;
			} else {
				direction = attackDir.ToDirection();
				TryRotate(lastFacingDirection);
				routinePrepareAttack = StartCoroutine(PrepareAttack());
			}
			sighted = true;
		} else if(LocationManager.Instance.IsPlayerInHorizontalLine(checkIndex, 5)) {
			attackDir = new Vector3(checkIndex[0] > GameManager.Instance.player.currentPosIndex[0] ? -1 : 1, 0, 0);
			if(isMoving) {
				willAttack = true;
			} else {
				direction = attackDir.ToDirection();
				TryRotate(lastFacingDirection);
				routinePrepareAttack = StartCoroutine(PrepareAttack());
			}
			sighted = true;
		}
		if(isMoving && !sighted && !checkOnlyCurrentPosIndex) {
			return CheckIfPlayerIsOnSightAndPrepareAttack(true);
		}
		return sighted;
	}

	private void TryMove() {
		// Ignored while a step or an attack is running, so repeated Invoke calls cannot start
		// overlapping moves.
		if(!isMoving && !attacking) {
			currentMoveTime = moveTime;
			following = false;
			if(followingDefaultPath) {
				// A backward walk uses the opposite of each stored step. For path [Right, Down]
				// without looping, the car goes Right and Down, then Up and Left, then Right
				// again.
				direction = path.Length > 0 ? pathIncrementDirection == 1 ? path[pathIndex] : path[pathIndex].OpositeDirection() : Direction.None;
			} else {

				// The first call after an attack switches to returning and shrinks the follow
				// indicator.
				if(!returningToStartPosition) {
					returningToStartPosition = true;
					spriteFollowing.DOScale(0, 0.2f);
				}

				if(returningToStartPosition) {
					// Back on the spawn tile, the patrol restarts from the first path entry in the
					// forward direction.
					if(currentPosIndex.SequenceEqual(startPosIndex)) {
						followingDefaultPath = true;
						returningToStartPosition = false;
						pathIndex = 0;
						pathIncrementDirection = 1;
						direction = path.Length > 0 ? path[pathIndex] :  Direction.None;
					} else {
						List<Point> nextPoints = LocationManager.Instance.currentLocation.FindPath(currentPosIndex, startPosIndex);		//Get the next points back to the start position
						// Grid delta to direction: x as next minus current, y as current minus
						// next, because rows grow downward. If no path is found it falls back to
						// Up.
						direction = nextPoints.Count > 0 ? new int[] {nextPoints[0].x - currentPosIndex[0], currentPosIndex[1] - nextPoints[0].y}.ToDirection() : Direction.Up;
					}
				}
			}
			targetPosIndex = new int[] {currentPosIndex[0], currentPosIndex[1]};
			switch(direction) {
                case Direction.Down:
					lookingBack = false;
                    MoveDown();
                    // Down is -1 in world y but +1 in grid rows; the same inversion applies to Up.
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

            // If the player stands on the next tile, the car attacks them instead of stepping.
            if(LocationManager.Instance.GetAboveFloorTileData(targetPosIndex).id == "P") {
                attackDir = moveDirection;
				if(!attacking && !dead && !willAttack) {
					routinePrepareAttack = StartCoroutine(PrepareAttack());
				}
			} else {
	            if(!LocationManager.Instance.AboveFloorIsEmpty(targetPosIndex)) {
	            	// Occupied tile: the car waits in place and retries in 0.3 s.
	            	Invoke("TryMove", 0.3f);
	            	return;
	            }

				isMoving = true;
				targetPosition = transform.localPosition + new Vector3(moveDirection.x, moveDirection.y, 0) * GameManager.tileDistance;
				transform.DOLocalMove(targetPosition, currentMoveTime, false).SetEase(curveMove).OnComplete(EndMove);
	            // The grid move is committed at 60% of the tween, so the tile is claimed before
	            // the visual move ends.
	            Invoke("ChangePosition", currentMoveTime * 0.6f);
            }
		}
	}

	private void ChangePosition() {
		// The target is re-checked at commit time because it may have filled during the tween. If
		// it did, the car tweens back to its last tile, and EndMove runs as usual.
		if(!LocationManager.Instance.AboveFloorIsEmpty(targetPosIndex)) {
            transform.DOKill();
			targetPosition = lastTargetPosition;
			transform.DOLocalMove(targetPosition, currentMoveTime, false).SetEase(Ease.OutQuad).OnComplete(EndMove);
			return;
		} else if(LocationManager.Instance.GetAboveFloorTileData(targetPosIndex).id == "P") {
            transform.DOKill();
            targetPosition = lastTargetPosition;
            attackDir = moveDirection;
			// The player stepped into the target mid-move: the car bounces back and EndMove starts
			// the attack.
			willAttack = true;
			transform.DOLocalMove(targetPosition, currentMoveTime, false).SetEase(Ease.OutQuad).OnComplete(EndMove);
            return;
        }

		LocationManager.Instance.ChangeObjectPosition(currentPosIndex, targetPosIndex, "E", false);
		lastTargetPosition = targetPosition;
		currentPosIndex = new int[] {targetPosIndex[0], targetPosIndex[1]};
		// The index moves on each committed step. Reaching the end either wraps, when looping, or
		// turns around onto the last entry. For length 3: index 3 becomes 2 with direction -1, and
		// index -1 later becomes 0 with direction +1.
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
		// Draw order follows the grid row so that lower rows render in front.
		spriteShadow.UpdateSpriteDepth(currentPosIndex[1], 2);
		spriteRenderer.UpdateSpriteDepth(currentPosIndex[1], 3);
	}

	private void MoveUp() {
		direction = Direction.Up;
		moveDirection = new Vector2(0, 1);
		TryRotate(lastFacingDirection);
	}

	private void MoveRight() {
		direction = Direction.Right;
		moveDirection = new Vector2(1, 0);
		TryRotate(lastFacingDirection);
	}

	private void MoveDown() {
		direction = Direction.Down;
		moveDirection = new Vector2(0, -1);
		TryRotate(lastFacingDirection);
	}

	private void MoveLeft() {
		direction = Direction.Left;
		moveDirection = new Vector2(-1, 0);
		TryRotate(lastFacingDirection);
	}

	private void TryRotate(Direction lastDirection) {
		// The same facing needs no animation.
		if(lastDirection == direction) {
			return;
		}
		Direction curDirection = lastDirection;

		// A U-turn tilts the body to 90° and then calls the animator change in flip mode, which
		// snaps to -90° and eases back to 0°.
		if(curDirection.OpositeDirection() == direction) {
			curDirection = curDirection.OpositeDirection();
			body.DOLocalRotate(new Vector3(0, 0, 90), 0.1f, RotateMode.Fast).OnComplete(() => {
		        TriggerAnimatorChangeDirection(curDirection, true);
			}).SetEase(Ease.InQuad);
			MasterAudio.PlaySound3DAtVector3AndForget("enemy_toyCar_turn", transform.position);

		} else {
			Vector2 curDir = lastFacingDirection.ToVector2();
	        Vector2 targetDir = direction.ToVector2();
	        curDirection = direction;
	        // A quarter turn tilts 45° with a sign taken from both vectors. Facing Down (0,-1) and
	        // turning Right (1,0) gives z = -(-1)·45·1 = 45.
	        if(targetDir.x != 0) {
				body.DOLocalRotate(new Vector3(0, 0, -curDir.y * 45 * targetDir.x), 0.1f, RotateMode.Fast).OnComplete(() => {
			        TriggerAnimatorChangeDirection(curDirection);
				}).SetEase(Ease.InQuad);
	        } else {
				body.DOLocalRotate(new Vector3(0, 0, curDir.x * 45 * targetDir.y), 0.1f, RotateMode.Fast).OnComplete(() => {
			    	TriggerAnimatorChangeDirection(curDirection);
				}).SetEase(Ease.InQuad);
	        }
			MasterAudio.PlaySound3DAtVector3AndForget("enemy_toyCar_turn", transform.position);
		}
	}

	private void TriggerAnimatorChangeDirection(Direction targetDirection, bool flip = false) {
		switch(targetDirection) {
			case Direction.Down:
				animator.SetTrigger("LookDown");
				break;
			case Direction.Up:
				animator.SetTrigger("LookUp");
				break;
			case Direction.Left:
			// In flip mode no side trigger is sent; only flipX changes to mirror the side sprite.
			if(!flip)
				animator.SetTrigger("LookSide");
				break;
			case Direction.Right:
			if(!flip)
				animator.SetTrigger("LookSide");
				break;
		}
		spriteRenderer.flipX = targetDirection == Direction.Left;

		Vector2 curDir = lastFacingDirection.ToVector2();
        Vector2 targetDir = targetDirection.ToVector2();
        // rotDir is taken from the old facing before lastFacingDirection is updated at the end;
        // the body starts tilted by it and eases back to 0°.
        int rotDir = lastFacingDirection.RotationDirection(targetDirection);
		if(flip) {
			body.localEulerAngles = new Vector3(0, 0, -90);
		} else {
			body.localEulerAngles = new Vector3(0, 0, rotDir * 45);
		}
		body.DOLocalRotate(new Vector3(0, 0, 0), 0.15f, RotateMode.Fast).SetEase(Ease.OutQuad);
		lastFacingDirection = targetDirection;
	}

	//////

	private bool preparingAttack = false;
	private Coroutine routinePrepareAttack;

	private IEnumerator PrepareAttack() {
		// Clearing followingDefaultPath here makes every attack end with a walk back to the start
		// tile. Wind-up timing: 0.15 s, alert, 0.15 s, attack pose, 0.8 s, then Attack.
		if(!attacking && !dead) {
			followingDefaultPath = false;
			returningToStartPosition = false;
			attacking = true;
			yield return new WaitForSeconds(0.15f);
			MasterAudio.PlaySound3DAtVector3AndForget("enemy_alert_start", base.transform.position);
			balloonExclamation.SetTrigger("Show");
			yield return new WaitForSeconds(0.15f);
			preparingAttack = true;
			switch(attackDir.ToDirection()) {
                case Direction.Down:
                    animator.SetTrigger("AttackDown");
                    break;

                case Direction.Up:
                    animator.SetTrigger("AttackUp");
                    break;

                default:
                    animator.SetTrigger("AttackSide");
                    break;
            }
            MasterAudio.PlaySound3DAtVector3AndForget("enemy_toyCar_attack_pre", base.transform.position);
			attacking = true;
			willAttack = false;
			// Drops any pending retry step so the car cannot walk off during the wind-up.
			CancelInvoke("TryMove");
			yield return new WaitForSeconds(0.8f);
			Attack();
		}
	}

	private void Attack() {
		preparingAttack = false;
		MasterAudio.PlaySound3DAtVector3AndForget("enemy_alert_end", transform.position);
		MasterAudio.PlaySound3DAtVector3AndForget("enemy_toyCar_attack", transform.position);
		balloonExclamation.SetTrigger("Hide");
		// The car can't be damaged while charging; EndAttack lifts this.
		invulnerable = true;
		isMoving = true;
		currentMoveTime = moveTimeAttacking;
		TryMoveAttacking();
	}

	private void TryMoveAttacking() {
		// The grid step uses direction while the world step uses attackDir, so the callers set
		// direction from attackDir before the charge.
		targetPosIndex = new int[]{currentPosIndex[0], currentPosIndex[1]};
		switch(direction) {
          case Direction.Down:
              targetPosIndex[1]++;
              break;

          case Direction.Up:
              targetPosIndex[1]--;
              break;

          case Direction.Left:
              targetPosIndex[0]--;
              break;

          case Direction.Right:
              targetPosIndex[0]++;
              break;
		}

		targetPosition = transform.localPosition + new Vector3(attackDir.x, attackDir.y, 0) * GameManager.tileDistance;
		// Each finished tile tween calls EndMoveAttacking, which starts the next tile, so the
		// charge goes on until ChangePositionAttacking replaces the tween.
		transform.DOLocalMove(targetPosition, currentMoveTime, false).SetEase(curveMove).OnComplete(EndMoveAttacking);
		Invoke("ChangePositionAttacking", currentMoveTime * 0.6f);
	}

	public void EndMoveAttacking() {
		TryMoveAttacking();
	}

	private void ChangePositionAttacking() {
		TileInfo.Data tileData = LocationManager.Instance.GetAboveFloorTileData(targetPosIndex);
		// A tile whose floor id is "DO" stops the charge the same way an occupied tile does.
		bool isGap = LocationManager.Instance.GetFloorId(targetPosIndex) == "DO";
		if(!LocationManager.Instance.AboveFloorIsEmpty(targetPosIndex) || isGap) {
			// A destructible prop is hit, and the charge then goes on into its tile.
			if(tileData.id == "DP") {
				DestructibleProp destructibleProp = tileData.transform.GetComponent<DestructibleProp>();
				destructibleProp.Hit(false, 0);
                //Hit und kill the prop
            } else {
                switch(tileData.id) {
                    case "AB":
                        AnimatedBlock animatedBlock = tileData.transform.GetComponent<AnimatedBlock>();
                        animatedBlock.Hit(attackDir, false);
                        break;
                }
				// DOKill drops the running tween before its OnComplete, ending the chain; the
				// bounce back ends in EndAttack instead.
				transform.DOKill();
				targetPosition = lastTargetPosition;
				transform.DOLocalMove(targetPosition, currentMoveTime, false).SetEase(Ease.OutQuad).OnComplete(EndAttack);

				return;
			}
		}
		if(tileData.id == "P") {
			transform.DOKill();
			targetPosition = lastTargetPosition;
			transform.DOLocalMove(targetPosition, currentMoveTime, false).SetEase(Ease.OutQuad).OnComplete(EndAttack);
			// The player takes 1 damage in the charge direction while the car bounces back.
			GameManager.Instance.player.ReceiveAttack(attackDir, 1, "Toy Car");
			return;
		}

		LocationManager.Instance.ChangeObjectPosition(currentPosIndex, targetPosIndex, "E", false);
		lastTargetPosition = targetPosition;
		currentPosIndex = new int[] {targetPosIndex[0], targetPosIndex[1]};
		spriteRenderer.UpdateSpriteDepth(currentPosIndex[1], 3);
	}

	private void EndAttack() {
		isMoving = false;
		invulnerable = false;
		currentMoveTime = moveTime;
		animator.SetTrigger("EndAttack");
		MasterAudio.PlaySound3DAtVector3AndForget("enemy_toyCar_attack_end", base.transform.position);
		// After a 0.8 s cooldown the car looks for the player again.
		Invoke("TryAttackAgain", 0.8f);
	}

	private void TryAttackAgain() {
		EnableAttack();
		if(!CheckIfPlayerIsOnSightAndPrepareAttack()) {
			// With the path flags cleared by PrepareAttack, this next TryMove heads back to the
			// start tile.
			Invoke("TryMove", 0.2f);
		}
	}

	private void EnableAttack() {
		willAttack = false;
		attacking = false;
	}

	public void EndMove() {
		// A tween that completes after death must not restart movement.
		if(dead) {
			return;
		}
		isMoving = false;
		if(willAttack) {
			direction = attackDir.ToDirection();
			TryRotate(lastFacingDirection);
			if(!attacking && !dead) {
				routinePrepareAttack = StartCoroutine(PrepareAttack());
			}
		} else {
			if(!CheckIfPlayerIsOnSightAndPrepareAttack()) {
				// With nothing in sight, the next step starts at once; this is the patrol loop.
				TryMove();
			}
		}
	}

	//////

    public override bool ReceiveAttack(Vector3 dir, int damage = 1, bool isCritical = false) {
        // Hits during a charge are ignored and report false.
        if(!invulnerable) {
			OnReceiveAttack();
			direction = Direction.None;
			Invoke("EndDamage", 1);
			// The critical popup shows only if the car had at least 2 hp before this hit.
			if(isCritical && this.hp >= 2) {
                GameManager.Instance.ingameUI.AnimateCritical(transform.GetLocalPositionCustomY(1));
            }
            hp = Mathf.Clamp(hp - damage, 0, 999);
			// At 1 hp the hearts grow into view; at 0 the first heart is emptied and all of them
			// fade.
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

			// The shader's _FlashAmount rises to 1 and falls back, as two yoyo loops of 0.125 s.
			DOTween.To(()=> spriteRenderer.material.GetFloat("_FlashAmount"),
					 	    x=> spriteRenderer.material.SetFloat("_FlashAmount",x),
						    1f, 
						    0.125f).SetLoops(2, LoopType.Yoyo );
		

			// Earlier squash tweens are killed and the body reset, so rapid hits cannot stack
			// offsets.
			DOTween.Kill("ToyCarBody");
			body.SetScale(1);
			body.localPosition = Vector2.zero;
		    body.DOScale(new Vector2(0.8f, 1.1f), 0.1f).SetLoops(2, LoopType.Yoyo).SetEase(Ease.OutBack).SetId("ToyCarBody");
		    body.DOLocalMove(body.localPosition + (dir * 0.35f), 0.15f).SetLoops(2, LoopType.Yoyo).SetId("ToyCarBody");
			CameraController.Shake(0.08f, 2.5f);
			if(hp <= 0) {
				Die();
			} else {
				if(particleHit != null)
					particleHit.Play();
				// A step in progress is undone: the commit is cancelled and the car slides back to
				// its last tile in half the move time.
				if(isMoving) {
					//The Enemy is currently moving and recieved an attack went not preparing the attack. Cancel movement!
		        	transform.DOKill();
		        	CancelInvoke("ChangePosition");
		        	targetPosition = lastTargetPosition;
			        transform.DOLocalMove(targetPosition, currentMoveTime/2, false).SetEase(Ease.InOutQuad);
			        isMoving = false;
		        }
				if(routinePrepareAttack != null) {
					StopCoroutine(routinePrepareAttack);
				}
				if(preparingAttack) {
					preparingAttack = false;
					animator.SetTrigger("EndAttack");
            		balloonExclamation.SetTrigger("Hide");
				}
				CancelInvoke("TryMove");
				CancelInvoke("TryAttackAgain");
				attacking = false;
				// The counterattack aims back along the hit, toward whoever struck.
				attackDir = -dir;
				if(isMoving) {
					willAttack = true;
				} else {
					direction = attackDir.ToDirection();
					TryRotate(lastFacingDirection);
					if(!attacking && !dead) {
						routinePrepareAttack = StartCoroutine(PrepareAttack());
					}
				}
			}
			return true;
		}
		return false;
    }

	public override void OnDie() {
		base.OnDie();
		// Every pending invoke and tween is cancelled, so no scheduled step or charge runs after
		// death.
		spriteFollowing.DOScale(0, 0.2f);
		heartsParent.gameObject.SetActive(false);
		if(routinePrepareAttack != null) {
			StopCoroutine(routinePrepareAttack);
		}	
		CancelInvoke("TryAttackAgain");
		CancelInvoke("Attack");
		CancelInvoke("ChangePosition");
		CancelInvoke("TryMove");
		CancelInvoke("ChangePositionAttacking");
		transform.DOKill();
		balloonExclamation.SetTrigger("Hide");
        if(!dontDropCoins) {
            // A lucky player doubles the coin value chosen from coinDrops.
            int value = (GameManager.Instance.player.WillHaveLucky()?2:1) * GetCoinDrop(coinDrops);
            ItemManager.Instance.DropCoins(ItemManager.CoinType.Bronze, transform.localPosition, currentPosIndex, value, 1);
        }
    }

}

/*
 * Moves a slime tile by tile along its path and pounces at the player when the next step would
 * land on them. WakeUp schedules TryMove, which tweens toward the next tile and, partway through
 * the jump, calls ChangePosition to claim that tile on the grid or bounce back; EndMove then
 * schedules the next TryMove. If the target tile holds the player, TryMove calls PrepareAttack
 * instead, which squats and then calls Attack. Attack resumes walking after a second. OnDie
 * cancels every pending step and drops bronze coins.
 */
using DG.Tweening;
using DarkTonic.MasterAudio;
using UnityEngine;

public class EnemyBlueSlime : Enemy
{
  public AnimationCurve curveMove;
  public float moveTime = 0.2f;
  public float moveDelay = 1f;
  /// <summary>
  /// Unit step for the current move, in world axes where up is +y.
  /// </summary>
  Vector2 moveDirection;
  Extensions.Direction direction;
  /// <summary>
  /// Index of the next path step to take; together with pathIncrementDirection it walks the path
  /// forward and, when not looping, back again.
  /// </summary>
  int pathIndex;
  int pathIncrementDirection = 1;
  CoinDropRate[] coinDrops = new CoinDropRate[] {
    new CoinDropRate(1, 100)
  };
  int[] targetPosIndex;
  Vector3 startPosition,
    targetPosition,
    lastTargetPosition,
    attackDir;
  /// <summary>
  /// Hides the base class's isMoving, so the Enemy base class reads its own field, not this one.
  /// </summary>
  new bool isMoving,
    attacking,
    lookingBack;

  public override void Awake()
  {
    base.Awake();
    // Starts equal to the current grid cell so ChangePosition and OnDie have a valid index before
    // any move.
    targetPosIndex = new int[2] { currentPosIndex[0], currentPosIndex[1] };
  }

  public override void WakeUp()
  {
    startPosition = transform.localPosition;
    lastTargetPosition = startPosition;
    targetPosition = startPosition;

    if (LocationManager.Instance.currentStage.world == LocationManager.World.Cave)
      spriteRenderer.color = new Color(0.7f, 0.7f, 0.7f);

    if (path.Length > 0)
      Invoke("TryMove", startDelay);
  }

  void TryMove()
  {
    if (isMoving)
      return;

    // When walking the path backwards, each step is undone with its opposite direction. For
    // example, the path Right, Right, Down without looping gives R, R, D, then U, L, L, then R
    // again.
    direction = pathIncrementDirection == 1 ? path[pathIndex] : path[pathIndex].OpositeDirection();
    targetPosIndex = new int[2] { currentPosIndex[0], currentPosIndex[1] };

    switch (direction)
    {
      case Extensions.Direction.Down:
        lookingBack = false;
        MoveDown();
        // Grid rows grow downward, so moving Down adds one to the row index while moveDirection.y
        // is -1.
        targetPosIndex[1]++;
        break;

      case Extensions.Direction.Up:
        lookingBack = true;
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

    // Check if target tile is Player
    string targetTile = LocationManager.Instance.GetAboveFloorTileData(targetPosIndex).id;
    // The player is in the way, so the slime attacks from its current tile instead of moving.
    if (targetTile == "P")
    {
      attackDir = moveDirection;
      PrepareAttack();
      return;
    }

    isMoving = true;
    animator.SetTrigger("Move");
    MasterAudio.PlaySound3DAtVector3AndForget("enemy_blueSlime_step_jump", transform.position);
    targetPosition = transform.localPosition + (new Vector3(moveDirection.x, moveDirection.y, 0f) * GameManager.tileDistance);
    transform.DOLocalMove(targetPosition, moveTime, false).SetEase(curveMove).OnComplete(EndMove);
    shadowTransform.DOKill(false);
    shadowTransform.SetScale(1f);
    // Two yoyo loops shrink the shadow and grow it back over 1.2 × moveTime, which suggests a hop.
    shadowTransform.DOScale(0.6f, moveTime * 0.6f).SetEase(curveMove).SetLoops(2, LoopType.Yoyo);
    // The grid cell is only claimed at 60% of the jump, so anything that has entered the tile by
    // then makes the slime bounce back.
    Invoke("ChangePosition", moveTime * 0.6f);
  }

  void ChangePosition()
  {
    // Check if anything is moving into the target tile
    if (!LocationManager.Instance.AboveFloorIsEmpty(targetPosIndex))
    {
      transform.DOKill(false);
      targetPosition = lastTargetPosition;
      // Bounces back to the last committed tile in half the move time. EndMove still runs on
      // completion, so the path loop continues.
      transform.DOLocalMove(targetPosition, moveTime / 2f, false).SetEase(Ease.InOutQuad).OnComplete(EndMove);
      return;
    }

    // Check if target tile is Player
    string targetTile = LocationManager.Instance.GetAboveFloorTileData(targetPosIndex).id;
    if (targetTile == "P")
    {
      transform.DOKill(false);
      targetPosition = lastTargetPosition;
      attackDir = moveDirection;
      transform.DOLocalMove(targetPosition, moveTime / 2f, false).SetEase(Ease.InOutQuad).OnComplete(EndMove);
      return;
    }

    // Grid occupancy, the last target position and the grid index are updated together so later
    // checks read the new cell.
    LocationManager.Instance.ChangeObjectPosition(currentPosIndex, targetPosIndex, "E");
    lastTargetPosition = targetPosition;
    currentPosIndex = new int[2] { targetPosIndex[0], targetPosIndex[1] };

    // Update pathIndex and pathIncrementDirection
    pathIndex += pathIncrementDirection;
    // Example, with a path length of 3 and no loop: pathIndex goes 0, 1, 2 and then reaches 3, so
    // it is reset to 2 and walks backwards, reversing path[2] first.
    if (pathIndex == path.Length)
    {
      // Has reached path's end
      if (isLoop)
      {
        // If looping over pathway, restart path array
        pathIndex = 0;
        pathIncrementDirection = 1;
      }
      else
      {
        // Move on path backwards until reach the path's start
        pathIndex -= 1;
        pathIncrementDirection = -1;
      }
    }
    else if (pathIndex < 0 && !isLoop)
    {
      // Move on the path forward until reach path's end
      pathIndex = 0;
      pathIncrementDirection = 1;
    }

    // Update sprite depth
    spriteShadow.UpdateSpriteDepth(currentPosIndex[1], 2);
    // Depth follows the grid row so the slime sorts correctly against objects in rows above and
    // below. The shadow is one layer behind the body.
    spriteRenderer.UpdateSpriteDepth(currentPosIndex[1], 3);
  }

  public void EndMove()
  {
    isMoving = false;
    MasterAudio.PlaySound3DAtVector3AndForget("enemy_blueSlime_step", transform.position);

    if (path.Length > 0)
      Invoke("TryMove", moveDelay);
  }

  void MoveUp()
  {
    direction = Extensions.Direction.Up;
    moveDirection = new Vector2(0f, 1f);
  }

  void MoveRight()
  {
    spriteRenderer.flipX = false;
    direction = Extensions.Direction.Right;
    moveDirection = new Vector2(1f, 0f);
  }

  void MoveDown()
  {
    direction = Extensions.Direction.Down;
    moveDirection = new Vector2(0f, -1f);
  }

  void MoveLeft()
  {
    spriteRenderer.flipX = true;
    direction = Extensions.Direction.Left;
    moveDirection = new Vector2(-1f, 0f);
  }

  public void PrepareAttack()
  {
    if (attacking)
      return;

    // Only the horizontal component flips the sprite, so a vertical attack keeps the current
    // facing.
    if (attackDir.x == -1f)
      spriteRenderer.flipX = true;
    else if (attackDir.x == 1f)
      spriteRenderer.flipX = false;

    // LookFront toggles the facing only when the vertical attack direction disagrees with the way
    // the slime currently looks.
    if (lookingBack && attackDir.y == -1f)
    {
      animator.SetTrigger("LookFront");
      lookingBack = false;
    }
    else if (!lookingBack && attackDir.y == 1f)
    {
      animator.SetTrigger("LookFront");
      lookingBack = true;
    }

    MasterAudio.PlaySound3DAtVector3AndForget("enemy_alert_start", transform.position);
    MasterAudio.PlaySound3DAtVector3AndForget("enemy_blueSlime_attack_pre", transform.position, 1f, null, 0.4f);
    balloonExclamation.SetTrigger("Show");
    attacking = true;
    // Stops walking while attacking. Attack reschedules TryMove itself.
    CancelInvoke("TryMove");

    // Squat
    body.DOScale(0.75f, 0.3f).SetDelay(0.4f);
    // Pulls the body away from the target before the pounce. The squat starts after 0.4 seconds
    // and ends at 0.7 seconds, exactly when Attack fires.
    body.DOLocalMove(body.localPosition - (attackDir * 0.42f), 0.3f).SetDelay(0.4f).SetEase(Ease.OutBack);
    Invoke("Attack", 0.7f);
  }

  void Attack()
  {
    MasterAudio.PlaySound3DAtVector3AndForget("enemy_blueSlime_attack", transform.position);
    MasterAudio.PlaySound3DAtVector3AndForget("enemy_alert_end", transform.position);
    balloonExclamation.SetTrigger("Hide");

    // Pounce
    body.DOScale(1.1f, 0.25f).SetEase(Ease.OutBack);
    body.DOLocalMove(Vector3.zero + (attackDir * 0.65f), 0.25f);
    body.DOScale(1f, 0.15f).SetDelay(0.25f);
    body.DOLocalMove(Vector3.zero, 0.15f).SetDelay(0.25f);

    // Check if attack hit player
    if (LocationManager.Instance.GetAboveFloorTileData(new int[] {
      currentPosIndex[0] + (int) attackDir.x,
      currentPosIndex[1] - (int) attackDir.y
    }).id == "P")
      GameManager.Instance.player.ReceiveAttack(attackDir, 2f, "Blue Slime");

    // 0.45 seconds is 0.25 for the pounce plus 0.15 to return, so attacking stays true for the
    // whole lunge.
    Invoke("EndAttack", 0.45f);

    if (path.Length > 0)
      Invoke("TryMove", 1f);
  }

  void EndAttack()
  {
    attacking = false;
  }

  public override void OnDie()
  {
    // Complete Tutorial Quest for levels with blue slimes
    if (GameManager.Instance.firstStageTutorial)
      ScreenManager.Instance.screenFirstTutorial.tutorialFirstLevel.SetQuestCompleted(1);

    base.OnDie();
    // Pending invokes are cancelled so that a dead slime neither moves nor attacks.
    CancelInvoke("PrepareAttack");
    CancelInvoke("Attack");
    CancelInvoke("ChangePosition");
    CancelInvoke("TryMove");
    transform.DOKill(false);
    balloonExclamation.SetTrigger("Hide");

    if (!dontDropCoins)
    {
      // A lucky player doubles the amount drawn from the drop table.
      int coinCashDrop = (GameManager.Instance.player.WillHaveLucky() ? 2 : 1) * GetCoinDrop(coinDrops);
      ItemManager.Instance.DropCoins(ItemManager.CoinType.Bronze, transform.localPosition, currentPosIndex, coinCashDrop);
    }
  }
}

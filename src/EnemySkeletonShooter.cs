/*
 * Runs a grid enemy that walks a path one tile at a time and fires a projectile along its row or
 * column at the player. TryMove picks the next step and starts a tween. ChangePosition runs
 * partway through the tween and either commits the grid move and advances the path, or sends the
 * sprite back to lastTargetPosition. EndMove runs when a step tween finishes and chooses between
 * attacking and scheduling the next TryMove. PrepareAttack leads to Shoot, then FinishShoot, which
 * loops back to either attacking or walking. The flags isMoving, attacking and willAttack link
 * these Invoke-driven steps, and willAttack holds an attack back until the current move ends.
 */
using UnityEngine;

using DG.Tweening;
using DarkTonic.MasterAudio;

public class EnemySkeletonShooter : Enemy
{
    [Header("Prefab")]
    public Transform prefabProjectile;

    [Header("DOTween")]
    public AnimationCurve curveMove;

    [Header("Heart")]
    public Transform heartsParent;
    public SpriteRenderer[] spriteRendererHearts;
    public Sprite spritesEmptyHearth;

    public float moveTime = 0.2f;
    public float moveDelay = 1.0f;

    /// <summary>
    /// Table passed to GetCoinDrop in OnDie to pick how many bronze coins drop.
    /// </summary>
    private CoinDropRate[] coinDrops = new CoinDropRate[] { 
        new CoinDropRate(1, 60),
        new CoinDropRate(2, 40)
    };

    private Vector2 moveDirection;
    private Vector2 facingDirection = new Vector2(1, 0);
    private Extensions.Direction direction;

    private int pathIndex;
    private int pathIncrementDirection = 1;
    /// <summary>
    /// Grid index of the tile being stepped into: [0] is the column and [1] is the row, and the row
    /// grows downward.
    /// </summary>
    private int[] targetPosIndex;
    
    private Vector3 startPosition;
    private Vector3 targetPosition;
    private Vector3 lastTargetPosition;

    private Vector2 attackDir;
    
    private bool isMoving;
    private bool attacking;
    private bool willAttack;
    
    /// <summary>
    /// Kept so that OnDie can remove the projectile still in flight.
    /// </summary>
    private Projectile lastSpawnedProjectile;
    
    /// <summary>
    /// Countdown for Blink: each call toggles visibility once, so it must be set before the first
    /// Blink call.
    /// </summary>
    private int blinksRemaining;

    private void OnEnable()
    {
        EventManager.StartListening("PlayerChangePosition", OnPlayerMove);
    }

    private void OnDisable()
    {
        EventManager.StopListening("PlayerChangePosition", OnPlayerMove);
        
        // Stops tweens and pending Invoke steps so that none of them fire on a disabled object.
        body.DOKill();
        CancelInvoke("PrepareAttack");
        CancelInvoke("ChangePosition");
        CancelInvoke("TryMove");
        CancelInvoke("Shoot");
    }

    public override void Awake()
    {
        base.Awake();
        
        // A separate array, so later writes to targetPosIndex leave currentPosIndex untouched.
        this.targetPosIndex = new int[] {
            currentPosIndex[0],
            currentPosIndex[1]
        };

        // A Y scale of 0 hides the hearts. ReceiveAttack later tweens Y to 1 to pop them in.
        this.heartsParent.localScale = Vector2.right;
    }

    public override void WakeUp()
    {
        // The start position becomes the first tile a blocked step falls back to.
        this.startPosition = transform.localPosition;
        this.lastTargetPosition = this.startPosition;
        this.targetPosition = this.startPosition;

        // Start moving
        if(path.Length > 0)
        {
            // Enemies without a path never walk and only attack through OnPlayerMove.
            Invoke("TryMove", this.startDelay);
        }
           
    }

    private void OnPlayerMove()
    {
        // Skips the event while an attack is running or queued, so PrepareAttack is not scheduled
        // twice.
        if(attacking || willAttack)
            return;

        if(LocationManager.Instance.IsPlayerInNeighborhoodHorizontalOrVerticalLine(currentPosIndex, 4))
        {
            SetAttackDirection();
            
            // During a step, the attack is handed to EndMove through willAttack.
            if(isMoving)
            {
                willAttack = true;
            }
            else
            {
                Invoke("PrepareAttack", 0.2f);
            }
        }
    }

    private void SetAttackDirection()
    {
        // Leaves attackDir unchanged if the player is in neither line. Because the row index grows
        // downward, a player with a larger [1] is below the enemy. For example, enemy [3,2] and
        // player [3,5] give (0,-1).
        if(LocationManager.Instance.IsPlayerInHorizontalLine(currentPosIndex))
        {
            if(GameManager.Instance.player.currentPosIndex[0] < currentPosIndex[0])
            {
                attackDir = new Vector2(-1, 0);
            }
            else
            {
                attackDir = new Vector2(1, 0);
            }
        }
        else if(LocationManager.Instance.IsPlayerInVerticalLine(currentPosIndex))
        {
            if(GameManager.Instance.player.currentPosIndex[1] > currentPosIndex[1])
            {
                attackDir = new Vector2(0, -1);
            }
            else
            {
                attackDir = new Vector2(0, 1);
            }
        }
    }

    private void TryMove()
    {
        // A step cannot start while another step or an attack is in progress.
        if(isMoving || attacking) return;

        // Get next move
        direction = pathIncrementDirection == 1 ? 
                    path[pathIndex] : 
                    path[pathIndex].OpositeDirection();

        // Check if we can move
        targetPosIndex = new int[] {
            currentPosIndex[0],
            currentPosIndex[1]
        };
        
        // The Move methods set moveDirection in world space, where up is +y. The grid row changes
        // the other way: Up subtracts 1 from [1].
        switch(direction)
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

        string aboveTilePosID = LocationManager.Instance.GetAboveFloorTileData(targetPosIndex).id;

        // If the player already stands on the next tile, the enemy shoots instead of stepping into
        // it.
        if(aboveTilePosID == "P")
        {
            // Player is on the next position, get ready for attack
            SetAttackDirection();
            PrepareAttack();
        }
        else
        {
            // Start moving
            isMoving = true;
            animator.SetTrigger("Move");
            
            MasterAudio.PlaySound3DAtVector3AndForget("enemy_skeletonShooter_step_jump", transform.position);
            MasterAudio.PlaySound3DAtVector3AndForget("enemy_skeletonShooter_step", transform.position, 1, null, 0.35f);

            // The destination is one tile along moveDirection, scaled by the tile size.
            targetPosition = transform.localPosition + new Vector3(moveDirection.x, moveDirection.y, 0) * GameManager.tileDistance;
            transform.DOLocalMove(targetPosition, moveTime)
                .SetEase(curveMove)
                .OnComplete(EndMove);
            
            shadowTransform.DOKill();
            shadowTransform.SetScale();
            // The shadow shrinks to 0.6 and back, with each half taking 27% of moveTime.
            shadowTransform.DOScale(0.6f, moveTime * .27f).SetEase(curveMove).SetLoops(2, LoopType.Yoyo);

            // set attackDir
            if(!willAttack)
            {
                attackDir = moveDirection;
            }

            // The grid move is committed at 60% of the tween, which is 0.12s for moveTime 0.2. The
            // tile is checked again at that point, because it may have filled since TryMove.
            Invoke("ChangePosition", moveTime * 0.6f);
        }
    }

    private void ChangePosition()
    {
        // If the tile is taken, the sprite tweens back in half of moveTime. The grid index and
        // pathIndex stay unchanged, so the same step is tried again later.
        if(!LocationManager.Instance.AboveFloorIsEmpty(targetPosIndex))
        {
            transform.DOKill();

            targetPosition = lastTargetPosition;
            transform.DOLocalMove(targetPosition, moveTime / 2.0f)
                .SetEase(Ease.InOutQuad).OnComplete(EndMove);
            return;
        }

        string aboveTilePosID = LocationManager.Instance.GetAboveFloorTileData(targetPosIndex).id;

        // If the player has moved in, the enemy makes the same retreat and queues an attack, which
        // EndMove then starts.
        if(aboveTilePosID == "P")
        {
            transform.DOKill();

            targetPosition = lastTargetPosition;
            SetAttackDirection();
            willAttack = true;
            transform.DOLocalMove(targetPosition, moveTime / 2.0f)
                .SetEase(Ease.InOutQuad).OnComplete(EndMove);
            return;
        }
        
        // Move position
        LocationManager.Instance.ChangeObjectPosition(currentPosIndex, targetPosIndex, "E");
            
        // Later retreats return to this newly reached tile.
        lastTargetPosition = this.targetPosition;
        currentPosIndex = new int[] {
            targetPosIndex[0],
            targetPosIndex[1]
        };

        // Increment next index
        pathIndex += pathIncrementDirection;
        
        // Example with a path of length 3 and no loop: after the third step the index becomes 3,
        // then 2 with direction -1, so the path is retraced. Going back past 0 resets it to 0 with
        // direction 1. A looping path restarts at 0.
        if(pathIndex == path.Length)
        {
            if(isLoop)
            {
                // Reset if we reach full circle
                pathIndex = 0;
                pathIncrementDirection = 1;
            }
            else
            {
                // Go back
                pathIndex -= 1;
                pathIncrementDirection = -1;
            }
        }
        else if(pathIndex < 0 && !isLoop)
        {
            // Reset going up
            pathIndex = 0;
            pathIncrementDirection = 1;
        }

        // Update depth for top moves
        spriteShadow.UpdateSpriteDepth(currentPosIndex[1], 2);
        // Shadow and sprite depth are recomputed from the new row, with different offsets so the
        // two keep their relative order.
        spriteRenderer.UpdateSpriteDepth(currentPosIndex[1], 3);
    }

    private void MoveUp()
    {
        direction = Extensions.Direction.Up;
        moveDirection = new Vector2(0, 1);
    }

    private void MoveRight()
    {
        // Only horizontal moves change the flip. Up and down keep the last facing.
        spriteRenderer.flipX = false;
        direction = Extensions.Direction.Right;
        moveDirection = new Vector2(1, 0);
    }

    private void MoveDown()
    {
        direction = Extensions.Direction.Down;
        moveDirection = new Vector2(0, -1);
    }

    private void MoveLeft()
    {
        spriteRenderer.flipX = true;
        direction = Extensions.Direction.Left;
        moveDirection = new Vector2(-1, 0);
    }

    // Called by DOTween, when move completes
    public void EndMove()
    {
        // Also runs after the retreat tweens from ChangePosition, so a blocked step still leads to
        // the next decision.
        isMoving = false;

        if(willAttack)
        {
            PrepareAttack();
        }
        else
        {
            // The range check is repeated after every step, so the enemy stops to shoot as soon as
            // the player lines up within 4 tiles.
            if(LocationManager.Instance.IsPlayerInNeighborhoodHorizontalOrVerticalLine(currentPosIndex, 4))
            {
                SetAttackDirection();
                
                Invoke("PrepareAttack", 0.2f);
            }
            else
            {
                Invoke("TryMove", moveDelay);
            }
        }
    }

    private void Blink()
    {
        // Alpha alternates between 0 and 1 every 0.075s until blinksRemaining reaches 0.
        spriteRenderer.color = new Color(1, 1, 1, spriteRenderer.color.a == 1 ? 0 : 1);

        this.blinksRemaining -= 1;

        if(this.blinksRemaining > 0)
        {
            Invoke("Blink", 0.075f);
        }
    }

    public override bool ReceiveAttack(Vector3 dir, int damage = 1, bool isCritical = false)
    {
        // While invulnerable, a hit changes nothing and returns false.
        if(!invulnerable)
        {
            OnReceiveAttack();

            direction = Extensions.Direction.None;

            // Start damage
            Invoke("EndDamage", 1);

            // The critical popup appears only if hp was at least 2 before the damage.
            if(isCritical && hp >= 2)
            {
                GameManager.Instance.ingameUI.AnimateCritical(transform.GetLocalPositionCustomY(1));
            }

            // Health cannot drop below 0. For example, hp 1 with damage 3 gives 0.
            hp = Mathf.Clamp(hp - damage, 0, 999);

            // At 1 hp the hearts appear. At 0 the first heart is shown empty and every heart fades
            // out. Other values leave the hearts alone.
            switch(hp)
            {
                case 1:
                heartsParent.gameObject.SetActive(true);
                heartsParent.DOScaleY(1, 0.5f).SetEase(Ease.OutBack);
                break;

                case 0:
                spriteRendererHearts[0].sprite = spritesEmptyHearth;
                for(int i = 0; i < spriteRendererHearts.Length; i++)
                {
                    spriteRendererHearts[i].DOFade(0, 0.3f);
                }
                break;
            }

            // The material's flash value is tweened to 1 and back, 0.125s each way.
            DOTween.To(
                () => 
                {
                    return spriteRenderer.material.GetFloat("_FlashAmount");
                },
                x => 
                {
                    spriteRenderer.material.SetFloat("_FlashAmount", x);
                },
                1.0f, 
                0.125f
            ).SetLoops(2, LoopType.Yoyo);
            
            // Earlier body tweens are completed and the body is reset, so the squash and the 0.35
            // knockback along dir always start from rest.
            body.DOKill(true);
            body.SetScale();
            body.localPosition = Vector3.zero;
            body.DOScale(new Vector3(0.8f, 1.1f, 1.0f), 0.1f).SetLoops(2, LoopType.Yoyo).SetEase(Ease.OutBack);
            body.DOLocalMove(body.localPosition + dir * 0.35f, 0.15f).SetLoops(2, LoopType.Yoyo);

            // Shake camera
            CameraController.Shake(.08f, 2.5f);

            if(hp <= 0)
            {
                Die();
            }
            else
            {
                if(particleHit != null)
                {
                    particleHit.Play();
                }

                // Cancelling ChangePosition keeps the grid position on the old tile, and the
                // sprite slides back to it. This retreat tween has no EndMove callback.
                if(isMoving)
                {
                    transform.DOKill();
                    CancelInvoke("ChangePosition");
                    
                    targetPosition = lastTargetPosition;
                    transform.DOLocalMove(targetPosition, moveTime / 2.0f).SetEase(Ease.InOutQuad);
                    isMoving = false;
                }

                // The enemy turns to fire back along the hit, opposite to dir, and stops its walk
                // schedule.
                if(!attacking)
                {
                    attackDir = -dir;
                    
                    CancelInvoke("TryMove");
                    
                    if(isMoving)
                    {
                        willAttack = true;
                    }
                    else
                    {
                        Invoke("PrepareAttack", 0.4f);
                    }
                }
            }
            
            return true;
        }

        return false;
    }

    private void PrepareAttack()
    {
        if(attacking || isMoving)
            return;

        // Sets facing from attackDir. Only left and right change the sprite flip.
        if(attackDir.ToDirection() == Extensions.Direction.Left)
        {
            spriteRenderer.flipX = true;
            this.facingDirection = new Vector2(-1, 0);
        }
        else if(attackDir.ToDirection() == Extensions.Direction.Up)
        {
            this.facingDirection = Vector2.up;
        }
        else if(attackDir.ToDirection() == Extensions.Direction.Right)
        {
            spriteRenderer.flipX = false;
            this.facingDirection = Vector2.right;
        }
        else if(attackDir.ToDirection() == Extensions.Direction.Down)
        {
            this.facingDirection = Vector2.down;
        }
        
        this.balloonExclamation.SetTrigger("Show");

        MasterAudio.PlaySound3DAtVector3AndForget("enemy_alert_start", transform.position);
        
        this.animator.SetTrigger("Attack");
        this.attacking = true;
        this.willAttack = false;

        MasterAudio.PlaySound3DAtVector3AndForget("enemy_skeletonShooter_attack_pre", transform.position);

        // The warning balloon and alert sound play 0.7s before the shot, and Shoot hides the
        // balloon.
        Invoke("Shoot", 0.7f);
    }

    private void Shoot()
    {
        // Does nothing once the enemy has died.
        if(dead) return;

        MasterAudio.PlaySound3DAtVector3AndForget("enemy_skeletonShooter_attack", transform.position);

        // FinishShoot runs about 0.25s after the shot (0.15s delay plus 0.1s). Until then,
        // attacking stays true and blocks new moves and attacks.
        body.DOScale(Vector3.one, 0.1f).SetDelay(0.15f).OnComplete(FinishShoot);
        
        // Instantiate projectile
        Projectile projectile = prefabProjectile.Spawn(LocationManager.Instance.currentStage.transform, transform.localPosition).GetComponent<Projectile>();
        projectile.gameObject.SetActive(true);
        // The projectile starts from the enemy's grid index and travels along attackDir.
        projectile.Set(currentPosIndex, attackDir, 0);
        this.lastSpawnedProjectile = projectile;
        
        this.balloonExclamation.SetTrigger("Hide");

        MasterAudio.PlaySound3DAtVector3AndForget("enemy_alert_end", transform.position);
    }

    private void FinishShoot()
    {
        attacking = false;

        // A player still in line is attacked again after 0.4s. Otherwise walking resumes after 1s,
        // and enemies without a path simply wait.
        if(LocationManager.Instance.IsPlayerInNeighborhoodHorizontalOrVerticalLine(currentPosIndex, 4))
        {
            SetAttackDirection();
            
            Invoke("PrepareAttack", 0.4f);
        }
        else
        {
            if(path.Length > 0)
            {
                Invoke("TryMove", 1.0f);
            }
        }
    }

    public override void OnDie()
    {
        base.OnDie();
        
        // The last projectile is removed together with the enemy.
        if(lastSpawnedProjectile != null)
        {
            lastSpawnedProjectile.DestroyImmediate();
        }

        heartsParent.gameObject.SetActive(false);

        // Pending step and attack calls are cancelled so that nothing runs after death.
        CancelInvoke("PrepareAttack");
        CancelInvoke("ChangePosition");
        CancelInvoke("TryMove");
        CancelInvoke("Shoot");
        transform.DOKill();

        this.balloonExclamation.SetTrigger("Hide");

        if(!dontDropCoins)
        {
            int dropAmount = GetCoinDrop(this.coinDrops);
            // A lucky roll doubles the drop. For example, 2 coins become 4.
            dropAmount = (GameManager.Instance.player.WillHaveLucky() ? 2 : 1) * dropAmount; // 2x Lucky

            // Spawn coins
            ItemManager.Instance.DropCoins(ItemManager.CoinType.Bronze, transform.localPosition, currentPosIndex, dropAmount);
        }
    }
}

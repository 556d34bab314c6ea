/*
 * Grid projectile that moves one cell per moveTime along dir. Set starts the chain. TryMove tweens
 * toward the next cell, and ChangePosition, 60% into the tween, checks that cell and either
 * commits the move and schedules the next TryMove or ends the flight. The projectile's cell is
 * kept in LocationManager's projectile registry: added on the first committed move, moved on later
 * ones and removed on Destroy. The player is hit either when the projectile enters the player's
 * cell or when the player steps onto the projectile's cell.
 */
using UnityEngine;
using System.Linq;
using DG.Tweening;

public class Projectile : MonoBehaviour
{
    public int[] currentPosIndex;

    public SpriteRenderer sprite;
    public SpriteRenderer spriteShadow;
    public ParticleSystem[] particlesDestroy;

    public int[] targetPosIndex;
    public float moveTime = 0.15f;
    public Vector2 dir;

    [HideInInspector] public bool destroyed;
    [HideInInspector] public bool isFirstMove;
    [HideInInspector] public Vector2 lastTargetMove;

    /// <summary>
    /// Not read or written anywhere in this class.
    /// </summary>
    int projectileInstanceIndex;

    public virtual string AttackOrigin { get { return string.Empty; } }
    public virtual string SoundNameDestroy { get { return "enemy_seedShooter_projectile_destroy"; } }

    /// <summary>
    /// The subscription follows the component's enabled state, so a disabled projectile stops
    /// reacting to player moves.
    /// </summary>
    void OnEnable()
    {
        EventManager.StartListening("PlayerChangePosition", OnPlayerMove);
    }

    void OnDisable()
    {
        EventManager.StopListening("PlayerChangePosition", OnPlayerMove);
    }

    /// <summary>
    /// Hits the player who moves onto this cell. Before the first committed move the projectile is
    /// not registered on the grid yet, so it is skipped.
    /// </summary>
    public virtual void OnPlayerMove()
    {
        if (destroyed) return;

        if (!isFirstMove && GameManager.Instance.player.currentPosIndex.SequenceEqual(currentPosIndex))
        {
            GameManager.Instance.player.ReceiveAttack(dir, 2, AttackOrigin);
            Destroy();
        }
    }

    /// <summary>
    /// Resets a projectile for a new flight and launches it. The sprite grows from 0 to 1 over
    /// 0.2s, delayed by distanceToAppear steps; for example, 2 steps at 0.15s wait 0.3s.
    /// </summary>
    public virtual void Set(int[] posIndex, Vector2 dir, float distanceToAppear = 0)
    {
        isFirstMove = true;
        destroyed = false;
        currentPosIndex = posIndex;
        this.dir = dir;

        transform.SetScale(1);
        spriteShadow.SetAlpha(0.3F);
        sprite.SetAlpha(1);
        sprite.transform.SetScale(0);
        // Moving up (dir.y == 1) draws the sprite one row earlier, which is the row it is
        // travelling into.
        sprite.UpdateSpriteDepth(currentPosIndex[1] - (dir.y == 1 ? 1 : 0));
        sprite.transform.localEulerAngles = dir.Vector2ToRotation();
        spriteShadow.transform.localEulerAngles = dir.Vector2ToRotation();

        sprite.transform.DOScale(1, 0.2F).SetDelay(distanceToAppear * moveTime);
        TryMove();
    }

    public void TryMove()
    {
        // The row index grows downward while dir.y points up, hence the minus: dir (0,1) from
        // [3,5] targets [3,4].
        targetPosIndex = new int[] { currentPosIndex[0] + (int)dir.x, currentPosIndex[1] - (int)dir.y };

        lastTargetMove = (Vector2)transform.localPosition + dir;

        transform.DOLocalMove(lastTargetMove, moveTime).SetEase(Ease.Linear);

        // The cell is committed at 60% of the step, and ChangePosition schedules the next TryMove
        // for the remaining 40%. At 0.15s that is 0.09s plus 0.06s, so steps chain without a gap.
        Invoke("ChangePosition", moveTime * 0.6f);
    }

    /// <summary>
    /// Decides what happens when the projectile reaches targetPosIndex. It keeps going on an empty
    /// floor, past a destructible prop it hits, or past a player who evaded; everything else ends
    /// it.
    /// </summary>
    public virtual void ChangePosition()
    {
        if (destroyed) return;

        bool allowMove = false;

        if (LocationManager.Instance.FloorIsEmptyForProjectile(targetPosIndex))
        {
            Invoke("TryMove", moveTime * 0.4F);
            allowMove = true;
        }
        else
        {
            switch (LocationManager.Instance.GetAboveFloorTileData(targetPosIndex).id)
            {
                // A player pushing a stone against the projectile's direction blocks it without
                // taking damage.
                case "P":
                    if (GameManager.Instance.player.pushingStone && GameManager.Instance.player.moveDirection == -(dir))
                    {
                        Destroy();
                    }
                    else
                    {
                        GameManager.Instance.player.ReceiveAttack(dir, 2, AttackOrigin);

                        // evadedLastAttack is read right after ReceiveAttack, so it reflects this
                        // hit.
                        if (GameManager.Instance.player.evadedLastAttack)
                        {
                            Invoke("TryMove", moveTime * 0.4F);
                            allowMove = true;
                        }
                        else
                        {
                            Destroy();
                        }
                    }
                    break;
                // The prop is hit with isPlayer false and the projectile keeps flying through its
                // cell.
                case "DP":
                    LocationManager.Instance.GetAboveFloorTileData(targetPosIndex).
                        transform.GetComponent<DestructibleProp>().Hit(false);
                    Invoke("TryMove", moveTime * 0.4F);
                    allowMove = true;
                    break;
                case "AB":
                    LocationManager.Instance.GetAboveFloorTileData(targetPosIndex).transform.GetComponent<AnimatedBlock>().ProjectileHit(dir);
                    Destroy();
                    break;
                default:
                    Destroy();
                    break;
            }
        }

        if (allowMove)
        {
            // Depth only changes with row, so horizontal moves keep the current depth.
            if(dir.y != 0)
            {
                sprite.UpdateSpriteDepth(targetPosIndex[1]);
            }

            // The first committed move registers the projectile; later ones move its registry
            // entry from the old cell.
            if (isFirstMove)
            {
                LocationManager.Instance.AddProjectile(targetPosIndex, transform);
                isFirstMove = false;
            }
            else
            {
                LocationManager.Instance.ChangeProjectilePosition(currentPosIndex, targetPosIndex, transform);
            }

            currentPosIndex = new int[] { targetPosIndex[0], targetPosIndex[1] };
        }
    }

    /// <summary>
    /// Ends the flight once; repeat calls do nothing. It kills running tweens and pushes the
    /// projectile a little further along dir: 0.04 when moving up, otherwise 0.08, over
    /// moveTime*height (0.15*0.08 = 0.012s). When that push finishes, the particle plays and both
    /// sprites are hidden.
    /// </summary>
    public void Destroy()
    {
        if (!destroyed)
        {
            DarkTonic.MasterAudio.MasterAudio.PlaySound3DAtVector3AndForget(SoundNameDestroy, transform.position);
            transform.DOKill(false);
            sprite.transform.DOKill(false);

            float height = dir.y == 1 ? 0.04F : 0.08F;
            transform.DOLocalMove((Vector2)transform.localPosition + (dir * (height)), moveTime * height).SetEase(Ease.Linear).OnComplete(StopMove);

            EventManager.StopListening("PlayerChangePosition", OnPlayerMove);
            // Removed from the cell it last committed, which before the first move is the spawn
            // cell.
            LocationManager.Instance.RemoveProjectile(currentPosIndex, transform);

            // The two particles get different sorting offsets depending on whether the projectile
            // moved down (dir.y == -1).
            particlesDestroy[0].UpdateParticleDepth(currentPosIndex[1], (dir.y == -1 ? -1 : 9) + 1);
            particlesDestroy[1].UpdateParticleDepth(currentPosIndex[1], dir.y == -1 ? -1 : 9);

            destroyed = true;

            // The one-second wait outlasts the push tween, and the transform is then handed to
            // Recycle.
            Invoke("Recycle", 1);
        }
    }

    void StopMove()
    {
        particlesDestroy[0].Play();
        spriteShadow.SetAlpha(0);
        sprite.SetAlpha(0);
    }

    /// <summary>
    /// Destroy does not cancel the scheduled steps, so they are cancelled here first to stop a
    /// queued TryMove from starting a new tween.
    /// </summary>
    public void DestroyImmediate()
    {
        CancelInvoke("TryMove");
        CancelInvoke("ChangePosition");
        Destroy();
    }

    void Recycle()
    {
        transform.Recycle();
    }
}

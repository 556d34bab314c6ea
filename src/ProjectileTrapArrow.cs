/*
 * Arrow shot by a trap. It moves like the base projectile but lodges in obstacles instead of
 * breaking on them. Its ChangePosition override skips the base's stone-push block, and on an
 * animated block or any other obstacle it calls Stick rather than Destroy. Stick tweens the arrow
 * to a point short of the obstacle cell's centre and plays the stick sound and animation. It
 * leaves the grid and, after a delayed fade, recycles the transform.
 */
using UnityEngine;
using DG.Tweening;

public class ProjectileTrapArrow : Projectile
{
    public Animator animator;
    /// <summary>
    /// Arrow length in world units. Half of it is added to the stopping distance in Stick.
    /// </summary>
    float projectileWidth = 0.55F;

    public override string AttackOrigin { get { return "Trap Arrow"; } }
    public override string SoundNameDestroy { get { return "enemy_trapArrow_projectile_destroy"; } }
    string SoundNameStick { get { return "enemy_trapArrow_projectile_stick"; } }

    /// <summary>
    /// currentPosIndex is set to the target cell on every call, even when the arrow sticks or is
    /// destroyed.
    /// </summary>
    public override void ChangePosition()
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
                // The player is attacked with no stone-push check; an evaded hit lets the arrow
                // continue.
                case "P":
                    GameManager.Instance.player.ReceiveAttack(dir, 2, AttackOrigin);

                    if (GameManager.Instance.player.evadedLastAttack)
                    {
                        Invoke("TryMove", moveTime * 0.4F);
                        allowMove = true;
                    }
                    else
                    {
                        Destroy();
                    }
                    break;
                case "DP":
                    TileInfo.Data dpShotOnTarget = LocationManager.Instance.GetAboveFloorTileData(targetPosIndex);
                    dpShotOnTarget.transform.GetComponent<DestructibleProp>().Hit(false);
                    Invoke("TryMove", moveTime * 0.4F);
                    allowMove = true;
                    break;
                // The block is notified first, then the tile is read again so the id passed to
                // Stick reflects the block's state after the hit.
                case "AB":
                    TileInfo.Data abShotOnTarget = LocationManager.Instance.GetAboveFloorTileData(targetPosIndex);
                    abShotOnTarget.transform.GetComponent<AnimatedBlock>().ProjectileHit(dir);
                    TileInfo.Data abProjectileLandOn = LocationManager.Instance.GetAboveFloorTileData(targetPosIndex);
                    Stick(abProjectileLandOn.id);
                    break;
                default:
                    Stick(LocationManager.Instance.GetAboveFloorTileData(targetPosIndex).id);
                    break;
            }
        }

        if (allowMove)
        {
            if (dir.y != 0)
            {
                sprite.UpdateSpriteDepth(targetPosIndex[1]);
            }

            if (isFirstMove)
            {
                LocationManager.Instance.AddProjectile(targetPosIndex, transform);
                isFirstMove = false;
            }
            else
            {
                LocationManager.Instance.ChangeProjectilePosition(currentPosIndex, targetPosIndex, transform);
            }
        }

        currentPosIndex = new int[] { targetPosIndex[0], targetPosIndex[1] };
    }

    /// <summary>
    /// Lodges the arrow once, guarded by destroyed. The stop point is the target cell's centre
    /// (x+0.5, -(y-0.5)) pulled back along dir by height. Horizontally into "W", height = 1/2 +
    /// 0.55/2 = 0.775, tweened over 0.15*0.775 ≈ 0.116s, with the stick trigger at about 0.016s.
    /// Moving up always uses 0.5. Other vertical cases use 0.3/2 + 0.275 = 0.425.
    /// </summary>
    void Stick(string hitObjectId, Transform hitObject = null)
    {
        if (!destroyed)
        {
            transform.DOKill(false);
            sprite.transform.DOKill(false);

            // When given, the arrow is parented to the hit object.
            if (hitObject != null)
            {
                transform.parent = hitObject;
            }

            float distFactor = 0.3f;

            switch (hitObjectId)
            {
                case "W":
                    if (dir.x != 0) distFactor = 1;
                    break;
                case "F":
                    if (dir.x != 0) distFactor = 0.95f;
                    break;
            }

            float height = dir.y == 1 ? 0.5f : (distFactor / 2) + (projectileWidth / 2);
            transform.DOLocalMove(new Vector2(targetPosIndex[0] + 0.5f, -(targetPosIndex[1] - 0.5f)) - (dir * height), moveTime * height).SetEase(Ease.Linear);
            Invoke("AnimateHit", moveTime * height - 0.1f);

            // The stick sound's start is delayed by the tween's length so it lines up with the
            // arrival.
            DarkTonic.MasterAudio.MasterAudio.PlaySound3DAtVector3AndForget(SoundNameStick, transform.position, 1F, null, moveTime * height);

            EventManager.StopListening("PlayerChangePosition", OnPlayerMove);
            LocationManager.Instance.RemoveProjectile(currentPosIndex, transform);

            destroyed = true;

            // Both sprites start fading after 1s and take 0.7s; the sprite fade's completion
            // recycles the transform.
            spriteShadow.DOFade(0, 0.7f).SetDelay(1);
            sprite.DOFade(0, 0.7f).SetDelay(1).OnComplete(() => 
            {
                transform.Recycle();
            });
        }
    }

    void AnimateHit()
    {
        animator.SetTrigger("Stick");
    }
}

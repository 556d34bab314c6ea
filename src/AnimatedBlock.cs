/*
 * Gives a grid block a short shake instead of breaking it. Hit tilts the body five degrees away
 * from the struck side and back within 0.12 seconds. Only player hits shake the camera. SetDepth
 * sorts every child sprite, inactive ones included, on one row.
 */
using DG.Tweening;
using UnityEngine;

/// <summary>
/// A blocking object ("AB") that shakes when hit instead of breaking.
/// </summary>
public class AnimatedBlock : MonoBehaviour
{
    public int[] indexPosition;
    public bool shaking;
    public Transform bodyTransform;
    public ParticleSystem particle;

    public void SetDepth(int row, int offset)
    {
        foreach (SpriteRenderer spriteRenderer in GetComponentsInChildren<SpriteRenderer>(true))
            spriteRenderer.UpdateSpriteDepth(row, offset);
    }

    public virtual void Hit(Vector2 dir, bool isPlayer = true)
    {
        // A hit during a shake is ignored; the second tween's OnComplete clears the flag.
        if (shaking)
            return;
        shaking = true;
        // A purely vertical hit (dir.x 0) tilts as if struck from the left, to -5 degrees.
        float side = dir.x != 0 ? dir.x : 1;
        bodyTransform.DOLocalRotate(new Vector3(0, 0, -side * 5), 0.06f).SetEase(Ease.OutBack);
        bodyTransform.DOLocalRotate(Vector3.zero, 0.06f).SetDelay(0.06f).SetEase(Ease.OutBack).OnComplete(() => shaking = false);
        if (isPlayer)
            CameraController.Shake(0.15f, 0.75f, 0.06f);
    }

    public virtual void ProjectileHit(Vector2 dir)
    {
        Hit(dir, false);
    }
}

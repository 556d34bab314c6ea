/*
 * Rocks a toy tree's body when it is struck, using three chained rotation tweens that tilt it,
 * swing it back and settle it at zero. While this runs, shaking blocks new hits, and the last
 * tween clears it. Hit also fires the animator trigger and a sound, and adds camera shake for
 * player hits; ProjectileHit only rocks the body, at smaller angles.
 */
using UnityEngine;
using DG.Tweening;
using DarkTonic.MasterAudio;

public class ToyTree : AnimatedBlock {

    public Animator animator;


    void Start()
    {
        // The sorting depth comes from the second grid index.
        SetDepth(indexPosition[1], 1);
    }

    public override void Hit(Vector2 dir, bool isPlayer = true) {
        if (!shaking) {
            float side = 0;
            // When the hit has no horizontal part, a random side of -1 or 1 is used.
            if (dir.x != 0) {
                side = dir.x;
            }
            else {
                side = Random.Range(0, 2) == 0 ? -1 : 1;
            }
            shaking = true;

            animator.SetTrigger("Hit");

            // The steps start 0.06 s apart and each lasts 0.06 s; with a dir.x of 1 the body goes
            // to -5°, then 3°, then 0, and finishes about 0.24 s in.
            bodyTransform.DOLocalRotate(new Vector3(0, 0, -side * 5), 0.06f).SetDelay(0.06f).SetEase(Ease.OutBack);
            bodyTransform.DOLocalRotate(new Vector3(0, 0, side * 3), 0.06f).SetDelay(0.12f).SetEase(Ease.OutBack);
            bodyTransform.DOLocalRotate(new Vector3(0, 0, 0), 0.06f).SetDelay(0.18f).SetEase(Ease.OutBack).OnComplete(() => {
                shaking = false;
            });

            if (isPlayer) {
                //Camera shake
                CameraController.Shake(0.15f, 0.75f, 0.06f);
            }
            MasterAudio.PlaySound3DAtVector3AndForget("misc_toy_tree_hit", transform.position);
        }
    }

    public override void ProjectileHit(Vector2 dir) {
        if (!shaking) {
            float side = 0;
            if (dir.x != 0) {
                side = dir.x;
            } else {
                side = Random.Range(0, 2) == 0 ? -1 : 1;
            }

            bodyTransform.DOLocalRotate(new Vector3(0, 0, -side * 4), 0.06f).SetDelay(0.06f).SetEase(Ease.OutBack);
            bodyTransform.DOLocalRotate(new Vector3(0, 0, side * 2), 0.06f).SetDelay(0.12f).SetEase(Ease.OutBack);
            bodyTransform.DOLocalRotate(new Vector3(0, 0, 0), 0.06f).SetDelay(0.18f).SetEase(Ease.OutBack).OnComplete(() => {
                shaking = false;
            });
   
        }
    }

}

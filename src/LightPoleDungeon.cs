/*
 * A dungeon light pole that wobbles when struck. The shaking flag blocks a new hit until the last
 * body tween clears it. Each hit restarts the lamp's swing, then tilts the body one way, the other
 * way, and back to upright in three 0.06 s steps.
 */
using DG.Tweening;
using UnityEngine;
using DarkTonic.MasterAudio;

public class LightPoleDungeon : AnimatedBlock
{
    public Transform lamp;
    public AnimationCurve animationLamp;

    public float animationTime = 2f;

    private void Start()
    {
        // Depth uses only the row index, indexPosition[1].
        SetDepth(indexPosition[1], 0);
    }

    public override void Hit(Vector2 dir, bool isPlayer = true)
    {
        if (!shaking)
        {
            float x = 0;
            if (dir.x != 0)
            {
                // The direction is mirrored by which side of x = 0 the pole stands on. For
                // example, dir.x = 1 on a pole at x = -2 gives x = -1, so the body tilts to +5°,
                // then -3°, then 0°.
                x = (transform.position.x > 0) ? dir.x : -dir.x;
            }
            else
            {
                // A purely vertical hit picks a random side, because Random.Range(0, 2) returns 0
                // or 1.
                x = Random.Range(0, 2) == 0 ? -1 : 1;
            }

            // Killing the lamp's tweens and zeroing its rotation lets a new swing start cleanly
            // over one that is still running.
            lamp.DOKill();
            lamp.localEulerAngles = Vector3.zero;
            lamp.DOLocalRotate(new Vector3(0f, 0f, 5), animationTime).SetEase(animationLamp);

            shaking = true;

            particle.Play();

            bodyTransform.DOLocalRotate(new Vector3(0f, 0f, -x * 5), 0.06f).SetEase(Ease.OutBack).SetDelay(0.06f);
            bodyTransform.DOLocalRotate(new Vector3(0f, 0f, x * 3), 0.06f).SetEase(Ease.OutBack).SetDelay(0.12f);
            // This is the last step, starting at 0.18 s and ending at 0.24 s. Only its completion
            // clears shaking.
            bodyTransform.DOLocalRotate(new Vector3(0f, 0f, 0), 0.06f).SetEase(Ease.OutBack).SetDelay(0.18f)
                .OnComplete(() =>
                {
                    shaking = false;
                });

            if (isPlayer)
            {
                // The camera shakes only for hits made by the player.
                CameraController.Shake(0.15f, 0.75f, 0.06f);
            }

            MasterAudio.PlaySound3DAtVector3AndForget("misc_dungeon_pole_hit", transform.position);
        }
    }

    public override void ProjectileHit(Vector2 dir)
    {
        if (!shaking)
        {
            float x = 0;
            if (dir.x != 0)
            {
                x = dir.x;
            }
            else
            {
                x = Random.Range(0, 2) == 0 ? -1 : 1;
            }

            // Unlike Hit, this uses dir.x unmirrored and smaller tilts (4° and 2°), with no
            // particle, camera shake or sound.
            lamp.DOKill();
            lamp.localEulerAngles = Vector3.zero;
            lamp.DOLocalRotate(new Vector3(0f, 0f, 5), animationTime).SetEase(animationLamp);

            bodyTransform.DOLocalRotate(new Vector3(0f, 0f, -x * 4), 0.06f).SetEase(Ease.OutBack).SetDelay(0.06f);
            bodyTransform.DOLocalRotate(new Vector3(0f, 0f, x * 2), 0.06f).SetEase(Ease.OutBack).SetDelay(0.12f);
            bodyTransform.DOLocalRotate(new Vector3(0f, 0f, 0), 0.06f).SetEase(Ease.OutBack).SetDelay(0.18f)
                .OnComplete(() =>
                {
                    shaking = false;
                });
        }
    }
}

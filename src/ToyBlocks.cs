/*
 * A destructible prop that picks a random animator variation on Awake. When hit, it leaves the
 * grid at once and plays its break sound and particles immediately or after the given delay. It
 * may drop a coin and deactivates its object one second after breaking.
 */
using DarkTonic.MasterAudio;
using UnityEngine;

public class ToyBlocks : DestructibleProp
{
    public RuntimeAnimatorController[] animatorsVariation;
    public Animator animator;


    void Awake()
    {
        // The integer Random.Range excludes its upper bound, so any index of the array can be
        // picked.
        animator.runtimeAnimatorController = animatorsVariation[Random.Range(0, animatorsVariation.Length)];
    }

    public override void Hit(bool isPlayer = true, float delay = 0f)
    {
        // Removed from the grid before any delay, so the tile is free while the break animation
        // waits.
        LocationManager.Instance.RemoveObjectFromPosition(currentPosIndex, "DP");

        destroyed = true;

        if (delay == 0f)
        {
            AnimateDestroy();
        }
        else
        {
            Invoke("AnimateDestroy", delay);
        }

        // Rolls 0 to 100, so dropRateBush acts as a percentage chance.
        if (Random.Range(0, 100f) <= GameManager.dropRateBush)
        {
            ItemManager.Instance.DropCoin(transform.localPosition, currentPosIndex, isPlayer);
        }
    }

    void AnimateDestroy()
    {
        MasterAudio.PlaySound3DAtVector3AndForget("misc_destroyToyBlocks", transform.position);

        particle.UpdateParticleDepth(currentPosIndex[1], 9);
        particle.Play();
        sprite.gameObject.SetActive(false);

        Invoke("Disable", 1f);
    }

    void Disable()
    {
        gameObject.SetActive(false);
    }
}

/*
 * Red portal tile with a barrier that repels the player. Set caches the barrier renderer, hides
 * it, aligns particle depths and starts the activated loop sound. EnterArea locks the player,
 * flashes and pulses the barrier, then knocks the player one cell back. SetDestroyed switches to
 * the destroyed loop, animation and particles. The enable and disable callbacks keep the loop
 * sounds matched to the object's active state.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;
using DarkTonic.MasterAudio;

public class RedPortal : MonoBehaviour
{
    public int[] currentPosIndex;

    public Animator animator;
    public ParticleSystem particlePortal;
    public ParticleSystem[] particlesDestroyed;

    public bool playerIsNext;
    public bool destroyed;
    public Animator animatorBarrier;
    public bool canHit;
    SpriteRenderer spriteRendererBarrier;

    public void Set(int[] posIndex)
    {
        spriteRendererBarrier = animatorBarrier.GetComponent<SpriteRenderer>();
        spriteRendererBarrier.SetAlpha(0);

        canHit = true;

        currentPosIndex = posIndex;
        particlePortal.UpdateParticleDepth(posIndex[1], 0);

        for (int i = 0; i < particlesDestroyed.Length; i++)
        {
            particlesDestroyed[i].UpdateParticleDepth(posIndex[1], 0);
        }

        MasterAudio.PlaySound3DAtVector3AndForget("misc_redPortal_activated_loop", transform.position);
    }

    /// <summary>
    /// Coroutine that does nothing once the portal is destroyed. The knockback cell is the player's
    /// target cell shifted one step against the movement, with the row subtracting y. A player
    /// moving right into [4,2] gets targetDir (-1,0) and is sent to [3,2].
    /// </summary>
    public IEnumerator EnterArea(int[] playerTargetPosIndex, Extensions.Direction playerMoveDirection)
    {
        if (!destroyed)
        {
            canHit = false;
            GameManager.Instance.player.canMove = false;
            Vector2 targetDir = playerMoveDirection.OpositeDirection().ToVector2();

            yield return new WaitForSeconds(0.15F);

            // The barrier pops to 1.18 scale in 0.1s and returns to 1 over 0.08s right after.
            spriteRendererBarrier.DOFade(1, 0.1F);
            spriteRendererBarrier.DOFade(0.8F, 0.075F).SetLoops(2, LoopType.Yoyo).SetEase(Ease.Linear).OnComplete(() =>
            {
                spriteRendererBarrier.DOFade(0, 0.1F);
            });
            animatorBarrier.transform.DOScale(1.18f, 0.1f).SetEase(Ease.OutBack);
            animatorBarrier.transform.DOScale(1f, 0.08f).SetEase(Ease.Linear).SetDelay(0.1f);

            animatorBarrier.SetTrigger("Activate");
            MasterAudio.PlaySound3DAtVector3AndForget("misc_redPortal_hit", transform.position);

            int[] knockbackTargetIndex = new int[] { playerTargetPosIndex[0] + (int)targetDir.x, playerTargetPosIndex[1] - (int)targetDir.y };
            GameManager.Instance.player.KnockbackAndStun(targetDir, 1, knockbackTargetIndex);
        }
    }

    /// <summary>
    /// Knocks the player one cell left of the current cell, with the row taking the minus of y as
    /// in EnterArea.
    /// </summary>
    void Knockback()
    {
        Vector2 rotationReceive = Vector2.left;
        int[] knockbackTargetIndex = new int[] { GameManager.Instance.player.currentPosIndex[0] + (int)rotationReceive.x, GameManager.Instance.player.currentPosIndex[1] - (int)rotationReceive.y };
        GameManager.Instance.player.StartCoroutine(GameManager.Instance.player.Knockback(rotationReceive, 1, knockbackTargetIndex));
    }

    /// <summary>
    /// Sets destroyed, which stops EnterArea from acting and OnEnable from restarting the activated
    /// loop.
    /// </summary>
    public void SetDestroyed()
    {
        destroyed = true;
        animatorBarrier.GetComponent<SpriteRenderer>().DOFade(0, 0.1F);
        MasterAudio.StopAllOfSound("misc_redPortal_activated_loop");
        MasterAudio.PlaySound3DAtVector3AndForget("misc_redPortal_destroyed_loop", transform.position);
        animator.SetTrigger("Destroy");
        particlePortal.Stop();
        for (int i = 0; i < particlesDestroyed.Length; i++)
        {
            particlesDestroyed[i].Play();
        }
    }

    /// <summary>
    /// Play…AndForget does not tie the looping sounds to this object, so they must be stopped
    /// explicitly when the object is disabled.
    /// </summary>
    void OnDisable()
    {
        MasterAudio.StopAllOfSound("misc_redPortal_activated_loop");
        MasterAudio.StopAllOfSound("misc_redPortal_destroyed_loop");
    }

    void OnEnable()
    {
        // A null renderer means Set has not run yet, so no loop is started before the portal is
        // placed.
        if (spriteRendererBarrier != null && !destroyed)
            MasterAudio.PlaySound3DAtVector3AndForget("misc_redPortal_activated_loop", transform.position);
    }
}

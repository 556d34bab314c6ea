using UnityEngine;

/// <summary>
/// The healing spot of a checkpoint ("CH"): walking into it restores the player's hearts.
/// </summary>
public class CheckpointFloor : MonoBehaviour
{
    public Animator animator;

    public void Interact()
    {
        animator.SetTrigger("Interact");
        GameManager.Instance.player.RecoverHP();
    }
}

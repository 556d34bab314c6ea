using UnityEngine;

/// <summary>
/// A trap on the floor layer ("FT"): the player is hurt stepping on it while dealingDamage.
/// </summary>
public class FloorTrap : MonoBehaviour
{
    public int[] currentPosIndex;
    public SpriteRenderer spriteRenderer;
    public Animator animator;
    public bool dealingDamage;

    public virtual void Set(int[] posIndex)
    {
        currentPosIndex = posIndex;
        spriteRenderer.UpdateSpriteDepth(posIndex[1], 0);
    }

    public virtual void StartDealDamage()
    {
        dealingDamage = true;
    }

    public virtual void StopDealDamage()
    {
        dealingDamage = false;
    }
}

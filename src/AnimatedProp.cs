using UnityEngine;

/// <summary>
/// Decoration on its own layer ("AP") that plays its animation and sorts by its row.
/// </summary>
public class AnimatedProp : MonoBehaviour
{
    public void Set(int[] posIndex)
    {
        foreach (SpriteRenderer spriteRenderer in GetComponentsInChildren<SpriteRenderer>(true))
            spriteRenderer.UpdateSpriteDepth(posIndex[1], 1);
    }
}

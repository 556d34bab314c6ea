using UnityEngine;

/// <summary>
/// Sorts the sprites of a placed block by its grid row.
/// </summary>
public class SpriteDepth : MonoBehaviour
{
    public void SetDepth(int row, int offset = 0)
    {
        foreach (SpriteRenderer spriteRenderer in GetComponentsInChildren<SpriteRenderer>(true))
            spriteRenderer.UpdateSpriteDepth(row, offset);
    }
}

/*
 * Marks a tile hit area with a direction and grid position, and shows a faint highlight while
 * hovered.
 */
using UnityEngine;

public class HouseTileCollider : MonoBehaviour
{
    public Extensions.Direction direction = Extensions.Direction.None;
    public int[] posIndex;
    public SpriteRenderer spriteRenderer;

    public void OnHover(bool isOver)
    {
        spriteRenderer.SetAlpha(isOver ? 0.3f : 0f);
    }
}

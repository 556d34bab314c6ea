/*
 * Holds a grid position index and a sprite for a workshop tile hit area.
 */
using UnityEngine;

public class WorkshopTileCollider : MonoBehaviour
{
    public int[] posIndex;
    public SpriteRenderer spriteRenderer;

}

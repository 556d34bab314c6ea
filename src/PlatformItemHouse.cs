/*
 * Returns the player body offset for the decoration's facing direction, scaling the pixel value by
 * 1/32, so 16 becomes 0.5.
 */
using UnityEngine;

public class PlatformItemHouse : MonoBehaviour
{
    public DecorationItemPrefab itemPrefab;
    public bool haveBack;
    
    [Tooltip("Player body position in Pixels. Order: Left, Right, Up, Down")]
    public Vector2[] playerBodyPositionsBasedOnRotation;
    
    public Vector2 GetPositionBasedOnRotation()
    {
        return playerBodyPositionsBasedOnRotation[(int)itemPrefab.FacingDirection()] * 0.03125f;
    }
}

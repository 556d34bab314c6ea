/*
 * Marks the decoration item being edited, parenting itself to it and placing four direction
 * sprites and a drag collider around the item's tile footprint. Set shows the cursor, while the
 * sprites stay hidden until EnableSprites; Disable hides everything and unparents.
 */
using UnityEngine;

public class CursorSelectedItem : MonoBehaviour {

    public Transform spriteLeft;
    public Transform spriteRight;
    public Transform spriteDown;
    public Transform spriteUp;

    public Transform _transform;
    public Vector3 positionWhenSelected;
    public BoxCollider colliderMoveItem;

    public GameObject content;

    public void Set(DecorationItemPrefab item)
    {
        // As a child of the item, the cursor follows it while it moves.
        _transform.parent = item.transform;
        _transform.localPosition = Vector3.zero;
        // Records the item's own local position at selection time, since _transform.parent is now
        // the item.
        positionWhenSelected = _transform.parent.localPosition;
        // Both layout steps read CustomSize, so they must run again whenever the item's size
        // changes.
        SetSpritesPosition(item);
        UpdateColliderPosition(item);
        gameObject.SetActive(true);
    }
    public void EnableSprites()
    {
        content.SetActive(true);
    }
    public void SetSpritesPosition(DecorationItemPrefab item)
    {
        if (item.moreThanOneTile)
        {
            // Each sprite sits one tile outside the footprint and is centred on its side. A 3x2
            // item puts left at (-1, 0.5), right at (3, 0.5), down at (1, -1) and up at (1, 2).
            spriteLeft.localPosition = new Vector2(-1, Mathf.Abs(item.CustomSize.y) / 2 - 0.5f);
            spriteRight.localPosition = new Vector2(Mathf.Abs(item.CustomSize.x), Mathf.Abs(item.CustomSize.y/2) - 0.5f);
            spriteDown.localPosition  = new Vector2(Mathf.Abs(item.CustomSize.x / 2) - 0.5f, -1);
            spriteUp.localPosition    = new Vector2(Mathf.Abs(item.CustomSize.x / 2) - 0.5f, Mathf.Abs(item.CustomSize.y));
        }
        else
        {
            spriteLeft.localPosition  = new Vector2(-1, 0);
            spriteRight.localPosition = new Vector2(1, 0);
            spriteDown.localPosition  = new Vector2(0, -1);
            spriteUp.localPosition    = new Vector2(0, 1);
        }
    }
    public void Disable()
    {
        // Unparenting first keeps the cursor from staying attached to the item, or being destroyed
        // with it, while hidden.
        _transform.parent = null;
        content.SetActive(false);
        gameObject.SetActive(false);
    }

    public void UpdateColliderPosition(DecorationItemPrefab selectedItem)
    {
        if (selectedItem.moreThanOneTile)
        {
            // Uses the same size and centre offset as the placement cursor, so dragging can start
            // anywhere on the item's tiles.
            colliderMoveItem.size = new Vector3(Mathf.Abs(selectedItem.CustomSize.x), Mathf.Abs(selectedItem.CustomSize.y));
            colliderMoveItem.center = new Vector3(colliderMoveItem.size.x * 0.5f - 0.5f,
                colliderMoveItem.size.y * 0.5f - 0.5f);
        }
        else
        {
            colliderMoveItem.size = new Vector3(1, 1, 0.1f);
            colliderMoveItem.center = new Vector3(0,0);
        }
    }
}

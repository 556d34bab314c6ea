/*
 * Highlights the grid area under the pointer while a decoration item is being placed, sizing one
 * sliced sprite to the item's tile footprint. It starts hidden and appears on each UpdateCursor.
 */
using UnityEngine;

public class CursorItemArea : MonoBehaviour {

    private Transform _transform;
    public SpriteRenderer spriteRenderer;
    public GameObject content;
    private void Awake()
    {
        _transform = transform;
        content.SetActive(false);
        gameObject.SetActive(false);
    }
    public void Set(DecorationItemPrefab item)
    {
        // Wall furniture draws the highlight at order 1001 so it sits above those layers; other
        // types use order 1.
        if (item.decorationItem.type == DecorationItem.Type.FurnitureWall)
        {
            spriteRenderer.sortingOrder = 1001;
        }
        else
        {
            spriteRenderer.sortingOrder = 1;
        }
    }
    public void Disable()
    {
        content.SetActive(false);
        gameObject.SetActive(false);
    }
    public void UpdateCursor(DecorationItemPrefab selectedItem, Vector2 pos)
    {
        _transform.localPosition = pos;
        if (selectedItem.moreThanOneTile)
        {
            // Absolute values keep a negative CustomSize from producing a negative sprite size.
            spriteRenderer.size = new Vector3(Mathf.Abs(selectedItem.CustomSize.x), Mathf.Abs(selectedItem.CustomSize.y));
            // Moves the sprite so its lower-left tile is centred on pos. A 3x2 item gives an
            // offset of (1, 0.5), covering tiles 0–2 across and 0–1 up.
            spriteRenderer.transform.localPosition = new Vector3(spriteRenderer.size.x * 0.5f-0.5f,
                spriteRenderer.size.y * 0.5f -0.5f);
        }
        else
        {
            spriteRenderer.size = new Vector3(1, 1, 0.1f);
            spriteRenderer.transform.localPosition = new Vector3(0,0);
        }

        content.SetActive(true);
        gameObject.SetActive(true);
    }
}

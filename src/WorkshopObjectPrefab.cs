using UnityEngine;

/// <summary>
/// A workshop object placed in create mode (or held by the finger). It is a DecorationItemPrefab
/// so the house editor's cursors work with it. Enemies keep the start time, facing and path they
/// get when the stage is played.
/// </summary>
public class WorkshopObjectPrefab : DecorationItemPrefab
{
    [HideInInspector]
    public WorkshopObject workshopObject;
    [HideInInspector]
    public float startTime;
    [HideInInspector]
    public Extensions.Direction[] path = new Extensions.Direction[0];

    public void Set(WorkshopObject workshopObject)
    {
        this.workshopObject = workshopObject;
        decorationItem = new DecorationItem(workshopObject.id);
    }

    public void Set(Extensions.Vector2Int posIndex, WorkshopObject workshopObject)
    {
        currentPosIndex = posIndex;
        Set(workshopObject);
        SetDepth(posIndex.y);
    }

    /// <summary>
    /// Right turns clockwise, Left counter-clockwise.
    /// </summary>
    public void Rotate(Extensions.Direction side)
    {
        for (int turns = side == Extensions.Direction.Right ? 1 : 3; turns > 0; turns--)
            Rotate();
    }

    /// <summary>
    /// While held, the sprites go to the layer drawn above the interface (13), as the house
    /// editor does with a dragged item.
    /// </summary>
    public void ChangeToTopLayer()
    {
        SetSpritesLayer(13);
    }

    public void ChangeToNormalLayer()
    {
        SetSpritesLayer(0);
    }

    private void SetSpritesLayer(int layer)
    {
        foreach (SpriteRenderer spriteRenderer in spritesRenderer)
            spriteRenderer.gameObject.layer = layer;
    }
}

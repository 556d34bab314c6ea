/*
 * A UI Graphic that draws nothing, because every mesh rebuild clears it.
 */
using UnityEngine;
using UnityEngine.UI;

public class EmptyGraphic : Graphic
{
    protected override void OnPopulateMesh(VertexHelper vh)
    {
        vh.Clear();
    }
}

using UnityEngine;

/// <summary>
/// A hidden floor marker of a house room ("FTR").
/// </summary>
public class FloorTrigger : MonoBehaviour
{
    public int[] currentPosIndex;
}

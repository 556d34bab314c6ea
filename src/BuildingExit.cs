using UnityEngine;

/// <summary>
/// The way out of a building ("BEX" floor tile).
/// </summary>
public class BuildingExit : MonoBehaviour
{
    public int[] currentPosIndex;
}

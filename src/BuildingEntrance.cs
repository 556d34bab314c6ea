using UnityEngine;

/// <summary>
/// The way into a building of the town ("BE" floor tile): stepping on it enters building.
/// </summary>
public class BuildingEntrance : MonoBehaviour
{
    public Location building;
}

using UnityEngine;

/// <summary>
/// A passage to the next house room ("HRC"); it leads to the changer facing the opposite way.
/// </summary>
public class HouseRoomChanger : MonoBehaviour
{
    public Extensions.Direction direction;
    public int[] currentPosIndex;
}

using UnityEngine;

/// <summary>
/// Scenery of the intro cutscene.
/// </summary>
public class DeadTree : MonoBehaviour
{
}

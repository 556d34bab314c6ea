using UnityEngine;

/// <summary>
/// An object the player uses by walking into it ("IP").
/// </summary>
public class InteractableProp : MonoBehaviour
{
    public virtual void Hit()
    {
    }
}

// Stand-in for UnityEngine.Collider (Unity engine): base of 3D colliders; Physics.Raycast tests them.
namespace UnityEngine
{
    public class Collider : Component
    {
        // Distance along the ray to this collider, or null when missed.
        internal virtual float? Intersect(Ray ray) => null;
    }
}

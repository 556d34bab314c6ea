// Stand-in for UnityEngine.Collider (Unity engine): base of 3D colliders; Physics.Raycast tests the enabled ones.
namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;

        // Distance along the ray to this collider, or null when missed.
        internal virtual float? Intersect(Ray ray) => null;
    }
}

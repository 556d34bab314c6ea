// Stand-in for UnityEngine.RaycastHit (Unity engine): what Physics.Raycast hit.
namespace UnityEngine
{
    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public Transform transform => collider != null ? collider.transform : null;
    }
}

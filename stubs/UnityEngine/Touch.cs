// Stand-in for UnityEngine.Touch (Unity engine): one touch's screen position.
namespace UnityEngine
{
    public struct Touch
    {
        public Vector2 position { get; set; }
    }
}

// Stand-in for UnityEngine.SpriteRenderer (Unity engine): sprite, tint, flip and size as set.
namespace UnityEngine
{
    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public bool flipX { get; set; }
        public Vector2 size { get; set; } = Vector2.one;
    }
}

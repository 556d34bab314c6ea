// Stand-in for UnityEngine.Texture (Unity engine): base of textures, with a size and filter mode.
namespace UnityEngine
{
    public class Texture : Object
    {
        public int width { get; set; }
        public int height { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
    }
}

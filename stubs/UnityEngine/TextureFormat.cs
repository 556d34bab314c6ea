// Stand-in for UnityEngine.TextureFormat (Unity engine): the pixel formats src asks for.
namespace UnityEngine
{
    public enum TextureFormat { ARGB32 = 5, RGB24 = 3, RGBA32 = 4 }
}

// Stand-in for UnityEngine.ScreenOrientation (Unity engine): Unity's orientation values.
namespace UnityEngine
{
    public enum ScreenOrientation { Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4 }
}

// Stand-in for UnityEngine.Screen (Unity engine): a 1080x1920 portrait phone screen; the host may set the size.
namespace UnityEngine
{
    public static class Screen
    {
        public static int width { get; set; } = 1080;
        public static int height { get; set; } = 1920;
        public static float dpi { get; set; } = 420f;
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.Portrait;
    }
}

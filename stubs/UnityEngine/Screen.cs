// Stand-in for UnityEngine.Screen (Unity engine): a 1080x1920 portrait phone screen.
namespace UnityEngine
{
    public static class Screen
    {
        public static int width { get; } = 1080;
        public static int height { get; } = 1920;
        public static float dpi { get; } = 420f;
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.Portrait;
    }
}

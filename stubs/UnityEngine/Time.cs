// Stand-in for UnityEngine.Time (Unity engine): frame times, set by Engine.Tick (real time is the host's unscaled frame time).
namespace UnityEngine
{
	public class Time
	{
		public static float deltaTime { get; internal set; }
		public static float time { get; internal set; }
		public static float unscaledDeltaTime { get; internal set; }
		public static float realtimeSinceStartup { get; internal set; }
		public static int frameCount { get; internal set; }
		public static float timeScale = 1f;
	}
}

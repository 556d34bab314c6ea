// Stand-in for UnityEngine.WaitForSecondsRealtime (Unity engine): waits on unscaled time.
namespace UnityEngine
{
	public class WaitForSecondsRealtime : YieldInstruction
	{
		internal float seconds;
		public WaitForSecondsRealtime(float time) { seconds = time; }
	}
}

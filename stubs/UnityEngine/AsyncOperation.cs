// Stand-in for UnityEngine.AsyncOperation (Unity engine): a scene load that completes on a later frame.
namespace UnityEngine
{
	public class AsyncOperation : YieldInstruction
	{
		public bool isDone { get; internal set; }
		public float progress { get; internal set; }
	}
}

// Stand-in for UnityEngine.Events.UnityEvent and UnityAction (Unity engine): runtime listeners called by Invoke.
namespace UnityEngine.Events
{
	public delegate void UnityAction();

	[System.Serializable]
	public class UnityEvent
	{
		UnityAction calls;

		public void AddListener(UnityAction call) { calls += call; }

		public void RemoveListener(UnityAction call) { calls -= call; }

		public void Invoke() { calls?.Invoke(); }
	}
}

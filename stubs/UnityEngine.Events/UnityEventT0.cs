// Stand-in for UnityEngine.Events.UnityEvent<T0> and UnityAction<T0> (Unity engine): runtime listeners called by Invoke.
namespace UnityEngine.Events
{
	public delegate void UnityAction<T0>(T0 arg0);

	[System.Serializable]
	public class UnityEvent<T0>
	{
		UnityAction<T0> calls;

		public void AddListener(UnityAction<T0> call) { calls += call; }

		public void Invoke(T0 arg0) { calls?.Invoke(arg0); }
	}
}

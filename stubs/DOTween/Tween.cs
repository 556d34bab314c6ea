// Replacement for DOTween (Demigiant): the base of every tween, for callers that keep a handle to one and kill it.
namespace DG.Tweening
{
	public abstract class Tween
	{
		internal bool killed;

		public bool IsActive() { return !killed; }
		public void Kill() { killed = true; }
	}
}

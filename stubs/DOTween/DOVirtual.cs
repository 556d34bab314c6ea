// Replacement for DOTween (Demigiant): a delayed call, a tween with nothing to move that calls back at its end.
namespace DG.Tweening
{
	public static class DOVirtual
	{
		public static Tween DelayedCall(float delay, TweenCallback callback, bool ignoreTimeScale = true)
		{
			return new Tweener(() => new float[0], v => { }, new float[0], delay, null).SetUpdate(ignoreTimeScale).OnComplete(callback);
		}
	}
}

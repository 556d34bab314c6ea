// Replacement for DOTween (Demigiant): the ease, loop and rotate modes the game names, and the callback/getter/setter delegates.
namespace DG.Tweening
{
	public enum Ease { Linear, InQuad, OutQuad, InOutQuad, InCubic, OutExpo, InBack, OutBack, InOutBack, InOutBounce }

	public enum LoopType { Restart, Yoyo, Incremental }

	public enum RotateMode { Fast, LocalAxisAdd }

	public delegate void TweenCallback();
	public delegate T DOGetter<out T>();
	public delegate void DOSetter<in T>(T pNewValue);
}

// Replacement for DOTween (Demigiant): the Transform, Light and Component shortcuts the game calls (real motion through Tweener).
using System;
using UnityEngine;

namespace DG.Tweening
{
	/// <summary>
	/// Builds every shortcut on three Tweener factories, which split a float, Vector3 or Color into
	/// float components and rebuild it in the setter; the extended object becomes the target that
	/// DOKill matches.
	/// </summary>
	public static class ShortcutExtensions
	{
		internal static Tweener Float(Func<float> get, Action<float> set, float end, float duration, object target)
		{
			return new Tweener(() => new[] { get() }, v => set(v[0]), new[] { end }, duration, target);
		}

		internal static Tweener Vector(Func<Vector3> get, Action<Vector3> set, Vector3 end, float duration, object target, Func<float[], float[], float[]> adjustEnd = null)
		{
			return new Tweener(() => { Vector3 v = get(); return new[] { v.x, v.y, v.z }; }, v => set(new Vector3(v[0], v[1], v[2])), new[] { end.x, end.y, end.z }, duration, target, adjustEnd);
		}

		internal static Tweener Color(Func<Color> get, Action<Color> set, Color end, float duration, object target)
		{
			return new Tweener(() => { Color c = get(); return new[] { c.r, c.g, c.b, c.a }; }, v => set(new Color(v[0], v[1], v[2], v[3])), new[] { end.r, end.g, end.b, end.a }, duration, target);
		}

		public static Tweener DOMove(this Transform target, Vector3 endValue, float duration)
		{
			return Vector(() => target.position, v => target.position = v, endValue, duration, target);
		}

		/// <summary>
		/// Snapping is ignored here and in DOLocalMoveY, unlike DOTween, which rounds the values to
		/// whole numbers.
		/// </summary>
		public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
		{
			return Vector(() => target.localPosition, v => target.localPosition = v, endValue, duration, target);
		}

		public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false)
		{
			return Float(() => target.localPosition.y, y => target.localPosition = new Vector3(target.localPosition.x, y, target.localPosition.z), endValue, duration, target);
		}

		public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
		{
			return Vector(() => target.localScale, v => target.localScale = v, endValue, duration, target);
		}

		public static Tweener DOScale(this Transform target, float endValue, float duration)
		{
			return DOScale(target, new Vector3(endValue, endValue, endValue), duration);
		}

		public static Tweener DOScaleX(this Transform target, float endValue, float duration)
		{
			return Float(() => target.localScale.x, x => target.localScale = new Vector3(x, target.localScale.y, target.localScale.z), endValue, duration, target);
		}

		public static Tweener DOScaleY(this Transform target, float endValue, float duration)
		{
			return Float(() => target.localScale.y, y => target.localScale = new Vector3(target.localScale.x, y, target.localScale.z), endValue, duration, target);
		}

		public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
		{
			return Vector(() => target.eulerAngles, v => target.eulerAngles = v, endValue, duration, target, Angles(mode));
		}

		public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
		{
			return Vector(() => target.localEulerAngles, v => target.localEulerAngles = v, endValue, duration, target, Angles(mode));
		}

		// Fast turns each axis the short way to the end angle; LocalAxisAdd turns by the given angles.
		static Func<float[], float[], float[]> Angles(RotateMode mode)
		{
			return (start, end) =>
			{
				float[] r = new float[3];
				for (int i = 0; i < 3; i++)
				{
					// LocalAxisAdd adds to the start Euler angles here, unlike DOTween, which
					// rotates about the transform's local axes.
					if (mode == RotateMode.LocalAxisAdd) { r[i] = start[i] + end[i]; continue; }
					float d = ((end[i] - start[i]) % 360f + 360f) % 360f;
					r[i] = start[i] + (d > 180f ? d - 360f : d);
				}
				return r;
			};
		}

		public static Tweener DOIntensity(this Light target, float endValue, float duration)
		{
			return Float(() => target.intensity, v => target.intensity = v, endValue, duration, target);
		}

		public static int DOKill(this Component target, bool complete = false)
		{
			return DOTween.Kill(target, complete);
		}
	}
}

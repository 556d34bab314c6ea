// Replacement for DOTween (Demigiant): one tween - getter/setter closures over float components, ease, delay, loops and callbacks; DOTween advances it each frame.
using System;
using UnityEngine;

namespace DG.Tweening
{
	/// <summary>
	/// Holds one tween as arrays of float components, read by the getter at start and written by
	/// the setter on each step. DOTween calls Update with each frame's time. Once any delay runs
	/// out, Start records the start values and the change to the end. Apply eases the fraction
	/// within the current loop, reversing odd Yoyo loops and adding whole loops for Incremental.
	/// </summary>
	public class Tweener : Tween
	{
		const float BackS = 1.70158f;

		readonly Func<float[]> getter;
		readonly Action<float[]> setter;
		readonly float[] endValue;
		readonly Func<float[], float[], float[]> adjustEnd;
		readonly float duration;
		float[] from, change;
		float delay, position;
		int loops = 1;
		LoopType loopType;
		Ease ease = Ease.OutQuad;
		AnimationCurve curve;
		TweenCallback onStart, onComplete;
		internal object id, target;
		internal bool unscaled, started;

		// adjustEnd (start, end) -> the end actually reached, e.g. the shortest angle or start + offset for rotations.
		internal Tweener(Func<float[]> getter, Action<float[]> setter, float[] endValue, float duration, object target, Func<float[], float[], float[]> adjustEnd = null)
		{
			this.getter = getter;
			this.setter = setter;
			this.endValue = endValue;
			this.duration = duration;
			this.target = target;
			this.adjustEnd = adjustEnd;
			DOTween.Add(this);
		}

		public Tweener SetEase(Ease ease) { this.ease = ease; curve = null; return this; }
		public Tweener SetEase(AnimationCurve animCurve) { curve = animCurve; return this; }
		public Tweener SetDelay(float delay) { this.delay = delay; return this; }
		public Tweener SetLoops(int loops) { this.loops = loops == 0 ? 1 : loops; return this; }
		public Tweener SetLoops(int loops, LoopType loopType) { this.loopType = loopType; return SetLoops(loops); }
		public Tweener SetId(object id) { this.id = id; return this; }
		public Tweener SetUpdate(bool isIndependentUpdate) { unscaled = isIndependentUpdate; return this; }
		public Tweener OnStart(TweenCallback action) { onStart = action; return this; }
		public Tweener OnComplete(TweenCallback action) { onComplete = action; return this; }

		internal void Update(float dt)
		{
			if (!started)
			{
				delay -= dt;
				if (delay > 0f) return;
				dt = -delay;
				Start();
				if (killed) return;
			}
			position += dt;
			if (duration <= 0f || loops > 0 && position >= duration * loops) { Complete(); return; }
			int loop = (int)(position / duration);
			Apply(loop, position / duration - loop);
		}

		internal void Complete()
		{
			if (killed) return;
			if (!started) Start();
			if (killed) return;
			killed = true;
			if (loops < 0) return;
			Apply(loops - 1, 1f);
			onComplete?.Invoke();
		}

		void Start()
		{
			started = true;
			from = getter();
			float[] end = adjustEnd != null ? adjustEnd(from, endValue) : endValue;
			change = new float[from.Length];
			for (int i = 0; i < from.Length; i++) change[i] = end[i] - from[i];
			onStart?.Invoke();
		}

		void Apply(int loop, float t)
		{
			if (loopType == LoopType.Yoyo && loop % 2 == 1) t = 1f - t;
			float e = curve != null ? curve.Evaluate(t) : Evaluate(ease, t);
			if (loopType == LoopType.Incremental) e += loop;
			float[] v = new float[from.Length];
			for (int i = 0; i < v.Length; i++) v[i] = from[i] + change[i] * e;
			setter(v);
		}

		static float Evaluate(Ease ease, float t)
		{
			switch (ease)
			{
				case Ease.Linear: return t;
				case Ease.InQuad: return t * t;
				case Ease.OutQuad: return -t * (t - 2f);
				case Ease.InOutQuad: return t < 0.5f ? 2f * t * t : -1f + (4f - 2f * t) * t;
				case Ease.InCubic: return t * t * t;
				case Ease.OutExpo: return t >= 1f ? 1f : 1f - MathF.Pow(2f, -10f * t);
				case Ease.InBack: return t * t * ((BackS + 1f) * t - BackS);
				case Ease.OutBack: t -= 1f; return t * t * ((BackS + 1f) * t + BackS) + 1f;
				case Ease.InOutBack:
					float s = BackS * 1.525f;
					t *= 2f;
					if (t < 1f) return 0.5f * (t * t * ((s + 1f) * t - s));
					t -= 2f;
					return 0.5f * (t * t * ((s + 1f) * t + s) + 2f);
				case Ease.InOutBounce: return t < 0.5f ? (1f - OutBounce(1f - 2f * t)) * 0.5f : OutBounce(2f * t - 1f) * 0.5f + 0.5f;
			}
			return t;
		}

		static float OutBounce(float t)
		{
			if (t < 1f / 2.75f) return 7.5625f * t * t;
			if (t < 2f / 2.75f) { t -= 1.5f / 2.75f; return 7.5625f * t * t + 0.75f; }
			if (t < 2.5f / 2.75f) { t -= 2.25f / 2.75f; return 7.5625f * t * t + 0.9375f; }
			t -= 2.625f / 2.75f;
			return 7.5625f * t * t + 0.984375f;
		}
	}
}

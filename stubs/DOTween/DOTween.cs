// Replacement for DOTween (Demigiant): the tween manager - steps every live tween once a frame on Engine.Updated, Kill by id or target, To for floats.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
	public class DOTween
	{
		static readonly List<Tweener> tweens = new List<Tweener>();
		static bool hooked;

		public static void Init() { Hook(); }

		public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
		{
			return new Tweener(() => new[] { getter() }, v => setter(v[0]), new[] { endValue }, duration, null);
		}

		// Kills the tweens whose id or target is targetOrId; complete first jumps them to their end and fires OnComplete.
		public static int Kill(object targetOrId, bool complete = false)
		{
			int n = 0;
			foreach (Tweener t in tweens.ToArray())
			{
				if (t.killed || !(Equals(t.id, targetOrId) || ReferenceEquals(t.target, targetOrId))) continue;
				n++;
				if (complete) t.Complete();
				t.killed = true;
			}
			return n;
		}

		internal static void Add(Tweener t) { Hook(); tweens.Add(t); }

		static void Hook()
		{
			if (hooked) return;
			hooked = true;
			Engine.Updated += Update;
			Engine.Resetting += tweens.Clear;
		}

		static void Update()
		{
			foreach (Tweener t in tweens.ToArray())
			{
				if (t.killed) continue;
				if (t.target is UnityEngine.Object o && !o) { t.killed = true; continue; }
				try { t.Update(t.unscaled ? Time.unscaledDeltaTime : Time.deltaTime); }
				catch (Exception e) { t.killed = true; Debug.LogWarning("DOTween: a tween's target or callback failed, the tween was killed: " + e); }
			}
			tweens.RemoveAll(t => t.killed);
		}
	}
}

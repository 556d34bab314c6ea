// Replacement for DOTween (Demigiant): the SpriteRenderer shortcuts the game calls.
using UnityEngine;

namespace DG.Tweening
{
	/// <summary>
	/// Fades and recolours a SpriteRenderer through its colour.
	/// </summary>
	public static class DOTweenModuleSprite
	{
		public static Tweener DOFade(this SpriteRenderer target, float endValue, float duration)
		{
			return ShortcutExtensions.Float(() => target.color.a, a => { Color c = target.color; c.a = a; target.color = c; }, endValue, duration, target);
		}

		public static Tweener DOColor(this SpriteRenderer target, Color endValue, float duration)
		{
			return ShortcutExtensions.Color(() => target.color, c => target.color = c, endValue, duration, target);
		}
	}
}

// Replacement for DOTween (Demigiant): the UI shortcuts the game calls (Graphic/Image/TMP text, CanvasGroup, RectTransform, Slider, ScrollRect).
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
	/// <summary>
	/// Tweens UI properties through Tweener by reading and writing them on each step, with the
	/// component as the target that DOKill matches.
	/// </summary>
	public static class DOTweenModuleUI
	{
		public static Tweener DOFade(this Graphic target, float endValue, float duration)
		{
			return ShortcutExtensions.Float(() => target.color.a, a => { Color c = target.color; c.a = a; target.color = c; }, endValue, duration, target);
		}

		public static Tweener DOColor(this Graphic target, Color endValue, float duration)
		{
			return ShortcutExtensions.Color(() => target.color, c => target.color = c, endValue, duration, target);
		}

		public static Tweener DOFillAmount(this Image target, float endValue, float duration)
		{
			return ShortcutExtensions.Float(() => target.fillAmount, v => target.fillAmount = v, endValue, duration, target);
		}

		public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
		{
			return ShortcutExtensions.Float(() => target.alpha, v => target.alpha = v, endValue, duration, target);
		}

		public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration)
		{
			return ShortcutExtensions.Vector(() => target.anchoredPosition, v => target.anchoredPosition = v, endValue, duration, target);
		}

		public static Tweener DOAnchorPosX(this RectTransform target, float endValue, float duration)
		{
			return ShortcutExtensions.Float(() => target.anchoredPosition.x, x => target.anchoredPosition = new Vector2(x, target.anchoredPosition.y), endValue, duration, target);
		}

		/// <summary>
		/// Snapping is ignored here, unlike DOTween, which rounds the values to whole numbers.
		/// </summary>
		public static Tweener DOAnchorPosY(this RectTransform target, float endValue, float duration, bool snapping = false)
		{
			return ShortcutExtensions.Float(() => target.anchoredPosition.y, y => target.anchoredPosition = new Vector2(target.anchoredPosition.x, y), endValue, duration, target);
		}

		public static Tweener DOValue(this Slider target, float endValue, float duration)
		{
			return ShortcutExtensions.Float(() => target.value, v => target.value = v, endValue, duration, target);
		}

		public static Tweener DOVerticalNormalizedPos(this ScrollRect target, float endValue, float duration)
		{
			return ShortcutExtensions.Float(() => target.verticalNormalizedPosition, v => target.verticalNormalizedPosition = v, endValue, duration, target);
		}
	}
}

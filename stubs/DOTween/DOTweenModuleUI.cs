// Stand-in for the DOTween plug-in (DG.Tweening.DOTweenModuleUI): the tween shortcuts on the
// engine's UI (canvas groups, graphics, images, texts, rect transforms, sliders, scroll rects).
using DG.Tweening.Core;
using DG.Tweening.Plugins;
using DG.Tweening.Plugins.Options;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
	public static class DOTweenModuleUI
	{
		public static TweenerCore<float, float, FloatOptions> DOFade(this CanvasGroup target, float endValue, float duration)
		{
			return ShortcutExtensions.FloatTween(target, () => target.alpha, x => target.alpha = x, endValue, duration);
		}

		public static TweenerCore<float, float, FloatOptions> DOFade(this Graphic target, float endValue, float duration)
		{
			return ShortcutExtensions.FloatTween(target, () => target.color.a, a =>
			{
				Color c = target.color;
				c.a = a;
				target.color = c;
			}, endValue, duration);
		}

		public static TweenerCore<Color, Color, NoOptions> DOColor(this Graphic target, Color endValue, float duration)
		{
			return ShortcutExtensions.ColorTween(target, () => target.color, x => target.color = x, endValue, duration);
		}

		public static TweenerCore<float, float, FloatOptions> DOFillAmount(this Image target, float endValue, float duration)
		{
			return ShortcutExtensions.FloatTween(target, () => target.fillAmount, x => target.fillAmount = x, Mathf.Clamp01(endValue), duration);
		}

		/// <summary>Writes the text in letter by letter (duration is letters per second when speed-based).</summary>
		public static TweenerCore<string, string, StringOptions> DOText(this Text target, string endValue, float duration, bool richTextEnabled = true, ScrambleMode scrambleMode = ScrambleMode.None, string scrambleChars = null)
		{
			// The scrambleMode and scrambleChars arguments are ignored in this stub, so the text
			// is only revealed letter by letter, unlike DOTween, which fills the part not yet
			// written with random characters when a scramble mode other than None is given.
			TweenerCore<string, string, StringOptions> t = DOTween.Create<string, string, StringOptions>(() => target.text, x => target.text = x, endValue, duration, StringPlugin.Instance, new StringOptions { richTextEnabled = richTextEnabled });
			t.target = target;
			return t;
		}

		public static TweenerCore<Vector2, Vector2, VectorOptions> DOAnchorPos(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
		{
			return ShortcutExtensions.Vector2Tween(target, () => target.anchoredPosition, x => target.anchoredPosition = x, endValue, duration, snapping);
		}

		public static TweenerCore<float, float, FloatOptions> DOAnchorPosX(this RectTransform target, float endValue, float duration, bool snapping = false)
		{
			return ShortcutExtensions.FloatTween(target, () => target.anchoredPosition.x, x =>
			{
				Vector2 p = target.anchoredPosition;
				p.x = x;
				target.anchoredPosition = p;
			}, endValue, duration, snapping);
		}

		public static TweenerCore<float, float, FloatOptions> DOAnchorPosY(this RectTransform target, float endValue, float duration, bool snapping = false)
		{
			return ShortcutExtensions.FloatTween(target, () => target.anchoredPosition.y, y =>
			{
				Vector2 p = target.anchoredPosition;
				p.y = y;
				target.anchoredPosition = p;
			}, endValue, duration, snapping);
		}

		public static TweenerCore<Vector3, Vector3, VectorOptions> DOAnchorPos3D(this RectTransform target, Vector3 endValue, float duration, bool snapping = false)
		{
			return ShortcutExtensions.Vector3Tween(target, () => target.anchoredPosition3D, x => target.anchoredPosition3D = x, endValue, duration, snapping);
		}

		public static TweenerCore<Vector2, Vector2, VectorOptions> DOSizeDelta(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
		{
			return ShortcutExtensions.Vector2Tween(target, () => target.sizeDelta, x => target.sizeDelta = x, endValue, duration, snapping);
		}

		public static Tweener DOPunchAnchorPos(this RectTransform target, Vector2 punch, float duration, int vibrato = 10, float elasticity = 1f, bool snapping = false)
		{
			return ShortcutExtensions.OffsetTween(target, () => target.anchoredPosition, x => target.anchoredPosition = x, (start, f) =>
			{
				Vector2 p = start + punch * ShortcutExtensions.Punch(f, vibrato, elasticity);
				if (snapping)
				{
					p.x = Mathf.Round(p.x);
					p.y = Mathf.Round(p.y);
				}
				return p;
			}, duration);
		}

		public static TweenerCore<float, float, FloatOptions> DOValue(this Slider target, float endValue, float duration, bool snapping = false)
		{
			return ShortcutExtensions.FloatTween(target, () => target.value, x => target.value = x, endValue, duration, snapping);
		}

		public static TweenerCore<float, float, FloatOptions> DOVerticalNormalizedPos(this ScrollRect target, float endValue, float duration, bool snapping = false)
		{
			return ShortcutExtensions.FloatTween(target, () => target.verticalNormalizedPosition, x => target.verticalNormalizedPosition = x, endValue, duration, snapping);
		}
	}
}

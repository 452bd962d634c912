// Stand-in for the DOTween plug-in (DG.Tweening.DOTweenModuleSprite): the tween shortcuts on the
// engine's sprite renderers.
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening
{
	public static class DOTweenModuleSprite
	{
		public static TweenerCore<Color, Color, NoOptions> DOColor(this SpriteRenderer target, Color endValue, float duration)
		{
			return ShortcutExtensions.ColorTween(target, () => target.color, x => target.color = x, endValue, duration);
		}

		public static TweenerCore<float, float, FloatOptions> DOFade(this SpriteRenderer target, float endValue, float duration)
		{
			return ShortcutExtensions.FloatTween(target, () => target.color.a, a =>
			{
				Color c = target.color;
				c.a = a;
				target.color = c;
			}, endValue, duration);
		}
	}
}

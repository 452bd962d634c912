// Stand-in for the DOTween plug-in (DG.Tweening.ShortcutExtensions): the tween shortcuts on engine
// transforms and the control of the tweens of a component by target. Punches and shakes are a
// fixed oscillation (no randomness) that ends exactly on the start value.
using System;
using DG.Tweening.Core;
using DG.Tweening.Plugins;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening
{
	public static class ShortcutExtensions
	{
		internal static TweenerCore<float, float, FloatOptions> FloatTween(object target, DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration, bool snapping = false)
		{
			TweenerCore<float, float, FloatOptions> t = DOTween.Create(getter, setter, endValue, duration, FloatPlugin.Instance, new FloatOptions { snapping = snapping });
			t.target = target;
			return t;
		}

		internal static TweenerCore<Vector2, Vector2, VectorOptions> Vector2Tween(object target, DOGetter<Vector2> getter, DOSetter<Vector2> setter, Vector2 endValue, float duration, bool snapping = false)
		{
			TweenerCore<Vector2, Vector2, VectorOptions> t = DOTween.Create(getter, setter, endValue, duration, Vector2Plugin.Instance, new VectorOptions { snapping = snapping });
			t.target = target;
			return t;
		}

		internal static TweenerCore<Vector3, Vector3, VectorOptions> Vector3Tween(object target, DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration, bool snapping = false)
		{
			TweenerCore<Vector3, Vector3, VectorOptions> t = DOTween.Create(getter, setter, endValue, duration, Vector3Plugin.Instance, new VectorOptions { snapping = snapping });
			t.target = target;
			return t;
		}

		internal static TweenerCore<Color, Color, NoOptions> ColorTween(object target, DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration)
		{
			TweenerCore<Color, Color, NoOptions> t = DOTween.Create(getter, setter, endValue, duration, ColorPlugin.Instance, new NoOptions());
			t.target = target;
			return t;
		}

		/// <summary>
		/// A tween of the elapsed fraction (0 to 1, linear unless eased otherwise) whose setter
		/// applies an offset to a base value read when the tween starts.
		/// </summary>
		internal static TweenerCore<float, float, FloatOptions> OffsetTween<TValue>(object target, DOGetter<TValue> getter, DOSetter<TValue> setter, Func<TValue, float, TValue> valueAt, float duration)
		{
			TValue baseValue = default(TValue);
			float fraction = 0f;
			TweenerCore<float, float, FloatOptions> t = FloatTween(target, () => fraction, f =>
			{
				fraction = f;
				setter(valueAt(baseValue, f));
			}, 1f, duration);
			t.onStartup = () =>
			{
				fraction = 0f;
				t.startValue = 0f;
				t.endValue = 1f;
				t.changeValue = 1f;
				baseValue = getter();
			};
			t.easeType = Ease.Linear;
			return t;
		}

		/// <summary>Punch oscillation: out along the punch and back, bouncing past the start by the elasticity, dying out at the end.</summary>
		internal static float Punch(float fraction, int vibrato, float elasticity)
		{
			if (fraction <= 0f || fraction >= 1f)
			{
				return 0f;
			}
			int halfWaves = Math.Max(1, vibrato);
			float wave = (float)Math.Sin(Math.PI * halfWaves * fraction);
			if (wave < 0f)
			{
				wave *= Mathf.Clamp01(elasticity);
			}
			return wave * (1f - fraction);
		}

		/// <summary>Shake oscillation of one axis (the axes move out of step); it fades out if asked and ends at 0.</summary>
		internal static float Shake(float fraction, int vibrato, int axis, bool fadeOut)
		{
			if (fraction <= 0f || fraction >= 1f)
			{
				return 0f;
			}
			int halfWaves = Math.Max(1, vibrato);
			float wave = (float)Math.Sin(Math.PI * halfWaves * fraction * (axis + 1));
			return fadeOut ? wave * (1f - fraction) : wave;
		}

		static Vector3 Snap(Vector3 v, bool snapping)
		{
			if (snapping)
			{
				v.x = (float)Math.Round(v.x);
				v.y = (float)Math.Round(v.y);
				v.z = (float)Math.Round(v.z);
			}
			return v;
		}

		public static TweenerCore<Vector3, Vector3, VectorOptions> DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
		{
			return Vector3Tween(target, () => target.position, x => target.position = x, endValue, duration, snapping);
		}

		public static TweenerCore<float, float, FloatOptions> DOMoveX(this Transform target, float endValue, float duration, bool snapping = false)
		{
			return FloatTween(target, () => target.position.x, x =>
			{
				Vector3 p = target.position;
				p.x = x;
				target.position = p;
			}, endValue, duration, snapping);
		}

		public static TweenerCore<float, float, FloatOptions> DOMoveY(this Transform target, float endValue, float duration, bool snapping = false)
		{
			return FloatTween(target, () => target.position.y, y =>
			{
				Vector3 p = target.position;
				p.y = y;
				target.position = p;
			}, endValue, duration, snapping);
		}

		public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
		{
			return Vector3Tween(target, () => target.localPosition, x => target.localPosition = x, endValue, duration, snapping);
		}

		public static TweenerCore<float, float, FloatOptions> DOLocalMoveX(this Transform target, float endValue, float duration, bool snapping = false)
		{
			return FloatTween(target, () => target.localPosition.x, x =>
			{
				Vector3 p = target.localPosition;
				p.x = x;
				target.localPosition = p;
			}, endValue, duration, snapping);
		}

		public static TweenerCore<float, float, FloatOptions> DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false)
		{
			return FloatTween(target, () => target.localPosition.y, y =>
			{
				Vector3 p = target.localPosition;
				p.y = y;
				target.localPosition = p;
			}, endValue, duration, snapping);
		}

		public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this Transform target, Vector3 endValue, float duration)
		{
			return Vector3Tween(target, () => target.localScale, x => target.localScale = x, endValue, duration);
		}

		public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this Transform target, float endValue, float duration)
		{
			return DOScale(target, new Vector3(endValue, endValue, endValue), duration);
		}

		public static TweenerCore<float, float, FloatOptions> DOScaleX(this Transform target, float endValue, float duration)
		{
			return FloatTween(target, () => target.localScale.x, x =>
			{
				Vector3 s = target.localScale;
				s.x = x;
				target.localScale = s;
			}, endValue, duration);
		}

		public static TweenerCore<Vector3, Vector3, QuaternionOptions> DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
		{
			TweenerCore<Vector3, Vector3, QuaternionOptions> t = DOTween.Create<Vector3, Vector3, QuaternionOptions>(() => target.eulerAngles, x => target.eulerAngles = x, endValue, duration, EulerPlugin.Instance, new QuaternionOptions { rotateMode = mode });
			t.target = target;
			return t;
		}

		public static Tweener DOPunchPosition(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f, bool snapping = false)
		{
			return OffsetTween(target, () => target.localPosition, x => target.localPosition = x, (start, f) => Snap(start + punch * Punch(f, vibrato, elasticity), snapping), duration);
		}

		public static Tweener DOPunchRotation(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
		{
			return OffsetTween(target, () => target.localEulerAngles, x => target.localEulerAngles = x, (start, f) => start + punch * Punch(f, vibrato, elasticity), duration);
		}

		public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
		{
			return OffsetTween(target, () => target.localScale, x => target.localScale = x, (start, f) => start + punch * Punch(f, vibrato, elasticity), duration);
		}

		/// <summary>
		/// The randomness argument is ignored in this stub, which shakes each axis on a fixed sine
		/// wave. In DOTween it varies the shake direction at random, and 0 keeps the shake to a
		/// single direction.
		/// </summary>
		public static Tweener DOShakePosition(this Transform target, float duration, Vector3 strength, int vibrato = 10, float randomness = 90f, bool snapping = false, bool fadeOut = true)
		{
			return OffsetTween(target, () => target.localPosition, x => target.localPosition = x,
				(start, f) => Snap(start + new Vector3(strength.x * Shake(f, vibrato, 0, fadeOut), strength.y * Shake(f, vibrato, 1, fadeOut), strength.z * Shake(f, vibrato, 2, fadeOut)), snapping), duration);
		}

		/// <summary>
		/// The randomness argument is ignored here too, so every call gives the same rotation
		/// shake. DOTween uses it to vary the shake direction at random.
		/// </summary>
		public static Tweener DOShakeRotation(this Transform target, float duration, Vector3 strength, int vibrato = 10, float randomness = 90f, bool fadeOut = true)
		{
			return OffsetTween(target, () => target.localEulerAngles, x => target.localEulerAngles = x,
				(start, f) => start + new Vector3(strength.x * Shake(f, vibrato, 0, fadeOut), strength.y * Shake(f, vibrato, 1, fadeOut), strength.z * Shake(f, vibrato, 2, fadeOut)), duration);
		}

		/// <summary>Jumps (world position) to the end value: numJumps arcs of jumpPower height, as a Sequence.</summary>
		public static Sequence DOJump(this Transform target, Vector3 endValue, float jumpPower, int numJumps, float duration, bool snapping = false)
		{
			int jumps = Math.Max(1, numJumps);
			Tweener arc = OffsetTween(target, () => target.position, x => target.position = x, (start, f) =>
			{
				Vector3 p = start + (endValue - start) * f;
				p.y += jumpPower * Math.Abs((float)Math.Sin(Math.PI * jumps * f));
				return Snap(f >= 1f ? endValue : p, snapping);
			}, duration);
			Sequence s = DOTween.Sequence();
			s.target = target;
			s.Append(arc);
			return s;
		}

		/// <summary>Moves by the given amount, adding only its own change each frame so that other tweens of the position blend with it.</summary>
		public static Tweener DOBlendableMoveBy(this Transform target, Vector3 byValue, float duration, bool snapping = false)
		{
			float applied = 0f;
			return FloatTween(target, () => 0f, f =>
			{
				Vector3 delta = byValue * (f - applied);
				applied = f;
				target.position = Snap(target.position + delta, snapping);
			}, 1f, duration);
		}

		public static TweenerCore<Color, Color, NoOptions> DOColor(this Material target, Color endValue, float duration)
		{
			return ColorTween(target, () => target.color, x => target.color = x, endValue, duration);
		}

		public static int DOKill(this Component target, bool complete = false)
		{
			return DOTween.Kill(target, complete);
		}

		public static int DOComplete(this Component target, bool withCallbacks = false)
		{
			return DOTween.Complete(target, withCallbacks);
		}

		public static int DOPause(this Component target)
		{
			int count = 0;
			foreach (Tween t in TweenManager.Filter(target))
			{
				if (TweenManager.Pause(t))
				{
					count++;
				}
			}
			return count;
		}

		public static int DOPlay(this Component target)
		{
			int count = 0;
			foreach (Tween t in TweenManager.Filter(target))
			{
				if (TweenManager.Play(t))
				{
					count++;
				}
			}
			return count;
		}
	}
}

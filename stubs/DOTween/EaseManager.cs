// Stand-in for the DOTween plug-in (DG.Tweening): the easing equations (Penner's, plus flash)
// that turn an elapsed time into the eased fraction of a tween.
using System;
using UnityEngine;

namespace DG.Tweening
{
	internal static class EaseManager
	{
		const float PiOver2 = (float)(Math.PI * 0.5);
		const float TwoPi = (float)(Math.PI * 2);

		public static float Evaluate(Tween t, float time, float duration)
		{
			if (t.customEase != null)
			{
				return t.customEase(time, duration, t.easeOvershootOrAmplitude, t.easePeriod);
			}
			if (t.easeCurve != null)
			{
				return EvaluateCurve(t.easeCurve, time, duration);
			}
			return Evaluate(t.easeType, time, duration, t.easeOvershootOrAmplitude, t.easePeriod);
		}

		static float EvaluateCurve(AnimationCurve curve, float time, float duration)
		{
			float fraction = duration > 0f ? time / duration : 1f;
			Keyframe[] keys = curve.keys;
			if (keys == null || keys.Length == 0)
			{
				return curve.Evaluate(fraction);
			}
			float first = keys[0].time;
			float last = keys[keys.Length - 1].time;
			// The fraction is mapped onto the span from the first key's time to the last key's
			// time; DOTween instead multiplies the fraction by the last key's time alone. The two
			// agree only when the first key sits at time 0. For example, with keys at 0.5 and 1,
			// this stub reads the curve from 0.5 to 1, while DOTween reads it from 0 to 1 and
			// holds the first key's value for the first half.
			return curve.Evaluate(first + (last - first) * fraction);
		}

		public static float Evaluate(Ease ease, float time, float duration, float overshoot, float period)
		{
			if (duration <= 0f)
			{
				return 1f;
			}
			switch (ease)
			{
			case Ease.Linear:
				return time / duration;
			case Ease.InSine:
				return -(float)Math.Cos(time / duration * PiOver2) + 1f;
			case Ease.OutSine:
				return (float)Math.Sin(time / duration * PiOver2);
			case Ease.InOutSine:
				return -0.5f * ((float)Math.Cos(Math.PI * time / duration) - 1f);
			case Ease.InQuad:
				return (time /= duration) * time;
			case Ease.Unset:
			case Ease.OutQuad:
				return -(time /= duration) * (time - 2f);
			case Ease.InOutQuad:
				if ((time /= duration * 0.5f) < 1f)
				{
					return 0.5f * time * time;
				}
				return -0.5f * ((--time) * (time - 2f) - 1f);
			case Ease.InCubic:
				return (time /= duration) * time * time;
			case Ease.OutCubic:
				return ((time = time / duration - 1f) * time * time + 1f);
			case Ease.InOutCubic:
				if ((time /= duration * 0.5f) < 1f)
				{
					return 0.5f * time * time * time;
				}
				return 0.5f * ((time -= 2f) * time * time + 2f);
			case Ease.InQuart:
				return (time /= duration) * time * time * time;
			case Ease.OutQuart:
				return -((time = time / duration - 1f) * time * time * time - 1f);
			case Ease.InOutQuart:
				if ((time /= duration * 0.5f) < 1f)
				{
					return 0.5f * time * time * time * time;
				}
				return -0.5f * ((time -= 2f) * time * time * time - 2f);
			case Ease.InQuint:
				return (time /= duration) * time * time * time * time;
			case Ease.OutQuint:
				return ((time = time / duration - 1f) * time * time * time * time + 1f);
			case Ease.InOutQuint:
				if ((time /= duration * 0.5f) < 1f)
				{
					return 0.5f * time * time * time * time * time;
				}
				return 0.5f * ((time -= 2f) * time * time * time * time + 2f);
			case Ease.InExpo:
				return time == 0f ? 0f : (float)Math.Pow(2, 10 * (time / duration - 1f));
			case Ease.OutExpo:
				return time == duration ? 1f : (-(float)Math.Pow(2, -10 * time / duration) + 1f);
			case Ease.InOutExpo:
				if (time == 0f)
				{
					return 0f;
				}
				if (time == duration)
				{
					return 1f;
				}
				if ((time /= duration * 0.5f) < 1f)
				{
					return 0.5f * (float)Math.Pow(2, 10 * (time - 1f));
				}
				return 0.5f * (-(float)Math.Pow(2, -10 * --time) + 2f);
			case Ease.InCirc:
				return -((float)Math.Sqrt(1f - (time /= duration) * time) - 1f);
			case Ease.OutCirc:
				return (float)Math.Sqrt(1f - (time = time / duration - 1f) * time);
			case Ease.InOutCirc:
				if ((time /= duration * 0.5f) < 1f)
				{
					return -0.5f * ((float)Math.Sqrt(1f - time * time) - 1f);
				}
				return 0.5f * ((float)Math.Sqrt(1f - (time -= 2f) * time) + 1f);
			case Ease.InElastic:
				return InElastic(time, duration, overshoot, period);
			case Ease.OutElastic:
				return OutElastic(time, duration, overshoot, period);
			case Ease.InOutElastic:
				return InOutElastic(time, duration, overshoot, period);
			case Ease.InBack:
				return (time /= duration) * time * ((overshoot + 1f) * time - overshoot);
			case Ease.OutBack:
				return ((time = time / duration - 1f) * time * ((overshoot + 1f) * time + overshoot) + 1f);
			case Ease.InOutBack:
				if ((time /= duration * 0.5f) < 1f)
				{
					return 0.5f * (time * time * (((overshoot *= 1.525f) + 1f) * time - overshoot));
				}
				return 0.5f * ((time -= 2f) * time * (((overshoot *= 1.525f) + 1f) * time + overshoot) + 2f);
			case Ease.InBounce:
				return 1f - OutBounce(duration - time, duration);
			case Ease.OutBounce:
				return OutBounce(time, duration);
			case Ease.InOutBounce:
				if (time < duration * 0.5f)
				{
					return (1f - OutBounce(duration - time * 2f, duration)) * 0.5f;
				}
				return OutBounce(time * 2f - duration, duration) * 0.5f + 0.5f;
			case Ease.Flash:
			case Ease.InFlash:
			case Ease.OutFlash:
			case Ease.InOutFlash:
				return Flash(ease, time, duration, overshoot, period);
			default:
				return -(time /= duration) * (time - 2f);
			}
		}

		// The elastic eases' phase shift; an amplitude below 1 is raised to 1.
		static float ElasticPhase(ref float amplitude, float period)
		{
			if (amplitude < 1f)
			{
				amplitude = 1f;
				return period / 4f;
			}
			return period / TwoPi * (float)Math.Asin(1f / amplitude);
		}

		static float InElastic(float time, float duration, float amplitude, float period)
		{
			if (time == 0f)
			{
				return 0f;
			}
			if ((time /= duration) == 1f)
			{
				return 1f;
			}
			if (period == 0f)
			{
				period = duration * 0.3f;
			}
			float s = ElasticPhase(ref amplitude, period);
			return -(amplitude * (float)Math.Pow(2, 10 * (time -= 1f)) * (float)Math.Sin((time * duration - s) * TwoPi / period));
		}

		static float OutElastic(float time, float duration, float amplitude, float period)
		{
			if (time == 0f)
			{
				return 0f;
			}
			if ((time /= duration) == 1f)
			{
				return 1f;
			}
			if (period == 0f)
			{
				period = duration * 0.3f;
			}
			float s = ElasticPhase(ref amplitude, period);
			return amplitude * (float)Math.Pow(2, -10 * time) * (float)Math.Sin((time * duration - s) * TwoPi / period) + 1f;
		}

		static float InOutElastic(float time, float duration, float amplitude, float period)
		{
			if (time == 0f)
			{
				return 0f;
			}
			if ((time /= duration * 0.5f) == 2f)
			{
				return 1f;
			}
			if (period == 0f)
			{
				period = duration * (0.3f * 1.5f);
			}
			float s = ElasticPhase(ref amplitude, period);
			if (time < 1f)
			{
				return -0.5f * (amplitude * (float)Math.Pow(2, 10 * (time -= 1f)) * (float)Math.Sin((time * duration - s) * TwoPi / period));
			}
			return amplitude * (float)Math.Pow(2, -10 * (time -= 1f)) * (float)Math.Sin((time * duration - s) * TwoPi / period) * 0.5f + 1f;
		}

		static float OutBounce(float time, float duration)
		{
			if ((time /= duration) < (1f / 2.75f))
			{
				return 7.5625f * time * time;
			}
			if (time < (2f / 2.75f))
			{
				return 7.5625f * (time -= (1.5f / 2.75f)) * time + 0.75f;
			}
			if (time < (2.5f / 2.75f))
			{
				return 7.5625f * (time -= (2.25f / 2.75f)) * time + 0.9375f;
			}
			return 7.5625f * (time -= (2.625f / 2.75f)) * time + 0.984375f;
		}

		/// <summary>
		/// Flash eases: the value goes to the end and back once per step, overshootOrAmplitude
		/// giving the number of steps (an odd count ends on the end value, an even one on the
		/// start value); a period above 0 makes later steps weaker, below 0 stronger.
		/// </summary>
		static float Flash(Ease ease, float time, float duration, float steps, float period)
		{
			if (steps < 1f)
			{
				steps = 1f;
			}
			float fraction = time / duration;
			int stepIndex = Math.Max(1, (int)Math.Ceiling(fraction * steps));
			float stepLength = 1f / steps;
			float inStep = (fraction - stepLength * (stepIndex - 1)) / stepLength;
			if (inStep > 1f)
			{
				inStep = 1f;
			}
			float shaped;
			switch (ease)
			{
			case Ease.InFlash:
				shaped = inStep * inStep;
				break;
			case Ease.OutFlash:
				shaped = 1f - (1f - inStep) * (1f - inStep);
				break;
			case Ease.InOutFlash:
				shaped = inStep < 0.5f ? 2f * inStep * inStep : 1f - 2f * (1f - inStep) * (1f - inStep);
				break;
			default:
				shaped = inStep;
				break;
			}
			bool rising = stepIndex % 2 != 0;
			float value = rising ? shaped : 1f - shaped;
			if (period != 0f && stepIndex > 1)
			{
				value *= 1f - Mathf.Clamp(period, -1f, 1f) * (stepIndex - 1) / steps;
			}
			return value;
		}
	}
}

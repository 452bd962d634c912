// Stand-in for the DOTween plug-in (DG.Tweening.Plugins): the arithmetic of each tweened value
// type (start, change, interpolation, speed-based duration).
using System;
using System.Text;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening.Plugins
{
	internal abstract class ValuePlugin<T1, T2, TPlugOptions> where TPlugOptions : struct
	{
		public abstract T2 ConvertToStartValue(TweenerCore<T1, T2, TPlugOptions> t, T1 value);
		public abstract T2 Add(T2 a, T2 b);
		public abstract T2 GetChange(TweenerCore<T1, T2, TPlugOptions> t, T2 start, T2 end);
		public abstract float GetSpeedBasedDuration(TPlugOptions options, float unitsPerSecond, T2 change);
		public abstract T1 ToValue(TPlugOptions options, T2 value);
		public abstract T1 Evaluate(TPlugOptions options, Tween t, T2 start, T2 change, float eased, int increments, float time, float duration);

		protected static float SpeedDuration(float distance, float unitsPerSecond)
		{
			if (unitsPerSecond == 0f)
			{
				return 0f;
			}
			return Math.Abs(distance / unitsPerSecond);
		}
	}

	internal sealed class FloatPlugin : ValuePlugin<float, float, FloatOptions>
	{
		public static readonly FloatPlugin Instance = new FloatPlugin();

		public override float ConvertToStartValue(TweenerCore<float, float, FloatOptions> t, float value)
		{
			return value;
		}

		public override float Add(float a, float b)
		{
			return a + b;
		}

		public override float GetChange(TweenerCore<float, float, FloatOptions> t, float start, float end)
		{
			return end - start;
		}

		public override float GetSpeedBasedDuration(FloatOptions options, float unitsPerSecond, float change)
		{
			return SpeedDuration(change, unitsPerSecond);
		}

		public override float ToValue(FloatOptions options, float value)
		{
			return options.snapping ? (float)Math.Round(value) : value;
		}

		public override float Evaluate(FloatOptions options, Tween t, float start, float change, float eased, int increments, float time, float duration)
		{
			return ToValue(options, start + change * increments + change * eased);
		}
	}

	internal sealed class IntPlugin : ValuePlugin<int, int, NoOptions>
	{
		public static readonly IntPlugin Instance = new IntPlugin();

		public override int ConvertToStartValue(TweenerCore<int, int, NoOptions> t, int value)
		{
			return value;
		}

		public override int Add(int a, int b)
		{
			return a + b;
		}

		public override int GetChange(TweenerCore<int, int, NoOptions> t, int start, int end)
		{
			return end - start;
		}

		public override float GetSpeedBasedDuration(NoOptions options, float unitsPerSecond, int change)
		{
			return SpeedDuration(change, unitsPerSecond);
		}

		public override int ToValue(NoOptions options, int value)
		{
			return value;
		}

		public override int Evaluate(NoOptions options, Tween t, int start, int change, float eased, int increments, float time, float duration)
		{
			return (int)Math.Round(start + change * increments + change * eased);
		}
	}

	internal sealed class Vector2Plugin : ValuePlugin<Vector2, Vector2, VectorOptions>
	{
		public static readonly Vector2Plugin Instance = new Vector2Plugin();

		public override Vector2 ConvertToStartValue(TweenerCore<Vector2, Vector2, VectorOptions> t, Vector2 value)
		{
			return value;
		}

		public override Vector2 Add(Vector2 a, Vector2 b)
		{
			return a + b;
		}

		public override Vector2 GetChange(TweenerCore<Vector2, Vector2, VectorOptions> t, Vector2 start, Vector2 end)
		{
			return end - start;
		}

		public override float GetSpeedBasedDuration(VectorOptions options, float unitsPerSecond, Vector2 change)
		{
			return SpeedDuration(change.magnitude, unitsPerSecond);
		}

		public override Vector2 ToValue(VectorOptions options, Vector2 value)
		{
			if (options.snapping)
			{
				value.x = (float)Math.Round(value.x);
				value.y = (float)Math.Round(value.y);
			}
			return value;
		}

		public override Vector2 Evaluate(VectorOptions options, Tween t, Vector2 start, Vector2 change, float eased, int increments, float time, float duration)
		{
			return ToValue(options, start + change * increments + change * eased);
		}
	}

	internal sealed class Vector3Plugin : ValuePlugin<Vector3, Vector3, VectorOptions>
	{
		public static readonly Vector3Plugin Instance = new Vector3Plugin();

		public override Vector3 ConvertToStartValue(TweenerCore<Vector3, Vector3, VectorOptions> t, Vector3 value)
		{
			return value;
		}

		public override Vector3 Add(Vector3 a, Vector3 b)
		{
			return a + b;
		}

		public override Vector3 GetChange(TweenerCore<Vector3, Vector3, VectorOptions> t, Vector3 start, Vector3 end)
		{
			return end - start;
		}

		public override float GetSpeedBasedDuration(VectorOptions options, float unitsPerSecond, Vector3 change)
		{
			return SpeedDuration(change.magnitude, unitsPerSecond);
		}

		public override Vector3 ToValue(VectorOptions options, Vector3 value)
		{
			if (options.snapping)
			{
				value.x = (float)Math.Round(value.x);
				value.y = (float)Math.Round(value.y);
				value.z = (float)Math.Round(value.z);
			}
			return value;
		}

		public override Vector3 Evaluate(VectorOptions options, Tween t, Vector3 start, Vector3 change, float eased, int increments, float time, float duration)
		{
			return ToValue(options, start + change * increments + change * eased);
		}
	}

	/// <summary>Euler angles: Fast takes the shortest way round each axis, FastBeyond360 turns the full amount.</summary>
	internal sealed class EulerPlugin : ValuePlugin<Vector3, Vector3, QuaternionOptions>
	{
		public static readonly EulerPlugin Instance = new EulerPlugin();

		public override Vector3 ConvertToStartValue(TweenerCore<Vector3, Vector3, QuaternionOptions> t, Vector3 value)
		{
			return value;
		}

		public override Vector3 Add(Vector3 a, Vector3 b)
		{
			return a + b;
		}

		public override Vector3 GetChange(TweenerCore<Vector3, Vector3, QuaternionOptions> t, Vector3 start, Vector3 end)
		{
			Vector3 change = end - start;
			if (t.plugOptions.rotateMode == RotateMode.Fast && !t.isRelative)
			{
				change.x = Shortest(change.x);
				change.y = Shortest(change.y);
				change.z = Shortest(change.z);
			}
			return change;
		}

		static float Shortest(float angle)
		{
			angle %= 360f;
			if (angle > 180f)
			{
				angle -= 360f;
			}
			else if (angle < -180f)
			{
				angle += 360f;
			}
			return angle;
		}

		public override float GetSpeedBasedDuration(QuaternionOptions options, float unitsPerSecond, Vector3 change)
		{
			return SpeedDuration(change.magnitude, unitsPerSecond);
		}

		public override Vector3 ToValue(QuaternionOptions options, Vector3 value)
		{
			return value;
		}

		public override Vector3 Evaluate(QuaternionOptions options, Tween t, Vector3 start, Vector3 change, float eased, int increments, float time, float duration)
		{
			return start + change * increments + change * eased;
		}
	}

	internal sealed class ColorPlugin : ValuePlugin<Color, Color, NoOptions>
	{
		public static readonly ColorPlugin Instance = new ColorPlugin();

		public override Color ConvertToStartValue(TweenerCore<Color, Color, NoOptions> t, Color value)
		{
			return value;
		}

		public override Color Add(Color a, Color b)
		{
			return new Color(a.r + b.r, a.g + b.g, a.b + b.b, a.a + b.a);
		}

		public override Color GetChange(TweenerCore<Color, Color, NoOptions> t, Color start, Color end)
		{
			return new Color(end.r - start.r, end.g - start.g, end.b - start.b, end.a - start.a);
		}

		public override float GetSpeedBasedDuration(NoOptions options, float unitsPerSecond, Color change)
		{
			float largest = Math.Max(Math.Max(Math.Abs(change.r), Math.Abs(change.g)), Math.Max(Math.Abs(change.b), Math.Abs(change.a)));
			return SpeedDuration(largest, unitsPerSecond);
		}

		public override Color ToValue(NoOptions options, Color value)
		{
			return value;
		}

		public override Color Evaluate(NoOptions options, Tween t, Color start, Color change, float eased, int increments, float time, float duration)
		{
			float f = increments + eased;
			return new Color(start.r + change.r * f, start.g + change.g * f, start.b + change.b * f, start.a + change.a * f);
		}
	}

	/// <summary>
	/// Text: the end text is written in letter by letter over the start text; with rich text a
	/// tag counts as no letter and is written whole.
	/// </summary>
	internal sealed class StringPlugin : ValuePlugin<string, string, StringOptions>
	{
		public static readonly StringPlugin Instance = new StringPlugin();

		public override string ConvertToStartValue(TweenerCore<string, string, StringOptions> t, string value)
		{
			return value ?? string.Empty;
		}

		public override string Add(string a, string b)
		{
			return (a ?? string.Empty) + (b ?? string.Empty);
		}

		public override string GetChange(TweenerCore<string, string, StringOptions> t, string start, string end)
		{
			return end ?? string.Empty;
		}

		public override float GetSpeedBasedDuration(StringOptions options, float unitsPerSecond, string change)
		{
			return SpeedDuration(VisibleLength(change, options.richTextEnabled), unitsPerSecond);
		}

		public override string ToValue(StringOptions options, string value)
		{
			return value;
		}

		public override string Evaluate(StringOptions options, Tween t, string start, string change, float eased, int increments, float time, float duration)
		{
			string end = change ?? string.Empty;
			start = start ?? string.Empty;
			int endLength = VisibleLength(end, options.richTextEnabled);
			int shown = (int)Math.Round(endLength * eased);
			if (shown < 0)
			{
				shown = 0;
			}
			if (shown > endLength)
			{
				shown = endLength;
			}
			StringBuilder sb = new StringBuilder();
			int visible = 0;
			for (int i = 0; i < end.Length; i++)
			{
				if (options.richTextEnabled && end[i] == '<')
				{
					int close = end.IndexOf('>', i);
					if (close > i)
					{
						if (visible < shown || shown == endLength)
						{
							sb.Append(end, i, close - i + 1);
						}
						i = close;
						continue;
					}
				}
				if (visible >= shown)
				{
					break;
				}
				sb.Append(end[i]);
				visible++;
			}
			string startPlain = options.richTextEnabled ? StripTags(start) : start;
			if (startPlain.Length > shown)
			{
				sb.Append(startPlain, shown, startPlain.Length - shown);
			}
			return sb.ToString();
		}

		static int VisibleLength(string s, bool richText)
		{
			if (s == null)
			{
				return 0;
			}
			return richText ? StripTags(s).Length : s.Length;
		}

		static string StripTags(string s)
		{
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < s.Length; i++)
			{
				if (s[i] == '<')
				{
					int close = s.IndexOf('>', i);
					if (close > i)
					{
						i = close;
						continue;
					}
				}
				sb.Append(s[i]);
			}
			return sb.ToString();
		}
	}
}

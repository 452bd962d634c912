// Stand-in for the Unity engine (UnityEngine.UI.Graphic, MaskableGraphic, Image, RawImage, Text and
// UnityEngine.TextGenerator/TextGenerationSettings): the drawable UI elements as data (color,
// material, sprite, fill, text). Nothing is drawn; text size is measured with a plain estimate
// (each character half the font size wide, one font size per line).
using System;
using System.Text;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform))]
	public abstract class Graphic : UIBehaviour
	{
		private static Material s_DefaultUI;

		[SerializeField] protected Material m_Material;
		[SerializeField] private Color m_Color = Color.white;
		// The fade that CrossFadeAlpha applies on top of the color, as the canvas renderer does.
		private float m_CrossFadeAlpha = 1f;

		public static Material defaultGraphicMaterial
		{
			get
			{
				if (s_DefaultUI == null)
					s_DefaultUI = new Material(Shader.Find("UI/Default"));
				return s_DefaultUI;
			}
		}

		public virtual Color color
		{
			get { return m_Color; }
			set { m_Color = value; }
		}

		public virtual Material material
		{
			get { return m_Material != null ? m_Material : defaultGraphicMaterial; }
			set { m_Material = value; }
		}

		public RectTransform rectTransform
		{
			get { return transform as RectTransform; }
		}

		// The engine fades over time; here the fade ends at once.
		public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
		{
			m_CrossFadeAlpha = alpha;
		}
	}

	public abstract class MaskableGraphic : Graphic
	{
	}

	public class Image : MaskableGraphic
	{
		public enum Type
		{
			Simple = 0,
			Sliced = 1,
			Filled = 3
		}

		public enum FillMethod
		{
			Horizontal = 0,
			Vertical = 1,
			Radial360 = 4
		}

		public enum OriginHorizontal
		{
			Left = 0,
			Right = 1
		}

		[SerializeField] private Sprite m_Sprite;
		[NonSerialized] private Sprite m_OverrideSprite;
		[SerializeField] private Type m_Type = Type.Simple;
		[SerializeField] private bool m_PreserveAspect;
		[SerializeField] private FillMethod m_FillMethod = FillMethod.Radial360;
		[Range(0, 1)] [SerializeField] private float m_FillAmount = 1f;
		[SerializeField] private int m_FillOrigin;

		public Sprite sprite
		{
			get { return m_Sprite; }
			set { m_Sprite = value; }
		}

		// Reads back the sprite shown: the override when set, else the sprite.
		public Sprite overrideSprite
		{
			get { return m_OverrideSprite != null ? m_OverrideSprite : sprite; }
			set { m_OverrideSprite = value; }
		}

		public Type type
		{
			get { return m_Type; }
			set { m_Type = value; }
		}

		public bool preserveAspect
		{
			get { return m_PreserveAspect; }
			set { m_PreserveAspect = value; }
		}

		public FillMethod fillMethod
		{
			get { return m_FillMethod; }
			set { m_FillMethod = value; }
		}

		public float fillAmount
		{
			get { return m_FillAmount; }
			set { m_FillAmount = Mathf.Clamp01(value); }
		}

		public int fillOrigin
		{
			get { return m_FillOrigin; }
			set { m_FillOrigin = value; }
		}

		// Sizes the rect to the shown sprite's pixel size at the canvas's 100 pixels per unit.
		public virtual void SetNativeSize()
		{
			Sprite shown = overrideSprite;
			RectTransform rt = rectTransform;
			if (shown == null || rt == null)
				return;

			// Unity divides by the canvas's referencePixelsPerUnit, which defaults to 100. This
			// stub always uses 100, so a sprite 256 pixels wide at 128 pixels per unit gets width
			// 256 × 100 / 128 = 200, whatever the canvas sets.
			float scale = shown.pixelsPerUnit > 0f ? 100f / shown.pixelsPerUnit : 1f;
			rt.anchorMax = rt.anchorMin;
			rt.sizeDelta = new Vector2(shown.rect.width * scale, shown.rect.height * scale);
		}
	}

	public class RawImage : MaskableGraphic
	{
		[SerializeField] private Texture m_Texture;

		public Texture texture
		{
			get { return m_Texture; }
			set { m_Texture = value; }
		}

		// Sizes the rect to the texture's pixel size.
		public virtual void SetNativeSize()
		{
			RectTransform rt = rectTransform;
			if (m_Texture == null || rt == null)
				return;

			rt.anchorMax = rt.anchorMin;
			rt.sizeDelta = new Vector2(m_Texture.width, m_Texture.height);
		}
	}

	public class Text : MaskableGraphic
	{
		[SerializeField] private Font m_Font;
		[SerializeField] private int m_FontSize = 14;
		[SerializeField] private TextAnchor m_Alignment = TextAnchor.UpperLeft;
		[SerializeField] private float m_LineSpacing = 1f;
		[SerializeField] private bool m_RichText = true;
		[SerializeField] protected string m_Text = string.Empty;

		private TextGenerator m_TextCache;

		public virtual string text
		{
			get { return m_Text; }
			set { m_Text = value ?? string.Empty; }
		}

		public Font font
		{
			get { return m_Font; }
			set { m_Font = value; }
		}

		public int fontSize
		{
			get { return m_FontSize; }
			set { m_FontSize = value; }
		}

		public TextAnchor alignment
		{
			get { return m_Alignment; }
			set { m_Alignment = value; }
		}

		public float lineSpacing
		{
			get { return m_LineSpacing; }
			set { m_LineSpacing = value; }
		}

		public bool supportRichText
		{
			get { return m_RichText; }
			set { m_RichText = value; }
		}

		public TextGenerator cachedTextGenerator
		{
			get { return m_TextCache ?? (m_TextCache = new TextGenerator()); }
		}

		public TextGenerationSettings GetGenerationSettings(Vector2 extents)
		{
			TextGenerationSettings settings = new TextGenerationSettings();
			settings.generationExtents = extents;
			settings.font = font;
			settings.fontSize = fontSize;
			settings.lineSpacing = lineSpacing;
			settings.richText = supportRichText;
			// Unity passes the Text's pixelsPerUnit here, which follows the canvas scale factor
			// for a dynamic font. This stub fixes it at 1, so measured sizes ignore
			// Canvas.scaleFactor.
			settings.scaleFactor = 1f;
			settings.textAnchor = alignment;
			// Text wraps at the rect's width, the engine's default.
			settings.wrapText = true;
			return settings;
		}

		// The unwrapped width of the longest line.
		public virtual float preferredWidth
		{
			get { return cachedTextGenerator.GetPreferredWidth(text, GetGenerationSettings(Vector2.zero)); }
		}

		// The height of the text wrapped at the rect's width.
		public virtual float preferredHeight
		{
			get
			{
				RectTransform rt = rectTransform;
				Vector2 extents = rt != null ? new Vector2(rt.rect.width, 0f) : Vector2.zero;
				return cachedTextGenerator.GetPreferredHeight(text, GetGenerationSettings(extents));
			}
		}
	}
}

namespace UnityEngine
{
	public struct TextGenerationSettings
	{
		public Font font;
		public int fontSize;
		public float lineSpacing;
		public bool richText;
		public float scaleFactor;
		public TextAnchor textAnchor;
		public Vector2 generationExtents;
		// Stands for the engine's horizontalOverflow == Wrap.
		public bool wrapText;
	}

	public sealed class TextGenerator
	{
		public int lineCount { get; private set; }

		public bool Populate(string str, TextGenerationSettings settings)
		{
			lineCount = CountLines(str, settings);
			return true;
		}

		public float GetPreferredWidth(string str, TextGenerationSettings settings)
		{
			float widest = 0f;
			foreach (string line in Plain(str, settings).Split('\n'))
				widest = Mathf.Max(widest, LineWidth(line, settings));
			return widest;
		}

		public float GetPreferredHeight(string str, TextGenerationSettings settings)
		{
			int lines = CountLines(str, settings);
			if (lines == 0)
				return 0f;
			// Unity takes line heights from the font's metrics. Here the first line is one font
			// size tall and each further line adds font size times lineSpacing, so 3 lines at size
			// 14 and spacing 1 give 14 + 2 × 14 = 42.
			float size = settings.fontSize * Scale(settings);
			return size + (lines - 1) * size * settings.lineSpacing;
		}

		private static float Scale(TextGenerationSettings settings)
		{
			return settings.scaleFactor > 0f ? settings.scaleFactor : 1f;
		}

		private static float LineWidth(string line, TextGenerationSettings settings)
		{
			return line.Length * settings.fontSize * 0.5f * Scale(settings);
		}

		private static int CountLines(string str, TextGenerationSettings settings)
		{
			string plain = Plain(str, settings);
			if (plain.Length == 0)
				return 0;

			float width = settings.generationExtents.x;
			int lines = 0;
			foreach (string line in plain.Split('\n'))
			{
				float w = LineWidth(line, settings);
				// Unity wraps at word breaks. Here an over-long line wraps by width alone, so 30
				// characters at size 14 (210 wide) in a 100-wide rect count as ceil(2.1) = 3
				// lines.
				if (settings.wrapText && width > 0f && w > width)
					lines += Mathf.CeilToInt(w / width);
				else
					lines++;
			}
			return lines;
		}

		// The shown characters: rich-text tags are dropped when rich text is on.
		internal static string Plain(string str, TextGenerationSettings settings)
		{
			if (string.IsNullOrEmpty(str))
				return string.Empty;
			str = str.Replace("\r\n", "\n");
			if (!settings.richText)
				return str;

			StringBuilder sb = new StringBuilder(str.Length);
			int i = 0;
			while (i < str.Length)
			{
				if (str[i] == '<')
				{
					int close = str.IndexOf('>', i + 1);
					if (close > i && IsTag(str.Substring(i + 1, close - i - 1)))
					{
						i = close + 1;
						continue;
					}
				}
				sb.Append(str[i]);
				i++;
			}
			return sb.ToString();
		}

		private static bool IsTag(string inner)
		{
			string name = inner.TrimStart('/');
			int end = name.IndexOfAny(new[] { '=', ' ' });
			if (end >= 0)
				name = name.Substring(0, end);
			switch (name.ToLowerInvariant())
			{
				case "b":
				case "i":
				case "size":
				case "color":
				case "material":
				case "quad":
					return true;
				default:
					return false;
			}
		}
	}
}

// Stand-in for the Unity engine (UnityEngine.Texture, Texture2D, Sprite, TextureFormat, FilterMode,
// SpriteMeshType, ImageConversion): image assets that keep their pixels in memory
// (nothing is drawn); Texture2D reads and writes real pixels and EncodeToPNG writes a real PNG.
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
	public enum TextureFormat
	{
		RGBA32 = 4,
		ARGB32 = 5
	}

	public enum FilterMode
	{
		Point = 0,
		Bilinear = 1
	}

	public enum SpriteMeshType
	{
		FullRect = 0,
		Tight = 1
	}

	public class Texture : Object
	{
		protected int m_Width;
		protected int m_Height;

		public virtual int width { get { return m_Width; } set { m_Width = value; } }
		public virtual int height { get { return m_Height; } set { m_Height = value; } }
		public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
	}

	public class Texture2D : Texture
	{
		Color32[] pixels;

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

		/// <summary>
		/// textureFormat and mipChain are ignored. Every texture keeps 8-bit RGBA pixels with no
		/// mip levels, whereas Unity stores the chosen format and builds a mip chain when mipChain
		/// is true.
		/// </summary>
		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
		{
			if (width < 0 || height < 0) throw new ArgumentException("Texture dimensions must not be negative.");
			m_Width = width;
			m_Height = height;
			pixels = new Color32[width * height];
		}

		public override int width { get { return m_Width; } set { throw new InvalidOperationException("Texture2D width is read-only; use Resize."); } }
		public override int height { get { return m_Height; } set { throw new InvalidOperationException("Texture2D height is read-only; use Resize."); } }

		int Index(int x, int y)
		{
			// Coordinates outside the texture repeat it (the engine's default wrap mode).
			x = ((x % m_Width) + m_Width) % m_Width;
			y = ((y % m_Height) + m_Height) % m_Height;
			return y * m_Width + x;
		}

		public Color GetPixel(int x, int y)
		{
			if (m_Width == 0 || m_Height == 0) return Color.clear;
			return pixels[Index(x, y)];
		}

		public void SetPixel(int x, int y, Color color)
		{
			if (x < 0 || y < 0 || x >= m_Width || y >= m_Height) return;
			pixels[y * m_Width + x] = color;
		}

		public Color32[] GetPixels32() { return (Color32[])pixels.Clone(); }

		public void SetPixels32(Color32[] colors)
		{
			if (colors == null || colors.Length != pixels.Length)
				throw new ArgumentException("Array size must be at least width*height");
			Array.Copy(colors, pixels, pixels.Length);
		}

		// Uploads to the graphics card in the engine; here the pixels already are the texture.
		public void Apply() { }
	}

	public static class ImageConversion
	{
		// A plain 8-bit RGBA PNG, rows stored top first (the texture's row 0 is the bottom row).
		public static byte[] EncodeToPNG(this Texture2D tex)
		{
			int w = tex.width, h = tex.height;
			Color32[] px = tex.GetPixels32();
			MemoryStream raw = new MemoryStream();
			for (int y = h - 1; y >= 0; y--)
			{
				raw.WriteByte(0);
				for (int x = 0; x < w; x++)
				{
					Color32 c = px[y * w + x];
					raw.WriteByte(c.r); raw.WriteByte(c.g); raw.WriteByte(c.b); raw.WriteByte(c.a);
				}
			}
			MemoryStream zipped = new MemoryStream();
			using (ZLibStream z = new ZLibStream(zipped, CompressionLevel.Optimal, true))
			{
				raw.Position = 0;
				raw.CopyTo(z);
			}
			MemoryStream png = new MemoryStream();
			png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
			byte[] ihdr = new byte[13];
			WriteBE(ihdr, 0, (uint)w);
			WriteBE(ihdr, 4, (uint)h);
			ihdr[8] = 8;
			ihdr[9] = 6;
			WriteChunk(png, "IHDR", ihdr);
			WriteChunk(png, "IDAT", zipped.ToArray());
			WriteChunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		static void WriteBE(byte[] b, int at, uint v)
		{
			b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v;
		}

		static void WriteChunk(Stream s, string type, byte[] data)
		{
			byte[] len = new byte[4];
			WriteBE(len, 0, (uint)data.Length);
			s.Write(len, 0, 4);
			byte[] head = System.Text.Encoding.ASCII.GetBytes(type);
			s.Write(head, 0, 4);
			s.Write(data, 0, data.Length);
			uint crc = 0xFFFFFFFFu;
			crc = Crc(crc, head);
			crc = Crc(crc, data);
			byte[] crcBytes = new byte[4];
			WriteBE(crcBytes, 0, crc ^ 0xFFFFFFFFu);
			s.Write(crcBytes, 0, 4);
		}

		static uint Crc(uint crc, byte[] data)
		{
			foreach (byte b in data)
			{
				crc ^= b;
				for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320u ^ (crc >> 1) : crc >> 1;
			}
			return crc;
		}
	}

	public sealed class Sprite : Object
	{
		Texture2D m_Texture;
		Rect m_Rect;
		Vector2 m_Pivot;
		float m_PixelsPerUnit;

		Sprite() { }

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
		{
			return Create(texture, rect, pivot, pixelsPerUnit, 0, SpriteMeshType.Tight);
		}

		// pivot is given relative to the rect (0..1), as in the engine; Sprite.pivot reports it in pixels.
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType)
		{
			if (texture == null) return null;
			if (rect.xMax > texture.width || rect.yMax > texture.height || rect.x < 0f || rect.y < 0f)
				throw new ArgumentException("Could not create sprite: the rectangle lies outside the texture.");
			Sprite s = new Sprite();
			s.m_Texture = texture;
			s.m_Rect = rect;
			s.m_Pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height);
			s.m_PixelsPerUnit = pixelsPerUnit <= 0f ? 100f : pixelsPerUnit;
			return s;
		}

		public Texture2D texture { get { return m_Texture; } }
		public Rect rect { get { return m_Rect; } }
		public float pixelsPerUnit { get { return m_PixelsPerUnit; } }

		public Bounds bounds
		{
			get
			{
				Vector2 size = m_Rect.size / m_PixelsPerUnit;
				Vector2 center = (m_Rect.size * 0.5f - m_Pivot) / m_PixelsPerUnit;
				return new Bounds(new Vector3(center.x, center.y, 0f), new Vector3(size.x, size.y, 0.2f));
			}
		}
	}
}

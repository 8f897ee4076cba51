// Stand-in for the Unity engine (UnityEngine): textures, sprites and text assets. Not Unity's code; only the
// members the viewer's scripts call. Images are decoded with StbImageSharp and encoded with StbImageWriteSharp.
using System;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public enum TextureFormat { RGB24 = 3, ARGB32 = 5, DXT1 = 10, PVRTC_RGBA4 = 33 }
	public enum FilterMode { Point, Bilinear, Trilinear }
	public enum TextureWrapMode { Repeat, Clamp }

	public class Texture : Object
	{
		protected int w, h;
		public int width { get { return w; } }
		public int height { get { return h; } }
		public FilterMode filterMode = FilterMode.Bilinear;
		public TextureWrapMode wrapMode;
		public int anisoLevel = 1;
	}

	// Pixels are RGBA bytes, row 0 at the bottom as in Unity. The array is replaced, never changed in place.
	public class Texture2D : Texture
	{
		byte[] rgba;

		public Texture2D(int width, int height)
		{
			w = width;
			h = height;
			rgba = new byte[w * h * 4];
		}
		public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height) { }

		public Color GetPixel(int x, int y)
		{
			if (wrapMode == TextureWrapMode.Clamp)
			{
				x = Math.Clamp(x, 0, w - 1);
				y = Math.Clamp(y, 0, h - 1);
			}
			else
			{
				x = ((x % w) + w) % w;
				y = ((y % h) + h) % h;
			}
			int i = (y * w + x) * 4;
			return new Color(rgba[i] / 255f, rgba[i + 1] / 255f, rgba[i + 2] / 255f, rgba[i + 3] / 255f);
		}

		// Rows from the bottom, as GetPixel reads them.
		public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
		{
			byte[] p = (byte[])rgba.Clone();
			for (int i = 0; i < blockWidth * blockHeight; i++)
			{
				Color c = colors[i];
				int o = ((y + i / blockWidth) * w + x + i % blockWidth) * 4;
				p[o] = (byte)Math.Round(Math.Clamp(c.r, 0f, 1f) * 255);
				p[o + 1] = (byte)Math.Round(Math.Clamp(c.g, 0f, 1f) * 255);
				p[o + 2] = (byte)Math.Round(Math.Clamp(c.b, 0f, 1f) * 255);
				p[o + 3] = (byte)Math.Round(Math.Clamp(c.a, 0f, 1f) * 255);
			}
			rgba = p;
		}

		// On data that is not PNG or JPEG, Unity leaves an 8x8 placeholder and returns false.
		public bool LoadImage(byte[] data)
		{
			StbImageSharp.ImageResult img = null;
			try { img = StbImageSharp.ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha); }
			catch (Exception) { }
			if (img == null)
			{
				w = h = 8;
				rgba = new byte[8 * 8 * 4];
				return false;
			}
			w = img.Width;
			h = img.Height;
			rgba = Flip(img.Data, w, h);
			return true;
		}

		public byte[] EncodeToPNG()
		{
			using (MemoryStream ms = new MemoryStream())
			{
				new StbImageWriteSharp.ImageWriter().WritePng(Flip(rgba, w, h), w, h, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, ms);
				return ms.ToArray();
			}
		}

		static byte[] Flip(byte[] src, int w, int h)
		{
			byte[] dst = new byte[w * h * 4];
			for (int y = 0; y < h; y++) Array.Copy(src, y * w * 4, dst, (h - 1 - y) * w * 4, w * 4);
			return dst;
		}

		public void Apply() { }
		public void Compress(bool highQuality) { }
		public void ReadPixels(Rect source, int destX, int destY) { }
	}

	public class RenderTexture : Texture
	{
		public static RenderTexture active;

		public RenderTexture(int width, int height, int depth)
		{
			w = width;
			h = height;
		}
	}

	public class Sprite : Object
	{
		public Texture2D texture { get; private set; }

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return Create(texture, rect, pivot, 100f); }
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
		{
			return new Sprite { texture = texture, name = texture.name };
		}
	}

	public class TextAsset : Object
	{
		readonly byte[] data;

		internal TextAsset(byte[] bytes) { data = bytes; }

		public string text { get { return WWW.DecodeText(data); } }
	}
}

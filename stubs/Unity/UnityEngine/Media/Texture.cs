// Stand-in for Unity: Texture, Texture2D and ImageConversion. Pixels live in memory (row 0 at the bottom, as Unity);
// PNG/JPG decoding through StbImageSharp and encoding through StbImageWriteSharp.
using System;
using System.IO;

namespace UnityEngine
{
	/// <summary>
	/// Texture2D keeps its pixels at 8 bits per channel in one array with row 0 at the bottom.
	/// Every mip level reads and writes that single level-0 array, and Apply uploads nothing.
	/// LoadImage goes through StbImageSharp and EncodeToPNG through StbImageWriteSharp, flipping
	/// rows each way. Sampling is bilinear unless filterMode is Point.
	/// </summary>
	public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, R16 = 9, DXT1 = 10, DXT5 = 12, RGBA4444 = 13, BGRA32 = 14, RHalf = 15, RGHalf = 16, RGBAHalf = 17, RFloat = 18, RGFloat = 19, RGBAFloat = 20, R8 = 63, RG16 = 62 }
	public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }
	public enum TextureWrapMode { Repeat = 0, Clamp = 1, Mirror = 2, MirrorOnce = 3 }

	public class Texture : Object
	{
		internal int widthValue;
		internal int heightValue;
		/// <summary>RGBA pixels, row by row from the bottom row up.</summary>
		internal Color32[] pixels = new Color32[0];

		public int width => widthValue;
		public int height => heightValue;
		public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
		public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;
		public virtual int mipmapCount => 1;

		internal void resize(int newWidth, int newHeight)
		{
			if (newWidth < 0 || newHeight < 0) throw new ArgumentException("Texture dimensions must not be negative");
			widthValue = newWidth;
			heightValue = newHeight;
			pixels = new Color32[newWidth * newHeight];
		}

		/// <summary>Sample with bilinear filtering at normalized coordinates (clamped at the edges).</summary>
		internal Color32 sample(float u, float v)
		{
			if (widthValue == 0 || heightValue == 0) return new Color32(0, 0, 0, 0);
			float x = u * widthValue - 0.5f, y = v * heightValue - 0.5f;
			if (filterMode == FilterMode.Point) return at((int)Math.Floor(x + 0.5f), (int)Math.Floor(y + 0.5f));
			int x0 = (int)Math.Floor(x), y0 = (int)Math.Floor(y);
			float fx = x - x0, fy = y - y0;
			Color c = Color.LerpUnclamped(Color.LerpUnclamped(at(x0, y0), at(x0 + 1, y0), fx), Color.LerpUnclamped(at(x0, y0 + 1), at(x0 + 1, y0 + 1), fx), fy);
			return c;
		}
		private Color32 at(int x, int y) => pixels[Math.Clamp(y, 0, heightValue - 1) * widthValue + Math.Clamp(x, 0, widthValue - 1)];
	}

	public class Texture2D : Texture
	{
		private int mipCount = 1;

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }
		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
		{
			format = textureFormat;
			resize(width, height);
			mipCount = mipChain ? mipLevels(width, height) : 1;
		}
		/// <summary>Blank texture (scene placeholder).</summary>
		private Texture2D() : this(0, 0) { }

		public TextureFormat format { get; private set; }
		public override int mipmapCount => mipCount;

		private static int mipLevels(int w, int h)
		{
			int levels = 1, size = Math.Max(w, h);
			while (size > 1) { size >>= 1; levels++; }
			return levels;
		}

		private int index(int x, int y)
		{
			if (wrapMode == TextureWrapMode.Repeat)
			{
				x = ((x % widthValue) + widthValue) % widthValue;
				y = ((y % heightValue) + heightValue) % heightValue;
			}
			else
			{
				x = Math.Clamp(x, 0, widthValue - 1);
				y = Math.Clamp(y, 0, heightValue - 1);
			}
			return y * widthValue + x;
		}

		/// <summary>Stores a colour as this texture's format keeps it (8 bits per channel; RGB formats keep alpha 1).</summary>
		private Color32 store(Color32 c)
		{
			// Alpha is forced to 255 here only for the two RGB formats; every other format keeps
			// all four 8-bit channels. In Unity, RGB565 keeps only 5, 6 and 5 bits and Alpha8
			// keeps only alpha, so values read back here can be more exact than Unity's.
			if (format == TextureFormat.RGB24 || format == TextureFormat.RGB565) c.a = 255;
			return c;
		}

		public Color GetPixel(int x, int y) => widthValue == 0 || heightValue == 0 ? Color.clear : (Color)pixels[index(x, y)];
		/// <summary>
		/// The mip level is ignored here and level 0 is read, unlike Unity, which reads the
		/// requested level. The same holds for the miplevel arguments of GetPixels, GetPixels32,
		/// SetPixels and SetPixels32.
		/// </summary>
		public Color GetPixel(int x, int y, int mipLevel) => GetPixel(x, y);
		/// <summary>
		/// Coordinates outside 0 to 1 are always clamped to the edge here, whatever wrapMode is.
		/// Unity's GetPixelBilinear repeats them when wrapMode is Repeat.
		/// </summary>
		public Color GetPixelBilinear(float u, float v) => sample(u, v);
		public Color[] GetPixels() => GetPixels(0);
		public Color[] GetPixels(int miplevel)
		{
			Color[] result = new Color[pixels.Length];
			for (int i = 0; i < pixels.Length; i++) result[i] = pixels[i];
			return result;
		}
		public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
		{
			checkBlock(x, y, blockWidth, blockHeight);
			Color[] result = new Color[blockWidth * blockHeight];
			for (int j = 0; j < blockHeight; j++)
				for (int i = 0; i < blockWidth; i++)
					result[j * blockWidth + i] = pixels[(y + j) * widthValue + x + i];
			return result;
		}
		public Color32[] GetPixels32() => GetPixels32(0);
		public Color32[] GetPixels32(int miplevel) => (Color32[])pixels.Clone();

		public void SetPixel(int x, int y, Color color)
		{
			if (widthValue == 0 || heightValue == 0) return;
			pixels[index(x, y)] = store(color);
		}
		public void SetPixels(Color[] colors) => SetPixels(colors, 0);
		public void SetPixels(Color[] colors, int miplevel)
		{
			if (colors == null || colors.Length < pixels.Length) throw new ArgumentException("Array size must be at least width*height");
			for (int i = 0; i < pixels.Length; i++) pixels[i] = store(colors[i]);
		}
		public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
		{
			checkBlock(x, y, blockWidth, blockHeight);
			if (colors == null || colors.Length < blockWidth * blockHeight) throw new ArgumentException("Array size must be at least blockWidth*blockHeight");
			for (int j = 0; j < blockHeight; j++)
				for (int i = 0; i < blockWidth; i++)
					pixels[(y + j) * widthValue + x + i] = store(colors[j * blockWidth + i]);
		}
		public void SetPixels32(Color32[] colors) => SetPixels32(colors, 0);
		public void SetPixels32(Color32[] colors, int miplevel)
		{
			if (colors == null || colors.Length < pixels.Length) throw new ArgumentException("Array size must be at least width*height");
			for (int i = 0; i < pixels.Length; i++) pixels[i] = store(colors[i]);
		}
		private void checkBlock(int x, int y, int w, int h)
		{
			if (x < 0 || y < 0 || w < 0 || h < 0 || x + w > widthValue || y + h > heightValue)
				throw new ArgumentException("Texture rectangle is out of bounds (" + x + " + " + w + " > " + widthValue + " or " + y + " + " + h + " > " + heightValue + ")");
		}

		/// <summary>Uploads to the GPU in Unity; the pixels here are already where readers find them.</summary>
		public void Apply() { }
		public void Apply(bool updateMipmaps) { }
		public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }

		/// <summary>Copies pixels from the active RenderTexture (or a blank screen when none is active) into this texture at destX/destY.</summary>
		public void ReadPixels(Rect source, int destX, int destY) => ReadPixels(source, destX, destY, true);
		public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
		{
			RenderTexture from = RenderTexture.active;
			int sx = (int)source.x, sy = (int)source.y, w = (int)source.width, h = (int)source.height;
			int srcWidth = from != null ? from.widthValue : Screen.width, srcHeight = from != null ? from.heightValue : Screen.height;
			for (int j = 0; j < h; j++)
			{
				int ty = destY + j, fy = sy + j;
				if (ty < 0 || ty >= heightValue || fy < 0 || fy >= srcHeight) continue;
				for (int i = 0; i < w; i++)
				{
					int tx = destX + i, fx = sx + i;
					if (tx < 0 || tx >= widthValue || fx < 0 || fx >= srcWidth) continue;
					pixels[ty * widthValue + tx] = store(from != null ? from.pixels[fy * from.widthValue + fx] : new Color32(0, 0, 0, 255));
				}
			}
		}

		/// <summary>Replaces size and pixels with a decoded PNG or JPG; false when the bytes are no image.</summary>
		public bool LoadImage(byte[] data) => LoadImage(data, false);
		/// <summary>
		/// markNonReadable is ignored here, so the pixels stay readable. In Unity, passing true
		/// makes later pixel reads from the CPU fail.
		/// </summary>
		public bool LoadImage(byte[] data, bool markNonReadable)
		{
			if (data == null || data.Length == 0) return false;
			StbImageSharp.ImageResult image;
			try { image = StbImageSharp.ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha); }
			catch (Exception) { return false; }
			if (image == null || image.Data == null) return false;
			bool alpha = image.SourceComp == StbImageSharp.ColorComponents.RedGreenBlueAlpha || image.SourceComp == StbImageSharp.ColorComponents.GreyAlpha;
			format = alpha ? TextureFormat.RGBA32 : TextureFormat.RGB24;
			resize(image.Width, image.Height);
			if (mipCount > 1) mipCount = mipLevels(image.Width, image.Height);
			for (int y = 0; y < heightValue; y++)
			{
				int row = (heightValue - 1 - y) * widthValue * 4;
				for (int x = 0; x < widthValue; x++)
				{
					int s = row + x * 4;
					pixels[y * widthValue + x] = new Color32(image.Data[s], image.Data[s + 1], image.Data[s + 2], image.Data[s + 3]);
				}
			}
			return true;
		}

		private byte[] topDownRgba()
		{
			byte[] data = new byte[widthValue * heightValue * 4];
			for (int y = 0; y < heightValue; y++)
			{
				int row = (heightValue - 1 - y) * widthValue * 4;
				for (int x = 0; x < widthValue; x++)
				{
					Color32 c = pixels[y * widthValue + x];
					int d = row + x * 4;
					data[d] = c.r; data[d + 1] = c.g; data[d + 2] = c.b; data[d + 3] = c.a;
				}
			}
			return data;
		}

		public byte[] EncodeToPNG()
		{
			using MemoryStream stream = new MemoryStream();
			new StbImageWriteSharp.ImageWriter().WritePng(topDownRgba(), widthValue, heightValue, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream);
			return stream.ToArray();
		}
	}

	public static class ImageConversion
	{
		public static bool LoadImage(this Texture2D tex, byte[] data) => tex.LoadImage(data);
		public static bool LoadImage(this Texture2D tex, byte[] data, bool markNonReadable) => tex.LoadImage(data, markNonReadable);
	}
}

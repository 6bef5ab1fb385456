// Stand-in for Unity: RenderTexture and Graphics. A render texture is a CPU pixel buffer; Blit scales pixels
// into it and CopyTexture copies pixels, so ReadPixels gets what was put there. Cameras draw nothing into it.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Shadowmap = 3, RGB565 = 4, ARGB4444 = 5, ARGB1555 = 6, Default = 7, ARGB2101010 = 8, DefaultHDR = 9, ARGB64 = 10, ARGBFloat = 11, RGFloat = 12, RGHalf = 13, RFloat = 14, RHalf = 15, R8 = 16, BGRA32 = 20 }

	public class RenderTexture : Texture
	{
		private static readonly List<RenderTexture> temporaryPool = new List<RenderTexture>();
		private bool created;

		public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }
		/// <summary>Blank render texture (scene placeholder).</summary>
		private RenderTexture() : this(0, 0, 0) { }
		public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
		{
			this.depth = depth;
			this.format = format;
			resize(width, height);
		}

		/// <summary>The render target that ReadPixels reads from; null is the screen.</summary>
		public static RenderTexture active { get; set; }

		public new int width { get => widthValue; set => resize(value, heightValue); }
		public new int height { get => heightValue; set => resize(widthValue, value); }
		public int depth { get; set; }
		public RenderTextureFormat format { get; set; }

		public bool Create() { created = true; return true; }

		public static RenderTexture GetTemporary(int width, int height) => GetTemporary(width, height, 0, RenderTextureFormat.Default);
		public static RenderTexture GetTemporary(int width, int height, int depthBuffer) => GetTemporary(width, height, depthBuffer, RenderTextureFormat.Default);
		public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format)
		{
			temporaryPool.RemoveAll(r => r == null);
			for (int i = 0; i < temporaryPool.Count; i++)
			{
				RenderTexture rt = temporaryPool[i];
				if (rt != null && rt.widthValue == width && rt.heightValue == height && rt.depth == depthBuffer && rt.format == format)
				{
					temporaryPool.RemoveAt(i);
					Array.Clear(rt.pixels, 0, rt.pixels.Length);
					return rt;
				}
			}
			return new RenderTexture(width, height, depthBuffer, format);
		}
		public static void ReleaseTemporary(RenderTexture temp)
		{
			if (temp == null || temporaryPool.Contains(temp)) return;
			if (active == temp) active = null;
			temporaryPool.Add(temp);
		}
	}

	public static class Graphics
	{
		/// <summary>Draws source into dest, scaled to dest's size with source's filtering.</summary>
		public static void Blit(Texture source, RenderTexture dest)
		{
			RenderTexture target = dest ?? RenderTexture.active;
			if (target == null || source == null) return;
			int w = target.widthValue, h = target.heightValue;
			Color32[] result = new Color32[w * h];
			for (int y = 0; y < h; y++)
				for (int x = 0; x < w; x++)
					result[y * w + x] = source.sample((x + 0.5f) / w, (y + 0.5f) / h);
			target.pixels = result;
		}

		/// <summary>Copies all pixels of src into dst; both must have the same size.</summary>
		public static void CopyTexture(Texture src, Texture dst)
		{
			if (src.widthValue != dst.widthValue || src.heightValue != dst.heightValue)
			{
				Debug.LogError("Graphics.CopyTexture called with mismatching texture sizes (src " + src.widthValue + "x" + src.heightValue + " dst " + dst.widthValue + "x" + dst.heightValue + ")");
				return;
			}
			Array.Copy(src.pixels, dst.pixels, src.pixels.Length);
		}
	}
}

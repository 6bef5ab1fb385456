// Stand-in for Unity: reads an MP4/MOV (ISO base media) header for the video player: the video track's size, duration,
// frame count and frame rate, and the number of audio tracks.
using System;
using System.Text;

namespace UnityEngine.Video
{
	internal sealed class MovieInfo
	{
		public uint width;
		public uint height;
		public double length;
		public ulong frameCount;
		public float frameRate;

		/// <summary>The movie's facts, or null when the bytes are no playable MP4/MOV with a video track.</summary>
		public static MovieInfo Read(byte[] data)
		{
			if (data == null || data.Length < 16) return null;
			try
			{
				MovieInfo info = new MovieInfo();
				bool found = false;
				foreach (var (type, start, end) in boxes(data, 0, data.Length))
				{
					if (type != "moov") continue;
					foreach (var (t, s, e) in boxes(data, start, end))
						if (t == "trak" && readTrack(data, s, e, info)) found = true;
				}
				if (!found || info.frameCount == 0 || info.length <= 0) return null;
				info.frameRate = (float)(info.frameCount / info.length);
				return info;
			}
			catch (IndexOutOfRangeException) { return null; }
			catch (ArgumentException) { return null; }
		}

		/// <summary>Reads a track; true when it is the (first) video track.</summary>
		private static bool readTrack(byte[] d, int start, int end, MovieInfo info)
		{
			uint w = 0, h = 0;
			string handler = null;
			double duration = 0;
			ulong samples = 0;
			foreach (var (t, s, e) in boxes(d, start, end))
			{
				if (t == "tkhd")
				{
					int v = d[s];
					int p = s + 4 + (v == 1 ? 8 + 8 + 4 + 4 + 8 : 4 + 4 + 4 + 4 + 4) + 8 + 2 + 2 + 2 + 2 + 36;
					w = u32(d, p) >> 16;
					h = u32(d, p + 4) >> 16;
				}
				else if (t == "mdia")
				{
					foreach (var (mt, ms, me) in boxes(d, s, e))
					{
						if (mt == "mdhd")
						{
							int v = d[ms];
							uint scale = v == 1 ? u32(d, ms + 4 + 16) : u32(d, ms + 4 + 8);
							ulong dur = v == 1 ? ((ulong)u32(d, ms + 4 + 20) << 32) | u32(d, ms + 4 + 24) : u32(d, ms + 4 + 12);
							duration = scale > 0 ? (double)dur / scale : 0;
						}
						else if (mt == "hdlr") handler = Encoding.ASCII.GetString(d, ms + 8, 4);
						else if (mt == "minf")
							foreach (var (it, iS, iE) in boxes(d, ms, me))
								if (it == "stbl")
									foreach (var (st, ss, se) in boxes(d, iS, iE))
										if (st == "stsz") samples = u32(d, ss + 8);
					}
				}
			}
			if (handler == "soun") return false;
			if (handler != "vide" || info.frameCount > 0) return false;
			info.width = w;
			info.height = h;
			info.length = duration;
			info.frameCount = samples;
			return true;
		}

		private static uint u32(byte[] d, int p) => (uint)(d[p] << 24 | d[p + 1] << 16 | d[p + 2] << 8 | d[p + 3]);

		private static System.Collections.Generic.IEnumerable<(string type, int start, int end)> boxes(byte[] d, int from, int to)
		{
			int p = from;
			while (p + 8 <= to)
			{
				long size = u32(d, p);
				string type = Encoding.ASCII.GetString(d, p + 4, 4);
				int header = 8;
				if (size == 1) { size = (long)((ulong)u32(d, p + 8) << 32 | u32(d, p + 12)); header = 16; }
				else if (size == 0) size = to - p;
				if (size < header || p + size > to) yield break;
				yield return (type, p + header, (int)(p + size));
				p += (int)size;
			}
		}
	}
}

/*
 * Static in-memory map from string keys to textures. Get_CachedImage takes an image out and
 * removes its entry, while Peek_CachedImage leaves it in place. Caching under an existing key
 * replaces the old texture, and null images are refused. Removing entries does not destroy their
 * textures.
 */
using UnityEngine;
using System.Collections.Generic;

namespace SELTAVEL
{
	public static class ImageCache
	{
		private static readonly Dictionary<string, Texture2D> images = new();

		public static bool Get_HasCachedImage(string key) => images.ContainsKey(key);

		public static bool Get_CachedImage(string key, out Texture2D image)
		{
			if (!images.TryGetValue(key, out image))
				return false;
			
			images.Remove(key);
			return true;
		}

		public static bool Peek_CachedImage(string key, out Texture2D image)
		{
			return images.TryGetValue(key, out image);
		}

		public static bool Do_CacheImage(string key, Texture2D image)
		{
			if (image == null)
				return false;
			images[key] = image;
			return true;
		}

		public static bool Do_RemoveCachedImage(string key)
		{
			return images.Remove(key);
		}

		public static void Do_ClearCache()
		{
			images.Clear();
		}
	}
}

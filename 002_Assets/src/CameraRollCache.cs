/*
 * Stores textures as PNG files on disk, one file per key under a directory fixed at construction,
 * and reads them back as textures. GetOrDownloadAsync ties the parts together: it tries the disk
 * copy first and only on a miss calls the supplied download function, writing any non-null result
 * to disk. Save creates the directory on demand, and both Save and Delete log any exception and
 * return false instead of throwing.
 */
using System;
using System.IO;
using UnityEngine;

namespace SELTAVEL
{
    public class CameraRollCache
    {
        private const string Extension = ".png";
        private readonly string cacheDirectory;

        public CameraRollCache(string cacheDirectory)
        {
            this.cacheDirectory = cacheDirectory;
        }

        public bool Has(string key) => File.Exists(GetFilePath(key));

        public async Awaitable<Texture2D> TryLoadAsync(string key)
        {
            string path = GetFilePath(key);
            if (!File.Exists(path)) return null;

            byte[] bytes = await File.ReadAllBytesAsync(path);
            // The 2x2 size is only a placeholder; LoadImage resizes the texture to the decoded
            // image.
            var texture = new Texture2D(2, 2);
            if (!texture.LoadImage(bytes))
            {
                // Destroying the texture after a failed decode keeps an unused engine object from
                // lingering, and the caller gets null just as for a missing file.
                UnityEngine.Object.Destroy(texture);
                return null;
            }
            return texture;
        }
        public bool Save(string key, Texture2D texture)
        {
            if (texture == null) return false;
            try
            {
                EnsureDirectoryExists();
                File.WriteAllBytes(GetFilePath(key), texture.EncodeToPNG());
                return true;
            }
            catch (Exception ex)
            {
                Debug.LogError($"[ScreenshotDiskCache] Failed to save '{key}': {ex.Message}");
                return false;
            }
        }

        public bool Delete(string key)
        {
            try
            {
                string path = GetFilePath(key);
                if (!File.Exists(path)) return false;
                File.Delete(path);
                return true;
            }
            catch (Exception ex)
            {
                Debug.LogError($"[ScreenshotDiskCache] Failed to delete '{key}': {ex.Message}");
                return false;
            }
        }

        public async Awaitable<Texture2D> GetOrDownloadAsync(string key, Func<Awaitable<Texture2D>> downloadFunc)
        {
            Texture2D cached = await TryLoadAsync(key);
            if (cached != null) return cached;

            Texture2D downloaded = await downloadFunc();
            // Save's result is ignored, so a failed write still returns the downloaded texture and
            // the next call downloads again.
            if (downloaded != null) Save(key, downloaded);
            return downloaded;
        }
        /// <summary>
        /// The key is used as given, so key "abc" in directory "cache" maps to "cache/abc.png".
        /// </summary>
        private string GetFilePath(string key) => Path.Combine(cacheDirectory, key + Extension);

        private void EnsureDirectoryExists()
        {
            if (!Directory.Exists(cacheDirectory))
                Directory.CreateDirectory(cacheDirectory);
        }
    }
}

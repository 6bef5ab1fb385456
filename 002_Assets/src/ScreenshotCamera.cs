/*
 * Renders a dedicated camera into a temporary render texture and reads it into a Texture2D. The
 * result is then shrunk so neither side exceeds a maximum resolution. The portfolio and
 * social-media requests only pick a size and limit and hand off to the screenshot UI. The
 * renderTexture field is shared by rendering and resizing, and the one left at the end is
 * destroyed.
 */
using Telrevia.DataCraft.NodeModels;
using MiriNor;
using System;
using UnityEngine;

namespace SELTAVEL
{
	public class ScreenshotCamera : Singleton<ScreenshotCamera>
	{
		[SerializeField] private Camera camera;

		protected RenderTexture renderTexture;
		protected const TextureFormat textureFormat = TextureFormat.ARGB32;
		protected const bool mipChain = false;

		public void Do_TakePortfolioScreenshot(Action<Texture2D> onScreenshotted)
		{
			int maxResolution = 1024;
			Vector2Int size = new Vector2Int(Screen.width, Screen.height);
			Singleton<ScreenshotCamera_UI>.Instance.Do_ShowScreenshotCamera(onScreenshotted, size, maxResolution, true);
		}

		public void Do_TakeSocialMediaScreenshot(Action<Texture2D> onScreenshotted)
		{
			// Square capture with sides half the screen height: a 1080-high screen gives 540 by
			// 540, then limited to 512.
			int length = Mathf.RoundToInt(Screen.height * 0.5f);
			int maxResolution = 512;
			Vector2Int size = new Vector2Int(length, length);
			Singleton<ScreenshotCamera_UI>.Instance.Do_ShowScreenshotCamera(onScreenshotted, size, maxResolution, false);
		}

		/// <summary>
		/// Takes a screenshot.
		/// </summary>
		public Texture2D Do_TakeScreenshot(Vector2Int screenshotSize, int maxResolution, bool includeUI)
		{
			do_CreateRenderTexture(screenshotSize.x, screenshotSize.y);

			var texture = do_RenderToTexture(includeUI);
			texture = do_ResizeTexture(texture, maxResolution);
			
			if (renderTexture != null) Destroy(renderTexture);
			return texture;
		}

		protected void do_CreateRenderTexture(int width, int height) => renderTexture = new RenderTexture(width, height, 24, RenderTextureFormat.ARGB32);

		protected Texture2D do_RenderToTexture(bool includeUI)
		{
			// includeUI passes this camera to the canvas and otherwise null; a call with no
			// argument follows once the pixels are read.
			CanvasObject.Do_SetCamera(includeUI ? camera : null);
			camera.targetTexture = renderTexture;

			camera.enabled = true;
			camera.Render();
			camera.enabled = false;

			// ReadPixels reads from the active render texture, so the previous one is saved and
			// restored afterwards.
			var lastActiveRenderTexture = RenderTexture.active;
			RenderTexture.active = renderTexture;

			var renderTexture2D = new Texture2D(renderTexture.width, renderTexture.height, textureFormat, mipChain);
			renderTexture2D.ReadPixels(new Rect(0, 0, renderTexture.width, renderTexture.height), 0, 0);
			renderTexture2D.Apply();
			renderTexture2D.name = System.DateTime.UtcNow.ToString();

			RenderTexture.active = lastActiveRenderTexture;
			CanvasObject.Do_SetCamera();

			return renderTexture2D;
		}

		private Texture2D do_ResizeTexture(Texture2D texture, int maxResolution)
		{
			int width = texture.width;
			int height = texture.height;

			// Scale factor that fits both sides within the limit: 2048x1024 with a limit of 1024
			// gives min(0.5, 1) = 0.5, so 1024x512.
			var minResolution = Mathf.Min((float)maxResolution/width, (float)maxResolution/height );
			
			// Textures already within the limit come back unchanged, so nothing is ever scaled up.
			if (minResolution >= 1f) return texture;
			Debug.Log(minResolution);
			
			// The full-size render texture is released before a smaller one takes over the shared
			// field.
			if (renderTexture != null) Destroy(renderTexture);
			do_CreateRenderTexture(Mathf.RoundToInt(width * minResolution), Mathf.RoundToInt(height * minResolution));
			
			var lastActiveRenderTexture = RenderTexture.active;
			RenderTexture.active = renderTexture;

			Graphics.Blit(texture, renderTexture);
			Debug.Log(renderTexture.width);
			Debug.Log(renderTexture.height);

			var resizedTexture = new Texture2D(renderTexture.width, renderTexture.height, textureFormat, mipChain);
			resizedTexture.ReadPixels(new Rect(0, 0, renderTexture.width, renderTexture.height), 0, 0);
			resizedTexture.Apply();
			resizedTexture.name = DateTime.UtcNow.ToString();
			
			RenderTexture.active = lastActiveRenderTexture;
			// The full-size texture is destroyed, so callers receive only the resized copy.
			Destroy(texture);
			
			return resizedTexture;
		}
	}
}

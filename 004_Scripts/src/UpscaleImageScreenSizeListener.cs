using UnityEngine;

namespace MiriNor
{
	// When the resolution is changed upscale can be re evaluated if needed
	public class UpscaleImageScreenSizeListener : UpscaleImage
	{
		private float screenWidth;
		private float screenHeight;

		protected override void Awake()
		{
			base.Awake();
			screenWidth = Screen.width;
			screenHeight = Screen.height;
		}

		// Checks for changes it no listener is available in a device
		// resolution does not trigger in if no action is taken (the case of ios and android)
		private void Update()
		{
			// Polls every frame and upscales only when the screen size differs, using upscaleTo's
			// current rect.
			if (screenWidth != Screen.width || screenHeight != Screen.height)
			{
				screenWidth = Screen.width;
				screenHeight = Screen.height;
				Upscale();
			}
		}
	}
}

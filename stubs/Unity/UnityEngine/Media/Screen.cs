// Stand-in for Unity: Screen, Resolution, DisplayInfo. The host sets the window with Screen.SetResolution and may set
// Screen.safeArea and Screen.currentResolution (settable here, read-only in Unity); default 1920x1080.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum FullScreenMode { ExclusiveFullScreen = 0, FullScreenWindow = 1, MaximizedWindow = 2, Windowed = 3 }
	public enum ScreenOrientation { Unknown = 0, Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, AutoRotation = 5, Landscape = 3 }

	public struct Resolution
	{
		public int width;
		public int height;
		public RefreshRate refreshRateRatio;
		public override string ToString() => width + " x " + height + " @ " + refreshRateRatio.value + "Hz";
	}

	public struct RefreshRate
	{
		public uint numerator;
		public uint denominator;
		public double value => denominator == 0 ? 0 : (double)numerator / denominator;
	}

	public struct DisplayInfo
	{
		public string name;
		public int width;
		public int height;
		public RefreshRate refreshRate;
	}

	public static class Screen
	{
		private static int screenWidth = 1920;
		private static int screenHeight = 1080;
		private static FullScreenMode mode = FullScreenMode.FullScreenWindow;
		private static Rect? safeAreaOverride;
		private static Resolution? displayResolution;

		public static int width => screenWidth;
		public static int height => screenHeight;
		public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;

		/// <summary>The area not covered by notches; the whole screen unless the host sets one.</summary>
		public static Rect safeArea
		{
			get => safeAreaOverride ?? new Rect(0f, 0f, screenWidth, screenHeight);
			set => safeAreaOverride = value;
		}

		/// <summary>The display's own resolution (the monitor), not the window's.</summary>
		public static Resolution currentResolution
		{
			get => displayResolution ?? new Resolution { width = 1920, height = 1080, refreshRateRatio = new RefreshRate { numerator = 60, denominator = 1 } };
			set => displayResolution = value;
		}

		public static bool fullScreen
		{
			get => mode != FullScreenMode.Windowed;
			set
			{
				if (value == fullScreen) return;
				mode = value ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed;
			}
		}
		public static FullScreenMode fullScreenMode { get => mode; set => mode = value; }

		public static void SetResolution(int width, int height, bool fullscreen) => SetResolution(width, height, fullscreen ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed);
		public static void SetResolution(int width, int height, FullScreenMode fullscreenMode)
		{
			if (width <= 0 || height <= 0) return;
			screenWidth = width;
			screenHeight = height;
			mode = fullscreenMode;
		}

		public static DisplayInfo mainWindowDisplayInfo
		{
			get
			{
				Resolution r = currentResolution;
				return new DisplayInfo { name = "Display 1", width = r.width, height = r.height, refreshRate = r.refreshRateRatio };
			}
		}
		public static Vector2Int mainWindowPosition { get; private set; }

		/// <summary>Moves the window onto the display at position; done in the next frame.</summary>
		public static AsyncOperation MoveMainWindowTo(ref DisplayInfo display, Vector2Int position)
		{
			AsyncOperation operation = new AsyncOperation();
			mainWindowPosition = position;
			operation.CompleteOnMainThread();
			return operation;
		}

		/// <summary>Back to the defaults (a fresh world for the host).</summary>
		internal static void Reset()
		{
			screenWidth = 1920; screenHeight = 1080; mode = FullScreenMode.FullScreenWindow;
			safeAreaOverride = null; displayResolution = null; orientation = ScreenOrientation.LandscapeLeft;
		}
	}
}

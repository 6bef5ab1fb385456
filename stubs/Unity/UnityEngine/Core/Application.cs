// Stand-in for Unity: Application (paths, platform, version, OpenURL, Quit, deep links), values set by the host (UnityHost).
using System;
using System.IO;

namespace UnityEngine
{
	public enum RuntimePlatform
	{
		OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11,
		LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17, WSAPlayerX86 = 18, WSAPlayerX64 = 19, WSAPlayerARM = 20,
		PS4 = 25, XboxOne = 27, tvOS = 31, Switch = 32, Stadia = 34, PS5 = 44, VisionOS = 47
	}

	public static class Application
	{
		internal static string persistentPath = "", streamingPath = "";
		internal static string versionValue = "1.0";
		internal static string absoluteUrlValue = "";
		internal static RuntimePlatform platformValue = defaultPlatform();
		internal static bool quitRequested;

		static RuntimePlatform defaultPlatform() =>
			OperatingSystem.IsWindows() ? RuntimePlatform.WindowsPlayer : OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;

		public static string persistentDataPath => persistentPath;
		public static string streamingAssetsPath => streamingPath;
		public static string version => versionValue;
		public static string absoluteURL => absoluteUrlValue;
		public static RuntimePlatform platform => platformValue;
		public static int targetFrameRate { get; set; } = -1;
		public static bool runInBackground { get; set; }

		public static event Action<string> deepLinkActivated;

		public delegate void LogCallback(string condition, string stackTrace, LogType type);
		public static event LogCallback logMessageReceived;

		internal static void RaiseLog(string condition, string stackTrace, LogType type)
		{
			if (MainThreadContext.OnMainThread) logMessageReceived?.Invoke(condition, stackTrace, type);
		}

		/// <summary>
		/// Only records the URL in UnityHost.openedUrls and opens nothing, whereas Unity hands the
		/// URL to the system to open.
		/// </summary>
		public static void OpenURL(string url)
		{
			UnityHost.openedUrls.Add(url);
		}

		public static void Quit() => Quit(0);
		/// <summary>
		/// Only sets quitRequested and ignores exitCode, whereas a Unity player shuts down and
		/// reports that code.
		/// </summary>
		public static void Quit(int exitCode)
		{
			quitRequested = true;
		}

		internal static void RaiseDeepLink(string url)
		{
			absoluteUrlValue = url;
			deepLinkActivated?.Invoke(url);
		}


		internal static void ResetAll()
		{
			deepLinkActivated = null;
			logMessageReceived = null;
			quitRequested = false;
			absoluteUrlValue = "";
			versionValue = "1.0";
			platformValue = defaultPlatform();
			targetFrameRate = -1;
			runInBackground = false;
		}
	}
}

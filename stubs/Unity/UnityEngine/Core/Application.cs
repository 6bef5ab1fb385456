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

	public enum NetworkReachability { NotReachable = 0, ReachableViaCarrierDataNetwork = 1, ReachableViaLocalAreaNetwork = 2 }

	public enum SystemLanguage
	{
		Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese, Finnish,
		French, German, Greek, Hebrew, Hugarian, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian, Norwegian,
		Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish, Ukrainian,
		Vietnamese, ChineseSimplified, ChineseTraditional, Hindi, Unknown, Hungarian = 18
	}

	public static class Application
	{
		internal static string persistentPath = "", streamingPath = "", dataPathValue = "", cachePath = "";
		internal static string versionValue = "1.0", productNameValue = "StableSuccess", companyNameValue = "SELTAVEL", identifierValue = "com.seltavel.stablesuccess";
		internal static string absoluteUrlValue = "";
		internal static RuntimePlatform platformValue = defaultPlatform();
		internal static bool isEditorValue;
		internal static NetworkReachability reachability = NetworkReachability.ReachableViaLocalAreaNetwork;
		internal static SystemLanguage language = SystemLanguage.English;
		internal static bool quitRequested;

		static RuntimePlatform defaultPlatform() =>
			OperatingSystem.IsWindows() ? RuntimePlatform.WindowsPlayer : OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;

		public static string persistentDataPath => persistentPath;
		public static string streamingAssetsPath => streamingPath;
		public static string dataPath => dataPathValue;
		public static string temporaryCachePath => cachePath;
		public static string version => versionValue;
		public static string productName => productNameValue;
		public static string companyName => companyNameValue;
		public static string identifier => identifierValue;
		public static string absoluteURL => absoluteUrlValue;
		public static RuntimePlatform platform => platformValue;
		public static bool isEditor => isEditorValue;
		public static bool isMobilePlatform => platformValue == RuntimePlatform.Android || platformValue == RuntimePlatform.IPhonePlayer;
		public static NetworkReachability internetReachability => reachability;
		public static SystemLanguage systemLanguage => language;
		public static int targetFrameRate { get; set; } = -1;
		public static bool runInBackground { get; set; }

		public static event Action<string> deepLinkActivated;

		public delegate void LogCallback(string condition, string stackTrace, LogType type);
		public static event LogCallback logMessageReceived;

		internal static void RaiseLog(string condition, string stackTrace, LogType type)
		{
			if (MainThreadContext.OnMainThread) logMessageReceived?.Invoke(condition, stackTrace, type);
		}

		public static void OpenURL(string url)
		{
			UnityHost.openedUrls.Add(url);
			UnityHost.RaiseUrlOpened(url);
		}

		public static void Quit() => Quit(0);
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
			versionValue = "1.0"; productNameValue = "StableSuccess"; companyNameValue = "SELTAVEL"; identifierValue = "com.seltavel.stablesuccess";
			platformValue = defaultPlatform();
			isEditorValue = false;
			reachability = NetworkReachability.ReachableViaLocalAreaNetwork;
			language = SystemLanguage.English;
			targetFrameRate = -1;
			runInBackground = false;
		}
	}
}

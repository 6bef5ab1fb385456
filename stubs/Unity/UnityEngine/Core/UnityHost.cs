// Stand-in for Unity: the host side of the stand-in. The start and the tests drive the engine through it:
// a fresh world, scene builders, the player loop with its simulated clock, and the values Unity's player would give.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public static class UnityHost
	{
		internal static readonly List<string> openedUrls = new List<string>();
		internal static readonly List<(LogType type, string message)> logged = new List<(LogType, string)>();
		static bool running;

		/// <summary>Simulated seconds per frame (unscaled), 1/60 by default.</summary>
		public static float FrameDeltaTime { get; set; } = 1f / 60f;

		/// <summary>Real milliseconds slept after each frame so that real I/O (sockets, timers) can complete.</summary>
		public static int FrameSleepMilliseconds { get; set; } = 1;

		#region World

		/// <summary>A fresh world: destroys every object, clears scenes, time, registered scenes, logs, the Application values and the PlayerPrefs cache;
		/// a new temporary data folder when none is given; installs the main-thread SynchronizationContext on the calling thread.</summary>
		public static void Reset(string persistentDataPath = null, string streamingAssetsPath = null)
		{
			MainThreadContext.Install();
			destroyAll();
			foreach (Object o in World.LiveObjects()) o.destroyed = true;
			World.Clear();
			Lifecycle.Clear();
			Loop.Clear();
			Time.Reset();
			SceneManager.ResetAll();
			Application.ResetAll();
			Screen.Reset(); RenderTexture.active = null;
			UnityEngine.EventSystems.UiInputWorld.Reset();
			openedUrls.Clear();
			lock (logged) logged.Clear();
			HasQuit = false;
			FrameDeltaTime = 1f / 60f;
			string root = Path.Combine(Path.GetTempPath(), "unityhost-" + Guid.NewGuid().ToString("N"));
			Application.persistentPath = persistentDataPath ?? Path.Combine(root, "persistent");
			Application.streamingPath = streamingAssetsPath ?? Path.Combine(root, "StreamingAssets");
			Directory.CreateDirectory(Application.persistentPath);
			PlayerPrefs.ClearCache();
		}

		/// <summary>Runs build as a scene's content: what it creates gets its blank wiring, then Awake/OnEnable
		/// (in execution order) only after build returns, as when a scene loads.</summary>
		public static void BuildScene(Action build)
		{
			int start = Lifecycle.built.Count;
			Lifecycle.buildDepth++;
			try { build(); }
			finally { Lifecycle.buildDepth--; }
			List<Component> made = Lifecycle.built.Skip(start).ToList();
			Lifecycle.built.RemoveRange(start, Lifecycle.built.Count - start);
			if (Lifecycle.buildDepth > 0) { Lifecycle.built.AddRange(made); return; }
			Lifecycle.FinishBuild(made);
		}

		/// <summary>Registers the builder that SceneManager.LoadScene runs for a scene index and name.</summary>
		public static void RegisterScene(int buildIndex, string name, Action build) => SceneManager.Register(buildIndex, name, build);

		/// <summary>A prefab-like GameObject that takes no part in the scene (no Awake, not updated, not found); Instantiate copies it into the scene.
		/// Components added to it, or to GameObjects parented under it, stay inert.</summary>
		public static GameObject CreatePrefab(string name, params Type[] components)
		{
			var go = new GameObject(name);
			go.assetRoot = true;
			if (Lifecycle.buildDepth == 0) go.sceneHandle = 0;
			foreach (Type t in components) go.AddComponent(t);
			return go;
		}

		/// <summary>Fields a scene or prefab left None where its code allows it: the scene build gives them no placeholder.</summary>
		public static void LeaveEmpty(Object target, params string[] fields) => Wiring.LeftEmpty.GetOrCreateValue(target).UnionWith(fields);

		#endregion

		#region Player loop

		/// <summary>True once Application.Quit ended the player loop.</summary>
		public static bool HasQuit { get; private set; }

		/// <summary>Runs count frames.</summary>
		public static void RunFrames(int count = 1)
		{
			for (int i = 0; i < count && !HasQuit; i++) runFrame();
		}

		/// <summary>Runs frames until condition holds (checked before each frame); false if it still did not after maxFrames.</summary>
		public static bool RunUntil(Func<bool> condition, int maxFrames = 3000)
		{
			for (int i = 0; ; i++)
			{
				if (condition()) return true;
				if (i >= maxFrames || HasQuit) return false;
				runFrame();
			}
		}

		/// <summary>Runs frames until Application.Quit; returns whether it quit within maxFrames.</summary>
		public static bool RunUntilQuit(int maxFrames = int.MaxValue)
		{
			for (int i = 0; i < maxFrames && !HasQuit; i++) runFrame();
			return HasQuit;
		}

		static void runFrame()
		{
			if (running) throw new InvalidOperationException("RunFrames called from inside a frame");
			MainThreadContext.Install();
			running = true;
			Loop.inFrame = true;
			try
			{
				float dt = FrameDeltaTime;
				Time.frames++;
				Time.unscaledDeltaValue = dt;
				Time.unscaledTimeValue += dt;
				Time.deltaValue = dt * Time.timeScale;
				Time.timeValue += Time.deltaValue;

				SceneManager.ProcessPending();
				World.ProcessDestroys();
				Lifecycle.RunStarts();

				while (Time.timeScale > 0f && Time.fixedDeltaTime > 0f && Time.fixedTimeValue + Time.fixedDeltaTime <= Time.timeValue + 1e-5f)
				{
					Time.fixedTimeValue += Time.fixedDeltaTime;
					Time.inFixedStep = true;
					try
					{
						callAll("FixedUpdate");
						Loop.RunCoroutines(Loop.Phase.Fixed);
						Loop.RunWaiters(Loop.Phase.Fixed);
					}
					finally { Time.inFixedStep = false; }
				}
				World.ProcessDestroys();

				callAll("Update");
				MainThreadContext.Drain();
				Loop.RunInvokes();
				Loop.RunCoroutines(Loop.Phase.Update);
				Loop.RunWaiters(Loop.Phase.Update);
				SceneManager.ProcessAsync();
				World.ProcessDestroys();

				callAll("LateUpdate");
				World.ProcessDestroys();

				Loop.RunCoroutines(Loop.Phase.EndOfFrame);
				Loop.RunWaiters(Loop.Phase.EndOfFrame);
				World.ProcessDestroys();

				if (Application.quitRequested) quit();
			}
			finally
			{
				Loop.inFrame = false;
				running = false;
			}
			if (FrameSleepMilliseconds > 0) Thread.Sleep(FrameSleepMilliseconds);
		}

		static void callAll(string message)
		{
			foreach (MonoBehaviour mb in Lifecycle.behaviours.ToArray())
				if (mb.started && !mb.destroyed && mb.enabledState && mb.enabledFlag && Lifecycle.Has(mb, message))
					Lifecycle.Call(mb, message);
		}

		static void quit()
		{
			HasQuit = true;
			foreach (MonoBehaviour mb in Lifecycle.behaviours.ToArray())
				if (!mb.destroyed) Lifecycle.Call(mb, "OnApplicationQuit");
			destroyAll();
		}

		/// <summary>The world ends: every GameObject and ScriptableObject is destroyed (OnDisable, OnDestroy), as when the player closes.</summary>
		static void destroyAll()
		{
			foreach (GameObject g in World.LiveObjects().OfType<GameObject>().Where(g => g.transformRef.parentRef is null).ToArray())
				World.DestroyNow(g);
			foreach (ScriptableObject so in World.LiveObjects().OfType<ScriptableObject>().ToArray())
				World.DestroyNow(so);
			World.pendingDestroys.Clear();
		}

		/// <summary>Sends OnApplicationPause(paused) to the behaviours, as when the player goes to or comes back from the background.</summary>
		public static void SetApplicationPause(bool paused)
		{
			foreach (MonoBehaviour mb in Lifecycle.behaviours.ToArray())
				if (!mb.destroyed) Lifecycle.CallWithArg(mb, "OnApplicationPause", paused);
		}

		#endregion

		#region Application values

		public static string Version { get => Application.versionValue; set => Application.versionValue = value; }
		public static RuntimePlatform Platform { get => Application.platformValue; set => Application.platformValue = value; }

		/// <summary>Named hosts that stand on this machine (host name -> loopback base address), as a hosts file does; others stay offline.</summary>
		public static readonly Dictionary<string, string> Hosts = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

		public static string LastOpenedUrl => openedUrls.Count == 0 ? null : openedUrls[openedUrls.Count - 1];

		/// <summary>Sets Application.absoluteURL and raises Application.deepLinkActivated, as when the OS opens the app with a link.</summary>
		public static void RaiseDeepLink(string url) => Application.RaiseDeepLink(url);

		/// <summary>Everything Debug wrote since Reset (type and message).</summary>
		public static IReadOnlyList<(LogType type, string message)> Log { get { lock (logged) return logged.ToArray(); } }

		#endregion
	}
}

// Stand-in for Unity: SceneManager and Scene. A scene is what the builder the host registered for it makes (UnityHost.RegisterScene).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single = 0, Additive = 1 }

	public struct Scene : IEquatable<Scene>
	{
		readonly int sceneHandle;
		internal Scene(int handle) { sceneHandle = handle; }

		public int handle => sceneHandle;
		SceneManager.Entry entry => SceneManager.Get(sceneHandle);
		public string name => entry?.name;
		public int buildIndex => entry?.buildIndex ?? -1;

		public bool Equals(Scene other) => sceneHandle == other.sceneHandle;
		public override bool Equals(object obj) => obj is Scene s && Equals(s);
		public override int GetHashCode() => sceneHandle;
		public static bool operator ==(Scene a, Scene b) => a.sceneHandle == b.sceneHandle;
		public static bool operator !=(Scene a, Scene b) => a.sceneHandle != b.sceneHandle;
	}

	public static class SceneManager
	{
		internal sealed class Entry { public int handle; public string name; public int buildIndex; public bool loaded; }
		sealed class Registered { public int buildIndex; public string name; public Action build; }
		sealed class Pending { public Registered scene; public LoadSceneMode mode; public AsyncOperation op; public int frame; }

		internal const int DontDestroyOnLoadHandle = -1;
		static readonly List<Registered> registered = new List<Registered>();
		static readonly Dictionary<int, Entry> scenes = new Dictionary<int, Entry>();
		static readonly List<Pending> pending = new List<Pending>();
		static int nextHandle;
		internal static int activeHandle;

		public static event Action<Scene, LoadSceneMode> sceneLoaded;
		public static event Action<Scene, Scene> activeSceneChanged;

		internal static Entry Get(int handle) => scenes.TryGetValue(handle, out Entry e) ? e : null;

		internal static void ResetAll()
		{
			registered.Clear();
			scenes.Clear();
			pending.Clear();
			sceneLoaded = keepStatic(sceneLoaded); activeSceneChanged = keepStatic(activeSceneChanged);
			nextHandle = 0;
			scenes[DontDestroyOnLoadHandle] = new Entry { handle = DontDestroyOnLoadHandle, name = "DontDestroyOnLoad", buildIndex = -1, loaded = true };
			activeHandle = newEntry("", -1).handle;
		}

		/// <summary>The listeners a static class hooked up once (in its static constructor) stay, as they do for the life of a player's process.</summary>
		static T keepStatic<T>(T listeners) where T : Delegate
			=> (T)Delegate.Combine(listeners?.GetInvocationList().Where(d => d.Target == null).ToArray() ?? Array.Empty<Delegate>());

		static Entry newEntry(string name, int buildIndex)
		{
			var e = new Entry { handle = ++nextHandle, name = name, buildIndex = buildIndex, loaded = true };
			scenes[e.handle] = e;
			return e;
		}

		internal static void Register(int buildIndex, string name, Action build)
		{
			registered.RemoveAll(r => r.buildIndex == buildIndex);
			registered.Add(new Registered { buildIndex = buildIndex, name = name, build = build });
		}

		public static Scene GetActiveScene() => new Scene(activeHandle);

		/// <summary>
		/// An unknown scene throws ArgumentException in this stub, whereas Unity logs an error and
		/// loads nothing, and its LoadSceneAsync then returns null.
		/// </summary>
		static Registered find(int buildIndex) => registered.FirstOrDefault(r => r.buildIndex == buildIndex)
			?? throw new ArgumentException("Scene with build index " + buildIndex + " is not in the build (no builder registered)");
		static Registered find(string name) => registered.FirstOrDefault(r => r.name == name || name.EndsWith("/" + r.name) || name == r.name + ".unity" || name.EndsWith("/" + r.name + ".unity"))
			?? throw new ArgumentException("Scene '" + name + "' is not in the build (no builder registered)");

		public static void LoadScene(int sceneBuildIndex) => LoadScene(sceneBuildIndex, LoadSceneMode.Single);
		public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
		public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) => queue(find(sceneBuildIndex), mode, null);
		public static void LoadScene(string sceneName, LoadSceneMode mode) => queue(find(sceneName), mode, null);

		public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) => LoadSceneAsync(sceneBuildIndex, LoadSceneMode.Single);
		public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
		public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode) { var op = new AsyncOperation(); queue(find(sceneBuildIndex), mode, op); return op; }
		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) { var op = new AsyncOperation(); queue(find(sceneName), mode, op); return op; }

		static void queue(Registered scene, LoadSceneMode mode, AsyncOperation op)
		{
			pending.Add(new Pending { scene = scene, mode = mode, op = op, frame = Time.frameCount });
		}

		/// <summary>Start of a frame: LoadScene calls made before it load now.</summary>
		internal static void ProcessPending()
		{
			foreach (Pending p in pending.Where(p => p.op == null).ToArray())
			{
				pending.Remove(p);
				load(p.scene, p.mode);
			}
		}

		/// <summary>Update phase: an async load reaches 0.9 in the frame after its call and activates once allowSceneActivation holds.</summary>
		internal static void ProcessAsync()
		{
			foreach (Pending p in pending.Where(p => p.op != null).ToArray())
			{
				if (Time.frameCount <= p.frame) continue;
				p.op.progressValue = 0.9f;
				if (!p.op.allowSceneActivation) continue;
				if (pending.Any(o => o.op != null && o != p && pending.IndexOf(o) < pending.IndexOf(p))) continue;
				pending.Remove(p);
				load(p.scene, p.mode);
				p.op.Complete();
			}
		}

		static void unload(int handle)
		{
			Entry e = Get(handle);
			if (e == null || !e.loaded) return;
			foreach (GameObject g in World.LiveObjects().OfType<GameObject>().Where(g => g.transformRef.parentRef is null && g.sceneHandle == handle).ToArray())
				World.DestroyNow(g);
			e.loaded = false;
		}

		static void load(Registered scene, LoadSceneMode mode)
		{
			Scene old = GetActiveScene();
			if (mode == LoadSceneMode.Single)
				foreach (Entry e in scenes.Values.Where(e => e.loaded && e.handle != DontDestroyOnLoadHandle).ToArray())
					unload(e.handle);
			Entry entry = newEntry(scene.name, scene.buildIndex);
			if (mode == LoadSceneMode.Single) activeHandle = entry.handle;
			int saved = activeHandle;
			activeHandle = entry.handle;
			try { UnityHost.BuildScene(scene.build); }
			finally { activeHandle = mode == LoadSceneMode.Single ? entry.handle : saved; }
			Time.levelLoadTime = Time.timeValue;
			if (mode == LoadSceneMode.Single && old.handle != entry.handle) activeSceneChanged?.Invoke(old, new Scene(entry.handle));
			sceneLoaded?.Invoke(new Scene(entry.handle), mode);
		}
	}
}

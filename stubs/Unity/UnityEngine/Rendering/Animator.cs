// Stand-in for Unity's Animator: keeps its parameters, triggers, speed and the state last played; no clips are evaluated,
// so a played state stays current and its normalized time advances with the game clock (1 second per loop).
using System.Collections.Generic;

namespace UnityEngine
{
	public class RuntimeAnimatorController : Object { }

	public struct AnimatorStateInfo
	{
		internal int layer;
		internal string stateName;
		internal float time;

		public int fullPathHash => Animator.StringToHash("Base Layer." + stateName);
		public int shortNameHash => Animator.StringToHash(stateName);
		public float normalizedTime => time;
		public float length => 1f;
		public float speed => 1f;
		public bool loop => true;
		public bool IsName(string name) => name == stateName || name == "Base Layer." + stateName;
	}

	public class Animator : Behaviour
	{
		private readonly Dictionary<int, float> floats = new Dictionary<int, float>();
		private readonly Dictionary<int, int> ints = new Dictionary<int, int>();
		private readonly Dictionary<int, bool> bools = new Dictionary<int, bool>();
		private readonly HashSet<int> triggers = new HashSet<int>();
		private readonly Dictionary<int, (string state, float startTime)> layers = new Dictionary<int, (string, float)>();

		public float speed { get; set; } = 1f;
		public RuntimeAnimatorController runtimeAnimatorController { get; set; }
		public bool applyRootMotion { get; set; }
		public bool isInitialized => gameObject != null && gameObject.activeInHierarchy;

		public static int StringToHash(string name)
		{
			unchecked
			{
				int hash = (int)2166136261;
				foreach (char c in name ?? "")
					hash = (hash ^ c) * 16777619;
				return hash;
			}
		}

		public void SetFloat(string name, float value) => floats[StringToHash(name)] = value;
		public void SetFloat(int id, float value) => floats[id] = value;
		public float GetFloat(string name) => GetFloat(StringToHash(name));
		public float GetFloat(int id) => floats.TryGetValue(id, out float v) ? v : 0f;

		public void SetInteger(string name, int value) => ints[StringToHash(name)] = value;
		public void SetInteger(int id, int value) => ints[id] = value;
		public int GetInteger(string name) => GetInteger(StringToHash(name));
		public int GetInteger(int id) => ints.TryGetValue(id, out int v) ? v : 0;

		public void SetBool(string name, bool value) => bools[StringToHash(name)] = value;
		public void SetBool(int id, bool value) => bools[id] = value;
		public bool GetBool(string name) => GetBool(StringToHash(name));
		public bool GetBool(int id) => bools.TryGetValue(id, out bool v) && v;

		public void SetTrigger(string name) => triggers.Add(StringToHash(name));
		public void SetTrigger(int id) => triggers.Add(id);
		public void ResetTrigger(string name) => triggers.Remove(StringToHash(name));
		public void ResetTrigger(int id) => triggers.Remove(id);
		/// <summary> Whether a trigger was set and not yet reset. </summary>
		public bool Get_IsTriggerSet(string name) => triggers.Contains(StringToHash(name));

		public void Play(string stateName, int layer = -1, float normalizedTime = 0f)
		{
			int index = layer < 0 ? 0 : layer;
			layers[index] = (stateName, Time.time - (float.IsInfinity(normalizedTime) ? 0f : normalizedTime));
		}

		public void CrossFade(string stateName, float normalizedTransitionDuration, int layer = -1, float normalizedTimeOffset = 0f) => Play(stateName, layer, normalizedTimeOffset);
		public void CrossFadeInFixedTime(string stateName, float fixedTransitionDuration, int layer = -1, float fixedTimeOffset = 0f) => Play(stateName, layer, fixedTimeOffset);

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			if (!layers.TryGetValue(layerIndex, out var entry))
				return new AnimatorStateInfo { layer = layerIndex, stateName = "", time = 0f };
			return new AnimatorStateInfo { layer = layerIndex, stateName = entry.state, time = (Time.time - entry.startTime) * speed };
		}

		public void Rebind()
		{
			floats.Clear();
			ints.Clear();
			bools.Clear();
			triggers.Clear();
			layers.Clear();
		}
	}
}

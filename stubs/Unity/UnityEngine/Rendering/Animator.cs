// Stand-in for Unity's Animator: keeps its parameters, speed and the state last played; no clips are evaluated.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Animator : Behaviour
	{
		private readonly Dictionary<int, float> floats = new Dictionary<int, float>();
		private readonly Dictionary<int, int> ints = new Dictionary<int, int>();
		private readonly Dictionary<int, bool> bools = new Dictionary<int, bool>();
		private readonly Dictionary<int, (string state, float startTime)> layers = new Dictionary<int, (string, float)>();

		public float speed { get; set; } = 1f;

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

		public void SetBool(string name, bool value) => bools[StringToHash(name)] = value;
		public void SetBool(int id, bool value) => bools[id] = value;

		public void Play(string stateName, int layer = -1, float normalizedTime = 0f)
		{
			// A layer of -1 always records into layer 0, whereas Unity plays the first state with
			// that name in any layer.
			int index = layer < 0 ? 0 : layer;
			layers[index] = (stateName, Time.time - (float.IsInfinity(normalizedTime) ? 0f : normalizedTime));
		}
	}
}

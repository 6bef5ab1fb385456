// Stand-in for Unity: UnityEngine.Events (UnityEvent with listeners added in code and the calls a scene or prefab held, UnityAction delegates).
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);
	public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
	public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);
	public delegate void UnityAction<T0, T1, T2, T3>(T0 arg0, T1 arg1, T2 arg2, T3 arg3);

	[Serializable]
	public abstract class UnityEventBase
	{
		[NonSerialized] internal readonly List<Delegate> listeners = new List<Delegate>();
		/// <summary> The calls a scene or prefab held (set in the editor, copied by Instantiate with the target remapped): a method without arguments on an object. </summary>
		[SerializeField] internal List<PersistentCall> persistentCalls = new List<PersistentCall>();

		[Serializable]
		internal class PersistentCall
		{
			public Object target;
			public string methodName;
		}

		public void RemoveAllListeners() => listeners.Clear();
		protected void add(Delegate d) { if (d != null) listeners.Add(d); }
		/// <summary>
		/// Only the last matching listener is removed. Unity's RemoveListener removes every
		/// registration of that delegate.
		/// </summary>
		protected void remove(Delegate d) { int i = listeners.LastIndexOf(d); if (i >= 0) listeners.RemoveAt(i); }
		protected void each<T>(Action<T> call) where T : Delegate
		{
			foreach (PersistentCall persistent in persistentCalls.ToArray())
			{
				if (persistent.target == null) continue;
				try { persistent.target.GetType().GetMethod(persistent.methodName, Type.EmptyTypes).Invoke(persistent.target, null); }
				catch (System.Reflection.TargetInvocationException e) { Debug.LogException(e.InnerException); }
			}
			foreach (Delegate d in listeners.ToArray())
			{
				// A throwing listener is logged and the rest still run. In Unity the exception
				// propagates out of Invoke.
				try { call((T)d); }
				catch (Exception e) { Debug.LogException(e); }
			}
		}
	}

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call) => add(call);
		public void RemoveListener(UnityAction call) => remove(call);
		public void Invoke() => each<UnityAction>(a => a());
	}

	[Serializable]
	public class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call) => add(call);
		public void RemoveListener(UnityAction<T0> call) => remove(call);
		public void Invoke(T0 arg0) => each<UnityAction<T0>>(a => a(arg0));
	}

	[Serializable]
	public class UnityEvent<T0, T1> : UnityEventBase
	{
		public void AddListener(UnityAction<T0, T1> call) => add(call);
		public void RemoveListener(UnityAction<T0, T1> call) => remove(call);
		public void Invoke(T0 arg0, T1 arg1) => each<UnityAction<T0, T1>>(a => a(arg0, arg1));
	}

	[Serializable]
	public class UnityEvent<T0, T1, T2> : UnityEventBase
	{
		public void AddListener(UnityAction<T0, T1, T2> call) => add(call);
		public void RemoveListener(UnityAction<T0, T1, T2> call) => remove(call);
		public void Invoke(T0 arg0, T1 arg1, T2 arg2) => each<UnityAction<T0, T1, T2>>(a => a(arg0, arg1, arg2));
	}

	[Serializable]
	public class UnityEvent<T0, T1, T2, T3> : UnityEventBase
	{
		public void AddListener(UnityAction<T0, T1, T2, T3> call) => add(call);
		public void RemoveListener(UnityAction<T0, T1, T2, T3> call) => remove(call);
		public void Invoke(T0 arg0, T1 arg1, T2 arg2, T3 arg3) => each<UnityAction<T0, T1, T2, T3>>(a => a(arg0, arg1, arg2, arg3));
	}
}

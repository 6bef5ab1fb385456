// Stand-in for Unity: the player loop's scheduling of coroutines, Invoke and frame-bound waits.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	internal static class Loop
	{
		internal enum Phase { Update, Fixed, EndOfFrame }

		sealed class Waiter { public Phase phase; public int resumeFrame; public Func<bool> ready; public Action resume; }
		sealed class InvokeEntry { public MonoBehaviour owner; public string method; public float time; public float repeat; }

		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<Waiter> waiters = new List<Waiter>();
		static readonly List<InvokeEntry> invokes = new List<InvokeEntry>();
		internal static bool inFrame;

		internal static void Clear()
		{
			coroutines.Clear();
			lock (waiters) waiters.Clear();
			invokes.Clear();
			inFrame = false;
		}

		static int nextFrame => Time.frameCount + 1;

		#region Waits

		/// <summary>Calls resume on the main thread in the given phase of a later frame once ready() holds.</summary>
		internal static void Wait(Phase phase, Func<bool> ready, Action resume)
		{
			int frame = phase == Phase.EndOfFrame && inFrame ? Time.frameCount : nextFrame;
			lock (waiters) waiters.Add(new Waiter { phase = phase, resumeFrame = frame, ready = ready, resume = resume });
		}

		internal static void RunWaiters(Phase phase)
		{
			Waiter[] due;
			lock (waiters) due = waiters.Where(w => w.phase == phase && w.resumeFrame <= Time.frameCount).ToArray();
			foreach (Waiter w in due)
			{
				bool ok;
				try { ok = w.ready == null || w.ready(); }
				catch (Exception e) { Debug.LogException(e); ok = true; }
				if (!ok) continue;
				lock (waiters) waiters.Remove(w);
				try { w.resume(); }
				catch (Exception e) { Debug.LogException(e); }
			}
		}

		#endregion

		#region Coroutines

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			var c = new Coroutine { owner = owner, root = routine };
			c.stack.Push(routine);
			coroutines.Add(c);
			Step(c);
			return c;
		}

		internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> match)
		{
			foreach (Coroutine c in coroutines.ToArray())
				if (c.owner == (object)owner && !c.done && match(c)) { c.Stop(); coroutines.Remove(c); }
		}

		static void Step(Coroutine c)
		{
			while (!c.done)
			{
				if (c.stack.Count == 0) { c.done = true; break; }
				IEnumerator top = c.stack.Peek();
				bool moved;
				try { moved = top.MoveNext(); }
				catch (Exception e)
				{
					Debug.LogException(e, c.owner);
					c.Stop();
					break;
				}
				if (c.done) break;
				if (!moved) { c.stack.Pop(); continue; }
				object y = top.Current;
				c.until = null;
				c.phase = Phase.Update;
				c.resumeFrame = nextFrame;
				switch (y)
				{
					case null:
						return;
					case WaitForSeconds ws:
						float at = Time.time + ws.seconds;
						c.until = () => Time.time >= at;
						return;
					case WaitForEndOfFrame _:
						c.phase = Phase.EndOfFrame;
						c.resumeFrame = inFrame ? Time.frameCount : nextFrame;
						return;
					case Coroutine other:
						if (other.done) continue;
						c.until = () => other.done;
						return;
					case AsyncOperation op:
						if (op.isDone) continue;
						c.until = () => op.isDone;
						return;
					case IEnumerator nested:
						c.stack.Push(nested);
						continue;
					default:
						return;
				}
			}
			coroutines.Remove(c);
		}

		internal static void RunCoroutines(Phase phase)
		{
			foreach (Coroutine c in coroutines.ToArray())
			{
				if (c.done || c.phase != phase || c.resumeFrame > Time.frameCount) continue;
				if (c.owner.destroyed) { c.Stop(); coroutines.Remove(c); continue; }
				bool ready;
				try { ready = c.until == null || c.until(); }
				catch (Exception e) { Debug.LogException(e, c.owner); c.Stop(); coroutines.Remove(c); continue; }
				if (ready) Step(c);
			}
		}

		#endregion

		#region Invoke

		internal static void AddInvoke(MonoBehaviour owner, string method, float time, float repeat)
		{
			if (Lifecycle.FindMethod(owner.GetType(), method, 0) == null)
			{
				Debug.LogError("Trying to Invoke method: " + owner.GetType().Name + "." + method + " couldn't be called.");
				return;
			}
			invokes.Add(new InvokeEntry { owner = owner, method = method, time = Time.time + Math.Max(0f, time), repeat = repeat });
		}

		internal static void CancelInvokes(MonoBehaviour owner, string method) =>
			invokes.RemoveAll(i => i.owner == (object)owner && (method == null || i.method == method));

		internal static bool IsInvoking(MonoBehaviour owner, string method) =>
			invokes.Any(i => i.owner == (object)owner && (method == null || i.method == method));

		internal static void RunInvokes()
		{
			foreach (InvokeEntry i in invokes.Where(i => i.time <= Time.time).ToArray())
			{
				if (!invokes.Contains(i)) continue;
				if (i.owner.destroyed) { invokes.Remove(i); continue; }
				if (i.repeat > 0f) i.time += i.repeat;
				else invokes.Remove(i);
				Lifecycle.Call(i.owner, i.method);
			}
		}

		#endregion
	}
}

// Stand-in for Unity: the main thread's SynchronizationContext (Unity's UnitySynchronizationContext), drained once per frame.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace UnityEngine
{
	internal sealed class MainThreadContext : SynchronizationContext
	{
		static readonly ConcurrentQueue<(SendOrPostCallback cb, object state)> queue = new ConcurrentQueue<(SendOrPostCallback, object)>();
		internal static readonly MainThreadContext Instance = new MainThreadContext();
		internal static int mainThreadId = -1;

		internal static bool OnMainThread => Environment.CurrentManagedThreadId == mainThreadId;

		/// <summary>The calling thread is the main thread and runs on this context. Work posted before stays queued:
		/// what a last world still had running (a held lock, a pending request) may end in the next frames.</summary>
		internal static void Install()
		{
			mainThreadId = Environment.CurrentManagedThreadId;
			if (Current != Instance) SetSynchronizationContext(Instance);
		}

		internal static void Post(Action action) => queue.Enqueue((s => ((Action)s)(), action));

		public override void Post(SendOrPostCallback d, object state) => queue.Enqueue((d, state));

		public override void Send(SendOrPostCallback d, object state)
		{
			if (OnMainThread) { d(state); return; }
			using var done = new ManualResetEventSlim();
			Exception error = null;
			queue.Enqueue((s => { try { d(s); } catch (Exception e) { error = e; } finally { done.Set(); } }, state));
			done.Wait();
			if (error != null) throw error;
		}

		public override SynchronizationContext CreateCopy() => this;

		/// <summary>Runs what was posted before this call; an exception is logged as Unity logs it.</summary>
		internal static void Drain()
		{
			int count = queue.Count;
			for (int i = 0; i < count && queue.TryDequeue(out var item); i++)
			{
				try { item.cb(item.state); }
				catch (Exception e) { Debug.LogException(e); }
			}
		}
	}
}

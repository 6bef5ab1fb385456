// Stand-in for Unity: Awaitable and Awaitable<T> (async return types whose continuations run on the main thread inside the frame).
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace UnityEngine
{
	/// <summary>Completion state shared by Awaitable and Awaitable&lt;T&gt;.</summary>
	public abstract class AwaitableBase
	{
		readonly object gate = new object();
		bool done;
		internal Exception error;
		List<Action> continuations;
		internal enum Resume { Caller, MainThread, ThreadPool }
		internal Resume resume;
		internal bool forceSuspend;

		public bool IsCompleted { get { lock (gate) return done; } }

		internal bool HasContinuation { get { lock (gate) return continuations != null && continuations.Count > 0; } }

		internal bool Finish(Exception e)
		{
			List<Action> run;
			lock (gate)
			{
				if (done) return false;
				done = true;
				error = e;
				run = continuations;
				continuations = null;
			}
			if (run != null) foreach (Action k in run) schedule(k);
			return true;
		}

		internal void OnCompleted(Action k)
		{
			lock (gate)
			{
				if (!done) { (continuations ??= new List<Action>()).Add(k); return; }
			}
			schedule(k);
		}

		void schedule(Action k)
		{
			if (resume == Resume.ThreadPool) { ThreadPool.QueueUserWorkItem(_ => k()); return; }
			if (resume == Resume.MainThread || !MainThreadContext.OnMainThread) { MainThreadContext.Post(k); return; }
			try { k(); }
			catch (Exception e) { Debug.LogException(e); }
		}

		internal void ThrowIfFailed()
		{
			if (!IsCompleted) throw new InvalidOperationException("Awaitable is not completed");
			if (error != null) ExceptionDispatchInfo.Capture(error).Throw();
		}

		internal void Watch(CancellationToken token)
		{
			if (!token.CanBeCanceled) return;
			if (token.IsCancellationRequested) { Finish(new OperationCanceledException(token)); return; }
			CancellationTokenRegistration reg = token.Register(() => Finish(new OperationCanceledException(token)));
			OnCompleted(() => reg.Dispose());
		}

		public void Cancel() => Finish(new OperationCanceledException());
	}

	[AsyncMethodBuilder(typeof(AwaitableAsyncMethodBuilder))]
	public class Awaitable : AwaitableBase
	{
		/// <summary>
		/// Each call makes a fresh awaiter on a fresh, unpooled instance, so awaiting one Awaitable
		/// more than once works here; Unity pools Awaitable instances and does not support awaiting
		/// one twice.
		/// </summary>
		public Awaiter GetAwaiter() => new Awaiter(this);

		public readonly struct Awaiter : ICriticalNotifyCompletion
		{
			readonly Awaitable owner;
			internal Awaiter(Awaitable owner) { this.owner = owner; }
			public bool IsCompleted => owner.IsCompleted && !owner.forceSuspend;
			public void GetResult() => owner.ThrowIfFailed();
			public void OnCompleted(Action continuation) => owner.OnCompleted(continuation);
			public void UnsafeOnCompleted(Action continuation) => owner.OnCompleted(continuation);
		}

		internal static Awaitable Completed() { var a = new Awaitable(); a.Finish(null); return a; }

		static Awaitable waitFor(Loop.Phase phase, Func<bool> ready, CancellationToken token)
		{
			var a = new Awaitable();
			a.Watch(token);
			if (!a.IsCompleted) Loop.Wait(phase, () => a.IsCompleted || ready == null || ready(), () => a.Finish(null));
			return a;
		}

		public static Awaitable NextFrameAsync(CancellationToken cancellationToken = default) => waitFor(Loop.Phase.Update, null, cancellationToken);

		public static Awaitable WaitForSecondsAsync(float seconds, CancellationToken cancellationToken = default)
		{
			float at = Time.time + seconds;
			return waitFor(Loop.Phase.Update, () => Time.time >= at, cancellationToken);
		}

		public static Awaitable MainThreadAsync()
		{
			if (MainThreadContext.OnMainThread) return Completed();
			var a = new Awaitable { resume = Resume.MainThread };
			a.Finish(null);
			a.forceSuspend = true;
			return a;
		}

		public static Awaitable BackgroundThreadAsync()
		{
			if (!MainThreadContext.OnMainThread) return Completed();
			var a = new Awaitable { resume = Resume.ThreadPool };
			a.Finish(null);
			a.forceSuspend = true;
			return a;
		}

		public static Awaitable FromAsyncOperation(AsyncOperation op, CancellationToken cancellationToken = default)
		{
			var a = new Awaitable();
			a.Watch(cancellationToken);
			if (op.isDone) a.Finish(null);
			else op.completed += _ => a.Finish(null);
			return a;
		}
	}

	[AsyncMethodBuilder(typeof(AwaitableAsyncMethodBuilder<>))]
	public class Awaitable<T> : AwaitableBase
	{
		internal T result;

		internal bool Finish(T value)
		{
			result = value;
			return Finish((Exception)null);
		}

		public Awaiter GetAwaiter() => new Awaiter(this);

		public readonly struct Awaiter : ICriticalNotifyCompletion
		{
			readonly Awaitable<T> owner;
			internal Awaiter(Awaitable<T> owner) { this.owner = owner; }
			public bool IsCompleted => owner.IsCompleted && !owner.forceSuspend;
			public T GetResult() { owner.ThrowIfFailed(); return owner.result; }
			public void OnCompleted(Action continuation) => owner.OnCompleted(continuation);
			public void UnsafeOnCompleted(Action continuation) => owner.OnCompleted(continuation);
		}
	}

	public class AwaitableCompletionSource
	{
		Awaitable current = new Awaitable();
		public Awaitable Awaitable => current;
		public void SetResult() { if (!TrySetResult()) throw new InvalidOperationException("Result already set"); }
		public void SetException(Exception exception) { if (!TrySetException(exception)) throw new InvalidOperationException("Result already set"); }
		public bool TrySetResult() => current.Finish(null);
		public bool TrySetException(Exception exception) => current.Finish(exception);
		public void Reset() { current = new Awaitable(); }
	}

	public class AwaitableCompletionSource<T>
	{
		Awaitable<T> current = new Awaitable<T>();
		public Awaitable<T> Awaitable => current;
		public void SetResult(in T value) { if (!TrySetResult(value)) throw new InvalidOperationException("Result already set"); }
		public void SetException(Exception exception) { if (!TrySetException(exception)) throw new InvalidOperationException("Result already set"); }
		public bool TrySetResult(in T value) => current.Finish(value);
		public bool TrySetException(Exception exception) => current.Finish(exception);
		public void Reset() { current = new Awaitable<T>(); }
	}

	/// <summary>Lets `async Awaitable` methods be written; their exceptions go to whoever awaits, else to the log.</summary>
	public struct AwaitableAsyncMethodBuilder
	{
		Awaitable task;
		public static AwaitableAsyncMethodBuilder Create() => new AwaitableAsyncMethodBuilder { task = new Awaitable() };
		public Awaitable Task => task;
		public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine => stateMachine.MoveNext();
		public void SetStateMachine(IAsyncStateMachine stateMachine) { }
		public void SetResult() => task.Finish(null);
		public void SetException(Exception exception)
		{
			if (!task.HasContinuation && !(exception is OperationCanceledException)) Debug.LogException(exception);
			task.Finish(exception);
		}
		public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
			where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine
		{
			IAsyncStateMachine box = stateMachine;
			awaiter.OnCompleted(box.MoveNext);
		}
		public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
			where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine
		{
			IAsyncStateMachine box = stateMachine;
			awaiter.UnsafeOnCompleted(box.MoveNext);
		}
	}

	public struct AwaitableAsyncMethodBuilder<T>
	{
		Awaitable<T> task;
		public static AwaitableAsyncMethodBuilder<T> Create() => new AwaitableAsyncMethodBuilder<T> { task = new Awaitable<T>() };
		public Awaitable<T> Task => task;
		public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine => stateMachine.MoveNext();
		public void SetStateMachine(IAsyncStateMachine stateMachine) { }
		public void SetResult(T result) => task.Finish(result);
		public void SetException(Exception exception)
		{
			if (!task.HasContinuation && !(exception is OperationCanceledException)) Debug.LogException(exception);
			task.Finish(exception);
		}
		public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
			where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine
		{
			IAsyncStateMachine box = stateMachine;
			awaiter.OnCompleted(box.MoveNext);
		}
		public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
			where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine
		{
			IAsyncStateMachine box = stateMachine;
			awaiter.UnsafeOnCompleted(box.MoveNext);
		}
	}
}

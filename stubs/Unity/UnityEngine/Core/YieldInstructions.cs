// Stand-in for Unity: Coroutine and the yield instructions (WaitForSeconds, WaitUntil, AsyncOperation...).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal IEnumerator root;
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal bool done;
		internal Loop.Phase phase;
		internal int resumeFrame;
		internal Func<bool> until;

		internal void Stop() { done = true; stack.Clear(); }
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current => null;
		public bool MoveNext() => keepWaiting;
		public virtual void Reset() { }
	}

	public sealed class WaitUntil : CustomYieldInstruction
	{
		readonly Func<bool> predicate;
		public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
		public override bool keepWaiting => !predicate();
	}

	/// <summary>An operation that ends in a later frame. Stand-in subclasses finish it with Complete() on the main thread.</summary>
	public class AsyncOperation : YieldInstruction
	{
		bool isDoneFlag;
		Action<AsyncOperation> completedHandlers;
		internal float progressValue;
		internal Action onActivationAllowed;
		bool allowActivation = true;

		public bool isDone => isDoneFlag;
		public float progress => isDoneFlag ? 1f : progressValue;
		public bool allowSceneActivation
		{
			get => allowActivation;
			set { allowActivation = value; if (value) onActivationAllowed?.Invoke(); }
		}

		public event Action<AsyncOperation> completed
		{
			add { if (isDoneFlag) value?.Invoke(this); else completedHandlers += value; }
			remove { completedHandlers -= value; }
		}

		/// <summary>Ends the operation (main thread): isDone, progress 1, completed and awaiters.</summary>
		internal void Complete()
		{
			if (isDoneFlag) return;
			isDoneFlag = true;
			progressValue = 1f;
			Action<AsyncOperation> h = completedHandlers;
			completedHandlers = null;
			try { h?.Invoke(this); }
			catch (Exception e) { Debug.LogException(e); }
		}

		/// <summary>Ends the operation from any thread: done in the next frame on the main thread.</summary>
		internal void CompleteOnMainThread() => MainThreadContext.Post(Complete);

		public Awaitable.Awaiter GetAwaiter() => Awaitable.FromAsyncOperation(this).GetAwaiter();
	}
}

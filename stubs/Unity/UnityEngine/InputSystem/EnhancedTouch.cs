// Stand-in for Unity's Input System package: EnhancedTouch touches that the host begins, moves and ends.
// Host API: Touch.Do_Begin(touchId, screenPoint), Touch.Do_Move(touchId, screenPoint), Touch.Do_End(touchId).
// A touch is Began in the frame it arrives, Moved/Stationary after, Ended for one frame, then gone.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.InputSystem.LowLevel;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem.Utilities
{
	public readonly struct ReadOnlyArray<TValue> : IReadOnlyList<TValue>
	{
		private readonly TValue[] array;
		public ReadOnlyArray(TValue[] array) { this.array = array ?? Array.Empty<TValue>(); }
		public int Count => array?.Length ?? 0;
		public TValue this[int index] => array[index];
		public TValue[] ToArray() => (TValue[])(array ?? Array.Empty<TValue>()).Clone();
		public IEnumerator<TValue> GetEnumerator() => ((IEnumerable<TValue>)(array ?? Array.Empty<TValue>())).GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}
}

namespace UnityEngine.InputSystem.EnhancedTouch
{
	public static class EnhancedTouchSupport
	{
		public static bool enabled { get; private set; }
		public static void Enable() => enabled = true;
	}

	public readonly struct Touch
	{
		private class State
		{
			public int id;
			public Vector2 pending, position, lastPosition, start;
			public bool pendingEnded, ended, isNew;
			public TouchPhase phase;
		}

		private static readonly List<State> states = new List<State>();
		private static Touch[] active = Array.Empty<Touch>();

		private readonly State state;
		private Touch(State state) { this.state = state; }

		public static ReadOnlyArray<Touch> activeTouches
		{
			// The Input System package throws InvalidOperationException here until
			// EnhancedTouchSupport.Enable() is called; this stub never checks enabled.
			get { InputState.Do_Update(); return new ReadOnlyArray<Touch>(active); }
		}

		public int touchId => state.id;
		public TouchPhase phase => state.phase;
		public Vector2 screenPosition => state.position;
		public Vector2 delta => state.position - state.lastPosition;
		public bool ended => state.phase == TouchPhase.Ended || state.phase == TouchPhase.Canceled;
		public bool isInProgress => state.phase == TouchPhase.Began || state.phase == TouchPhase.Moved || state.phase == TouchPhase.Stationary;

		/// <summary> Host: a finger touches the screen. </summary>
		public static void Do_Begin(int touchId, Vector2 screenPoint)
		{
			lock (InputState.gate)
			{
				states.Add(new State { id = touchId, pending = screenPoint, position = screenPoint, lastPosition = screenPoint, start = screenPoint, isNew = true });
				Touchscreen.current.primaryTouch.press.Do_SetPressed(true);
			}
		}

		/// <summary> Host: a touching finger moves. </summary>
		public static void Do_Move(int touchId, Vector2 screenPoint)
		{
			lock (InputState.gate)
				find(touchId).pending = screenPoint;
		}

		/// <summary> Host: a finger leaves the screen. </summary>
		public static void Do_End(int touchId)
		{
			lock (InputState.gate)
			{
				find(touchId).pendingEnded = true;
				Touchscreen.current.primaryTouch.press.Do_SetPressed(states.Exists(s => !s.pendingEnded && !s.ended));
			}
		}

		private static State find(int touchId)
		{
			State found = states.Find(s => s.id == touchId && !s.pendingEnded && !s.ended);
			if (found == null)
				throw new InvalidOperationException($"No touch {touchId} is down.");
			return found;
		}

		internal static void Commit()
		{
			states.RemoveAll(s => s.ended);
			foreach (State s in states)
			{
				s.lastPosition = s.position;
				s.position = s.pending;
				if (s.isNew)
				{
					s.isNew = false;
					s.phase = TouchPhase.Began;
				}
				else if (s.pendingEnded)
				{
					s.ended = true;
					s.phase = TouchPhase.Ended;
				}
				else
					s.phase = s.position != s.lastPosition ? TouchPhase.Moved : TouchPhase.Stationary;
			}
			Touch[] list = new Touch[states.Count];
			for (int i = 0; i < list.Length; i++)
				list[i] = new Touch(states[i]);
			active = list;
		}

		internal static void Clear()
		{
			states.Clear();
			active = Array.Empty<Touch>();
		}
	}
}

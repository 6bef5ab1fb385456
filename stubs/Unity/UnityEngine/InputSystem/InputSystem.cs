// Stand-in for Unity's Input System package: mouse, keyboard and touches hold state that the host sets.
//
// Host API (state set between frames takes effect at the start of the next frame, as device events do in Unity):
//   Mouse.current.Do_SetPosition(Vector2 screenPoint)      pointer position in screen pixels (delta follows)
//   Mouse.current.leftButton.Do_SetPressed(bool)            also rightButton / middleButton
//   Mouse.current.Do_Scroll(Vector2 scroll)                 scroll for one frame (y > 0 = wheel up, one notch = 1)
//   Keyboard.current.wKey.Do_SetPressed(bool)               any key control; Keyboard.current[Key.W] gives the same control
//   Touch.Do_Begin(int touchId, Vector2 screenPoint), Touch.Do_Move(int touchId, Vector2 screenPoint), Touch.Do_End(int touchId)
//   InputState.Do_Reset()                                   releases everything (UnityHost.Reset does it)
// "this frame" flags (wasPressedThisFrame, TouchPhase.Began...) hold for the one frame in which the change arrived.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.LowLevel;

namespace UnityEngine.InputSystem.LowLevel
{
	/// <summary> The input update: commits host-set state once per frame. </summary>
	public static class InputState
	{
		internal static readonly object gate = new object();
		private static int committedFrame = int.MinValue;
		private static readonly List<InputControl> controls = new List<InputControl>();
		/// <summary> Raised after state was committed for a new frame (the UI input module listens). </summary>
		internal static event Action onCommitted;

		internal static void Register(InputControl control) { lock (gate) controls.Add(control); }

		/// <summary> Commits pending state when a new frame has started (at the first read inside the frame). Between frames the
		/// last frame's state stays readable. Safe to call many times a frame. </summary>
		public static void Do_Update()
		{
			if (!Loop.inFrame)
				return;
			int frame = Time.frameCount;
			lock (gate)
			{
				if (frame == committedFrame)
					return;
				committedFrame = frame;
				foreach (InputControl control in controls)
					control.Commit();
				EnhancedTouch.Touch.Commit();
			}
			onCommitted?.Invoke();
		}

		/// <summary> Host: releases every button and touch, zeroes positions and scroll. </summary>
		public static void Do_Reset()
		{
			lock (gate)
			{
				foreach (InputControl control in controls)
					control.Clear();
				EnhancedTouch.Touch.Clear();
				committedFrame = int.MinValue;
			}
		}
	}
}

namespace UnityEngine.InputSystem
{
	public enum TouchPhase
	{
		None,
		Began,
		Moved,
		Ended,
		Canceled,
		Stationary
	}

	public abstract class InputControl
	{
		public string name { get; }
		protected InputControl(string name)
		{
			this.name = name;
			InputState.Register(this);
		}
		internal abstract void Commit();
		internal abstract void Clear();
		public override string ToString() => name;
	}

	public abstract class InputControl<TValue> : InputControl where TValue : struct
	{
		protected InputControl(string name) : base(name) { }
		public abstract TValue ReadValue();
		public TValue value => ReadValue();
	}

	public abstract class InputDevice
	{
	}

	public class Pointer : InputDevice
	{
		public Vector2Control position { get; } = new Vector2Control("position");
		public Vector2Control delta { get; } = new Vector2Control("delta") { resetAfterFrame = true };
		public ButtonControl press { get; protected set; } = new ButtonControl("press");

		/// <summary>
		/// Always the mouse in this stub. In Unity it is the pointer device that was added or used
		/// last.
		/// </summary>
		public static Pointer current => Mouse.current;

		/// <summary> Host: moves the pointer; delta is the move since the last frame. </summary>
		public void Do_SetPosition(Vector2 screenPoint)
		{
			Vector2 from = position.pendingValue;
			position.Do_Set(screenPoint);
			delta.Do_Set(delta.pendingValue + (screenPoint - from));
		}
	}

	public class Mouse : Pointer
	{
		public ButtonControl leftButton { get; }
		public ButtonControl rightButton { get; } = new ButtonControl("rightButton");
		public ButtonControl middleButton { get; } = new ButtonControl("middleButton");
		public Vector2Control scroll { get; } = new Vector2Control("scroll") { resetAfterFrame = true };

		/// <summary>
		/// Never null in this stub, unlike Unity, where Mouse.current is null while no mouse is
		/// present.
		/// </summary>
		public static new Mouse current { get; private set; } = new Mouse();

		public Mouse()
		{
			leftButton = new ButtonControl("leftButton");
			press = leftButton;
		}

		/// <summary> Host: scrolls by this amount during the next frame. </summary>
		public void Do_Scroll(Vector2 amount) => scroll.Do_Set(scroll.pendingValue + amount);
	}

	/// <summary> The touch screen: its primary touch is pressed while a touch the host began is down. </summary>
	public class Touchscreen : Pointer
	{
		public TouchControl primaryTouch { get; } = new TouchControl();

		/// <summary>
		/// Never null in this stub, unlike Unity, where Touchscreen.current is null without a touch
		/// screen.
		/// </summary>
		public static new Touchscreen current { get; private set; } = new Touchscreen();
	}
}

namespace UnityEngine.InputSystem.Controls
{
	public class AxisControl : InputControl<float>
	{
		private readonly Func<float> read;
		internal AxisControl(string name, Func<float> read) : base(name) { this.read = read; }
		public override float ReadValue() => read();
		internal override void Commit() { }
		internal override void Clear() { }
	}

	public class ButtonControl : AxisControl
	{
		private bool pending;
		private bool pressed;
		private bool previous;

		internal ButtonControl(string name) : base(name, null) { }

		public override float ReadValue() { InputState.Do_Update(); return pressed ? 1f : 0f; }

		public bool isPressed { get { InputState.Do_Update(); return pressed; } }
		public bool wasPressedThisFrame { get { InputState.Do_Update(); return pressed && !previous; } }
		public bool wasReleasedThisFrame { get { InputState.Do_Update(); return !pressed && previous; } }

		/// <summary> Host: presses or releases the button from the next frame on. </summary>
		public void Do_SetPressed(bool isDown) { lock (InputState.gate) pending = isDown; }

		internal override void Commit() { previous = pressed; pressed = pending; }
		internal override void Clear() { pending = pressed = previous = false; }
	}

	public class Vector2Control : InputControl<Vector2>
	{
		private Vector2 current;
		internal Vector2 pendingValue;
		internal bool resetAfterFrame;

		public AxisControl x { get; }
		public AxisControl y { get; }

		internal Vector2Control(string name) : base(name)
		{
			x = new AxisControl(name + "/x", () => ReadValue().x);
			y = new AxisControl(name + "/y", () => ReadValue().y);
		}

		public override Vector2 ReadValue() { InputState.Do_Update(); return current; }

		/// <summary> Host: sets the value from the next frame on. </summary>
		public void Do_Set(Vector2 newValue) { lock (InputState.gate) pendingValue = newValue; }

		internal override void Commit()
		{
			current = pendingValue;
			if (resetAfterFrame)
				pendingValue = Vector2.zero;
		}
		internal override void Clear() { current = pendingValue = Vector2.zero; }
	}

	/// <summary>
	/// Holds only press. Unity's TouchControl also exposes position, delta, phase, touchId and
	/// more.
	/// </summary>
	public class TouchControl
	{
		public ButtonControl press { get; } = new ButtonControl("primaryTouch/press");
	}

	public class KeyControl : ButtonControl
	{
		public Key keyCode { get; }
		internal KeyControl(Key key) : base(key.ToString()) { keyCode = key; }
	}
}

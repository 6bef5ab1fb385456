// Stand-in for Unity's legacy UnityEngine.Input: reads the same state as the Input System stand-in
// (set by the host through Mouse.current and EnhancedTouch.Touch, see InputSystem/InputSystem.cs).
using System.Collections.Generic;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine
{
	public enum TouchPhase
	{
		Began,
		Moved,
		Stationary,
		Ended,
		Canceled
	}

	/// <summary> Keys of the legacy input; each reads the Input System key of the same name. </summary>
	public enum KeyCode
	{
		/// <summary>
		/// Unity's KeyCode has many more members, such as F1 and Keypad0, which this stub does not
		/// declare.
		/// </summary>
		None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32, Minus = 45, Equals = 61,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		Delete = 127, KeypadMinus = 269, KeypadPlus = 270, KeypadEnter = 271,
		UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276, Home = 278, End = 279, PageUp = 280, PageDown = 281,
		RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306, RightAlt = 307, LeftAlt = 308,
		Mouse0 = 323, Mouse1 = 324, Mouse2 = 325
	}

	/// <summary>
	/// Unity's Touch also has fingerId, deltaPosition and tapCount; this stub keeps only position
	/// and phase.
	/// </summary>
	public struct Touch
	{
		public Vector2 position { get; set; }
		public TouchPhase phase { get; set; }
	}

	/// <summary>
	/// Unity's Input also has GetKey, GetMouseButton, GetAxis and touchCount, which this stub
	/// lacks.
	/// </summary>
	public static class Input
	{
		public static Vector3 mousePosition => Mouse.current.position.ReadValue();
		public static Vector2 mouseScrollDelta => Mouse.current.scroll.ReadValue();

		public static bool GetMouseButtonDown(int button) => get_Button(button).wasPressedThisFrame;

		public static Touch[] touches
		{
			get
			{
				List<Touch> list = new List<Touch>();
				foreach (InputSystem.EnhancedTouch.Touch touch in InputSystem.EnhancedTouch.Touch.activeTouches)
				{
					list.Add(new Touch
					{
						position = touch.screenPosition,
						phase = get_Phase(touch.phase)
					});
				}
				return list.ToArray();
			}
		}

		private static ButtonControl get_Key(KeyCode key)
		{
			switch (key)
			{
				case KeyCode.Mouse0: return Mouse.current.leftButton;
				case KeyCode.Mouse1: return Mouse.current.rightButton;
				case KeyCode.Mouse2: return Mouse.current.middleButton;
				case KeyCode.Return: return Keyboard.current[Key.Enter];
				case KeyCode.Equals: return Keyboard.current[Key.Equals];
				case KeyCode.KeypadMinus: return Keyboard.current[Key.NumpadMinus];
				case KeyCode.KeypadPlus: return Keyboard.current[Key.NumpadPlus];
				case KeyCode.KeypadEnter: return Keyboard.current[Key.NumpadEnter];
				case KeyCode.RightControl: return Keyboard.current[Key.RightCtrl];
				case KeyCode.LeftControl: return Keyboard.current[Key.LeftCtrl];
			}
			string name = key.ToString();
			if (name.StartsWith("Alpha"))
				name = "Digit" + name.Substring(5);
			return System.Enum.TryParse(name, out Key mapped) && mapped != Key.None ? Keyboard.current[mapped] : null;
		}

		private static ButtonControl get_Button(int button)
		{
			switch (button)
			{
				case 0: return Mouse.current.leftButton;
				case 1: return Mouse.current.rightButton;
				case 2: return Mouse.current.middleButton;
				default: throw new System.ArgumentException("Invalid mouse button index.");
			}
		}

		private static TouchPhase get_Phase(InputSystem.TouchPhase phase)
		{
			switch (phase)
			{
				case InputSystem.TouchPhase.Began: return TouchPhase.Began;
				case InputSystem.TouchPhase.Moved: return TouchPhase.Moved;
				case InputSystem.TouchPhase.Ended: return TouchPhase.Ended;
				case InputSystem.TouchPhase.Canceled: return TouchPhase.Canceled;
				default: return TouchPhase.Stationary;
			}
		}
	}
}

// Stand-in for Unity's Input System package: the keyboard. Host: Keyboard.current.<key>.Do_SetPressed(bool) or Keyboard.current[Key.X].Do_SetPressed(bool).
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
	/// <summary>
	/// The function keys and OEM keys of Unity's Key enum are absent.
	/// </summary>
	public enum Key
	{
		None,
		Space, Enter, Tab, Backquote, Quote, Semicolon, Comma, Period, Slash, Backslash, LeftBracket, RightBracket, Minus, Equals,
		A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		Digit1, Digit2, Digit3, Digit4, Digit5, Digit6, Digit7, Digit8, Digit9, Digit0,
		LeftShift, RightShift, LeftAlt, RightAlt, LeftCtrl, RightCtrl, LeftMeta, RightMeta, ContextMenu,
		Escape, LeftArrow, RightArrow, UpArrow, DownArrow, Backspace, PageDown, PageUp, Home, End, Insert, Delete, CapsLock, NumLock, PrintScreen, ScrollLock, Pause,
		NumpadEnter, NumpadDivide, NumpadMultiply, NumpadPlus, NumpadMinus, NumpadPeriod, NumpadEquals,
		Numpad0, Numpad1, Numpad2, Numpad3, Numpad4, Numpad5, Numpad6, Numpad7, Numpad8, Numpad9
	}

	public class Keyboard : InputDevice
	{
		private readonly Dictionary<Key, KeyControl> keys = new Dictionary<Key, KeyControl>();

		/// <summary>
		/// This is always a live keyboard. Unity gives null when no keyboard is present.
		/// </summary>
		public static Keyboard current { get; private set; } = new Keyboard();

		public Keyboard()
		{
			foreach (Key key in System.Enum.GetValues(typeof(Key)))
				if (key != Key.None)
					keys[key] = new KeyControl(key);
		}

		public KeyControl this[Key key] => keys[key];

		public KeyControl aKey => keys[Key.A];
		public KeyControl dKey => keys[Key.D];
		public KeyControl rKey => keys[Key.R];
		public KeyControl sKey => keys[Key.S];
		public KeyControl wKey => keys[Key.W];
		public KeyControl upArrowKey => keys[Key.UpArrow];
		public KeyControl downArrowKey => keys[Key.DownArrow];
		public KeyControl leftArrowKey => keys[Key.LeftArrow];
		public KeyControl rightArrowKey => keys[Key.RightArrow];
		public KeyControl leftShiftKey => keys[Key.LeftShift];
		public KeyControl pageUpKey => keys[Key.PageUp];
		public KeyControl pageDownKey => keys[Key.PageDown];
		public KeyControl numpadPlusKey => keys[Key.NumpadPlus];
		public KeyControl numpadMinusKey => keys[Key.NumpadMinus];
		public KeyControl equalsKey => keys[Key.Equals];
		public KeyControl minusKey => keys[Key.Minus];
		public KeyControl tabKey => keys[Key.Tab];
		public KeyControl enterKey => keys[Key.Enter];
		public KeyControl escapeKey => keys[Key.Escape];
	}
}

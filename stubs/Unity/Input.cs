// Stands in for the Unity engine: Input (no touches, keys or mouse unless the host gives them) and KeyCode.

namespace UnityEngine
{
	using System;
	using System.Collections.Generic;

	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
	public struct Touch
	{
		public Vector2 position { get; set; }
		public Vector2 deltaPosition { get; set; }
		public float deltaTime { get; set; }
		public TouchPhase phase { get; set; }
	}

	public static class Input
	{
		internal static readonly List<Touch> s_Touches = new List<Touch>();
		internal static readonly HashSet<KeyCode> s_Keys = new HashSet<KeyCode>();
		internal static readonly HashSet<KeyCode> s_KeysDown = new HashSet<KeyCode>();
		internal static readonly HashSet<KeyCode> s_KeysUp = new HashSet<KeyCode>();
		internal static readonly Dictionary<string, float> s_Axes = new Dictionary<string, float>();
		internal static void SetKey(KeyCode key, bool down)
		{
			if (down && s_Keys.Add(key)) s_KeysDown.Add(key);
			if (!down && s_Keys.Remove(key)) s_KeysUp.Add(key);
		}
		internal static void EndFrame() { s_KeysDown.Clear(); s_KeysUp.Clear(); }
		internal static void Reset() { s_Touches.Clear(); s_Keys.Clear(); s_KeysDown.Clear(); s_KeysUp.Clear(); s_Axes.Clear(); mousePosition = Vector3.zero; }

		public static int touchCount { get { return s_Touches.Count; } }
		public static Touch GetTouch(int index) { return s_Touches[index]; }
		public static Vector3 mousePosition { get; internal set; }
		public static bool GetKey(KeyCode key) { return s_Keys.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return s_KeysDown.Contains(key); }
		public static bool GetMouseButton(int button) { return s_Keys.Contains(KeyCode.Mouse0 + button); }
		public static bool GetMouseButtonDown(int button) { return s_KeysDown.Contains(KeyCode.Mouse0 + button); }
		public static bool GetMouseButtonUp(int button) { return s_KeysUp.Contains(KeyCode.Mouse0 + button); }
		/// <summary>
		/// An axis name with no value set gives 0 in this stub, unlike Unity, which throws an
		/// ArgumentException for an axis that is not set up in the Input Manager.
		/// </summary>
		public static float GetAxis(string axisName) { float v; return s_Axes.TryGetValue(axisName, out v) ? v : 0f; }
		/// <summary>
		/// Returns the same value as GetAxis in this stub, while Unity's raw axis skips input
		/// smoothing and is -1, 0 or 1 for keyboard and button axes.
		/// </summary>
		public static float GetAxisRaw(string axisName) { return GetAxis(axisName); }
	}

	public enum KeyCode
	{
		None = 0, Backspace = 8, Delete = 127, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
		Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9, KeypadPeriod, KeypadDivide, KeypadMultiply, KeypadMinus, KeypadPlus, KeypadEnter, KeypadEquals,
		UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
		F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, F13, F14, F15,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		Exclaim = 33, DoubleQuote, Hash, Dollar, Ampersand = 38, Quote, LeftParen, RightParen, Asterisk, Plus, Comma, Minus, Period, Slash,
		Colon = 58, Semicolon, Less, Equals, Greater, Question, At,
		LeftBracket = 91, Backslash, RightBracket, Caret, Underscore, BackQuote,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		Numlock = 300, CapsLock, ScrollLock, RightShift, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt, RightCommand, LeftCommand, LeftWindows, RightWindows, AltGr, Help = 315, Print, SysReq, Break, Menu,
		RightApple = 309, LeftApple = 310,
		Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6,
		JoystickButton0 = 330, JoystickButton1, JoystickButton2, JoystickButton3
	}
}

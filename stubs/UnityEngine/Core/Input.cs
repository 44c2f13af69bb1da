// Stand-in for UnityEngine.Input: keys, mouse and touches that the host sets before Engine.Frame.
using System.Collections.Generic;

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

	public struct Touch
	{
		public Touch(int fingerId, Vector2 position, TouchPhase phase)
		{
			this.fingerId = fingerId;
			this.position = position;
			this.phase = phase;
			deltaPosition = Vector2.zero;
		}

		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public Vector2 deltaPosition { get; set; }
		public TouchPhase phase { get; set; }
	}

	public static class Input
	{
		static readonly HashSet<KeyCode> _held = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> _down = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> _up = new HashSet<KeyCode>();
		static readonly bool[] _mouseHeld = new bool[3];
		static readonly bool[] _mouseDown = new bool[3];
		static readonly bool[] _mouseUp = new bool[3];
		static Vector3 _mousePosition;
		static Touch[] _touches = new Touch[0];

		public static bool simulateMouseWithTouches { get; set; } = true;

		// Host setters: called before Engine.Frame; the down/up flags last for that one frame.
		public static void SetKey(KeyCode key, bool down)
		{
			if (down && _held.Add(key))
			{
				_down.Add(key);
			}
			else if (!down && _held.Remove(key))
			{
				_up.Add(key);
			}
		}

		public static void SetMouse(Vector3 position, bool down) { SetMouse(position, down, 0); }

		public static void SetMouse(Vector3 position, bool down, int button)
		{
			_mousePosition = position;
			if (down && !_mouseHeld[button])
			{
				_mouseDown[button] = true;
			}
			else if (!down && _mouseHeld[button])
			{
				_mouseUp[button] = true;
			}
			_mouseHeld[button] = down;
		}

		public static bool GetKeyDown(KeyCode key) { return _down.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return _up.Contains(key); }

		public static bool GetMouseButton(int button)
		{
			return _mouseHeld[button] || (button == 0 && SimulatedTouch() != null);
		}

		public static Vector3 mousePosition
		{
			get
			{
				Touch? t = SimulatedTouch();
				return t != null ? (Vector3)t.Value.position : _mousePosition;
			}
		}

		public static Touch[] touches { get { return (Touch[])_touches.Clone(); } }
		public static int touchCount { get { return _touches.Length; } }

		static Touch? SimulatedTouch()
		{
			if (!simulateMouseWithTouches || _touches.Length == 0)
			{
				return null;
			}
			return _touches[0];
		}

		internal static void EndFrame()
		{
			_down.Clear();
			_up.Clear();
			for (int i = 0; i < 3; i++)
			{
				_mouseDown[i] = false;
				_mouseUp[i] = false;
			}
			List<Touch> kept = new List<Touch>();
			foreach (Touch t in _touches)
			{
				if (t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled)
				{
					continue;
				}
				Touch k = t;
				k.phase = TouchPhase.Stationary;
				k.deltaPosition = Vector2.zero;
				kept.Add(k);
			}
			_touches = kept.ToArray();
		}

		internal static void Reset()
		{
			_held.Clear();
			EndFrame();
			for (int i = 0; i < 3; i++)
			{
				_mouseHeld[i] = false;
			}
			_mousePosition = Vector3.zero;
			_touches = new Touch[0];
			simulateMouseWithTouches = true;
		}
	}

	public enum KeyCode
	{
		None = 0,
		Backspace = 8,
		Tab = 9,
		Return = 13,
		Escape = 27,
		Space = 32,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		Delete = 127,
		UpArrow = 273, DownArrow, RightArrow, LeftArrow,
		RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
		Mouse0 = 323, Mouse1, Mouse2
	}
}

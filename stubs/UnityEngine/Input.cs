// Part of the plain stand-in for the Unity engine: Input. The device is a stand-in that the host (or a test) sets
// each frame: touches on the handheld, the mouse on the desktop, keys on both. Coordinates have y up, as Unity's.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public Vector2 deltaPosition { get; set; }
		public float deltaTime { get; set; }
		public int tapCount { get; set; }
		public TouchPhase phase { get; set; }
	}

	public enum KeyCode
	{
		None, Backspace, Tab, Return, Escape, Space, Delete,
		Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		UpArrow, DownArrow, RightArrow, LeftArrow,
		F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
		RightShift, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
		Mouse0, Mouse1, Mouse2
	}

	public static partial class Input
	{
		static Touch[] currentTouches = new Touch[0];
		static Touch[] nextTouches = new Touch[0];
		static Vector3 mouse;
		static bool mouseDown, mouseWasDown, nextMouseDown;
		static Vector3 nextMouse;
		static readonly HashSet<KeyCode> keysHeld = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> nextKeys = new HashSet<KeyCode>();

		public static bool multiTouchEnabled = true;

		public static bool mousePresent
		{
			get { return SystemInfo.deviceType != DeviceType.Handheld; }
		}

		// The device for the next frame: the fingers on the screen, the mouse, the keys held.
		public static void SetTouches(params Touch[] touches)
		{
			nextTouches = touches;
		}

		public static void SetMouse(Vector3 position, bool buttonDown)
		{
			nextMouse = position;
			nextMouseDown = buttonDown;
		}

		public static void SetKeys(params KeyCode[] keys)
		{
			nextKeys.Clear();
			nextKeys.UnionWith(keys);
		}

		internal static void BeginFrame()
		{
			currentTouches = nextTouches;
			mouseWasDown = mouseDown;
			mouse = nextMouse;
			mouseDown = nextMouseDown;
			if (SystemInfo.deviceType == DeviceType.Handheld)
			{
				// a handheld's mouse follows the first finger
				mouseDown = currentTouches.Length > 0 && currentTouches[0].phase != TouchPhase.Ended && currentTouches[0].phase != TouchPhase.Canceled;
				if (currentTouches.Length > 0)
					mouse = currentTouches[0].position;
			}
			keysDown.Clear();
			foreach (KeyCode key in nextKeys)
				if (!keysHeld.Contains(key))
					keysDown.Add(key);
			keysHeld.Clear();
			keysHeld.UnionWith(nextKeys);
		}

		public static Touch[] touches
		{
			get { return currentTouches.ToArray(); }
		}

		public static int touchCount
		{
			get { return currentTouches.Length; }
		}

		public static Vector3 mousePosition
		{
			get { return mouse; }
		}

		public static bool GetMouseButton(int button)
		{
			return button == 0 && mouseDown;
		}

		public static bool GetMouseButtonDown(int button)
		{
			return button == 0 && mouseDown && !mouseWasDown;
		}

		public static bool GetMouseButtonUp(int button)
		{
			return button == 0 && !mouseDown && mouseWasDown;
		}

		public static bool GetKey(KeyCode key)
		{
			return keysHeld.Contains(key);
		}

		public static bool GetKeyDown(KeyCode key)
		{
			return keysDown.Contains(key);
		}
	}
}

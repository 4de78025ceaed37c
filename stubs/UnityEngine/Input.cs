// Stand-in for Unity's Input: keys, mouse and touches fed by the start or a test (SetKey, SetMouse, SetTouches); Down/Up edges last one frame.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public struct Touch
	{
		public int fingerId;
		public Vector2 position, deltaPosition;
		public TouchPhase phase;
	}

	public static class Input
	{
		static HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>(), nextDown = new HashSet<KeyCode>(), nextUp = new HashSet<KeyCode>();
		static Touch[] touchList = new Touch[0];
		public static Vector3 mousePosition;

		public static void SetKey(KeyCode key, bool isDown)
		{
			if (isDown ? held.Add(key) : held.Remove(key))
				(isDown ? nextDown : nextUp).Add(key);
		}

		public static void SetMouse(Vector3 position, bool buttonDown)
		{
			mousePosition = position;
			SetKey(KeyCode.Mouse0, buttonDown);
		}

		// The touches for the next frame; after it, Began becomes Stationary, Moved becomes Stationary, Ended/Canceled go away.
		// The first touch also moves mouse button 0, as on a device.
		public static void SetTouches(params Touch[] touches)
		{
			touchList = touches ?? new Touch[0];
			if (touchList.Length > 0)
			{
				var t = touchList[0];
				SetMouse(t.position, t.phase != TouchPhase.Ended && t.phase != TouchPhase.Canceled);
			}
		}

		/// <summary>
		/// Unity updates its input itself each frame. Here the loop has to call BeginFrame before
		/// scripts run, so that keys changed since the last frame read as Down or Up for exactly
		/// that one frame.
		/// </summary>
		internal static void BeginFrame()
		{
			var d = down; down = nextDown; nextDown = d; nextDown.Clear();
			var u = up; up = nextUp; nextUp = u; nextUp.Clear();
		}

		internal static void EndFrame()
		{
			var l = new List<Touch>();
			foreach (var t in touchList)
			{
				if (t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled)
					continue;
				var n = t;
				n.phase = TouchPhase.Stationary;
				n.deltaPosition = Vector2.zero;
				l.Add(n);
			}
			touchList = l.ToArray();
		}

		internal static void Reset()
		{
			held.Clear(); down.Clear(); up.Clear(); nextDown.Clear(); nextUp.Clear();
			touchList = new Touch[0];
			mousePosition = Vector3.zero;
		}

		public static bool GetKey(KeyCode key) { return held.Contains(key) || down.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return up.Contains(key); }
		public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }
		public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }
		public static bool GetMouseButtonUp(int button) { return GetKeyUp(KeyCode.Mouse0 + button); }
		public static int touchCount { get { return touchList.Length; } }
		public static Touch GetTouch(int index) { return touchList[index]; }
		public static Touch[] touches { get { return (Touch[])touchList.Clone(); } }
	}
}

using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One finger's gesture: its latest touch and how far it moved since the previous one.
/// </summary>
public class GestureInfo
{
	public int FingerId;
	public Touch LastTouch;
	public Vector2 LastDeltaPosition;
}

/// <summary>
/// Reads the touches, and the left mouse button as finger -1 while nothing touches the screen,
/// each frame and calls the handlers when a finger presses, moves and is released.
/// </summary>
public class TouchScreenGestureReader : MonoBehaviour
{
	const int MouseFingerId = -1;

	/// <summary>
	/// Screen dots per millimetre; 160 dpi is assumed when the screen does not tell.
	/// </summary>
	public static float DotsPerMillimeter
	{
		get { return (Screen.dpi > 0f ? Screen.dpi : 160f) / 25.4f; }
	}

	Action<GestureInfo> pressHandlers, moveHandlers, releaseHandlers;
	Dictionary<int, GestureInfo> gestures = new Dictionary<int, GestureInfo>();
	Vector2 lastMousePosition;

	public void AddPressHandler(Action<GestureInfo> handler)
	{
		pressHandlers += handler;
	}

	public void RegisterMoveHandler(Action<GestureInfo> handler)
	{
		moveHandlers += handler;
	}

	public void RegisterReleaseHandler(Action<GestureInfo> handler)
	{
		releaseHandlers += handler;
	}

	void Update()
	{
		if (Input.touchCount > 0)
		{
			for (int i = 0; i < Input.touchCount; i++)
				HandleTouch(Input.GetTouch(i));
			return;
		}

		Vector2 mousePosition = Input.mousePosition;
		Touch mouse = new Touch { fingerId = MouseFingerId, position = mousePosition, deltaPosition = mousePosition - lastMousePosition };
		lastMousePosition = mousePosition;
		if (Input.GetMouseButtonDown(0))
			mouse.phase = TouchPhase.Began;
		else if (Input.GetMouseButtonUp(0))
			mouse.phase = TouchPhase.Ended;
		else if (Input.GetMouseButton(0))
			mouse.phase = mouse.deltaPosition == Vector2.zero ? TouchPhase.Stationary : TouchPhase.Moved;
		else
			return;
		HandleTouch(mouse);
	}

	void HandleTouch(Touch touch)
	{
		GestureInfo gi;
		if (touch.phase == TouchPhase.Began)
			gestures[touch.fingerId] = gi = new GestureInfo { FingerId = touch.fingerId };
		else if (!gestures.TryGetValue(touch.fingerId, out gi))
			return;

		gi.LastTouch = touch;
		gi.LastDeltaPosition = touch.deltaPosition;

		if (touch.phase == TouchPhase.Began)
		{
			if (pressHandlers != null) pressHandlers(gi);
		}
		else if (touch.phase == TouchPhase.Moved)
		{
			if (moveHandlers != null) moveHandlers(gi);
		}
		else if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled)
		{
			gestures.Remove(touch.fingerId);
			if (releaseHandlers != null) releaseHandlers(gi);
		}
	}
}

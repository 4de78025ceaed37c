// Stand-in for Unity's UnityEngine.RectTransformUtility: screen-space rectangles of RectTransforms, worked out from anchors, pivot, anchoredPosition and sizeDelta up to the UI root, which covers the screen (scale, rotation and the canvas camera are ignored).
namespace UnityEngine
{
	public static class RectTransformUtility
	{
		/// <summary>The screen rectangle of rect, and the screen point of its pivot.</summary>
		public static Rect ScreenRect(RectTransform rect, out Vector2 pivotPoint)
		{
			var parent = rect.parent as RectTransform;
			if (parent == null)
			{
				pivotPoint = new Vector2(Screen.width * rect.pivot.x, Screen.height * rect.pivot.y);
				return new Rect(0f, 0f, Screen.width, Screen.height);
			}
			Vector2 pp;
			Rect p = ScreenRect(parent, out pp);
			Vector2 amin = new Vector2(p.x + p.width * rect.anchorMin.x, p.y + p.height * rect.anchorMin.y);
			Vector2 amax = new Vector2(p.x + p.width * rect.anchorMax.x, p.y + p.height * rect.anchorMax.y);
			Vector2 size = amax - amin + rect.sizeDelta;
			pivotPoint = new Vector2(amin.x + (amax.x - amin.x) * rect.pivot.x, amin.y + (amax.y - amin.y) * rect.pivot.y) + rect.anchoredPosition;
			return new Rect(pivotPoint.x - size.x * rect.pivot.x, pivotPoint.y - size.y * rect.pivot.y, size.x, size.y);
		}

		public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
		{
			Vector2 pivotPoint;
			return ScreenRect(rect, out pivotPoint).Contains(screenPoint);
		}

		/// <summary>The screen point in rect's local space (relative to its pivot).</summary>
		public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
		{
			Vector2 pivotPoint;
			ScreenRect(rect, out pivotPoint);
			localPoint = screenPoint - pivotPoint;
			return true;
		}
	}
}

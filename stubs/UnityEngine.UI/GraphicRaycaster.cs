// Stand-in for Unity's UnityEngine.UI.GraphicRaycaster: hits the active raycast-target graphics under its canvas whose screen rectangle holds the pointer, topmost first.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class GraphicRaycaster : BaseRaycaster
	{
		public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
		{
			var graphics = GetComponentsInChildren<Graphic>();
			for (int i = graphics.Length - 1; i >= 0; i--)
			{
				var g = graphics[i];
				if (g.IsActive() && g.raycastTarget && g.rectTransform != null
					&& RectTransformUtility.RectangleContainsScreenPoint(g.rectTransform, eventData.position, null))
					resultAppendList.Add(new RaycastResult { gameObject = g.gameObject, module = this, screenPosition = eventData.position });
			}
		}
	}
}

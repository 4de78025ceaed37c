// Stand-in for Unity's UnityEngine.EventSystems.EventSystem and BaseRaycaster: the current event system, the selected object and raycasts over the active raycasters.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
	public class EventSystem : UIBehaviour
	{
		static List<EventSystem> systems = new List<EventSystem>();

		/// <summary>The first enabled event system.</summary>
		public static EventSystem current
		{
			get
			{
				systems.RemoveAll(s => s == null);
				return systems.Count > 0 ? systems[0] : null;
			}
			set
			{
				systems.Remove(value);
				if (value != null)
					systems.Insert(0, value);
			}
		}

		public int pixelDragThreshold = 10;

		public GameObject currentSelectedGameObject { get; private set; }

		public void SetSelectedGameObject(GameObject selected)
		{
			currentSelectedGameObject = selected;
		}

		/// <summary>Raycasts through every active raycaster; topmost hits first.</summary>
		public void RaycastAll(PointerEventData eventDataCurrentPosition, List<RaycastResult> raycastResults)
		{
			raycastResults.Clear();
			var hits = new List<RaycastResult>();
			foreach (var r in FindObjectsOfType<BaseRaycaster>())
			{
				if (!r.IsActive())
					continue;
				hits.Clear();
				r.Raycast(eventDataCurrentPosition, hits);
				raycastResults.AddRange(hits);
			}
		}

		void OnEnable()
		{
			if (!systems.Contains(this))
				systems.Add(this);
		}

		void OnDisable()
		{
			systems.Remove(this);
		}
	}

	public abstract class BaseRaycaster : UIBehaviour
	{
		public abstract void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList);
	}
}

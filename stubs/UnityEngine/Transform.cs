// Stand-in for Unity's Transform and RectTransform: hierarchy, local/world position, rotation, scale, find by name; RectTransform's layout fields.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Scale is carried per axis down the hierarchy with no skew, so under a rotated parent
	/// lossyScale and TransformPoint can differ from Unity; SetParent also tells Engine when the
	/// object's combined active-and-live state flips.
	/// </summary>
	public class Transform : Component, IEnumerable
	{
		internal Transform parentT;
		internal List<Transform> children = new List<Transform>();
		Vector3 lp, ls = Vector3.one;
		Quaternion lr = Quaternion.identity;

		internal Transform() { }

		public Vector3 localPosition { get { return lp; } set { lp = value; } }
		public Quaternion localRotation { get { return lr; } set { lr = value; } }
		public Vector3 localScale { get { return ls; } set { ls = value; } }
		public Vector3 localEulerAngles { get { return lr.eulerAngles; } set { localRotation = Quaternion.Euler(value); } }
		public Vector3 position
		{
			get { return parentT == null ? lp : parentT.TransformPoint(lp); }
			set { localPosition = parentT == null ? value : parentT.InverseTransformPoint(value); }
		}
		public Quaternion rotation
		{
			get { return parentT == null ? lr : parentT.rotation * lr; }
			set { localRotation = parentT == null ? value : Quaternion.Inverse(parentT.rotation) * value; }
		}
		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
		public Vector3 lossyScale { get { return parentT == null ? ls : Vector3.Scale(parentT.lossyScale, ls); } }
		public Vector3 right { get { return rotation * Vector3.right; } set { rotation = Quaternion.FromToRotation(Vector3.right, value); } }
		public Vector3 forward { get { return rotation * new Vector3(0, 0, 1); } }

		public Vector3 TransformPoint(Vector3 p) { return position + rotation * Vector3.Scale(lossyScale, p); }
		public Vector3 InverseTransformPoint(Vector3 p)
		{
			var s = lossyScale;
			var v = Quaternion.Inverse(rotation) * (p - position);
			return new Vector3(s.x == 0 ? 0 : v.x / s.x, s.y == 0 ? 0 : v.y / s.y, s.z == 0 ? 0 : v.z / s.z);
		}
		public Vector3 InverseTransformDirection(Vector3 d) { return Quaternion.Inverse(rotation) * d; }

		public Transform parent { get { return parentT; } set { SetParent(value); } }
		public Transform root { get { var t = this; while (t.parentT != null) t = t.parentT; return t; } }
		public int childCount { get { return children.Count; } }
		public Transform GetChild(int index) { return children[index]; }
		public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }

		public void SetParent(Transform p) { SetParent(p, true); }
		public void SetParent(Transform p, bool worldPositionStays)
		{
			if (p == parentT || (object)p == this)
				return;
			bool was = go.activeInHierarchy, wasLive = Engine.IsLive(go);
			Vector3 wp = position, wsc = lossyScale;
			Quaternion wr = rotation;
			Detach();
			parentT = p;
			if (p != null)
				p.children.Add(this);
			if (worldPositionStays)
			{
				position = wp;
				rotation = wr;
				var ps = p == null ? Vector3.one : p.lossyScale;
				localScale = new Vector3(ps.x == 0 ? 0 : wsc.x / ps.x, ps.y == 0 ? 0 : wsc.y / ps.y, ps.z == 0 ? 0 : wsc.z / ps.z);
			}
			bool now = go.activeInHierarchy && Engine.IsLive(go);
			if (was && wasLive && !now)
				Engine.Propagate(go, false);
			else if (now && !(was && wasLive))
				Engine.Propagate(go, true);
		}

		internal void Detach()
		{
			parentT?.children.Remove(this);
			parentT = null;
		}

		public Transform Find(string n)
		{
			var t = this;
			foreach (var part in n.Split('/'))
			{
				Transform found = null;
				foreach (var c in t.children)
					if (c.go.name == part)
					{
						found = c;
						break;
					}
				if (found == null)
					return null;
				t = found;
			}
			return t;
		}
		public Transform FindChild(string n) { return Find(n); }

		internal string PathName() { return parentT == null ? go.name : parentT.PathName() + "/" + go.name; }

		// Swaps this transform for another kind (e.g. RectTransform) on the same object, keeping hierarchy and values.
		internal void ReplaceWith(Transform t)
		{
			t.go = go;
			t.lp = lp; t.lr = lr; t.ls = ls;
			t.parentT = parentT;
			if (parentT != null)
				parentT.children[parentT.children.IndexOf(this)] = t;
			t.children = children;
			foreach (var c in children)
				c.parentT = t;
			go.comps[go.comps.IndexOf(this)] = t;
			go.transform = t;
			destroyed = true;
		}
	}

	public sealed class RectTransform : Transform
	{
		public Vector2 anchorMin = new Vector2(0.5f, 0.5f), anchorMax = new Vector2(0.5f, 0.5f), pivot = new Vector2(0.5f, 0.5f), sizeDelta = new Vector2(100, 100);

		/// <summary>
		/// Unity measures anchoredPosition from the anchors' reference point; here it is always the
		/// local position, which matches Unity with the default centred anchors and pivot.
		/// </summary>
		public Vector2 anchoredPosition { get { return localPosition; } set { localPosition = new Vector3(value.x, value.y, localPosition.z); } }
		public Vector2 offsetMin
		{
			get { return anchoredPosition - Vector2.Scale(sizeDelta, pivot); }
			set
			{
				var d = value - offsetMin;
				sizeDelta -= d;
				anchoredPosition += Vector2.Scale(d, Vector2.one - pivot);
			}
		}
		public Vector2 offsetMax
		{
			get { return anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot); }
			set
			{
				var d = value - offsetMax;
				sizeDelta += d;
				anchoredPosition += Vector2.Scale(d, pivot);
			}
		}

		// The size: sizeDelta plus the anchors' share of the parent's rect.
		public Rect rect
		{
			get
			{
				var ps = parentT is RectTransform pr ? pr.rect.size : new Vector2(Screen.width, Screen.height);
				var size = sizeDelta + Vector2.Scale(anchorMax - anchorMin, ps);
				return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
			}
		}
	}
}

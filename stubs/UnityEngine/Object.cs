// Stand-in for Unity's UnityEngine.Object: name, identity, null after Destroy, Instantiate (deep clone with reference remapping), Destroy, Find.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>
	/// Instantiate copies a GameObject tree by reflection: CloneTree builds the objects and
	/// components, Cloner then copies their fields with references remapped into the copy, and
	/// activation runs only after parent and placement are set.
	/// </summary>
	public class Object
	{
		static int nextId;
		internal bool destroyed;
		int id = ++nextId;
		string objName = "";

		public virtual string name { get { return objName; } set { objName = value; } }
		public override string ToString() { return name + " (" + GetType().Name + ")"; }
		public override bool Equals(object o) { return o is Object ob ? this == ob : o == null && destroyed; }
		public override int GetHashCode() { return id; }

		static bool IsNull(Object o) { return (object)o == null || o.destroyed; }
		public static bool operator ==(Object a, Object b)
		{
			bool an = IsNull(a), bn = IsNull(b);
			return an || bn ? an && bn : ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return !IsNull(o); }

		public static void Destroy(Object obj) { Engine.Destroy(obj); }
		public static void DestroyObject(Object obj) { Engine.Destroy(obj); }
		public static void DestroyImmediate(Object obj) { Engine.DestroyNow(obj); }

		/// <summary>
		/// A child target marks the root of its hierarchy here without any message, whereas Unity
		/// warns that DontDestroyOnLoad only works for root objects.
		/// </summary>
		public static void DontDestroyOnLoad(Object target)
		{
			var g = target as GameObject ?? (target as Component)?.gameObject;
			if (g == null)
				return;
			var t = g.transform;
			while (t.parentT != null)
				t = t.parentT;
			t.go.keep = true;
		}

		public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
		public static Object FindObjectOfType(Type type) { return FindAll(type).FirstOrDefault(); }
		public static T[] FindObjectsOfType<T>() where T : Object { return FindAll(typeof(T)).Cast<T>().ToArray(); }
		public static Object[] FindObjectsOfType(Type type) { return FindAll(type).ToArray(); }

		static IEnumerable<Object> FindAll(Type type)
		{
			foreach (var g in Engine.objects.ToArray())
			{
				if (g.destroyed || !g.activeInHierarchy || !Engine.IsLive(g))
					continue;
				if (type.IsInstanceOfType(g))
					yield return g;
				foreach (var c in g.comps)
					if (type.IsInstanceOfType(c) && !c.destroyed)
						yield return c;
			}
		}

		// ---- Instantiate ----
		public static T Instantiate<T>(T original) where T : Object { return (T)Clone(original, null, null, null); }
		public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Clone(original, parent, null, null); }
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Clone(original, null, position, rotation); }

		static Object Clone(Object original, Transform parent, Vector3? pos, Quaternion? rot)
		{
			if (IsNull(original))
				throw new ArgumentException("The Object you want to instantiate is null.");
			var src = original as GameObject ?? (original as Component)?.gameObject;
			if (src == null)
			{
				// An object that is neither a GameObject nor a Component is copied shallowly, so
				// reference-type fields such as lists are shared with the original, unlike Unity,
				// whose Instantiate copies serialized data.
				var o = (Object)typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(original, null);
				o.id = ++nextId;
				o.name = original.name + "(Clone)";
				return o;
			}
			var map = new Dictionary<object, object>();
			var copy = CloneTree(src, map);
			foreach (var p in map)
				if (p.Key is Component sc)
					Cloner.CopyFields(sc, (Component)p.Value, map);
			copy.name = src.name + "(Clone)";
			var t = copy.transform;
			if (parent != null)
			{
				t.parentT = parent;
				parent.children.Add(t);
			}
			if (pos != null)
			{
				t.position = pos.Value;
				t.rotation = rot.Value;
			}
			if (copy.activeInHierarchy)
				Engine.Propagate(copy, true);
			return (Object)map[original];
		}

		static GameObject CloneTree(GameObject src, Dictionary<object, object> map)
		{
			var st = src.transform;
			var t = (Transform)Activator.CreateInstance(st.GetType(), true);
			var g = new GameObject(src.name, t);
			g.activeSelfFlag = src.activeSelfFlag;
			g.layer = src.layer;
			g.tag = src.tag;
			t.localPosition = st.localPosition;
			t.localRotation = st.localRotation;
			t.localScale = st.localScale;
			map[src] = g;
			map[st] = t;
			foreach (var c in src.comps)
			{
				if (c == st || c.destroyed)
					continue;
				var nc = (Component)Activator.CreateInstance(c.GetType(), true);
				nc.go = g;
				if (c is Behaviour b)
					((Behaviour)nc).enabledFlag = b.enabledFlag;
				g.comps.Add(nc);
				map[c] = nc;
			}
			foreach (var ch in st.children)
			{
				var cg = CloneTree(ch.go, map);
				cg.transform.parentT = t;
				t.children.Add(cg.transform);
			}
			return g;
		}
	}

	// Copies serialized field values from a component to its clone as Unity does (public or [SerializeField] fields of the game's types;
	// every field of the stand-ins' own types), remapping references into the cloned hierarchy and copying lists, arrays and [Serializable] classes.
	static class Cloner
	{
		static Dictionary<Type, FieldInfo[]> fields = new Dictionary<Type, FieldInfo[]>();
		static readonly Assembly stubs = typeof(Object).Assembly;
		static readonly object Skip = new object();

		static FieldInfo[] Fields(Type type)
		{
			if (fields.TryGetValue(type, out var fs))
				return fs;
			var list = new List<FieldInfo>();
			for (var t = type; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(Transform); t = t.BaseType)
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (typeof(Delegate).IsAssignableFrom(f.FieldType) || f.IsDefined(typeof(NonSerializedAttribute), false))
						continue;
					if (t.Assembly == stubs || (!f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField), false))))
						list.Add(f);
				}
			return fields[type] = list.ToArray();
		}

		internal static void CopyFields(object src, object dst, Dictionary<object, object> map)
		{
			foreach (var f in Fields(src.GetType()))
			{
				var v = Value(f.GetValue(src), map, 0);
				if (v != Skip)
					f.SetValue(dst, v);
			}
		}

		static object Value(object v, Dictionary<object, object> map, int depth)
		{
			// A null field of a [Serializable] class type stays null in the clone, whereas Unity's
			// serializer fills such fields with a new instance.
			if (v == null)
				return null;
			if (v is Object o)
				return map.TryGetValue(o, out var m) ? m : o;
			var t = v.GetType();
			if (t.IsValueType || v is string)
				return v;
			if (depth > 8)
				return Skip;
			if (v is Array a)
			{
				var na = Array.CreateInstance(t.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++)
				{
					var e = Value(a.GetValue(i), map, depth + 1);
					na.SetValue(e == Skip ? null : e, i);
				}
				return na;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				var nl = (IList)Activator.CreateInstance(t);
				if (!typeof(Delegate).IsAssignableFrom(t.GetGenericArguments()[0]))
					foreach (var e in (IList)v)
					{
						var ne = Value(e, map, depth + 1);
						nl.Add(ne == Skip ? null : ne);
					}
				return nl;
			}
			if (t.IsDefined(typeof(SerializableAttribute), false) && !(v is Delegate) && !(t.Namespace ?? "").StartsWith("System"))
			{
				var n = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
					? Activator.CreateInstance(t, true) : System.Runtime.Serialization.FormatterServices.GetUninitializedObject(t);
				CopyFields(v, n, map);
				return n;
			}
			return Skip;
		}
	}
}

// Stand-in for Unity's GameObject, Component, Behaviour and MonoBehaviour: components, activation, messages, coroutines, Invoke.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	/// <summary>
	/// These types keep their state in plain fields and lists and pass activation, coroutine and
	/// invoke work to Engine, without Unity's checks on tags or layers.
	/// </summary>
	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

	public sealed class GameObject : Object
	{
		internal List<Component> comps = new List<Component>();
		internal bool activeSelfFlag = true, prefab, keep;
		/// <summary>
		/// Any int is accepted here, while Unity's GameObject.layer reports an error for a layer
		/// outside 0 to 31.
		/// </summary>
		public int layer;
		/// <summary>
		/// Any string can be assigned here, while Unity's setter reports an error for a tag that is
		/// not defined in the project's tag list.
		/// </summary>
		public string tag = "Untagged";

		public GameObject(string name) : this(name, new Transform()) { }
		public GameObject(string name, params Type[] components) : this(name, components.Any(c => typeof(RectTransform).IsAssignableFrom(c)) ? new RectTransform() : new Transform())
		{
			foreach (var c in components)
				if (!typeof(Transform).IsAssignableFrom(c))
					AddComponent(c);
		}
		internal GameObject(string name, Transform t)
		{
			this.name = name;
			transform = t;
			t.go = this;
			comps.Add(t);
			Engine.objects.Add(this);
		}

		public Transform transform { get; internal set; }
		public GameObject gameObject { get { return this; } }
		public bool activeSelf { get { return activeSelfFlag; } }
		public bool activeInHierarchy
		{
			get
			{
				for (var t = transform; t != null; t = t.parentT)
					if (!t.go.activeSelfFlag)
						return false;
				return true;
			}
		}

		public void SetActive(bool value)
		{
			if (value == activeSelfFlag || destroyed)
				return;
			bool was = activeInHierarchy;
			activeSelfFlag = value;
			if (was != activeInHierarchy)
				Engine.Propagate(this, !was);
		}


		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(Type type)
		{
			if (typeof(Transform).IsAssignableFrom(type))
			{
				if (!type.IsInstanceOfType(transform))
					transform.ReplaceWith((Transform)Activator.CreateInstance(type, true));
				return transform;
			}
			var c = (Component)Activator.CreateInstance(type, true);
			c.go = this;
			comps.Add(c);
			if (activeInHierarchy && Engine.IsLive(this))
				Engine.Activate(c);
			return c;
		}

		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
		public Component GetComponent(Type type)
		{
			foreach (var c in comps)
				if (type.IsInstanceOfType(c))
					return c;
			return null;
		}
		public T[] GetComponents<T>() { return comps.OfType<T>().ToArray(); }
		public T GetComponentInChildren<T>(bool includeInactive = false) { return Walk(includeInactive).SelectMany(g => g.comps.OfType<T>()).FirstOrDefault(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return Walk(includeInactive).SelectMany(g => g.comps.OfType<T>()).ToArray(); }
		public T GetComponentInParent<T>()
		{
			for (var t = transform; t != null; t = t.parentT)
				if (t.go.activeInHierarchy)
					foreach (var c in t.go.comps.OfType<T>())
						return c;
			return default(T);
		}

		IEnumerable<GameObject> Walk(bool includeInactive)
		{
			if (!includeInactive && !activeInHierarchy)
				yield break;
			yield return this;
			foreach (var ch in transform.children.ToArray())
				foreach (var g in ch.go.Walk(includeInactive))
					yield return g;
		}

		public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			bool found = false;
			foreach (var c in comps.ToArray())
			{
				var m = c is MonoBehaviour ? Engine.Method(c.GetType(), methodName) : null;
				if (m == null)
					continue;
				found = true;
				var r = Engine.CallMethod(c, m, value);
				if (r is IEnumerator e)
					((MonoBehaviour)c).StartCoroutine(e);
			}
			if (!found && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		public static GameObject Find(string name)
		{
			foreach (var g in Engine.objects)
			{
				if (g.destroyed || !g.activeInHierarchy || !Engine.IsLive(g))
					continue;
				var path = name.Contains("/") ? g.transform.PathName() : g.name;
				if (path == name.TrimStart('/') || (!name.StartsWith("/") && path.EndsWith("/" + name)))
					return g;
			}
			return null;
		}
	}

	public class Component : Object
	{
		internal GameObject go;
		public GameObject gameObject { get { return go; } }
		public Transform transform { get { return go?.transform; } }
		public override string name { get { return go != null ? go.name : base.name; } set { if (go != null) go.name = value; else base.name = value; } }
		/// <summary>
		/// This is read-only in this stub, unlike Unity, where Component.tag can also be set and
		/// changes the game object's tag.
		/// </summary>
		public string tag { get { return go.tag; } }

		internal virtual void MarkDestroyed() { destroyed = true; }

		public T GetComponent<T>() { return go.GetComponent<T>(); }
		public Component GetComponent(Type type) { return go.GetComponent(type); }
		public T[] GetComponents<T>() { return go.GetComponents<T>(); }
		public T GetComponentInChildren<T>(bool includeInactive = false) { return go.GetComponentInChildren<T>(includeInactive); }
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return go.GetComponentsInChildren<T>(includeInactive); }
		public T GetComponentInParent<T>() { return go.GetComponentInParent<T>(); }
		public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) { go.SendMessage(methodName, value, options); }
	}

	public class Behaviour : Component
	{
		internal bool enabledFlag = true;
		public bool enabled
		{
			get { return enabledFlag; }
			set
			{
				if (value == enabledFlag)
					return;
				enabledFlag = value;
				if (this is MonoBehaviour b && b.awoken && !destroyed && go.activeInHierarchy)
				{
					if (value)
						Engine.Enable(b);
					else
						Engine.Call(b, Engine.Info(b).OnDisable);
				}
			}
		}
		public bool isActiveAndEnabled { get { return enabledFlag && go != null && go.activeInHierarchy; } }
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool awoken, startDone, startQueued;

		public Coroutine StartCoroutine(IEnumerator routine) { return Start(routine, null); }
		public Coroutine StartCoroutine(string methodName, object value = null)
		{
			var m = Engine.Method(GetType(), methodName);
			if (m == null)
			{
				Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
				return null;
			}
			return Start(Engine.CallMethod(this, m, value) as IEnumerator, methodName);
		}

		Coroutine Start(IEnumerator routine, string methodName)
		{
			if (routine == null)
				return null;
			if (destroyed || !go.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
				return null;
			}
			var c = new Coroutine(this, routine, methodName);
			Engine.coroutines.Add(c);
			Engine.Advance(c);
			return c;
		}

		public void StopCoroutine(Coroutine routine) { routine?.Finish(); }
		public void StopCoroutine(string methodName)
		{
			foreach (var c in Engine.coroutines)
				if (c.owner == this && c.method == methodName)
					c.Finish();
		}
		public void StopAllCoroutines()
		{
			foreach (var c in Engine.coroutines)
				if (c.owner == this)
					c.Finish();
		}

		public void Invoke(string methodName, float time) { InvokeRepeating(methodName, time, 0); }
		public void InvokeRepeating(string methodName, float time, float repeatRate)
		{
			Engine.invokes.Add(new Engine.InvokeCall { owner = this, name = methodName, time = Time.time + time, rate = repeatRate });
		}
		public void CancelInvoke()
		{
			foreach (var i in Engine.invokes)
				if (i.owner == this)
					i.done = true;
		}
		public void CancelInvoke(string methodName)
		{
			foreach (var i in Engine.invokes)
				if (i.owner == this && i.name == methodName)
					i.done = true;
		}
		public bool IsInvoking() { return Engine.invokes.Any(i => i.owner == this && !i.done); }
		public bool IsInvoking(string methodName) { return Engine.invokes.Any(i => i.owner == this && i.name == methodName && !i.done); }
	}
}

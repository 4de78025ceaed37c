// Stand-in for the Unity player loop: drives the engine stand-in (objects, messages, coroutines, scenes, time).
// Driving API (the start and the tests call these):
//   Engine.Reset()                      drop all objects, prefabs, scenes, time, input, invokes, coroutines, PlayerPrefs cache, opened URLs.
//   Engine.Step(float dt)               one frame: input edges, FixedUpdate(s)+2D physics, Start, Update, Invoke, coroutines, LateUpdate,
//                                       end-of-frame coroutines, destroys, a pending scene load; advances Time by dt (scaled by Time.timeScale).
//   Engine.RegisterScene(name, build)   a scene by name: SceneManager.LoadScene(name) destroys what isn't kept, calls build(), sends OnLevelWasLoaded.
//   Engine.QuitRequested                set by Application.Quit(); the start's loop ends on it.
//   Engine.Prefab(name)                 a GameObject that is an asset, not in the scene: it gets no messages and isn't found; Instantiate clones it
//                                       live. Parent children to it before adding their components.
//   Engine.Exceptions                   exceptions thrown by messages and coroutines (logged, as Unity does, and kept for tests).
//   Engine.Verbose                      Debug.Log goes to stderr only when true (warnings and errors always do).
//   Engine.OnReset                      event for other stand-ins to drop their static state on Reset.
//   Input.SetKey/SetMouse/SetTouches, Application.persistentDataPath (settable), Application.openedUrls, LayerMask.Register(name, layer).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;

namespace UnityEngine
{
	public static class Engine
	{
		internal static List<GameObject> objects = new List<GameObject>();
		internal static List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		internal static List<MonoBehaviour> toStart = new List<MonoBehaviour>();
		internal static List<Coroutine> coroutines = new List<Coroutine>();
		internal static List<InvokeCall> invokes = new List<InvokeCall>();
		internal static List<Object> toDestroy = new List<Object>();
		internal static List<Rigidbody2D> bodies = new List<Rigidbody2D>();
		internal static List<Collider2D> colliders = new List<Collider2D>();
		internal static List<KeyValuePair<string, Action>> scenes = new List<KeyValuePair<string, Action>>();
		internal static string pendingScene;
		internal static bool inFrame, inEndOfFrame, anyDestroyed;
		public static bool QuitRequested { get; internal set; }
		public static bool Verbose;
		public static List<Exception> Exceptions = new List<Exception>();
		public static event Action OnReset;

		public static void Reset()
		{
			foreach (var g in objects.ToArray())
				MarkDestroyed(g);
			objects.Clear(); behaviours.Clear(); toStart.Clear(); coroutines.Clear(); invokes.Clear(); toDestroy.Clear();
			bodies.Clear(); colliders.Clear(); scenes.Clear(); Exceptions.Clear();
			pendingScene = null; inFrame = inEndOfFrame = QuitRequested = false;
			SceneManagement.SceneManager.active = new SceneManagement.Scene(null, -1);
			// Every Reset seeds Random with the same fixed value, so runs after a Reset repeat
			// their random sequence. Unity instead seeds Random with a different value each time
			// the player starts.
			Time.Reset(); Input.Reset(); PlayerPrefs.Flush(); PlayerPrefs.Drop(); Application.openedUrls.Clear(); Random.InitState(12345);
			LayerMask.ResetLayers(); Physics2D.gravity = new Vector2(0, -9.81f);
			AudioListener.volume = 1; Application.systemLanguage = SystemLanguage.English; Application.targetFrameRate = -1;
			OnReset?.Invoke();
		}

		public static void RegisterScene(string name, Action build)
		{
			scenes.RemoveAll(s => s.Key == name);
			scenes.Add(new KeyValuePair<string, Action>(name, build));
		}

		public static GameObject Prefab(string name)
		{
			var g = new GameObject(name);
			g.prefab = true;
			return g;
		}

		public static void Step(float dt)
		{
			if (pendingScene != null)
				LoadPendingScene();
			inFrame = true;
			Time.Advance(dt);
			Input.BeginFrame();
			for (int n = 0; Time.NextFixed(n); n++)
			{
				Time.inFixed = true;
				RunStarts();
				Send(b => Info(b).FixedUpdate);
				Physics2D.Simulate(Time.fixedDeltaTime);
				Time.inFixed = false;
			}
			RunStarts();
			Send(b => Info(b).Update);
			RunInvokes();
			RunCoroutines(Coroutine.Kind.Frame);
			Send(b => Info(b).LateUpdate);
			inEndOfFrame = true;
			RunCoroutines(Coroutine.Kind.EndOfFrame);
			inEndOfFrame = false;
			// Objects destroyed during this frame are torn down here, after the end-of-frame
			// coroutines have run. Unity destroys them before rendering, so there its
			// WaitForEndOfFrame coroutines no longer see them.
			ProcessDestroys();
			inFrame = false;
			Input.EndFrame();
			if (pendingScene != null)
				LoadPendingScene();
			PlayerPrefs.Flush();
		}

		// ---- messages ----
		internal sealed class TypeInfo
		{
			public Func<object, object> Awake, OnEnable, Start, Update, FixedUpdate, LateUpdate, OnDisable, OnDestroy;
			public MethodInfo OnLevelWasLoaded, OnApplicationPause;
		}
		static Dictionary<Type, TypeInfo> infos = new Dictionary<Type, TypeInfo>();
		static Dictionary<KeyValuePair<Type, string>, MethodInfo> methods = new Dictionary<KeyValuePair<Type, string>, MethodInfo>();

		internal static TypeInfo Info(MonoBehaviour b)
		{
			var t = b.GetType();
			if (infos.TryGetValue(t, out var i))
				return i;
			i = new TypeInfo();
			i.Awake = Make(FindMethod(t, "Awake", 0)); i.OnEnable = Make(FindMethod(t, "OnEnable", 0)); i.Start = Make(FindMethod(t, "Start", 0));
			i.Update = Make(FindMethod(t, "Update", 0)); i.FixedUpdate = Make(FindMethod(t, "FixedUpdate", 0)); i.LateUpdate = Make(FindMethod(t, "LateUpdate", 0));
			i.OnDisable = Make(FindMethod(t, "OnDisable", 0)); i.OnDestroy = Make(FindMethod(t, "OnDestroy", 0));
			i.OnLevelWasLoaded = FindMethod(t, "OnLevelWasLoaded", -1); i.OnApplicationPause = FindMethod(t, "OnApplicationPause", 1);
			infos[t] = i;
			return i;
		}

		// A method by name on the type or its bases (private ones too) taking argc parameters (-1: 0 or 1).
		internal static MethodInfo FindMethod(Type t, string name, int argc)
		{
			for (; t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
				foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (m.Name == name && !m.IsGenericMethodDefinition && (argc < 0 ? m.GetParameters().Length <= 1 : m.GetParameters().Length == argc))
						return m;
			return null;
		}

		internal static MethodInfo Method(Type t, string name)
		{
			var k = new KeyValuePair<Type, string>(t, name);
			if (!methods.TryGetValue(k, out var m))
				methods[k] = m = FindMethod(t, name, -1);
			return m;
		}

		static Func<object, object> Make(MethodInfo mi)
		{
			if (mi == null)
				return null;
			var p = Expression.Parameter(typeof(object));
			Expression call = Expression.Call(Expression.Convert(p, mi.DeclaringType), mi);
			call = mi.ReturnType == typeof(void) ? Expression.Block(call, Expression.Constant(null)) : (Expression)Expression.Convert(call, typeof(object));
			return Expression.Lambda<Func<object, object>>(call, p).Compile();
		}

		internal static void Call(MonoBehaviour b, Func<object, object> f)
		{
			if (f == null)
				return;
			try
			{
				var r = f(b);
				// Here any message whose method returns an IEnumerator is started as a coroutine,
				// Awake and Update included. Unity does this for Start, but it reports Awake,
				// Update and the other per-frame methods as unable to be coroutines.
				if (r is IEnumerator e)
					b.StartCoroutine(e);
			}
			catch (Exception ex) { LogException(ex); }
		}

		internal static object CallMethod(object target, MethodInfo m, object arg)
		{
			try { return m.Invoke(target, m.GetParameters().Length == 0 ? null : new[] { arg }); }
			catch (TargetInvocationException ex) { LogException(ex.InnerException); }
			catch (Exception ex) { LogException(ex); }
			return null;
		}

		internal static void LogException(Exception ex)
		{
			if (Exceptions.Count < 1000)
				Exceptions.Add(ex);
			Console.Error.WriteLine("Exception: " + ex);
		}

		static void Send(Func<MonoBehaviour, Func<object, object>> pick)
		{
			var arr = behaviours.ToArray();
			foreach (var b in arr)
			{
				if (b.destroyed || !b.startDone || !b.isActiveAndEnabled)
					continue;
				var f = pick(b);
				if (f != null)
					Call(b, f);
			}
		}

		static void RunStarts()
		{
			while (toStart.Count > 0)
			{
				var arr = toStart.ToArray();
				toStart.Clear();
				foreach (var b in arr)
				{
					if (b.destroyed || b.startDone)
						continue;
					if (!b.isActiveAndEnabled)
					{
						b.startQueued = false;
						continue;
					}
					b.startDone = true;
					Call(b, Info(b).Start);
				}
			}
		}

		internal static void SendAll(Func<TypeInfo, MethodInfo> pick, object arg)
		{
			foreach (var b in behaviours.ToArray())
			{
				var m = pick(Info(b));
				if (m != null && !b.destroyed && b.isActiveAndEnabled)
					CallMethod(b, m, arg);
			}
		}

		// ---- lifecycle ----
		internal static bool IsLive(GameObject g)
		{
			var t = g.transform;
			while (t.parentT != null)
				t = t.parentT;
			return !t.go.prefab && !g.destroyed;
		}

		// A component became active in the hierarchy (or was added to an active object).
		internal static void Activate(Component c)
		{
			if (c.destroyed)
				return;
			if (c is MonoBehaviour b)
			{
				if (!b.awoken)
				{
					b.awoken = true;
					behaviours.Add(b);
					Call(b, Info(b).Awake);
				}
				if (b.enabledFlag && !b.destroyed && b.gameObject.activeInHierarchy)
					Enable(b);
			}
		}

		internal static void Enable(MonoBehaviour b)
		{
			Call(b, Info(b).OnEnable);
			if (!b.startDone && !b.startQueued)
			{
				b.startQueued = true;
				toStart.Add(b);
			}
		}

		internal static void Deactivate(Component c)
		{
			if (c is MonoBehaviour b)
			{
				if (b.awoken && b.enabledFlag)
					Call(b, Info(b).OnDisable);
				b.StopAllCoroutines();
			}
		}

		// Sends activation changes to a subtree whose activeInHierarchy changed to 'on'.
		// (destroying: deactivate regardless of the flags)
		internal static void Propagate(GameObject g, bool on, bool destroying = false)
		{
			if (!IsLive(g))
				return;
			foreach (var c in g.comps.ToArray())
			{
				if (!destroying && on != g.activeInHierarchy)
					return;
				if (on) Activate(c); else Deactivate(c);
			}
			foreach (var ch in g.transform.children.ToArray())
				if (ch.go.activeSelf)
					Propagate(ch.go, on, destroying);
		}

		internal static void Destroy(Object o)
		{
			if ((object)o != null)
				toDestroy.Add(o);
		}

		static void ProcessDestroys()
		{
			while (toDestroy.Count > 0)
			{
				var arr = toDestroy.ToArray();
				toDestroy.Clear();
				foreach (var o in arr)
					DestroyNow(o);
			}
			if (anyDestroyed)
			{
				anyDestroyed = false;
				behaviours.RemoveAll(b => b.destroyed);
				coroutines.RemoveAll(c => c.done);
				invokes.RemoveAll(c => c.done || c.owner.destroyed);
			}
		}

		internal static void DestroyNow(Object o)
		{
			if ((object)o == null || o.destroyed)
				return;
			if (o is GameObject g)
			{
				bool live = IsLive(g);
				if (live && g.activeInHierarchy)
					Propagate(g, false, true);
				if (live)
					SendDestroy(g);
				g.transform.Detach();
				MarkDestroyed(g);
			}
			else if (o is Transform tr)
				DestroyNow(tr.go);
			else if (o is Component c)
			{
				if (c.go != null && IsLive(c.go))
				{
					if (c.go.activeInHierarchy)
						Deactivate(c);
					if (c is MonoBehaviour b && b.awoken)
						Call(b, Info(b).OnDestroy);
				}
				c.go?.comps.Remove(c);
				c.MarkDestroyed();
			}
			else
				o.destroyed = true;
			anyDestroyed = true;
		}

		static void SendDestroy(GameObject g)
		{
			foreach (var c in g.comps.ToArray())
				if (c is MonoBehaviour b && b.awoken && !b.destroyed)
					Call(b, Info(b).OnDestroy);
			foreach (var ch in g.transform.children.ToArray())
				SendDestroy(ch.go);
		}

		static void MarkDestroyed(GameObject g)
		{
			foreach (var ch in g.transform.children.ToArray())
				MarkDestroyed(ch.go);
			foreach (var c in g.comps)
				c.MarkDestroyed();
			g.destroyed = true;
			objects.Remove(g);
			anyDestroyed = true;
		}

		// ---- coroutines ----
		internal static void Advance(Coroutine c)
		{
			while (!c.done)
			{
				var e = c.stack.Peek();
				bool more;
				try { more = e.MoveNext(); }
				catch (Exception ex)
				{
					LogException(ex);
					c.Finish();
					return;
				}
				if (c.done)
					return;
				if (!more)
				{
					c.stack.Pop();
					if (c.stack.Count == 0)
						c.Finish();
					continue;
				}
				var y = e.Current;
				if (y is IEnumerator ie)
				{
					c.stack.Push(ie);
					continue;
				}
				c.Wait(y);
				return;
			}
		}

		static void RunCoroutines(Coroutine.Kind phase)
		{
			if (coroutines.Count == 0)
				return;
			foreach (var c in coroutines.ToArray())
			{
				if (c.done)
					continue;
				if (c.owner.destroyed || !c.owner.gameObject.activeInHierarchy)
				{
					c.Finish();
					continue;
				}
				if (c.Ready(phase))
					Advance(c);
			}
			coroutines.RemoveAll(c => c.done);
		}

		internal sealed class InvokeCall
		{
			public MonoBehaviour owner;
			public string name;
			public float time, rate;
			public bool done;
		}

		static void RunInvokes()
		{
			if (invokes.Count == 0)
				return;
			foreach (var i in invokes.ToArray())
			{
				if (i.done || i.owner.destroyed || Time.time < i.time)
					continue;
				if (i.rate > 0)
					i.time += i.rate;
				else
					i.done = true;
				var m = Method(i.owner.GetType(), i.name);
				if (m != null)
					CallMethod(i.owner, m, null);
			}
			invokes.RemoveAll(i => i.done || i.owner.destroyed);
		}

		// ---- scenes ----
		internal static void LoadPendingScene()
		{
			var name = pendingScene;
			pendingScene = null;
			int idx = scenes.FindIndex(s => s.Key == name);
			if (idx < 0)
			{
				Debug.LogError("Scene '" + name + "' couldn't be loaded: no builder registered");
				return;
			}
			foreach (var g in objects.ToArray())
				if (!g.destroyed && g.transform.parentT == null && !g.prefab && !g.keep)
					DestroyNow(g);
			toStart.RemoveAll(b => b.destroyed);
			SceneManagement.SceneManager.active = new SceneManagement.Scene(name, idx);
			try { scenes[idx].Value(); }
			catch (Exception ex) { LogException(ex); }
			SendAll(i => i.OnLevelWasLoaded, idx);
		}
	}
}

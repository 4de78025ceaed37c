// Stand-in for Unity's 2D physics: Rigidbody2D moved each FixedUpdate (velocity, gravity, drag, forces), box colliders,
// a falling body resting on static colliders, Physics2D.Linecast against the colliders on the given layers, LayerMask with named layers (the start may register more).
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Bodies have no mass, so forces act as on a body of mass 1, and the only contact response is
	/// landing on top of static colliders, while Unity also pushes overlapping bodies apart and
	/// sends collision messages.
	/// </summary>
	public enum ForceMode2D { Force, Impulse }

	public struct LayerMask
	{
		static Dictionary<string, int> layers;
		public int value;
		public static implicit operator int(LayerMask m) { return m.value; }
		public static implicit operator LayerMask(int v) { return new LayerMask { value = v }; }

		static Dictionary<string, int> Layers { get { if (layers == null) ResetLayers(); return layers; } }
		internal static void ResetLayers()
		{
			layers = new Dictionary<string, int> { { "Default", 0 }, { "TransparentFX", 1 }, { "Ignore Raycast", 2 }, { "Water", 4 }, { "UI", 5 }, { "Ground", 8 } };
		}

		public static void Register(string name, int layer) { Layers[name] = layer; }
		public static int NameToLayer(string layerName) { return Layers.TryGetValue(layerName, out var l) ? l : -1; }
		public static int GetMask(params string[] layerNames)
		{
			int m = 0;
			foreach (var n in layerNames)
			{
				int l = NameToLayer(n);
				if (l >= 0) m |= 1 << l;
			}
			return m;
		}
	}

	public struct RaycastHit2D
	{
		public Collider2D collider { get; internal set; }
		public Vector2 point { get; internal set; }
		public static implicit operator bool(RaycastHit2D hit) { return hit.collider != null; }
	}

	public class Rigidbody2D : Component
	{
		Vector2 force;
		public Vector2 velocity;
		public float drag, gravityScale = 1;
		public bool isKinematic, freezeRotation;
		Vector2 position { get { return transform.position; } set { transform.position = new Vector3(value.x, value.y, transform.position.z); } }

		public Rigidbody2D() { Engine.bodies.Add(this); }

		public void AddForce(Vector2 f) { AddForce(f, ForceMode2D.Force); }
		public void AddForce(Vector2 f, ForceMode2D mode)
		{
			if (mode == ForceMode2D.Impulse) velocity += f;
			else force += f;
		}

		internal void Simulate(float dt)
		{
			// A kinematic body is out of physics control (Unity 5's isKinematic): only scripts move it.
			if (isKinematic)
			{
				force = Vector2.zero;
				return;
			}
			velocity += (Physics2D.gravity * gravityScale + force) * dt;
			velocity *= Mathf.Clamp01(1 - drag * dt);
			force = Vector2.zero;
			position += velocity * dt;
			Land();
		}

		// A falling body's colliders come to rest on top of the static colliders (ones without a body) they reach.
		void Land()
		{
			foreach (var c in GetComponents<Collider2D>())
				foreach (var s in Engine.colliders)
				{
					if (velocity.y > 0 || s.destroyed || !s.enabled || !s.gameObject.activeInHierarchy || !Engine.IsLive(s.gameObject) || s.attachedRigidbody != null)
						continue;
					Bounds b = c.bounds, sb = s.bounds;
					if (b.min.y < sb.max.y && b.max.y > sb.max.y && b.max.x > sb.min.x && b.min.x < sb.max.x)
					{
						position += new Vector2(0, sb.max.y - b.min.y);
						velocity.y = 0;
					}
				}
		}
	}

	public class Collider2D : Behaviour
	{
		public Vector2 offset;
		public Collider2D() { Engine.colliders.Add(this); }
		public Rigidbody2D attachedRigidbody { get { return GetComponentInParent<Rigidbody2D>(); } }
		protected virtual Vector2 LocalSize { get { return Vector2.zero; } }
		public Bounds bounds
		{
			get
			{
				// Bounds here scale with the transform but ignore its rotation, whereas Unity's
				// bounds enclose the rotated shape; Land and Linecast both test these axis-aligned
				// boxes, not the collider's own shape.
				var s = Vector3.Scale(LocalSize, transform.lossyScale);
				return new Bounds(transform.TransformPoint(offset), new Vector3(Mathf.Abs(s.x), Mathf.Abs(s.y), 0));
			}
		}
	}

	public class BoxCollider2D : Collider2D
	{
		public Vector2 size = Vector2.one;
		protected override Vector2 LocalSize { get { return size; } }
	}

	public static class Physics2D
	{
		public static Vector2 gravity = new Vector2(0, -9.81f);

		internal static void Simulate(float dt)
		{
			if (Engine.bodies.Count == 0)
				return;
			Engine.bodies.RemoveAll(b => b.destroyed);
			foreach (var b in Engine.bodies.ToArray())
				if (b.gameObject.activeInHierarchy && Engine.IsLive(b.gameObject))
					b.Simulate(dt);
		}

		// The nearest active collider on the layers whose bounds the segment crosses (slab test).
		public static RaycastHit2D Linecast(Vector2 start, Vector2 end, int layerMask)
		{
			Engine.colliders.RemoveAll(c => c.destroyed);
			var best = new RaycastHit2D();
			float bestT = float.MaxValue;
			var d = end - start;
			foreach (var c in Engine.colliders)
			{
				if (!c.isActiveAndEnabled || (layerMask & (1 << c.gameObject.layer)) == 0 || !Engine.IsLive(c.gameObject))
					continue;
				var b = c.bounds;
				float t0 = 0, t1 = 1;
				for (int i = 0; i < 2 && t0 <= t1; i++)
				{
					float o = start[i], dir = d[i], mn = b.min[i], mx = b.max[i];
					if (Mathf.Abs(dir) < 1e-9f)
					{
						if (o < mn || o > mx) t0 = 2;
						continue;
					}
					float a = (mn - o) / dir, e = (mx - o) / dir;
					if (a > e) { var tmp = a; a = e; e = tmp; }
					t0 = Mathf.Max(t0, a);
					t1 = Mathf.Min(t1, e);
				}
				if (t0 <= t1 && t0 < bestT)
				{
					bestT = t0;
					best = new RaycastHit2D { collider = c, point = start + d * t0 };
				}
			}
			return best;
		}
	}
}

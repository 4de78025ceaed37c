// Stand-in for Unity's Camera, Renderer, SpriteRenderer, AudioClip, AudioSource, AudioListener, Animator and ParticleSystem:
// they keep their state so it can be read back; nothing is drawn or heard.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	// An orthographic camera looking along its forward axis.
	public class Camera : Behaviour
	{
		public float orthographicSize = 5, nearClipPlane = 0.3f;
		public RenderTexture targetTexture;

		// The enabled camera tagged MainCamera (or, failing that, the first enabled camera).
		public static Camera main
		{
			get
			{
				Camera first = null;
				foreach (var c in Object.FindObjectsOfType<Camera>())
					if (c.enabled)
					{
						if (c.tag == "MainCamera")
							return c;
						first = first ?? c;
					}
				return first;
			}
		}
		// Rendering into a render texture creates it, as Unity does on first use.
		public void Render() { if (targetTexture != null) targetTexture.Create(); }

		public Vector3 ScreenToWorldPoint(Vector3 p)
		{
			float w = targetTexture != null ? targetTexture.width : Screen.width, h = targetTexture != null ? targetTexture.height : Screen.height;
			return transform.TransformPoint(new Vector3((p.x / w * 2 - 1) * orthographicSize * w / h, (p.y / h * 2 - 1) * orthographicSize, p.z));
		}
		public Ray ScreenPointToRay(Vector3 p) { return new Ray(ScreenToWorldPoint(new Vector3(p.x, p.y, nearClipPlane)), transform.forward); }
	}

	public class Renderer : Component
	{
		public bool enabled = true;
		public string sortingLayerName = "Default";
	}

	public class SpriteRenderer : Renderer
	{
		public Sprite sprite;
		public Color color = Color.white;
		public Bounds bounds
		{
			get
			{
				var s = sprite != null ? sprite.bounds.size : Vector3.zero;
				return new Bounds(transform.position, Vector3.Scale(s, transform.lossyScale));
			}
		}
	}

	public class AudioClip : Object
	{
		public float length { get; internal set; }
	}

	// Playback is simulated with time: a clip plays for its length (a blank clip for the frame of Play), or until stopped when looping.
	public class AudioSource : Behaviour
	{
		float startTime = -1, pausedAt = -1;
		int playFrame = -1;
		public AudioClip clip;
		public float volume = 1, pitch = 1;
		public bool loop;
		public bool isPlaying
		{
			get
			{
				if (startTime < 0 || pausedAt >= 0)
					return false;
				if (!loop && Time.frameCount != playFrame && (clip == null || Time.unscaledTime - startTime >= clip.length / Mathf.Max(0.01f, Mathf.Abs(pitch))))
					startTime = -1;
				return startTime >= 0;
			}
		}
		public void Play() { startTime = Time.unscaledTime; playFrame = Time.frameCount; pausedAt = -1; }
		public void PlayOneShot(AudioClip c) { }
		public void Stop() { startTime = -1; pausedAt = -1; }
		public void Pause() { if (startTime >= 0) pausedAt = Time.unscaledTime; }
		public void UnPause() { if (pausedAt >= 0) { startTime += Time.unscaledTime - pausedAt; pausedAt = -1; } }
	}

	public class AudioListener : Behaviour
	{
		public static float volume = 1;
	}

	public enum AnimatorCullingMode { AlwaysAnimate, CullUpdateTransforms, CullCompletely }

	public struct AnimatorStateInfo
	{
		internal int hash;
		internal float start, length;
		public float normalizedTime { get { return length <= 0 ? 1 : (Time.time - start) / length; } }
		public int nameHash { get { return hash; } }
	}

	// Keeps the state played and the float parameters; a state lasts one second (scaled by speed).
	public class Animator : Behaviour
	{
		Dictionary<string, float> floats = new Dictionary<string, float>();
		AnimatorStateInfo state;
		public float speed = 1;
		public AnimatorCullingMode cullingMode;

		public void Play(string stateName, int layer, float normalizedTime) { Play(stateName.GetHashCode(), layer, normalizedTime); }
		// A hash of 0 keeps the current state and sets its time.
		public void Play(int stateNameHash, int layer, float normalizedTime)
		{
			if (stateNameHash != 0)
				state.hash = stateNameHash;
			state.length = 1 / Mathf.Max(0.0001f, Mathf.Abs(speed));
			state.start = Time.time - normalizedTime * state.length;
		}
		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { return state; }
		public void SetFloat(string name, float value) { floats[name] = value; }
		public float GetFloat(string name) { return floats.TryGetValue(name, out var v) ? v : 0; }
	}

	// Keeps its particles as data (emissionRate is only kept): Emit adds them, Get/SetParticles read and write them; emitted particles move and live for five seconds.
	public class ParticleSystem : Component
	{
		public struct Particle
		{
			public Vector3 position, velocity;
			public float remainingLifetime;
		}

		public struct EmitParams
		{
			public Vector3 position, velocity;
		}

		List<Particle> particles = new List<Particle>();
		float lastUpdate;
		public float emissionRate = 10;

		void Age()
		{
			float d = Time.time - lastUpdate;
			lastUpdate = Time.time;
			if (d <= 0)
				return;
			for (int i = particles.Count - 1; i >= 0; i--)
			{
				var p = particles[i];
				p.remainingLifetime -= d;
				p.position += p.velocity * d;
				if (p.remainingLifetime <= 0) particles.RemoveAt(i); else particles[i] = p;
			}
		}

		public int particleCount { get { Age(); return particles.Count; } }
		public void Emit(EmitParams e, int count)
		{
			Age();
			for (int i = 0; i < count; i++)
				particles.Add(new Particle { position = e.position, velocity = e.velocity, remainingLifetime = 5 });
		}
		public int GetParticles(Particle[] dest)
		{
			Age();
			int n = Math.Min(dest.Length, particles.Count);
			particles.CopyTo(0, dest, 0, n);
			return n;
		}
		public void SetParticles(Particle[] src, int size)
		{
			particles.Clear();
			for (int i = 0; i < size && i < src.Length; i++)
				if (src[i].remainingLifetime > 0)
					particles.Add(src[i]);
			lastUpdate = Time.time;
		}
		// Nothing is emitted by rate here, so stopping leaves the particles as they are.
		public void Stop() { }
	}
}

// Stand-in for Unity's Camera, Renderer, SpriteRenderer, AudioClip, AudioSource, AudioListener, Animator and ParticleSystem:
// they keep their state so it can be read back; nothing is drawn or heard.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }

	public class Camera : Behaviour
	{
		public float orthographicSize = 5, fieldOfView = 60, nearClipPlane = 0.3f, farClipPlane = 1000, depth, aspect = 16f / 9;
		public bool orthographic = true;
		public Color backgroundColor = Color.black;
		public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
		public int cullingMask = -1;
		public RenderTexture targetTexture;
		public Rect rect = new Rect(0, 0, 1, 1);

		// The enabled camera tagged MainCamera (or, failing that, the first enabled camera).
		public static Camera main
		{
			get
			{
				Camera first = null;
				foreach (var c in Object.FindObjectsOfType<Camera>())
					if (c.enabled)
					{
						if (c.CompareTag("MainCamera"))
							return c;
						first = first ?? c;
					}
				return first;
			}
		}
		public static Camera[] allCameras { get { return Array.FindAll(Object.FindObjectsOfType<Camera>(), c => c.enabled); } }
		public int pixelWidth { get { return targetTexture != null ? targetTexture.width : Screen.width; } }
		public int pixelHeight { get { return targetTexture != null ? targetTexture.height : Screen.height; } }
		public void Render() { targetTexture?.Create(); }

		float HalfH { get { return orthographic ? orthographicSize : nearClipPlane * Mathf.Tan(fieldOfView * Mathf.Deg2Rad / 2); } }
		float Aspect { get { return (float)pixelWidth / pixelHeight; } }

		public Vector3 WorldToScreenPoint(Vector3 p)
		{
			var l = transform.InverseTransformPoint(p);
			float s = orthographic ? 1 : (l.z == 0 ? 1 : nearClipPlane / l.z);
			float h = HalfH;
			return new Vector3((l.x * s / (h * Aspect) + 1) / 2 * pixelWidth, (l.y * s / h + 1) / 2 * pixelHeight, l.z);
		}
		public Vector3 WorldToViewportPoint(Vector3 p) { var s = WorldToScreenPoint(p); return new Vector3(s.x / pixelWidth, s.y / pixelHeight, s.z); }
		public Vector3 ScreenToWorldPoint(Vector3 p)
		{
			float h = HalfH, x = (p.x / pixelWidth * 2 - 1) * h * Aspect, y = (p.y / pixelHeight * 2 - 1) * h;
			float s = orthographic ? 1 : p.z / nearClipPlane;
			return transform.TransformPoint(new Vector3(x * s, y * s, p.z));
		}
		public Vector3 ViewportToWorldPoint(Vector3 p) { return ScreenToWorldPoint(new Vector3(p.x * pixelWidth, p.y * pixelHeight, p.z)); }
		public Vector3 ScreenToViewportPoint(Vector3 p) { return new Vector3(p.x / pixelWidth, p.y / pixelHeight, p.z); }
		public Ray ScreenPointToRay(Vector3 p)
		{
			var near = ScreenToWorldPoint(new Vector3(p.x, p.y, nearClipPlane));
			return new Ray(near, orthographic ? transform.forward : near - transform.position);
		}
	}

	public class Material : Object
	{
		public Color color = Color.white;
		public Texture mainTexture;
		public Shader shader;
		public Material(Shader shader) { this.shader = shader; }
		public Material(Material source) { color = source.color; mainTexture = source.mainTexture; shader = source.shader; }
		public void SetColor(string name, Color value) { color = value; }
		public Color GetColor(string name) { return color; }
		public void SetFloat(string name, float value) { }
	}

	public class Shader : Object
	{
		public static Shader Find(string name) { return new Shader { name = name }; }
	}

	public class Renderer : Component
	{
		public bool enabled = true;
		public string sortingLayerName = "Default";
		public int sortingOrder, sortingLayerID;
		public Material material = new Material((Shader)null), sharedMaterial;
		public bool isVisible { get { return enabled && gameObject.activeInHierarchy; } }
		public Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
	}

	public class SpriteRenderer : Renderer
	{
		public Sprite sprite;
		public Color color = Color.white;
		public bool flipX, flipY;
		public new Bounds bounds
		{
			get
			{
				var s = sprite != null ? sprite.bounds.size : Vector3.zero;
				return new Bounds(transform.position, Vector3.Scale(s, transform.lossyScale));
			}
		}
	}

	public class LineRenderer : Renderer { }
	public class MeshRenderer : Renderer { }

	public class AudioClip : Object
	{
		public float length { get; private set; }
		public int samples, channels = 1, frequency = 44100;
		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) { return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, length = (float)lengthSamples / frequency }; }
	}

	// Playback is simulated with time: a clip plays for its length (a blank clip for the frame of Play), or until stopped when looping.
	public class AudioSource : Behaviour
	{
		float startTime = -1, pausedAt = -1;
		int playFrame = -1;
		public AudioClip clip;
		public float volume = 1, pitch = 1, time;
		public bool loop, mute, playOnAwake = true;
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
		public void Play(ulong delay) { Play(); }
		public void PlayDelayed(float delay) { Play(); }
		public void PlayOneShot(AudioClip c) { }
		public void PlayOneShot(AudioClip c, float volumeScale) { }
		public void Stop() { startTime = -1; pausedAt = -1; }
		public void Pause() { if (startTime >= 0) pausedAt = Time.unscaledTime; }
		public void UnPause() { if (pausedAt >= 0) { startTime += Time.unscaledTime - pausedAt; pausedAt = -1; } }
		internal override void OnActivated(bool on)
		{
			if (on && playOnAwake && clip != null && enabled) Play();
			else if (!on) Stop();
		}
		public static void PlayClipAtPoint(AudioClip clip, Vector3 position) { }
	}

	public class AudioListener : Behaviour
	{
		public static float volume = 1;
		public static bool pause;
	}

	public enum AnimatorCullingMode { AlwaysAnimate, CullUpdateTransforms, CullCompletely }

	public struct AnimatorStateInfo
	{
		internal int hash;
		internal float start, length;
		internal bool looping;
		public float normalizedTime { get { return length <= 0 ? 1 : (Time.time - start) / length; } }
		public int shortNameHash { get { return hash; } }
		public int nameHash { get { return hash; } }
		public int fullPathHash { get { return hash; } }
		public bool loop { get { return looping; } }
		public bool IsName(string name) { return Animator.StringToHash(name) == hash || Animator.StringToHash(name.Substring(name.LastIndexOf('.') + 1)) == hash; }
	}

	// Keeps the state played and the parameters; a state lasts Animator.stateLength seconds (scaled by speed).
	public class Animator : Behaviour
	{
		public static float stateLength = 1;
		Dictionary<int, float> floats = new Dictionary<int, float>();
		Dictionary<int, int> ints = new Dictionary<int, int>();
		Dictionary<int, bool> bools = new Dictionary<int, bool>();
		AnimatorStateInfo state;
		public float speed = 1;
		public AnimatorCullingMode cullingMode;
		public bool applyRootMotion;
		public string currentState { get; private set; }

		public static int StringToHash(string name) { unchecked { int h = 17; foreach (var c in name) h = h * 31 + c; return h; } }
		public void Play(string stateName) { Play(stateName, -1, 0); }
		public void Play(string stateName, int layer) { Play(stateName, layer, 0); }
		public void Play(string stateName, int layer, float normalizedTime)
		{
			currentState = stateName;
			float len = stateLength / Mathf.Max(0.0001f, Mathf.Abs(speed));
			state = new AnimatorStateInfo { hash = StringToHash(stateName), length = len, start = Time.time - normalizedTime * len };
		}
		// A hash of 0 keeps the current state and sets its time.
		public void Play(int stateNameHash, int layer, float normalizedTime)
		{
			if (stateNameHash != 0)
				state.hash = stateNameHash;
			state.length = stateLength / Mathf.Max(0.0001f, Mathf.Abs(speed));
			state.start = Time.time - normalizedTime * state.length;
		}
		public void CrossFade(string stateName, float transitionDuration) { Play(stateName); }
		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { return state; }
		public void SetFloat(string name, float value) { floats[StringToHash(name)] = value; }
		public void SetFloat(int id, float value) { floats[id] = value; }
		public float GetFloat(string name) { return floats.TryGetValue(StringToHash(name), out var v) ? v : 0; }
		public float GetFloat(int id) { return floats.TryGetValue(id, out var v) ? v : 0; }
		public void SetInteger(string name, int value) { ints[StringToHash(name)] = value; }
		public int GetInteger(string name) { return ints.TryGetValue(StringToHash(name), out var v) ? v : 0; }
		public void SetBool(string name, bool value) { bools[StringToHash(name)] = value; }
		public bool GetBool(string name) { return bools.TryGetValue(StringToHash(name), out var v) && v; }
		public void SetTrigger(string name) { bools[StringToHash(name)] = true; }
		public void ResetTrigger(string name) { bools[StringToHash(name)] = false; }
	}

	// Keeps its particles as data: Emit adds them, Get/SetParticles read and write them; emitted particles live for startLifetime.
	public class ParticleSystem : Component
	{
		public struct Particle
		{
			public Vector3 position, velocity;
			public float startSize, remainingLifetime, startLifetime, rotation;
			public Color32 startColor;
			public float lifetime { get { return remainingLifetime; } set { remainingLifetime = value; } }
			public Color32 color { get { return startColor; } set { startColor = value; } }
			public float size { get { return startSize; } set { startSize = value; } }
		}

		public struct EmitParams
		{
			public Vector3 position, velocity;
			public float startSize, startLifetime;
			public Color32 startColor;
		}

		List<Particle> particles = new List<Particle>();
		float lastUpdate;
		bool playing = true;
		public float emissionRate = 10, startLifetime = 5, startSize = 1, startSpeed = 5, playbackSpeed = 1;
		public Color startColor = Color.white;
		public int maxParticles = 1000;
		public bool loop = true;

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
		public bool isPlaying { get { return playing; } }
		public bool isStopped { get { return !playing; } }
		public void Emit(int count)
		{
			Age();
			for (int i = 0; i < count && particles.Count < maxParticles; i++)
				particles.Add(new Particle { position = transform.position, startSize = startSize, remainingLifetime = startLifetime, startLifetime = startLifetime, startColor = startColor });
		}
		public void Emit(EmitParams p, int count)
		{
			Age();
			for (int i = 0; i < count && particles.Count < maxParticles; i++)
				particles.Add(new Particle { position = p.position, velocity = p.velocity, startSize = p.startSize, remainingLifetime = p.startLifetime, startLifetime = p.startLifetime, startColor = p.startColor });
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
		public void Play() { playing = true; }
		public void Play(bool withChildren) { playing = true; }
		public void Stop() { playing = false; }
		public void Stop(bool withChildren) { playing = false; }
		public void Pause() { playing = false; }
		public void Clear() { particles.Clear(); }
		public void Simulate(float t) { }
	}
}

// Stand-in for Unity's Time: simulated frame time advanced by Engine.Step(dt).
namespace UnityEngine
{
	public static class Time
	{
		static float t, dt, udt, ut, fixedT;
		internal static bool inFixed;
		public static float timeScale = 1;
		public static float fixedDeltaTime = 0.02f;
		public static float maximumDeltaTime = 1f / 3;
		public static float time { get { return inFixed ? fixedT : t; } }
		public static float deltaTime { get { return inFixed ? fixedDeltaTime : dt; } }
		public static float fixedTime { get { return fixedT; } }
		public static float unscaledTime { get { return ut; } }
		public static float unscaledDeltaTime { get { return udt; } }
		public static float realtimeSinceStartup { get { return ut; } }
		public static float timeSinceLevelLoad { get { return t; } }
		public static float smoothDeltaTime { get { return dt; } }
		public static int frameCount { get; private set; }

		internal static void Advance(float d)
		{
			frameCount++;
			udt = d;
			ut += d;
			dt = Mathf.Min(d, maximumDeltaTime) * timeScale;
			t += dt;
			fixedT = t;
		}

		internal static void Reset()
		{
			t = dt = udt = ut = fixedT = 0;
			timeScale = 1;
			fixedDeltaTime = 0.02f;
			frameCount = 0;
			inFixed = false;
		}
	}
}

// Stand-in for Unity's Time: simulated frame time advanced by Engine.Step(dt); in FixedUpdate, time is the fixed step's time.
namespace UnityEngine
{
	public static class Time
	{
		static double t, ut, fixedT;
		static float dt, udt;
		internal static bool inFixed;
		public static float timeScale = 1;
		public static float fixedDeltaTime = 0.02f;
		const float maximumDeltaTime = 1f / 3;
		public static float time { get { return (float)(inFixed ? fixedT : t); } }
		public static float deltaTime { get { return inFixed ? fixedDeltaTime : dt; } }
		public static float unscaledTime { get { return (float)ut; } }
		public static float unscaledDeltaTime { get { return udt; } }
		public static float realtimeSinceStartup { get { return (float)ut; } }
		public static int frameCount { get; private set; }

		internal static void Advance(float d)
		{
			frameCount++;
			udt = d;
			ut += d;
			dt = Mathf.Min(d, maximumDeltaTime) * timeScale;
			t += dt;
		}

		// The next fixed step, if one is due before the frame's time.
		internal static bool NextFixed(int steps)
		{
			if (fixedT + fixedDeltaTime > t + 1e-6)
				return false;
			if (steps >= 10)
			{
				fixedT = t;
				return false;
			}
			fixedT += fixedDeltaTime;
			return true;
		}

		internal static void Reset()
		{
			t = ut = fixedT = 0;
			dt = udt = 0;
			timeScale = 1;
			fixedDeltaTime = 0.02f;
			frameCount = 0;
			inFixed = false;
		}
	}
}

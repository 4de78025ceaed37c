// Stand-in for Unity's Random: seeded pseudo-random numbers (Engine.Reset seeds it the same way each time).
namespace UnityEngine
{
	public static class Random
	{
		static System.Random rng = new System.Random(12345);
		public static void InitState(int seed) { rng = new System.Random(seed); }
		public static int seed { set { InitState(value); } }
		public static float value { get { return (float)rng.NextDouble(); } }
		public static float Range(float min, float max) { return min + (float)rng.NextDouble() * (max - min); }
		public static int Range(int min, int max) { return max <= min ? min : rng.Next(min, max); }
		public static Vector2 insideUnitCircle { get { var a = value * Mathf.PI * 2; return new Vector2(Mathf.Cos(a), Mathf.Sin(a)) * Mathf.Sqrt(value); } }
		public static Vector3 onUnitSphere { get { return new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f)).normalized; } }
		public static Vector3 insideUnitSphere { get { return onUnitSphere * value; } }
		public static Quaternion rotation { get { return Quaternion.Euler(Range(0f, 360f), Range(0f, 360f), Range(0f, 360f)); } }
	}
}

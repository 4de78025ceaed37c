// Stand-in for Unity's Random: seeded pseudo-random numbers (Engine.Reset seeds it the same way each time).
namespace UnityEngine
{
	public static class Random
	{
		static System.Random rng = new System.Random(12345);
		public static void InitState(int seed) { rng = new System.Random(seed); }
		public static float value { get { return (float)rng.NextDouble(); } }
		public static float Range(float min, float max) { return min + (float)rng.NextDouble() * (max - min); }
		public static int Range(int min, int max) { return max <= min ? min : rng.Next(min, max); }
	}
}

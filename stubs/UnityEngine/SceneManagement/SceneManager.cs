// Stand-in for Unity's UnityEngine.SceneManagement: scenes are built by the builders that the start registers (Engine.RegisterScene).
namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		public string name { get; private set; }
		public int buildIndex { get; private set; }
		internal Scene(string name, int index) { this.name = name; buildIndex = index; }
	}

	public static class SceneManager
	{
		internal static Scene active = new Scene(null, -1);
		public static Scene GetActiveScene() { return active; }

		// Loads at the end of the current frame (or at the start of the next Step when called between frames).
		public static void LoadScene(string sceneName) { Engine.pendingScene = sceneName; }
	}
}

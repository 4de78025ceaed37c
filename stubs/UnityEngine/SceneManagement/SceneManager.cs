// Stand-in for Unity's UnityEngine.SceneManagement: scenes are built by the builders that the start registers (Engine.RegisterScene).
using System;
using System.Linq;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single, Additive }

	public struct Scene
	{
		public string name { get; private set; }
		public int buildIndex { get; private set; }
		internal Scene(string name, int index) { this.name = name; buildIndex = index; }
		public bool isLoaded { get { return name != null; } }
		public bool IsValid() { return name != null; }
		public GameObject[] GetRootGameObjects() { return Engine.objects.Where(g => !g.destroyed && !g.prefab && g.transform.parentT == null).ToArray(); }
	}

	public static class SceneManager
	{
		internal static Scene active = new Scene(null, -1);
		public static event Action<Scene, LoadSceneMode> sceneLoaded;
		public static int sceneCount { get { return active.isLoaded ? 1 : 0; } }
		public static int sceneCountInBuildSettings { get { return Engine.scenes.Count; } }
		public static Scene GetActiveScene() { return active; }

		// Loads at the end of the current frame (or at the start of the next Step when called between frames).
		public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }
		public static void LoadScene(string sceneName, LoadSceneMode mode) { Engine.pendingScene = sceneName; }
		public static void LoadScene(int sceneBuildIndex) { Engine.pendingScene = Engine.scenes[sceneBuildIndex].Key; }
		public static AsyncOperation LoadSceneAsync(string sceneName)
		{
			var op = new AsyncOperation();
			LoadScene(sceneName);
			sceneLoaded += Done;
			void Done(Scene s, LoadSceneMode m) { op.isDone = true; sceneLoaded -= Done; }
			return op;
		}

		internal static void RaiseLoaded() { sceneLoaded?.Invoke(active, LoadSceneMode.Single); }
	}
}

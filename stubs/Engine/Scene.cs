// Stand-in for UnityEngine.SceneManagement and AsyncOperation (plain engine stand-in for running
// the game without Unity). A load happens after the current frame through Engine.sceneBuilder.
namespace UnityEngine {
	public class AsyncOperation {
		internal bool done;
		public bool isDone { get { return done; } }
		public float progress { get { return done ? 1f : 0f; } }
	}
}

namespace UnityEngine.SceneManagement {
	public enum LoadSceneMode {
		Single,
		Additive
	}

	public struct Scene {
		public string name { get; internal set; }
	}

	public static class SceneManager {
		public static void LoadScene(string sceneName) {
			Engine.QueueLoad(sceneName, LoadSceneMode.Single);
		}

		public static AsyncOperation LoadSceneAsync(string sceneName) {
			return Engine.QueueLoad(sceneName, LoadSceneMode.Single);
		}

		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) {
			return Engine.QueueLoad(sceneName, mode);
		}

		// The last scene loaded in Single mode.
		public static Scene GetActiveScene() {
			return new Scene { name = Engine.activeScene };
		}
	}
}

// Stand-in for the Unity engine's UnityEngine.SceneManagement. Scenes hold no content here: loading
// one, at the end of the frame, destroys every root object not kept with DontDestroyOnLoad and makes
// the new scene the active one.
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		readonly string sceneName;
		readonly int index;

		internal Scene(string name, int buildIndex)
		{
			sceneName = name;
			index = buildIndex;
		}

		public string name { get { return sceneName; } }
		public int buildIndex { get { return index; } }
	}

	public static class SceneManager
	{
		static Scene active = new Scene("Main", 0);

		public static Scene GetActiveScene()
		{
			return active;
		}

		public static void LoadScene(string sceneName)
		{
			LoadSceneAsync(sceneName);
		}

		public static AsyncOperation LoadSceneAsync(string sceneName)
		{
			EngineLoop.pendingScene = sceneName;
			EngineLoop.pendingSceneOperation = new AsyncOperation();
			return EngineLoop.pendingSceneOperation;
		}

		internal static void Switch()
		{
			string sceneName = EngineLoop.pendingScene;
			AsyncOperation op = EngineLoop.pendingSceneOperation;
			EngineLoop.pendingScene = null;
			EngineLoop.pendingSceneOperation = null;
			foreach (GameObject go in EngineLoop.AllGameObjects())
			{
				if (!go.destroyed && go.transform.parentValue == null && !go.keepOnLoad) Object.DestroyImmediate(go);
			}
			active = new Scene(sceneName, active.buildIndex + 1);
			op.isDone = true;
		}
	}
}

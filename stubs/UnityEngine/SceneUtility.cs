// Stand-in for Unity's SceneManagement.SceneUtility: build scenes' paths by build index (as SceneManager.SetBuildScenes names them).
namespace UnityEngine.SceneManagement
{
	public static class SceneUtility
	{
		public static string GetScenePathByBuildIndex(int buildIndex) { return SceneManager.BuildScenePath(buildIndex); }
	}
}

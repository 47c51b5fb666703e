using AM;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace GameHost
{
	/// <summary>Build scene 0 as the game's scene holds it: one GameObject with AM.Bootstrap and its elements in order.</summary>
	public static class StartScene
	{
		public const string Name = "Bootstrap";

		public static void Register()
		{
			SceneManager.SetBuildScenes(Name);
			SceneManager.SetSceneBuilder(Name, Build);
		}

		static void Build()
		{
			var go = new GameObject("Bootstrap");
			go.SetActive(false);
			go.AddComponent<Bootstrap>();
			go.AddComponent<AndroidBootstrap>();
			go.SetActive(true);
		}
	}
}

// Stand-in for UnityEngine.SceneManagement.SceneManager (Unity engine): loads the scenes the host registered with Engine.RegisterScene.
namespace UnityEngine.SceneManagement
{
	public class SceneManager
	{
		public static void LoadScene(int sceneBuildIndex) { Engine.RequestScene(sceneBuildIndex, false); }
		public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) { return Engine.RequestScene(sceneBuildIndex, true); }
	}
}

// Scene 0 of the build, as Unity would load it: LoadingScene with the loading screen and its slider.
using UnityEngine;

public static class SceneLoading
{
	public static void Build()
	{
		GameObject canvas = SceneGame.New("Canvas", null, typeof(RectTransform), typeof(Canvas));
		ScreenLoading screenLoading = SceneGame.New("ScreenLoading", canvas.transform, typeof(RectTransform), typeof(ScreenLoading)).GetComponent<ScreenLoading>();
		LoadingScene loadingScene = SceneGame.New("LoadingScene", null, typeof(LoadingScene)).GetComponent<LoadingScene>();
		loadingScene.screenLoading = screenLoading;
		canvas.SetActive(true);
		loadingScene.gameObject.SetActive(true);
	}
}

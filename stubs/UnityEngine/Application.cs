// Stand-in for UnityEngine.Application (Unity engine): paths, version, language, URL and level loading.
using System;
using System.IO;

namespace UnityEngine
{
	public class Application
	{
		/// <summary>
		/// Always English in this stub, where Unity reports the device's language.
		/// </summary>
		public static SystemLanguage systemLanguage { get; } = SystemLanguage.English;
		public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
		public static int targetFrameRate { get; set; } = -1;
		public static string version { get { return "1.0"; } }
		public static string dataPath { get { return AppContext.BaseDirectory; } }

		public static string persistentDataPath
		{
			get
			{
				string path = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
				if (string.IsNullOrEmpty(path)) path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "game");
				Directory.CreateDirectory(path);
				return path;
			}
		}

		/// <summary>
		/// Only logs the address here; Unity opens it in the browser.
		/// </summary>
		public static void OpenURL(string url) { Debug.Log("OpenURL: " + url); }
		public static void Quit() { Debug.Log("Application.Quit"); Engine.QuitRequested = true; }

		[Obsolete] public static void LoadLevel(int index) { SceneManagement.SceneManager.LoadScene(index); }
		[Obsolete] public static AsyncOperation LoadLevelAsync(int index) { return SceneManagement.SceneManager.LoadSceneAsync(index); }
	}

	public enum NetworkReachability { NotReachable = 0, ReachableViaLocalAreaNetwork = 2 }

	public enum SystemLanguage { English = 10, Portuguese = 28, Spanish = 34 }
}

using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// One run of the program as a player starts it: its own save folder, scene 0 loaded by host/,
/// typed commands, and what the game printed.
/// </summary>
public sealed class Session : IDisposable
{
	public readonly string folder;
	readonly StringWriter output = new StringWriter();
	readonly TextWriter console = Console.Out;

	public Session(string folder = null)
	{
		this.folder = folder ?? Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(this.folder);
		Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", this.folder);
		Console.SetOut(output);
		GameHost.Start();
	}

	/// <summary>
	/// A new player in a new world: the default game-services user, a server (its own file) and a store that
	/// know nobody, analytics unblocked. They outlive a session (a second device, a restart), so each test class
	/// starts from here.
	/// </summary>
	public static void NewWorld()
	{
		Environment.SetEnvironmentVariable("GAME_SERVICES_USER", null);
		Environment.SetEnvironmentVariable("GAME_SERVER_FILE", Path.Combine(Path.GetTempPath(), "game-server-" + Guid.NewGuid().ToString("N") + ".json"));
		GameServer.Instance = GameServer.Open();
		VoxelBusters.NativePlugins.Billing.TestAnswersPaid = false;
		VoxelBusters.NativePlugins.NPBinding.Billing.PurchasedProducts.Clear();
		AnalyticsManager.blockLogAnalytics = false;
		Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
	}

	/// <summary>
	/// A returning player: a first run reaches the world and stage (the town tutorial done or not), then the
	/// game starts again on that save.
	/// </summary>
	public static Session Returning(int world, int stage = 0, bool visitedTown = true)
	{
		Session s = new Session();
		s.Run("wait 3");
		SaveManager.Instance.currentWorldId = world;
		SaveManager.Instance.currentStageId = stage;
		SaveManager.Instance.SaveProgress();
		SaveManager.Instance.VisitedTown = visitedTown;
		s = s.Restart();
		s.Run("wait 6");
		return s;
	}

	/// <summary>Runs typed commands, one a line; returns what was printed meanwhile.</summary>
	public string Run(string commands)
	{
		int start = output.GetStringBuilder().Length;
		foreach (string line in commands.Split('\n'))
			GameHost.Run(line);
		return output.ToString().Substring(start);
	}

	/// <summary>Quits and starts the program again on the same save.</summary>
	public Session Restart()
	{
		Dispose();
		return new Session(folder);
	}

	public string Output => output.ToString();

	public void Dispose()
	{
		Engine.Reset();
		Console.SetOut(console);
	}
}

// Stand-in for the game's server: in process, no network; keeps what clients send (accounts, cloud saves, workshop stages, time-attack scores) in one JSON file that all runs share and answers from that, on its own clock.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;

public class GameServer
{
	static readonly JsonSerializerOptions json = new JsonSerializerOptions { IncludeFields = true, WriteIndented = true };
	/// <summary>The one server of the process, read from its file; a test may open another.</summary>
	public static GameServer Instance = Open();
	string path;

	class Account
	{
		public int id;
		public string name = "";
		public string gameServicesId;
		public Dictionary<string, string> data = new Dictionary<string, string>();
		public HashSet<string> usedPromocodes = new HashSet<string>();
	}

	const int maxStagesPerUser = 20;
	const int qtyStagesInList = 20;

	[JsonInclude] List<Account> accounts = new List<Account>();
	[JsonInclude] List<GameServerStage> stages = new List<GameServerStage>();
	readonly Random random = new Random();

	/// <summary>The server clock runs this far from the machine's (UTC) clock.</summary>
	public TimeSpan clockOffset;
	/// <summary>Promo code (upper case) to its reward "coins,gems", as the operator writes them in the file; each account can use a code once.</summary>
	public Dictionary<string, string> promocodes = new Dictionary<string, string>();
	/// <summary>How many time-attack stage sequences the game has; events go through them in turn.</summary>
	public int timeAttackSequences = 1;

	[JsonInclude] int timeAttackEvent;
	[JsonInclude] DateTime timeAttackStart;
	const int timeAttackHours = 168;
	const string timeAttackPrizes = "1,1000,50,$3,600,30,$10,300,15,$100,150,5,$1000000,50,0,";
	[JsonInclude] Dictionary<int, int> timeAttackScores = new Dictionary<int, int>();
	[JsonInclude] Dictionary<int, string> timeAttackResults = new Dictionary<int, string>();

	[JsonInclude] DateTime offersStart;
	const string offersCycle = "1,2,3,4,5,6,7";

	public GameServer()
	{
		timeAttackStart = Now.Date;
		offersStart = Now.Date;
	}

	/// <summary>
	/// The server of the file that GAME_SERVER_FILE names (default: game-server.json beside the default save
	/// folder); a new one, its event and offers starting today, when there is no file.
	/// </summary>
	public static GameServer Open()
	{
		string path = Environment.GetEnvironmentVariable("GAME_SERVER_FILE");
		if (string.IsNullOrEmpty(path)) path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "game-server.json");
		GameServer server = File.Exists(path) ? JsonSerializer.Deserialize<GameServer>(File.ReadAllText(path), json) : new GameServer();
		server.path = path;
		server.Save();
		return server;
	}

	void Save() { File.WriteAllText(path, JsonSerializer.Serialize(this, json)); }

	[JsonIgnore] public DateTime Now { get { return DateTime.UtcNow + clockOffset; } }

	#region ACCOUNTS AND SAVES
	Account Find(int userId) { return accounts.Find(a => a.id == userId); }

	/// <summary>A client's account; one the server does not hold (a save made on another server file) is taken in as known.</summary>
	Account Known(int userId)
	{
		Account account = Find(userId);
		if (account == null && userId > 0)
			accounts.Add(account = new Account { id = userId });
		return account;
	}

	Account NewAccount(string name)
	{
		Account account = new Account { id = accounts.Count == 0 ? 1 : accounts.Max(a => a.id) + 1, name = name ?? "" };
		accounts.Add(account);
		return account;
	}

	/// <summary>
	/// The account of a game-services user: found, or the device's account linked to it, or a new one.
	/// Answers { id, name, save text ("" when none) }.
	/// </summary>
	public string[] SyncAccount(string gameServicesId, int userId, string username)
	{
		Account account = accounts.Find(a => a.gameServicesId == gameServicesId);
		if (account == null)
		{
			account = Known(userId);
			if (account == null || account.gameServicesId != null)
				account = NewAccount("");
			account.gameServicesId = gameServicesId;
			if (account.name.Length == 0)
				account.name = username ?? "";
		}
		Save();
		return new[] { account.id.ToString(), account.name, string.Concat(account.data.Select(d => d.Key + "=" + d.Value + "\n")) };
	}

	public int CreateUser(string name)
	{
		int id = NewAccount(name).id;
		Save();
		return id;
	}

	public bool SetUsername(int userId, string name)
	{
		Account account = Known(userId);
		if (account == null)
			return false;
		account.name = name;
		Save();
		return true;
	}

	/// <summary>Merges the changed "field=value" lines into the account's save.</summary>
	public bool SaveUserData(int userId, string modifiedData)
	{
		Account account = Known(userId);
		if (account == null)
			return false;
		foreach (string line in modifiedData.Split('\n'))
		{
			int i = line.IndexOf('=');
			if (i > 0)
				account.data[line.Substring(0, i)] = line.Substring(i + 1);
		}
		Save();
		return true;
	}

	/// <summary>Reward "coins,gems", or "" for an unknown code or one this account already used.</summary>
	public string RedeemPromocode(int userId, string code)
	{
		Account account = Known(userId);
		if (account == null || !promocodes.ContainsKey(code) || !account.usedPromocodes.Add(code))
			return "";
		Save();
		return promocodes[code];
	}
	#endregion

	#region HOUSES
	string House(Account a)
	{
		string Get(string key) { return a.data.TryGetValue(key, out string v) ? v : ""; }
		return string.Join("$", a.id, a.name, Get("housePlacedItems"), Get("currentAvatar"), Get("equipmentsEquipped"));
	}

	static bool HasHouse(Account a) { return a.data.TryGetValue("housePlacedItems", out string h) && h.Length > 0; }

	/// <summary>"id$name$house$avatar$equipments", or "" when there is no such house.</summary>
	public string GetHouse(int userId)
	{
		Account account = Find(userId);
		return account != null && HasHouse(account) ? House(account) : "";
	}

	/// <summary>Up to 10 other players' houses in random order, joined by '@'.</summary>
	public string GetRandomHouses(int userId)
	{
		return string.Join("@", accounts.Where(a => a.id != userId && HasHouse(a)).OrderBy(a => random.Next()).Take(10).Select(House));
	}
	#endregion

	#region TIME ATTACK
	/// <summary>Closes a finished event: each player's position and time wait to be claimed.</summary>
	void RollTimeAttack()
	{
		while (Now >= timeAttackStart.AddHours(timeAttackHours))
		{
			int position = 1;
			foreach (var score in timeAttackScores.OrderBy(s => s.Value))
				timeAttackResults[score.Key] = position++ + "," + score.Value;
			timeAttackScores.Clear();
			timeAttackStart = timeAttackStart.AddHours(timeAttackHours);
			timeAttackEvent++;
			Save();
		}
	}

	public void SaveTimeAttackScore(int userId, string username, int milliseconds)
	{
		RollTimeAttack();
		Known(userId).name = username;
		if (!timeAttackScores.TryGetValue(userId, out int best) || milliseconds < best)
			timeAttackScores[userId] = milliseconds;
		Save();
	}

	/// <summary>
	/// { last result "position,ms" or "", event number (1-based), start date, hours, prizes
	/// "maxPosition,coins,gems,deco$...", ranking "userId,name,ms/..." (best 50), player "position,name,ms" or "" }.
	/// </summary>
	public string[] GetTimeAttackInfo(int userId)
	{
		RollTimeAttack();
		var ranking = timeAttackScores.OrderBy(s => s.Value).ToList();
		int position = ranking.FindIndex(s => s.Key == userId) + 1;
		string name = Find(userId)?.name ?? "";
		return new[] {
			timeAttackResults.TryGetValue(userId, out string result) ? result : "",
			(timeAttackEvent % timeAttackSequences + 1).ToString(),
			timeAttackStart.ToString(),
			timeAttackHours.ToString(),
			timeAttackPrizes,
			string.Join("/", ranking.Take(50).Select(s => s.Key + "," + (Find(s.Key)?.name ?? "") + "," + s.Value)),
			position > 0 ? position + "," + name + "," + ranking[position - 1].Value : ""
		};
	}

	public bool ClaimTimeAttackReward(int userId)
	{
		bool claimed = timeAttackResults.Remove(userId);
		Save();
		return claimed;
	}
	#endregion

	/// <summary>{ rotation start date, then the offer of each day of the cycle }.</summary>
	public string[] GetShopOffers()
	{
		return new[] { offersStart.ToString() }.Concat(offersCycle.Split(',')).ToArray();
	}

	#region WORKSHOP
	public bool CanCreateStage(int userId)
	{
		return stages.Count(s => s.userId == userId) < maxStagesPerUser;
	}

	public int SaveStage(GameServerStage stage)
	{
		stage.id = stages.Count + 1;
		stage.created = Now;
		stage.username = Find(stage.userId)?.name ?? stage.username;
		stages.Add(stage);
		Save();
		return stage.id;
	}

	public GameServerStage GetStage(int stageId)
	{
		return stages.Find(s => s.id == stageId);
	}

	public List<GameServerStage> GetMyStages(int userId)
	{
		return stages.Where(s => s.userId == userId).OrderByDescending(s => s.created).ToList();
	}

	public List<GameServerStage> GetNewestStages()
	{
		return stages.OrderByDescending(s => s.created).Take(qtyStagesInList).ToList();
	}

	public List<GameServerStage> GetStages(List<int> stageIds)
	{
		return stageIds.Select(GetStage).Where(s => s != null).ToList();
	}

	public List<GameServerStage> GetTopStages(int world)
	{
		return stages.Where(s => s.world == world).OrderByDescending(s => s.qtyLikes).ThenByDescending(s => s.qtyPlays).Take(qtyStagesInList).ToList();
	}

	public List<GameServerStage> GetRandomStages(int userId)
	{
		return stages.Where(s => s.userId != userId).OrderBy(s => random.Next()).Take(10).ToList();
	}

	/// <summary>
	/// world -1 = any; difficulty 1..3 by completion rate (unplayed stages match any); puzzle, fun
	/// (most voted label) and noEnemies are 1 to require, 0 for any.
	/// </summary>
	public List<GameServerStage> GetFilteredStages(int world, int difficulty, int puzzle, int fun, int noEnemies)
	{
		int Difficulty(GameServerStage s)
		{
			float rate = (float)s.qtyCompleted / s.qtyPlays;
			return rate >= 0.6f ? 1 : rate >= 0.3f ? 2 : 3;
		}
		return stages.Where(s => (world == -1 || s.world == world)
				&& (s.qtyPlays == 0 || Difficulty(s) == difficulty)
				&& (puzzle == 0 || s.isPuzzle)
				&& (fun == 0 || (s.qtyVotes[3] > 0 && s.qtyVotes[3] == s.qtyVotes.Max()))
				&& (noEnemies == 0 || s.qtyEnemies == 0))
			.OrderBy(s => random.Next()).Take(qtyStagesInList).ToList();
	}

	/// <summary>A play is counted each time; completion, like and vote (0..3, -1 none) once per player.</summary>
	public void SubmitStageInteraction(int userId, int stageId, bool played, bool completed, bool liked, int vote)
	{
		GameServerStage stage = GetStage(stageId);
		if (stage == null)
			return;
		if (played)
			stage.qtyPlays++;
		if (completed && stage.completedBy.Add(userId))
			stage.qtyCompleted++;
		if (liked && stage.likedBy.Add(userId))
			stage.qtyLikes++;
		if (vote >= 0 && vote < 4 && stage.votedBy.Add(userId))
			stage.qtyVotes[vote]++;
		Save();
	}
	#endregion
}

// Stand-in for the game's server: one community (workshop) stage as the server keeps it, with its plays, completions, likes and votes.
using System;
using System.Collections.Generic;

public class GameServerStage
{
	public int id;
	public int userId;
	public string username;
	public int world;
	public int contentLevel;
	public string stringStage;
	public int width;
	public int height;
	public bool isPuzzle;
	public int qtyEnemies;
	public DateTime created;
	public int qtyPlays;
	public int qtyCompleted;
	public int qtyLikes;
	/// <summary>Label votes: challenging, boring, chaotic, fun.</summary>
	public int[] qtyVotes = new int[4];
	public HashSet<int> completedBy = new HashSet<int>();
	public HashSet<int> likedBy = new HashSet<int>();
	public HashSet<int> votedBy = new HashSet<int>();
}

using System.Linq;
using UnityEngine;
using Xunit;

public class MinigameTests
{
	public MinigameTests() { Session.NewWorld(); }

	// A returning player in town (daily reward screen closed).
	static Session InTown()
	{
		Session s = Session.Returning(1);
		s.Run("call ScreenDailyReward ButtonClose\nwait 1");
		return s;
	}

	// From the town portal to the minecart's entrance at (9, 1): four steps right, four up.
	const string ToMinecart = "press RightArrow\nwait 0.4\npress RightArrow\nwait 0.4\npress RightArrow\nwait 0.4\npress RightArrow\nwait 0.4\npress UpArrow\nwait 0.4\npress UpArrow\nwait 0.4\npress UpArrow\nwait 0.4\npress UpArrow\nwait 0.5";
	static MinigameMinecart Game => (MinigameMinecart)LocationManager.Instance.currentLocation;
	static Minecart Cart => Minecart.Instance;
	static string Where => LocationManager.Instance.currentLocation.name;
	static int OresShown => ScreenManager.Instance.screenMinigameMinecart.textsOres.Sum(t => int.Parse(t.text));
	static string Time => ScreenManager.Instance.screenMinigameMinecart.textTimeRemaining.text;

	// Steers the cart (one arrow a step) onto the cell x, y.
	static string DriveTo(Session s, int x, int y)
	{
		string output = "";
		for (int i = 0; i < 40 && !Cart.currentPosIndex.SequenceEqual(new[] { x, y }); i++)
		{
			int[] p = Cart.currentPosIndex;
			string key = p[0] != x ? (p[0] < x ? "RightArrow" : "LeftArrow") : (p[1] < y ? "DownArrow" : "UpArrow");
			output += s.Run("press " + key + "\nwait 0.2");
		}
		return output;
	}

	// A pickup lying on a cell, as DropItem lays one.
	static void Lay(Transform prefab, int x, int y)
	{
		Transform item = prefab.Spawn(Game.tilesInfo[y, x].floorTile.transform.localPosition);
		item.parent = Game.collectiblesParent;
		Game.tilesInfo[y, x].collectible = new TileInfo.Data("IT", item);
		item.GetComponent<ItemDrop>().Drop(new[] { x, y });
	}

	// Waits for the next ore and drives the cart onto it.
	static string CatchOre(Session s)
	{
		string output = s.Run("wait 1.6");
		int[] ore = Enumerable.Range(0, Game.Height * Game.Width).Select(i => new[] { i % Game.Width, i / Game.Width })
			.First(c => Game.tilesInfo[c[1], c[0]].collectible.id == "IT");
		return output + DriveTo(s, ore[0], ore[1]);
	}

	[Fact]
	public void TheTownEntranceStartsTheMinecartWhichPicksUpOresAndReturnsToTownAtZero()
	{
		using Session s = InTown();
		string output = s.Run(ToMinecart);
		Assert.Equal("MinigameMinecart", Where);
		Assert.False(GameManager.Instance.player.gameObject.activeSelf);
		Assert.Equal(("0:15", 3, Extensions.Direction.Right), (Time, Cart.HP, Cart.direction));
		Assert.Equal(Cart.transform, CameraController.Instance.targetTransform);
		// Ores fall every 1.5 s on free cells; the cart is steered onto two of them, each counted on its type's label.
		output += CatchOre(s) + CatchOre(s);
		int caught = Game.qtyTotal;
		Assert.True(caught >= 2);
		Assert.Equal(caught, OresShown);
		Assert.Equal(Cart.oresParent, Game.GetComponentsInChildren<ItemDropOre>(true).First(o => o.collected).transform.parent);
		output += s.Run("wait 16");
		Assert.Equal("Town", Where);
		Assert.Equal(new[] { 9, 1 }, GameManager.Instance.player.currentPosIndex);
		Assert.True(GameManager.Instance.player.gameObject.activeSelf);
		Assert.False(ScreenManager.Instance.screenMinigameMinecart.gameObject.activeSelf);
		// Played again, the counters start from zero.
		output += s.Run("call ScreenDailyReward ButtonClose\nwait 1\npress DownArrow\nwait 0.4\npress UpArrow\nwait 0.5") + CatchOre(s);
		Assert.Equal(("MinigameMinecart", Game.qtyTotal), (Where, OresShown));
		Assert.DoesNotContain("Exception", output);
	}

	// Crystal ores the cart holds, and the crystal counter.
	static (int, string) Crystals => (Cart.oresParent.GetComponentsInChildren<ItemDropOre>(true).Count(o => o.type == ItemDropOre.Type.Crystal),
		ScreenManager.Instance.screenMinigameMinecart.textsOres[(int)ItemDropOre.Type.Crystal].text);

	// The clock ticks 2 s after the start, then every second; crashes cost the cart's hearts and
	// the third ends the game at once; the clock stops with it (no second return to town later), and a second visit starts
	// anew: full time and hearts, ore counters from zero, an empty field and cart.
	[Fact]
	public void CrashesEndTheGameForGood()
	{
		using Session s = InTown();
		string output = s.Run(ToMinecart);
		Lay(Game.oreCrystal, 6, 1);
		output += s.Run("wait 1");
		Assert.Equal("0:15", Time);
		output += s.Run("wait 1.1");
		Assert.Equal("0:14", Time);
		(int held, string shown) = Crystals;
		Assert.Equal(held.ToString(), shown);
		// Right into the wall at (11, 1), back left into (0, 1), right again.
		output += s.Run("wait 1.5");
		Assert.Equal((2, Extensions.Direction.Left), (Cart.HP, Cart.direction));
		output += s.Run("wait 5");
		Assert.Equal("Town", Where);
		Assert.Equal(0, Cart.HP);
		output += s.Run("call ScreenDailyReward ButtonClose\nwait 1\npress DownArrow\nwait 0.4\npress DownArrow\nwait 20");
		Assert.Equal(("Town", 9, 3), (Where, GameManager.Instance.player.currentPosIndex[0], GameManager.Instance.player.currentPosIndex[1]));
		output += s.Run("press UpArrow\nwait 0.4\npress UpArrow\nwait 0.5");
		Assert.Equal(("MinigameMinecart", "0:15", 3), (Where, Time, Cart.HP));
		// The last ride's ores are gone from the field and the cart; the one on the field is the new ride's first, on a cell that holds it.
		int cellsHolding = Enumerable.Range(0, Game.Height * Game.Width).Count(i => Game.tilesInfo[i / Game.Width, i % Game.Width].collectible.id == "IT");
		Assert.Equal((1, 1, 0, 0, 0), (Game.collectiblesParent.GetComponentsInChildren<ItemDrop>(true).Length, cellsHolding,
			Cart.oresParent.GetComponentsInChildren<ItemDrop>(true).Length, Game.qtyTotal, OresShown));
		Lay(Game.oreCrystal, 4, 1);
		output += s.Run("wait 1");
		(held, shown) = Crystals;
		Assert.Equal(held.ToString(), shown);
		Assert.DoesNotContain("Exception", output);
	}
}

using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class EnemyTests
{
	public EnemyTests() { Session.NewWorld(); }

	static Player Hero => GameManager.Instance.player;

	// Forest2's red slime patrols its row from (6,2) by its path Left,Left,Left and back; the hero walks in its way, then kills it.
	[Fact]
	public void PatrollingSlimeWalksItsPathAttacksInItsWayAndDiesToHits()
	{
		using var s = new Session();
		s.Run("wait 3\ncall ScreenCharacterSelect SelectCharacter 0\ncall ScreenCharacterSelect ButtonConfirm\nwait 3");
		Hero.ToggleInvencible();
		LocationManager.Instance.LoadSpecificLevel(2);
		s.Run("wait 1");
		LocationManager lm = LocationManager.Instance;
		Enemy slime = lm.currentStage.enemies.OfType<EnemyRedSlime>().Single();
		var cells = new List<int[]>();
		for (int i = 0; i < 40; i++) { cells.Add(slime.currentPosIndex); s.Run("wait 0.25"); }
		// Ping-pong between the path's ends, one cell at a time, along its row (the block at (2,2) is never reached).
		Assert.All(cells, c => Assert.Equal(2, c[1]));
		Assert.Equal((3, 6), (cells.Min(c => c[0]), cells.Max(c => c[0])));
		Assert.All(cells.Zip(cells.Skip(1)), p => Assert.True(Mathf.Abs(p.First[0] - p.Second[0]) <= 1));

		// The hero stands on the path's end (3,2): the slime does not walk into him, it attacks him.
		s.Run("press RightArrow\nwait 0.4\npress RightArrow\nwait 0.4");
		for (int i = 0; i < 20 && slime.currentPosIndex[0] == 3; i++) s.Run("wait 0.1");
		s.Run("press UpArrow\nwait 0.4");
		Assert.Equal(new[] { 3, 2 }, Hero.currentPosIndex);
		for (int i = 0; i < 100 && lm.hpLost == 0; i++) { Assert.NotEqual(Hero.currentPosIndex, slime.currentPosIndex); s.Run("wait 0.1"); }
		Assert.Equal(1, lm.hpLost);

		// Two hits kill it (it strikes back between them); the stage is cleared.
		for (int i = 0; i < 40 && !slime.dead; i++)
		{
			int dx = slime.currentPosIndex[0] - Hero.currentPosIndex[0], dy = slime.currentPosIndex[1] - Hero.currentPosIndex[1];
			s.Run("press " + (dy == 0 ? (dx > 0 ? "Right" : "Left") : dy > 0 ? "Down" : "Up") + "Arrow\nwait 0.3");
		}
		Assert.True(slime.dead);
		Assert.True(lm.currentStage.completed);
		Assert.DoesNotContain("Exception", s.Output);
	}

	// Toy0's hopper walks the loop Up,Right,Down,Left from (4,2): round and round, never back along it (the hero stays out of its reach).
	[Fact]
	public void LoopPathRepeatsInsteadOfTurningBack()
	{
		using var s = new Session();
		s.Run("wait 3\ncall ScreenCharacterSelect SelectCharacter 0\ncall ScreenCharacterSelect ButtonConfirm\nwait 3");
		LocationManager lm = LocationManager.Instance;
		lm.currentPlayingWorldId = 1;
		lm.currentPlayingStageId = lm.stageIdWhenReachCheckpoint = 0;
		lm.StartCoroutine(lm.MoveToCheckpoint(true));
		s.Run("wait 1\npress DownArrow\nwait 0.4\npress RightArrow\nwait 0.4\npress RightArrow\nwait 0.4\npress RightArrow\nwait 1.5");
		Enemy hopper = lm.currentStage.enemies.OfType<EnemyToyHopper>().Single();
		var seen = new List<(int, int)> { (4, 2) };
		for (int i = 0; i < 60; i++)
		{
			(int, int) c = (hopper.currentPosIndex[0], hopper.currentPosIndex[1]);
			if (c != seen[^1]) seen.Add(c);
			s.Run("wait 0.25");
		}
		(int, int)[] loop = { (4, 2), (4, 1), (5, 1), (5, 2) };
		Assert.True(seen.Count >= 6, string.Join(" ", seen));
		Assert.Equal(seen.Select((c, i) => loop[i % 4]), seen);
		Assert.DoesNotContain("Exception", s.Output);
	}
}

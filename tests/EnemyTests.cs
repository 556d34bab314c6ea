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

		// A first hit; it keeps lunging at him while he stands there, every 1.15 s.
		s.Run("wait 0.6\npress RightArrow\nwait 0.1");
		Assert.Equal(1, slime.hp);
		for (int i = 0; i < 90 && lm.hpLost == 1; i++) s.Run("wait 0.0167");
		Assert.Equal(2, lm.hpLost);
		// He steps round above it out of the next lunge, kills it from there just after it lunges at nobody, and
		// steps back where it lunged before the lunge is over (the kill takes him into its cell): dead, it strikes
		// no more. The stage is cleared.
		s.Run("wait 0.55\npress UpArrow\nwait 0.25\npress RightArrow\nwait 0.4\npress DownArrow\nwait 0.2\npress LeftArrow\nwait 0.2");
		Assert.True(slime.dead);
		Assert.Equal(new[] { 3, 2 }, Hero.currentPosIndex);
		s.Run("wait 2");
		Assert.Equal(2, lm.hpLost);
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

	// A shot just fired: a live projectile still on the shooter's cell (it leaves it, or is stopped, within a step).
	static bool Firing(Enemy shooter) =>
		LocationManager.Instance.currentStage.GetComponentsInChildren<Projectile>().Any(p => !p.destroyed && p.currentPosIndex.SequenceEqual(shooter.currentPosIndex));

	// The frames, from now, at which the shooter fires over the next 4 s.
	static List<int> Shots(Session s, Enemy shooter)
	{
		var shots = new List<int>();
		for (int j = 0; j < 240; j++)
		{
			bool before = Firing(shooter);
			s.Run("wait 0.0167");
			if (!before && Firing(shooter)) shots.Add(j);
		}
		return shots;
	}

	// Toy0's toy shooter at (7,1) squashes as it charges, fires one shot, turns a quarter and charges again. The hero
	// beside it hits it while it charges: it survives, fires that shot after all and goes on shooting.
	[Fact]
	public void ToyShooterHitWhileChargingFiresAndGoesOnShooting()
	{
		using var s = new Session();
		s.Run("wait 3\ncall ScreenCharacterSelect SelectCharacter 0\ncall ScreenCharacterSelect ButtonConfirm\nwait 3");
		Hero.ToggleInvencible();
		CombatTests.Enter(s, 1, 0);
		Enemy shooter = LocationManager.Instance.currentStage.enemies.OfType<EnemyToyShooter2>().Single();
		int[] beside = { 6, 1 };
		for (int i = 0; i < 8 && shooter.hp == 2; i++)
		{
			for (int j = 0; j < 40 && !Hero.currentPosIndex.SequenceEqual(beside); j++) s.Run("press " + CombatTests.KeyToward(new[] { beside }) + "\nwait 0.3");
			// It stretches as it fires, then squashes as it charges the next shot: he hits it then.
			for (int j = 0; j < 240 && shooter.body.localScale.x < 1.1f; j++) s.Run("wait 0.0167");
			for (int j = 0; j < 240 && shooter.body.localScale.x > 0.95f; j++) s.Run("wait 0.0167");
			s.Run("press RightArrow");
		}
		Assert.Equal(1, shooter.hp);
		// The shot it was charging goes off soon after all (it is not lost with the squash), and the next ones follow.
		List<int> shots = Shots(s, shooter);
		Assert.True(shots.Count >= 2 && shots[0] < 36, "frames to the shots after the hit: " + string.Join(" ", shots));
		Assert.DoesNotContain("Exception", s.Output);
	}

	// Cave0's skeleton patrols row 1 from (7,1) and stops to shoot at the hero lined up with it. The hero stands below
	// it, evading every attack (an evasion accessory at 100 %), and hits it just as it fires: it goes on shooting.
	[Fact]
	public void SkeletonShooterHitJustAfterFiringGoesOnShooting()
	{
		using var s = new Session();
		s.Run("wait 3\ncall ScreenCharacterSelect SelectCharacter 0\ncall ScreenCharacterSelect ButtonConfirm\nwait 3");
		CombatTests.Equip(3, a => a.evasion = 100);
		CombatTests.Enter(s, 2, 0);
		Enemy skeleton = LocationManager.Instance.currentStage.enemies.OfType<EnemySkeletonShooter>().Single();
		int[] below = { 7, 2 };
		for (int j = 0; j < 40 && !Hero.currentPosIndex.SequenceEqual(below); j++) s.Run("press " + CombatTests.KeyToward(new[] { below }) + "\nwait 0.3");
		for (int i = 0; i < 5 && skeleton.hp == 2; i++)
		{
			for (int j = 0; j < 300 && !(Firing(skeleton) && skeleton.currentPosIndex.SequenceEqual(new[] { 7, 1 })); j++) s.Run("wait 0.0167");
			s.Run("press UpArrow");
		}
		Assert.Equal(1, skeleton.hp);
		List<int> shots = Shots(s, skeleton);
		Assert.True(shots.Count >= 2, "frames to the shots after the hit: " + string.Join(" ", shots));
		Assert.DoesNotContain("Exception", s.Output);
	}
}

using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The mount: owned in the save, equipped from the bag, ridden, changed, taken off, kept across a restart.</summary>
public class MountTests
{
	public MountTests() { Session.NewWorld(); }

	// Pick a character, then the map's "back to town" from the first stage.
	const string Town = "wait 3\ncall ScreenCharacterSelect SelectCharacter 0\ncall ScreenCharacterSelect ButtonConfirm\nwait 3\n" +
		"call ScreenIngame ButtonMap\nwait 1\ncall ScreenMap ButtonBackToTown\nwait 0.5\ncall ScreenPopup ButtonYes\nwait 3";
	// The bag on its mounts tab; closing it (the player mounts or dismounts once it is shut).
	const string Bag = "call ScreenIngame ButtonInventory\nwait 1\ncall ScreenInventory ButtonTab 4\nwait 0.3";
	const string Close = "call ScreenInventory ButtonClose\nwait 1.5";

	static Player P => GameManager.Instance.player;
	static string Equipped => SaveManager.Instance.EquipmentsEquipped;
	static object StepTime => GameHost.Get(P.gameObject, "currentMoveTime");

	[Fact]
	public void Mount_EquippedFromBag_Ridden_Changed_Removed_KeptAfterRestart()
	{
		var s0 = new Session();
		s0.Run(Town + "\ncall SaveManager set_EquipmentInventory 4,1|4,3|"); // a save owning mounts 1 and 3 (as a dungeon chest adds them)
		var s = s0.Restart();
		string o = s.Run(Town);
		// No mount equipped: the mount button and "remove mount" change nothing.
		o += s.Run(Bag + "\ncall ScreenInventory ButtonRemoveMount\ncall ScreenInventory ButtonMount\nwait 1.5");
		Assert.False(P.mountEnabled);
		Assert.Equal("||||||", Equipped);

		o += s.Run(Bag + "\ncall ButtonPlayerEquipmentInventory(Clone)[0] ButtonEquipment\nwait 0.3\n" + Close);
		Assert.True(P.mountEnabled);
		Assert.Equal((1, "||||||1"), (P.currentMount.playerEquipment.id, Equipped));
		Assert.Same(P.currentMount.transform, P.spritesParent.parent);
		int x = P.currentPosIndex[0];
		o += s.Run("press LeftArrow\nwait 0.5");
		Assert.Equal((x - 1, (object)0.12f), (P.currentPosIndex[0], StepTime)); // a mount's quicker step

		o += s.Run(Bag + "\ncall ButtonPlayerEquipmentInventory(Clone)[1] ButtonEquipment\nwait 0.3\n" + Close);
		Assert.Equal((3, "||||||3"), (P.currentMount.playerEquipment.id, Equipped));
		Assert.Single(Object.FindObjectsOfType<Mount>()); // the first mount is gone

		o += s.Run(Bag + "\ncall ScreenInventory ButtonRemoveMount\n" + Close);
		Assert.False(P.mountEnabled);
		Assert.Equal(("||||||", (object)0.2f), (Equipped, StepTime));
		Assert.Same(P.body, P.spritesParent.parent);

		o += s.Run(Bag + "\ncall ButtonPlayerEquipmentInventory(Clone)[1] ButtonEquipment\nwait 0.3\n" + Close);
		s = s.Restart();
		o += s.Run("wait 3");
		Assert.True(P.mountEnabled);
		Assert.Equal(3, P.currentMount.playerEquipment.id);
		Assert.DoesNotContain("Exception", o + s.Output);
		s.Dispose();
	}
}

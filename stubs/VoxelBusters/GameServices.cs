// Stand-in for VoxelBusters.NativePlugins.GameServices (Cross Platform Native Plugins): available, with a local user who can sign in.
namespace VoxelBusters.NativePlugins
{
	public class GameServices
	{
		public LocalUser LocalUser { get; } = new LocalUser();

		public bool IsAvailable() { return true; }
	}
}

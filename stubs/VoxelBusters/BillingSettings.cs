// Stand-in for VoxelBusters.NativePlugins.BillingSettings (Cross Platform Native Plugins): the store products the game is set up with.
namespace VoxelBusters.NativePlugins
{
	public class BillingSettings
	{
		public BillingProduct[] Products = new BillingProduct[0];
	}
}

// Stand-in for VoxelBusters.NativePlugins.NPSettings (Cross Platform Native Plugins): the project settings asset; the host fills the billing products.
namespace VoxelBusters.NativePlugins
{
	public class NPSettings
	{
		public static BillingSettings Billing { get; } = new BillingSettings();
	}
}

// Stand-in for VoxelBusters.NativePlugins.NPBinding (Cross Platform Native Plugins): the feature objects the game calls.
namespace VoxelBusters.NativePlugins
{
	public class NPBinding
	{
		public static Billing Billing { get; } = new Billing();
		public static GameServices GameServices { get; } = new GameServices();
		public static NotificationService NotificationService { get; } = new NotificationService();
		public static Sharing Sharing { get; } = new Sharing();
		public static UI UI { get; } = new UI();
	}
}

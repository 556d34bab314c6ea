// Stand-in for VoxelBusters.NativePlugins.NPBinding (Cross Platform Native Plugins): the feature objects the game calls.
namespace VoxelBusters.NativePlugins
{
	public class NPBinding
	{
		public static Billing Billing { get; } = new Billing();
		public static GameServices GameServices { get; } = new GameServices();
		// A new one each run, as a new process gets; what it keeps across runs is in the save folder.
		public static NotificationService NotificationService { get; private set; } = new NotificationService();
		public static Sharing Sharing { get; } = new Sharing();
		public static UI UI { get; } = new UI();

		static NPBinding() { UnityEngine.Engine.Resetting += () => NotificationService = new NotificationService(); }
	}
}

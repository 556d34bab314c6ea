// Stand-in for VoxelBusters.NativePlugins.UI (Cross Platform Native Plugins): native popover placement, which has nothing to do here.
namespace VoxelBusters.NativePlugins
{
	public class UI
	{
		public void SetPopoverPointAtLastTouchPosition() { }
	}
}

// Stand-in for VoxelBusters.NativePlugins.Sharing (Cross Platform Native Plugins): showing a share sheet finishes at once with CLOSED.
using System.Collections.Generic;

namespace VoxelBusters.NativePlugins
{
	public enum eShareResult { CLOSED }

	public class Sharing
	{
		public delegate void SharingCompletion(eShareResult _result);

		// Host/test-facing: the sheets shown so far.
		public readonly List<ShareSheet> SharedSheets = new List<ShareSheet>();

		public void ShowView(ShareSheet _shareView, SharingCompletion _onCompletion)
		{
			SharedSheets.Add(_shareView);
			_onCompletion?.Invoke(eShareResult.CLOSED);
		}
	}
}

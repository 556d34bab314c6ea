// Stand-in for VoxelBusters.NativePlugins.Sharing (Cross Platform Native Plugins): showing a share sheet prints what is shared and finishes at once with CLOSED.
using System.Collections.Generic;
using UnityEngine;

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
			Debug.Log("Share: " + _shareView.Text + (_shareView.Image != null ? " with a " + _shareView.Image.width + "x" + _shareView.Image.height + " picture" : ""));
			_onCompletion?.Invoke(eShareResult.CLOSED);
		}
	}
}

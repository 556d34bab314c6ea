// Stand-in for VoxelBusters.NativePlugins.ShareSheet (Cross Platform Native Plugins): the text and image to share.
using UnityEngine;

namespace VoxelBusters.NativePlugins
{
	public class ShareSheet
	{
		public string Text { get; set; }
		public Texture2D Image { get; private set; }

		public void AttachImage(Texture2D _texture) { Image = _texture; }
	}
}

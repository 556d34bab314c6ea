// Stand-in for DarkTonic.MasterAudio.MusicSetting (Master Audio): one track of a playlist.
using System;

namespace DarkTonic.MasterAudio
{
	[Serializable]
	public class MusicSetting
	{
		public string songName;
	}
}

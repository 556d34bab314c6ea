// Stand-in for DarkTonic.MasterAudio.Playlist (Master Audio): a named list of music settings (the scene/host fills it).
using System;
using System.Collections.Generic;

namespace DarkTonic.MasterAudio
{
	[Serializable]
	public class Playlist
	{
		public string playlistName;
		public List<MusicSetting> MusicSettings = new List<MusicSetting>();
	}
}

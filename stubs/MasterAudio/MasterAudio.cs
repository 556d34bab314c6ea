// Stand-in for DarkTonic.MasterAudio.MasterAudio (Master Audio): keeps whether everything is muted and the master volumes; plays nothing.
using System.Collections.Generic;
using UnityEngine;

namespace DarkTonic.MasterAudio
{
	public class MasterAudio : MonoBehaviour
	{
		// Host/test-facing state.
		public static bool EverythingMuted;

		public static float MasterVolumeLevel { get; set; } = 1f;
		public static float PlaylistMasterVolume { get; set; } = 1f;

		public float crossFadeTime = 1f;
		public bool useGaplessPlaylists;
		public List<Playlist> musicPlaylists = new List<Playlist>();

		static MasterAudio instance;

		public static MasterAudio Instance
		{
			get
			{
				if (instance == null)
				{
					instance = FindObjectOfType<MasterAudio>();
					if (instance == null) instance = new GameObject("MasterAudio").AddComponent<MasterAudio>();
				}
				return instance;
			}
		}

		public static bool PlaySoundAndForget(string sType, float volumePercentage = 1f, float? pitch = null, float delaySoundTime = 0f) { return true; }

		/// <summary>
		/// Ignores sourcePosition, variationName and timeToSchedulePlay, which Master Audio uses to
		/// place and time the sound.
		/// </summary>
		public static bool PlaySound3DAtVector3AndForget(string sType, Vector3 sourcePosition, float volumePercentage = 1f, float? pitch = null, float delaySoundTime = 0f, string variationName = null, double? timeToSchedulePlay = null) { return PlaySoundAndForget(sType, volumePercentage, pitch, delaySoundTime); }

		public static void PlaySound3DAtVector3(string sType, Vector3 sourcePosition) { PlaySoundAndForget(sType); }

		public static void StopAllOfSound(string sType) { }

		/// <summary>
		/// fadeTime is ignored and nothing stops, where Master Audio fades the group out over
		/// fadeTime.
		/// </summary>
		public static void FadeOutAllOfSound(string sType, float fadeTime) { StopAllOfSound(sType); }

		public static void FadeSoundGroupToVolume(string sType, float newVolume, float fadeTime) { }

		public static void MuteEverything() { EverythingMuted = true; }
		public static void UnmuteEverything() { EverythingMuted = false; }

		public static void FadePlaylistToVolume(float targetVolume, float fadeTime) { }

		public static void ChangePlaylistByName(string playlistName, bool playFirstClip) { }

		public static void StopPlaylist() { }
		public static void PausePlaylist() { }

		public static bool TriggerPlaylistClip(string clipName) { return true; }

		public static void QueuePlaylistClip(string clipName) { }
	}
}

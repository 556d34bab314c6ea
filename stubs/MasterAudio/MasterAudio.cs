// Stand-in for DarkTonic.MasterAudio.MasterAudio (Master Audio): keeps the sounds played, the current playlist and the volumes as state; plays nothing.
using System.Collections.Generic;
using UnityEngine;

namespace DarkTonic.MasterAudio
{
	public class MasterAudio : MonoBehaviour
	{
		// Host/test-facing state: every sound group played in order, those still sounding, and the playlist.
		public static readonly List<string> PlayedSounds = new List<string>();
		public static readonly List<string> SoundsPlaying = new List<string>();
		public static readonly Dictionary<string, float> GroupVolumes = new Dictionary<string, float>();
		public static string PlaylistName, PlaylistClip, QueuedPlaylistClip;
		public static float PlaylistVolume = 1f;
		public static bool PlaylistPlaying, EverythingMuted;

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

		public static bool PlaySoundAndForget(string sType, float volumePercentage = 1f, float? pitch = null, float delaySoundTime = 0f, string variationName = null, double? timeToSchedulePlay = null)
		{
			PlayedSounds.Add(sType);
			SoundsPlaying.Add(sType);
			return true;
		}

		public static bool PlaySound3DAtVector3AndForget(string sType, Vector3 sourcePosition, float volumePercentage = 1f, float? pitch = null, float delaySoundTime = 0f, string variationName = null, double? timeToSchedulePlay = null)
		{
			return PlaySoundAndForget(sType, volumePercentage, pitch, delaySoundTime);
		}

		public static void PlaySound3DAtVector3(string sType, Vector3 sourcePosition)
		{
			PlaySoundAndForget(sType);
		}

		public static void StopAllOfSound(string sType)
		{
			SoundsPlaying.RemoveAll(s => s == sType);
		}

		public static void FadeOutAllOfSound(string sType, float fadeTime)
		{
			StopAllOfSound(sType);
		}

		public static void FadeSoundGroupToVolume(string sType, float newVolume, float fadeTime)
		{
			GroupVolumes[sType] = newVolume;
		}

		public static void MuteEverything() { EverythingMuted = true; }
		public static void UnmuteEverything() { EverythingMuted = false; }

		public static void FadePlaylistToVolume(float targetVolume, float fadeTime) { PlaylistVolume = targetVolume; }

		public static void ChangePlaylistByName(string playlistName, bool playFirstClip)
		{
			PlaylistName = playlistName;
			PlaylistClip = null;
			PlaylistPlaying = playFirstClip;
		}

		public static void StopPlaylist() { PlaylistPlaying = false; }
		public static void PausePlaylist() { PlaylistPlaying = false; }

		public static bool TriggerPlaylistClip(string clipName)
		{
			PlaylistClip = clipName;
			PlaylistPlaying = true;
			return true;
		}

		public static void QueuePlaylistClip(string clipName) { QueuedPlaylistClip = clipName; }
	}
}

/*
 * Plays short UI sound effects, by name or by clip, through a pool of three AudioSources attached
 * to the scene's active AudioListener. Awake indexes the inspector clips by name and finds or
 * creates the listener, so it must run before any PlaySound call. Each playback is scaled by the
 * NGUI sound volume and is dropped when the same clip repeats within a tenth of a second.
 */
using DarkTonic.MasterAudio;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AudioManager : MonoBehaviour {

	public AudioClip[] soundEffects;

    Dictionary<string, AudioClip> dictionarySounds;
    static AudioManager instance;

	AudioListener mListener;
	float mLastTimestamp = 0f;
	AudioClip mLastClip;

	AudioSource[] audioSources = new AudioSource[3];

	public static AudioManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType<AudioManager>();
            }

            return instance;
        }
    }

    void Awake()
    {
        instance = this;

        dictionarySounds = new Dictionary<string, AudioClip>();

        for (int i = 0; i < soundEffects.Length; i++)
        {
            // Dictionary.Add throws when two clips share a name, so clip names must be unique.
            dictionarySounds.Add(soundEffects[i].name, soundEffects[i]);
        }
       		
		if (mListener == null || !NGUITools.GetActive(mListener))
		{
			AudioListener[] listeners = FindObjectsOfType(typeof(AudioListener)) as AudioListener[];

			if (listeners != null)
				for (int i = 0; i < listeners.Length; ++i)
				{
					if (NGUITools.GetActive(listeners[i]))
					{
						mListener = listeners[i];
						break;
					}
				}

			// When no active listener exists, one is added to the main camera, or to any camera if
			// there is no main one.
			if (mListener == null)
			{
				Camera cam = Camera.main;
				if (cam == null) cam = FindObjectOfType(typeof(Camera)) as Camera;
				if (cam != null) mListener = cam.gameObject.AddComponent<AudioListener>();
			}
		}
			

		for (int i = 0; i < audioSources.Length; i++) 
		{
			audioSources[i] = mListener.gameObject.AddComponent<AudioSource>();
		}
	}

	public void PlaySound (string soundName , float volume = 1f, float pitch = 1f, float delay = 0f)
    {
        AudioClip clip;

        if (dictionarySounds.TryGetValue(soundName, out clip))
        {
            if (delay > 0)
            {
                // The repeat check and volume scaling run when the delayed clip actually plays,
                // not when it is requested.
                StartCoroutine(PlaySoundDelay(clip, volume, pitch, delay));
            }

            else
            {
                PlaySoundEffect(clip, volume, pitch);
            }
        }

        else
        {
            Debug.LogWarning("Sound effect " + soundName + " not found");
        }
    }

    IEnumerator PlaySoundDelay(AudioClip audioClip, float volume = 1f, float pitch = 1f, float delay = 0f)
    {
        yield return new WaitForSeconds(delay);
        PlaySoundEffect(audioClip, volume, pitch);
    }

    public void PlaySound(AudioClip audioClip, float volume = 1f, float pitch = 1f)
    {
        PlaySoundEffect(audioClip, volume, pitch);
    }

    AudioSource PlaySoundEffect(AudioClip clip) {                 
        return PlaySoundEffect(clip, 1f, 1f);
    }

    AudioSource PlaySoundEffect(AudioClip clip, float volume) {
        return PlaySoundEffect(clip, volume, 1f);
    }

	AudioSource PlaySoundEffect(AudioClip clip, float volume, float pitch) {        

		float time = RealTime.time;

		// Example: playing the same clip at 1.00 and again at 1.05 seconds drops the second call
		// and returns null; a call at 1.15 plays.
		if (mLastClip == clip && mLastTimestamp + 0.1f > time) return null;

		// These are updated before the volume check, so a too-quiet play still blocks an immediate
		// repeat of the same clip.
		mLastClip = clip;
		mLastTimestamp = time;
		volume *= NGUITools.soundVolume;

		if (clip != null && volume > 0.01f && mListener != null) {
			AudioSource source = audioSources[0];
            
			// Source 0 is used when idle, otherwise the first idle one of the rest; if all three
			// are busy, source 0 is reused and PlayOneShot layers the clip over its current sound.
			if (source.isPlaying) {
				for (int i = 1; i < audioSources.Length; i++) {
					if (!audioSources[i].isPlaying) {
						source = audioSources[i];
						break;
					}
				}
			}

			source.priority = 50;
            source.pitch = pitch;
			source.PlayOneShot(clip, volume);
			return source;
		}
		return null;
	}    
	
}

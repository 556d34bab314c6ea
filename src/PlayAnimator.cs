/*
 * Lights up a light and an animator after delay seconds, with an optional positional sound;
 * Disable dims the light and jumps the animator to the Off state.
 */
using UnityEngine;
using DG.Tweening;
using DarkTonic.MasterAudio;

public class PlayAnimator : MonoBehaviour {

	public Animator animator;

	public Light light;

	private string soundToPlay;

	private float originalLightIntensity;

	public float delay = 0.5f;

	private void Awake() {
		originalLightIntensity = light.intensity;
	}

	public void Play(string soundToPlay = "") {
		// Kept in a field because Invoke cannot pass arguments, so a second Play before the delay
		// ends overwrites it for both pending calls.
		this.soundToPlay = soundToPlay;
		Invoke("DelayedPlay", delay);
	}

	void DelayedPlay() {
		if (soundToPlay != string.Empty) {
			MasterAudio.PlaySound3DAtVector3AndForget(soundToPlay, transform.position);
		}
		if (light != null) {
			light.DOIntensity(originalLightIntensity, 0.1f);
		}
		animator.SetTrigger("Activate");
	}

	public void Disable() {
		light.DOIntensity(0f, 0.1f);
		animator.Play("Off");
	}
}

// Stand-in for UnityEngine.AudioSource (Unity engine): settings as set; clips are silent and end at once.
namespace UnityEngine
{
    public class AudioSource : Behaviour
    {
        public int priority { get; set; } = 128;
        public float pitch { get; set; } = 1f;
        public bool isPlaying => false;

        public void PlayOneShot(AudioClip clip, float volumeScale) { }
    }
}

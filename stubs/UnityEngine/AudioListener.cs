// Stand-in for UnityEngine.AudioListener (Unity engine): marks the object that hears (no sound here).
namespace UnityEngine
{
    public class AudioListener : Behaviour
    {
    }
}

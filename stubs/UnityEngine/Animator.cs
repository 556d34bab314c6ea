// Stand-in for UnityEngine.Animator (Unity engine): keeps its speed, controller and the state last played (no state graph, nothing animates).
namespace UnityEngine
{
    public class Animator : Behaviour
    {
        string stateName = "";

        public float speed { get; set; } = 1f;
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        public void SetTrigger(string name) { }

        public void Play(string stateName) { Play(stateName, -1, 0f); }
        public void Play(string stateName, int layer, float normalizedTime) { this.stateName = stateName; }
        // Hash 0 (the only one src passes) replays the current state.
        public void Play(int stateNameHash, int layer, float normalizedTime) { }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo(stateName);
    }
}

// Stand-in for UnityEngine.Animator (Unity engine): keeps its triggers, speed, controller and the state last played (no state graph, nothing animates).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        readonly HashSet<string> triggers = new HashSet<string>();
        string stateName = "";

        public float speed { get; set; } = 1f;
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        public void SetTrigger(string name) { triggers.Add(name); }

        public void Play(string stateName) { Play(stateName, -1, 0f); }
        public void Play(string stateName, int layer, float normalizedTime) { this.stateName = stateName; }
        // Hash 0 (the only one src passes) replays the current state.
        public void Play(int stateNameHash, int layer, float normalizedTime) { }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo(stateName);
    }
}

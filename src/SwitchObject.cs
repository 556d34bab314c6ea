/*
 * Lever-like prop: each hit flips a flag that starts true and fires the matching animator trigger.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

public class SwitchObject : InteractableProp
{
    public Animator animator;

    bool state = true;

    public override void Hit()
    {
        state = !state;
        animator.SetTrigger(state ? "TurnOn" : "TurnOff");
    }
}

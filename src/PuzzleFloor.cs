/*
 * Floor switch for stage puzzles. Press and Release set the pressed flag and report it to the
 * current stage. SetState also reports its state and plays the matching animation. While animating
 * is set, TryChangeState polls every 0.1s and applies targetState once the animation lock clears
 * and the target differs from currentState.
 */
using UnityEngine;
using DG.Tweening;

public class PuzzleFloor : MonoBehaviour
{
    public bool pressed;
    public Animator animator;

    bool targetState;
    bool animating;
    bool currentState;

    public void Press()
    {
        pressed = true;
        LocationManager.Instance.currentStage.SetPuzzleFloor(pressed);
    }

    public void Release()
    {
        pressed = false;
        LocationManager.Instance.currentStage.SetPuzzleFloor(pressed);
    }

    void TryChangeState()
    {
        if(targetState != currentState && !animating)
        {
            SetState(targetState);
        }
        else if(animating)
        {
            Invoke("TryChangeState", 0.1F);
        }
    }

    public void SetState(bool state)
    {
        currentState = state;
        animating = true;
        LocationManager.Instance.currentStage.SetPuzzleFloor(currentState);

        if (state)
        {
            // The Press trigger waits 0.14s; the lock ends at 0.25s.
            Invoke("DelayAnimationPress", 0.14F);
            Invoke("EndAnimation", 0.25F);
        }
        else
        {
            // Drops a pending delayed Press so a quick release cannot fire Press after Release.
            CancelInvoke("DelayAnimationPress");
            animator.SetTrigger("Release");
            Invoke("EndAnimation", 0.11F);
        }
    }

    void DelayAnimationPress()
    {
        animator.SetTrigger("Press");
    }

    void EndAnimation()
    {
        animating = false;
    }

    public void AnimateSolve()
    {
        animator.SetTrigger("Solve");
    }
}

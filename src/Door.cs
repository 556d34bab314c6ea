using UnityEngine;

/// <summary>
/// A door on the floor layer ("DO"). direction is the wall it stands on, pointing out of the room;
/// a closed door blocks like a wall.
/// </summary>
public class Door : MonoBehaviour
{
    public enum StageOrder
    {
        Previous,
        Next
    }

    public Extensions.Direction direction;
    public StageOrder stageOrder;
    public bool open;
    public Animator animator;
    [HideInInspector] public int[] currentPosIndex;

    /// <summary>
    /// Opens now (animated or at once); with timeOpen above zero it closes again after that
    /// many seconds, as the door the player came in by does.
    /// </summary>
    public void Open(float timeOpen, bool animate)
    {
        CancelInvoke("Close");
        open = true;
        if (animate)
            animator.SetTrigger("Open");
        else
            animator.Play("Opened", 0, 1);
        if (timeOpen > 0)
            Invoke("Close", timeOpen);
    }

    public void SetOpenInstant()
    {
        Open(0, false);
    }

    void Close()
    {
        open = false;
        animator.SetTrigger("Close");
    }
}

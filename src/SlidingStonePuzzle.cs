/*
 * A grid stone that, once pushed, slides tile by tile until something blocks it, and switches
 * between a pressed and an unpressed animation as it stops on or leaves a puzzle floor.
 * StartMoveToDirection starts one long linear tween and calls TryMoveToTheNextTile. That method
 * schedules itself again every moveTime seconds while the next tile is passable, updating the grid
 * position in LocationManager at each step. When a step is blocked, StopMove kills the tween and
 * snaps the stone to its tile centre. Activate and Deactivate request a state that TryChangeState
 * applies once no animation is running.
 */
using System.Linq;
using DarkTonic.MasterAudio;
using DG.Tweening;
using UnityEngine;

public class SlidingStonePuzzle : MonoBehaviour
{
    /// <summary>
    /// Grid index as [column, row]; the row grows downward, since StopMove places the stone at
    /// world y equal to minus the row.
    /// </summary>
    public int[] currentPosIndex;
    public SpriteRenderer sprite;
    public GameObject shadow;
    public Transform body;
    public bool isMoving;
    public AnimationCurve curveMove;
    private Vector3 startPosition;
    private int[] startPosIndex;
    public bool canMove;
    private int[] targetPosIndex;
    /// <summary>
    /// Seconds per tile step; the tween in StartMoveToDirection covers 14 tiles in 14 times this,
    /// so the visual speed matches one tile per step until StopMove kills it.
    /// </summary>
    private float moveTime = 0.15f;
    public Vector2 dir;
    /// <summary>
    /// True only during the first step after a push, so the stretch, the start sounds and the floor
    /// release happen once per push.
    /// </summary>
    private bool isFirstMove;
    public Animator animator;
    /// <summary>
    /// targetState is the requested pressed state, currentState the one SetState last applied, and
    /// animating holds off further changes until EndAnimation runs.
    /// </summary>
    private bool targetState;
    private bool currentState;
    private bool animating;


    void Start()
    {
        sprite.UpdateSpriteDepth(currentPosIndex[1], 2);
        // Copies the values so Reset returns to this tile even if the array that currentPosIndex
        // refers to changes later.
        startPosIndex = new int[] { currentPosIndex[0], currentPosIndex[1] };
        startPosition = transform.localPosition;
        canMove = true;
    }

    public void Set(int[] posIndex, Vector2 dir)
    {
        // Keeps a reference to the caller's array, not a copy.
        currentPosIndex = posIndex;

        sprite.UpdateSpriteDepth(currentPosIndex[1], 10);
    }

    public bool StartMoveToDirection(Vector2 dir)
    {
        this.dir = dir;

        // Aims 14 tiles ahead; the real stopping point comes from StopMove, which kills this tween
        // and snaps to the tile centre.
        transform.DOLocalMove((Vector2)transform.localPosition + dir * 14f, moveTime * 14f).SetEase(Ease.Linear);
        isFirstMove = true;
        return TryMoveToTheNextTile();
    }

    public bool TryMoveToTheNextTile()
    {
        // A positive dir.y moves up on screen, so it lowers the row: from [3,5] with dir (0,1) the
        // target is [3,4].
        targetPosIndex = new int[] { currentPosIndex[0] + (int)dir.x, currentPosIndex[1] - (int)dir.y };

        // Projectiles on both the current and the target tile are destroyed before the target is
        // tested.
        foreach (TileInfo.Data item in LocationManager.Instance.GetProjectilesTileData(currentPosIndex).ToList())
        {
            if (item.transform != null)
            {
                item.transform.GetComponent<Projectile>().DestroyImmediate();
            }
        }

        foreach (TileInfo.Data item in LocationManager.Instance.GetProjectilesTileData(targetPosIndex).ToList())
        {
            if (item.transform != null)
            {
                item.transform.GetComponent<Projectile>().DestroyImmediate();
            }
        }

        bool canMove = false;

        // The object above the target floor decides: "F" and "DP" let the stone through (a "DP"
        // prop is hit with a 0.1 s delay), "E" kills the enemy and lets it through, and "P", "AB"
        // and any other id stop it, with "AB" told it was hit from dir.
        switch (LocationManager.Instance.GetAboveFloorTileData(targetPosIndex).id)
        {
            case "F":
                canMove = true;
                break;
            case "DP":
                canMove = true;
                if (LocationManager.Instance.GetAboveFloorTileData(targetPosIndex).transform != null)
                {
                    LocationManager.Instance.GetAboveFloorTileData(targetPosIndex).transform.GetComponent<DestructibleProp>().Hit(false, 0.1f);
                }
                break;
            case "P":
                StopMove();
                break;
            case "AB":
                LocationManager.Instance.GetAboveFloorTileData(targetPosIndex).transform.GetComponent<AnimatedBlock>().ProjectileHit(dir);

                StopMove();
                break;
            case "E":
                Enemy enemy = LocationManager.Instance.GetAboveFloorTileData(targetPosIndex).transform.GetComponent<Enemy>();
                enemy.Die();
                canMove = true;
                MasterAudio.PlaySound3DAtVector3AndForget("enemy_die", transform.position);
                break;
            default:
                StopMove();
                break;
        }

        // A "DO" floor overrides the result above and stops the stone even when the object above
        // let it pass.
        switch (LocationManager.Instance.GetFloorTileData(targetPosIndex).id)
        {
            case "DO":
                canMove = false;
                StopMove();
                break;
        }

        if (canMove)
        {
            isMoving = true;
            // Queues the next step; the chain ends at the first step whose target is blocked.
            Invoke("TryMoveToTheNextTile", moveTime);
            // Depth depends on the row, so only vertical steps change it.
            if (dir.y != 0)
            {
                sprite.UpdateSpriteDepth(targetPosIndex[1], 10);
            }
            if (isFirstMove)
            {
                if (dir.x != 0)
                {
                    body.DOScale(new Vector2(1.05f, 0.95f), 0.1f);
                }
                else
                {
                    body.DOScale(new Vector2(0.95f, 1.05f), 0.1f);
                }

                // Leaving a puzzle floor on the first step releases that floor and switches the
                // stone to unpressed.
                if (LocationManager.Instance.GetFloorTileData(currentPosIndex).id == "PZF")
                {
                    LocationManager.Instance.GetFloorTileData(currentPosIndex).transform.GetComponent<PuzzleFloor>().Release();
                    Deactivate();
                }

                MasterAudio.PlaySound3DAtVector3AndForget("misc_slidingStone_move", transform.position);
                MasterAudio.PlaySound3DAtVector3AndForget("misc_slidingStone_moving", transform.position);

                isFirstMove = false;
            }
            // Must run before currentPosIndex advances, because it needs the old index to move the
            // "SP2" entry.
            LocationManager.Instance.ChangeObjectPosition(currentPosIndex, targetPosIndex, "SP2");

            // A fresh array, so the next step's targetPosIndex and any array passed to Set are
            // never shared with it.
            currentPosIndex = new int[] { targetPosIndex[0], targetPosIndex[1] };
        }
        else
        {
            // Blocked: clear the body's offset and scale, then squash it and nudge it 0.2 tiles
            // toward dir and back as a bump.
            body.DOKill();
            body.localPosition = Vector2.zero;
            body.localScale = Vector2.one;

            if (dir.x != 0)
            {
                body.DOScale(new Vector2(0.8f, 1.1f), 0.1f).SetLoops(2, LoopType.Yoyo);
            }
            else
            {
                body.DOScale(new Vector2(1.1f, 0.8f), 0.1f).SetLoops(2, LoopType.Yoyo);
            }

            body.DOLocalMove(dir * 0.2f, moveTime * 0.3f).SetEase(Ease.InOutQuad).SetLoops(2, LoopType.Yoyo);
        }

        // False when the very first step is blocked, so StartMoveToDirection reports whether the
        // push moved the stone at all.
        return canMove;
    }

    private void StopMove()
    {
        isMoving = false;

        MasterAudio.FadeOutAllOfSound("misc_slidingStone_moving", 0.25f);
        MasterAudio.PlaySound3DAtVector3AndForget("misc_slidingStone_stop", transform.position);

        body.DOScale(Vector2.one, 0.15f).SetEase(Ease.OutBack);
        transform.DOKill();
        // Tile centre: column 3, row 5 gives local position (3.5, -4.5).
        transform.DOLocalMove(new Vector2(currentPosIndex[0] + 0.5f, -currentPosIndex[1] + 0.5f), 0.1f);

        if (LocationManager.Instance.GetFloorTileData(currentPosIndex).id == "PZF")
        {
            // The floor is pressed only if the stone was not already pressed, but Activate runs
            // either way.
            if (!currentState)
            {
                LocationManager.Instance.GetFloorTileData(currentPosIndex).transform.GetComponent<PuzzleFloor>().Press();
            }
            Activate();
        }

        CancelInvoke("TryMoveToTheNextTile");
    }

    private void EndMove()
    {
        isMoving = false;
    }

    public void Reset()
    {
        // Moves the grid entry back under the id "SP1" rather than the "SP2" used while sliding.
        LocationManager.Instance.ChangeObjectPosition(currentPosIndex, startPosIndex, "SP1");
        currentPosIndex = new int[] { startPosIndex[0], startPosIndex[1] };
        transform.localPosition = startPosition;

        sprite.UpdateSpriteDepth(currentPosIndex[1], 2);
    }

    public void Shake(Vector3 dir)
    {
        body.DOKill();
        body.localPosition = Vector2.zero;
        body.DOLocalMove(dir * 0.2f, 0.1f).SetEase(Ease.OutQuad).SetLoops(2, LoopType.Yoyo);
    }

    public void Activate()
    {
        targetState = true;

        TryChangeState();
    }

    public void Deactivate()
    {
        targetState = false;

        TryChangeState();
    }

    private void TryChangeState()
    {
        // Applies the request only when it differs and no animation runs; while animating it
        // retries every 0.1 s, so the latest targetState wins once the lock clears.
        if (targetState != currentState && !animating)
        {
            SetState(targetState);
        }
        else if (animating)
        {
            Invoke("TryChangeState", 0.1f);
        }
    }

    public void SetState(bool state)
    {
        currentState = state;
        animating = true;
        if (state)
        {
            // Pressing fires the Activate trigger after 0.14 s and clears the lock at 0.25 s;
            // releasing fires at once and clears the lock at 0.11 s.
            Invoke("DelayAnimationPress", 0.14f);
            Invoke("EndAnimation", 0.25f);
        }
        else
        {
            // Drops a press trigger that has not fired yet, so a quick release is not followed by
            // a late press.
            CancelInvoke("DelayAnimationPress");
            animator.SetTrigger("Deactivate");

            Invoke("EndAnimation", 0.11f);
        }
    }

    private void DelayAnimationPress()
    {
        animator.SetTrigger("Activate");
        MasterAudio.PlaySound3DAtVector3AndForget("misc_puzzleStone_press", transform.position);
    }

    private void EndAnimation()
    {
        animating = false;
    }

    public void SetStateCompletedPuzzle()
    {
        // Movement stays blocked during the 0.7 s wait before AnimateSolve.
        canMove = false;

        Invoke("AnimateSolve", 0.7f);
    }

    private void AnimateSolve()
    {
        // A pressed stone leaves the grid and plays the solve animation; an unpressed one becomes
        // movable again.
        if (currentState)
        {
            LocationManager.Instance.RemoveObjectFromPosition(currentPosIndex, "SP2");
            animator.SetTrigger("Solve");
            MasterAudio.PlaySound3DAtVector3AndForget("misc_puzzleStone_solve", transform.position);
        }
        else
        {
            canMove = true;
        }
    }
}

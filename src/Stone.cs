/*
 * Runs a pushable puzzle stone on the tile grid kept by LocationManager. A push is checked against
 * the target tile, then tweened, and the grid record is moved under the id "SP1". Entering or
 * leaving a "PZF" floor tile presses or releases that tile and asks for the stone's press or
 * release animation. Those animation requests go through a target/current state pair that waits
 * while an animation is still running. Start must run before Reset, because Start records the
 * starting tile and local position that Reset restores.
 */
using UnityEngine;
using System.Linq;
using DG.Tweening;
using DarkTonic.MasterAudio;

public class Stone : MonoBehaviour
{
    /// <summary>
    /// Index 0 is the column and index 1 the row; the row also sets the sprite depth.
    /// </summary>
    public int[] currentPosIndex;
    int[] lastPosIndex;
    public SpriteRenderer sprite;
    public Transform body;
    public bool isMoving;
    public AnimationCurve curveMove;
    Vector3 startPosition;
    int[] startPosIndex;
    [HideInInspector] public bool canMove;
    public bool checkProjectiles;

    public Animator animator;
    public float solveTime = 1;
    bool targetState, currentState, animating;

    void Start()
    {
        sprite.UpdateSpriteDepth(currentPosIndex[1]);

        startPosIndex =new[] { currentPosIndex[0], currentPosIndex[1] };
        startPosition = transform.localPosition;

        canMove = true;
    }

    public bool TryMove(Vector2 dir)
    {
        if (canMove && !isMoving)
        {
            // The row index moves opposite to dir.y. For example, a stone at {3,5} pushed with dir
            // (0,1) targets {3,4}.
            int[] newPos = new int[] { currentPosIndex[0] + (int)dir.x, currentPosIndex[1] + (int)-dir.y };

            // Projectiles on the stone's own tile and on the target tile are destroyed before the
            // entry check, so a blocked push clears them too.
            var projectilesOnMyTile = LocationManager.Instance.GetProjectilesTileData(currentPosIndex).ToList();
            foreach(var projectile in projectilesOnMyTile)
            {
                if(projectile.transform != null)
                {
                    projectile.transform.GetComponent<Projectile>().DestroyImmediate();
                }
            }


            var projectilesOnTargetTile = LocationManager.Instance.GetProjectilesTileData(newPos).ToList();
            foreach (var projectile in projectilesOnTargetTile)
            {
                if (projectile.transform != null)
                {
                    projectile.transform.GetComponent<Projectile>().DestroyImmediate();
                }
            }

            // Only above-floor ids "F" and "DP" allow entry, and any other id blocks. A "DP" prop
            // is also hit when the stone enters it, and a closed "DO" door below can still veto
            // entry.
            bool canEnter = false;
            switch (LocationManager.Instance.GetAboveFloorTileData(newPos).id)
            {
                case "F":
                    canEnter = true;
                    break;
                case "DP":
                    canEnter = true;
                    if (LocationManager.Instance.GetAboveFloorTileData(newPos).transform != null)
                        LocationManager.Instance.GetAboveFloorTileData(newPos).transform.GetComponent<DestructibleProp>().Hit(false, 0.1f);
                    break;
            }
            switch (LocationManager.Instance.GetFloorTileData(newPos).id)
            {
                case "DO":
                    if (!LocationManager.Instance.GetFloorTileData(newPos).transform.GetComponent<Door>().open)
                        canEnter = false;
                    break;
            }

            if (canEnter)
            {
                isMoving = true;
                lastPosIndex = currentPosIndex;
                Vector2 newPosition = (Vector2)transform.localPosition + dir * GameManager.tileDistance;
                // isMoving stays true until EndMove runs when the tween completes, so pushes are
                // refused while the stone slides. The slide lasts as long as the player's
                // moveTimePushingStone.
                transform.DOLocalMove(newPosition, GameManager.Instance.player.moveTimePushingStone).SetEase(curveMove).OnComplete(EndMove);

                // The grid is updated at once, before the slide finishes, so the target tile
                // counts as taken during the tween.
                LocationManager.Instance.ChangeObjectPosition(currentPosIndex, newPos, "SP1");
                MasterAudio.PlaySound3DAtVector3AndForget("misc_puzzleStone_move", transform.position);

                // currentPosIndex still holds the old tile here, so this check must come before
                // the reassignment below to release the tile being left.
                if (LocationManager.Instance.GetFloorTileData(currentPosIndex).id == "PZF")
                {
                    LocationManager.Instance.GetFloorTileData(currentPosIndex).transform.GetComponent<PuzzleFloor>().Release();
                    Deactivate();
                }
                currentPosIndex = new[] { newPos[0], newPos[1] };
                if (LocationManager.Instance.GetFloorTileData(newPos).id == "PZF")
                {
                    LocationManager.Instance.GetFloorTileData(newPos).transform.GetComponent<PuzzleFloor>().Press();
                    Activate();
                }
                sprite.UpdateSpriteDepth(newPos[1]);
                return true;
            }

            MasterAudio.PlaySound3DAtVector3AndForget("player_hitWall", transform.position);

            // On a blocked push, running body tweens are killed and the body is reset so repeated
            // bumps always start from rest. A horizontal push squashes width and a vertical push
            // squashes height.
            body.DOKill();
            body.localPosition = Vector2.zero;
            body.localScale = Vector2.one;
            if (dir.x != 0)
                body.DOScale(new Vector2(0.8f, 1.1f), 0.1f).SetLoops(2, LoopType.Yoyo);
            else
                body.DOScale(new Vector2(1.1f, 0.8f), 0.1f).SetLoops(2, LoopType.Yoyo);
            body.DOLocalMove(dir * 0.1f, 0.1f).SetLoops(2, LoopType.Yoyo);
        }
        return false;
    }

    void EndMove()
    {
        isMoving = false;
    }

    /// <summary>
    /// Snaps the stone back to its start tile without a tween and re-registers it there. Activation
    /// state and isMoving are left unchanged.
    /// </summary>
    public void Reset()
    {
        LocationManager.Instance.ChangeObjectPosition(currentPosIndex, startPosIndex, "SP1");
        currentPosIndex = new[] { startPosIndex[0], startPosIndex[1] };
        transform.localPosition = startPosition;
        sprite.UpdateSpriteDepth(currentPosIndex[1]);

    }

    public void Shake(Vector3 dir)
    {
        body.DOKill();
        body.localPosition = Vector2.zero;
        body.DOLocalMove(dir * 0.2f, 0.1f).SetLoops(2, LoopType.Yoyo).SetEase(Ease.OutQuad);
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

    /// <summary>
    /// While an animation runs, this retries every 0.1 s until it ends, then applies whichever
    /// target is latest. A press followed quickly by a release therefore settles on the release, or
    /// on nothing if the target matches the current state again.
    /// </summary>
    void TryChangeState()
    {
        if (targetState != currentState && !animating)
        {
            SetState(targetState);
        }
        else if (animating)
            Invoke("TryChangeState", 0.1f);
    }

    public void SetState(bool state)
    {
        currentState = state;
        animating = true;
        if (state)
        {
            Invoke("DelayAnimationPress", 0.14f);
            Invoke("EndAnimation", 0.25f);
        }
        else
        {
            // Cancelling the pending press keeps a late "Activate" trigger from firing after
            // "Deactivate".
            CancelInvoke("DelayAnimationPress");
            animator.SetTrigger("Deactivate");
            Invoke("EndAnimation", 0.11f);
        }
    }

    void DelayAnimationPress()
    {
        animator.SetTrigger("Activate");
        MasterAudio.PlaySound3DAtVector3AndForget("misc_puzzleStone_press", transform.position);
    }

    void EndAnimation()
    {
        animating = false;
    }

    public void SetStateCompletedPuzzle()
    {
        // Movement is locked at once, then after 0.7 s a pressed stone leaves the grid and plays
        // its solve animation, while an unpressed one can move again.
        canMove = false;
        Invoke("AnimateSolve", 0.7f);
    }

    void AnimateSolve()
    {
        if(currentState)
        {

            LocationManager.Instance.RemoveObjectFromPosition(currentPosIndex, "SP1");
            animator.SetTrigger("Solve");
            MasterAudio.PlaySound3DAtVector3AndForget("misc_puzzleStone_solve", transform.position);
        }
        else
        {
            canMove = true;
        }

    }
}

/*
 * Portal that animates, plays sounds and fades its light when the player comes near. Set must run
 * first to capture the light's intensity and grid position. The light is used only for Town
 * portals. While enabled, the portal listens for player moves to update playerIsNext, and Update
 * starts a state change whenever that flag and currentState disagree.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using DarkTonic.MasterAudio;
using DG.Tweening;

public class TownPortal : MonoBehaviour
{
    public enum Destination { Town, Checkpoint }
    public Destination destination;
    public SpriteRenderer spritePortal;
    public int[] currentPosIndex;
    public Animator animator;
    public ParticleSystem particlePortal;
    bool isSet;
    public bool playerIsNext;
    public Transform arrowTutorial;
    public Light light;
    float originalIntensity;

    public void Set(int[] posIndex)
    {
        // The intensity is captured before being zeroed, because SetState fades back to this
        // value.
        originalIntensity = light.intensity;
        light.gameObject.SetActive(destination == Destination.Town);
        light.intensity = 0;

        if (destination == Destination.Town)
            spritePortal.material = MaterialsLibrary.Instance.materialSpriteDiffuse;

        currentPosIndex = posIndex;

        particlePortal.UpdateParticleDepth(posIndex[1]);

        if (arrowTutorial == null)
            return;
        arrowTutorial.gameObject.SetActive(false);
    }


    void OnEnable()
    {
        EventManager.StartListening("PlayerChangePosition", OnPlayerMove);
        // On re-enable an already active portal resumes its particles and jumps straight to the
        // "Activate" animation, with no trigger or sound.
        if (currentState)
        {
            particlePortal.Play();
            animator.Play("Activate");
        }

        if (arrowTutorial == null)
            return;
        // The checkpoint tutorial arrow stays hidden once a checkpoint has been visited.
        if (destination == Destination.Checkpoint && SaveManager.Instance.VisitedCheckpoint)
        {
            arrowTutorial.gameObject.SetActive(false);
        }
    }

    public void EnableTutorialArrow()
    {
        arrowTutorial.gameObject.SetActive(true);
        // Killing the old tween and resetting y keeps loops from stacking, so the arrow bobs
        // between 0 and 0.5 every 0.6 s indefinitely.
        arrowTutorial.DOKill();
        arrowTutorial.SetLocalPositionY(0);
        arrowTutorial.DOLocalMoveY(0.5f, 0.6f).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.InOutQuad);
    }

    void OnDisable()
    {
        EventManager.StopListening("PlayerChangePosition", OnPlayerMove);
    }

    void OnPlayerMove()
    {
        // The detection radius is 3 for Town and 4 for Checkpoint.
        if (LocationManager.Instance.IsPlayerInNeighborhood(currentPosIndex, destination == Destination.Town ? 3 : 4))
        {
            playerIsNext = true;
        }
        else
        {
            playerIsNext = false;
        }
    }

    void Update()
    {
        // After any change, updates pause for 0.1 s until EndAnimation clears animating.
        if (animating)
            return;

        if (playerIsNext)
        {
            if (!currentState)
                SetState(true);
        }
        else if (currentState)
            SetState(false);
    }

    bool animating;
    public bool currentState;

    public void SetState(bool state)
    {
        currentState = state;
        // Without an animator, visuals and sounds are skipped, but the light still fades and the
        // animation gate is still set.
        if (animator != null)
        {
            if (state)
            {
                animator.SetTrigger("Activate");
                particlePortal.Play();

                MasterAudio.PlaySound3DAtVector3("misc_portal_activated", transform.position);
                // The loop sound is started without the forget variant and is later stopped by
                // name with a 0.3 s fade.
                MasterAudio.PlaySound3DAtVector3("misc_portal_activated_loop", transform.position);
            }
            else
            {
                animator.SetTrigger("Deactivate");
                particlePortal.Stop();

                MasterAudio.PlaySound3DAtVector3("misc_portal_deactivated", transform.position);
                MasterAudio.FadeOutAllOfSound("misc_portal_activated_loop", 0.3f);
            }
        }

        if (light != null) light.DOIntensity(currentState ? originalIntensity : 0, 0.2f); ;
        animating = true;
        Invoke("EndAnimation", 0.1f);

    }

    void EndAnimation()
    {
        animating = false;
    }

    public void Enter()
    {
    }
}

/*
 * Drives a totem's activation animation, power effect and sprite layering. Explode and TurnOff
 * start 1.25 s transitions and always record the requested state in activated, even while
 * animating. EndAnim then compares that request with the last animated state and replays the
 * missing transition. Interact plays the power effect while activated.
 */
using UnityEngine;
using DG.Tweening;

public class Totem : MonoBehaviour
{
    public SpriteRenderer[] sprites;
    public SpriteRenderer totemPowerEffect;
    public SpriteRenderer spriteLight;
	public Animator animator;
    public Animator animatorExplosion;

    public bool activated;
    bool lastState,animating, pressed;

    public void SetDepth(int indexY)
    {
        for (int i = 0; i < sprites.Length; i++)
        {
            // Each sprite gets the row depth plus its array index, which keeps them stacked in
            // order.
            sprites[i].UpdateSpriteDepth(indexY, i);
        }
    }

    void DelayAnimationPress()
    {
    }

    public void Activate(bool isPlayer = false)
    {
    }

    public void Deactivate()
    {
    }

    void EndAnimation()
    {
    }

    public void Interact()
    {
        if (activated && !pressed)
        {
            // pressed is never cleared in this class, so the power effect plays at most once per
            // instance.
            pressed = true;
            spriteLight.DOFade(0, 0.2f);
            totemPowerEffect.DOFade(0.3f, 0.3f);
            totemPowerEffect.transform.DOScale(7, 1);
            totemPowerEffect.DOFade(0, 1).SetDelay(1);
            animator.SetTrigger("Power");
        }
    }

    public void Explode(bool alreadySolvedPuzzle)
    {
        if (!animating)
        {
            if (!activated)
            {
                animator.SetTrigger("Activate");
                animating = true;
                // lastState records what the animator was last told to show, which EndAnim
                // compares against activated.
                lastState = true;
                Invoke("EndAnim", 1.25f);
            }
            if (!alreadySolvedPuzzle)
            {
                animatorExplosion.SetTrigger("Activate");
                // The glow fades in over 0.3 s and grows to scale 7 after 0.6 s, then fades out
                // from 1.6 s.
                totemPowerEffect.DOFade(0.3f, 0.3f).SetDelay(0.6f);
                totemPowerEffect.transform.DOScale(7, 1).SetDelay(0.6f);
                totemPowerEffect.DOFade(0, 1).SetDelay(0.6f + 1);
            }
        }
        activated = true;
    }

    public void TurnOff()
    {
        print("TURN OFF");
        if (!animating && activated)
        {
            animator.SetTrigger("Deactivate");
            animating = true;
            Invoke("EndAnim", 1.25f);
            lastState = false;
        }
        activated = false;
    }

    void EndAnim()
    {
        animating = false;
        // Example: Explode starts an animation, then TurnOff arrives mid-animation and only clears
        // activated. Here lastState is true, so activated is restored and TurnOff plays the
        // deactivation.
        if (!activated && lastState)
        {
            activated = true;
            TurnOff();
        }
        else if (activated && !lastState)
        {
            activated = false;
            Explode(LocationManager.Instance.currentStage.alreadySolvedPuzzle);
        }
    }
}

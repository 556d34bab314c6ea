/*
 * Drives the first-stage tutorial by counting player moves from the PlayerChangePosition event
 * and, at set points, freezing the player and showing an animated card with localized text. On the
 * seventh move it starts the quest tutorial and shows card 1 after 3.5 s. The first time the first
 * position index is 11 on stage 0, it shows card 2. Each card blocks movement for 1 s, and it can
 * be closed at once or only 2 s later. A separate swipe-area overlay can be pulsed or dimmed, but
 * neither happens while a card is active.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using System.Collections;
using UnityEngine.UI;

public class ScreenFirstTutorial : MonoBehaviour, IScreen
{
    public TutorialQuestSystem tutorialFirstLevel;
    public Animator animatorTutorialGif;
    public CanvasGroup canvasGroupTutorialGif;
    public CanvasGroup canvasSwipeLocation;
    public Transform transformTextSwipe;
    public Image imageBackgroundHighlight;
    public TextMeshProUGUI textTutorialGif;
    bool alreadyShowKeepPressing;
    bool alreadyShowDefeatEnemy;
    bool canClose;
    int qtyMoves;
    bool closedFirstTutorial;
    /// <summary>
    /// highlighted and unfocused stop repeated calls from restarting the swipe effects, and each
    /// effect clears the other's flag.
    /// </summary>
    bool highlighted;
    bool unfocused;

    /// <summary>
    /// Listening follows the enabled state, so moves made while this screen is inactive are not
    /// counted.
    /// </summary>
    void OnEnable()
    {
        EventManager.StartListening("PlayerChangePosition", OnPlayerMove);
    }

    void OnDisable()
    {
        EventManager.StopListening("PlayerChangePosition", OnPlayerMove);
    }

    void ShowTutorialGif1()
    {
        ShowTutorialGif(1);
        GameManager.Instance.keepPressingTutorial = true;
        GameManager.Instance.player.canMove = true;
    }

    /// <summary>
    /// This runs on this object, so if the object is deactivated during the 1 s wait, the re-enable
    /// step never runs.
    /// </summary>
    IEnumerator DisablePlayerMovementAndEnableAgain()
    {
        InputManager.Instance.detectionEnabled = false;
        GameManager.Instance.player.canMove = false;
        yield return new WaitForSeconds(1f);
        InputManager.Instance.detectionEnabled = true;
        GameManager.Instance.player.canMove = true;
    }

    void OnPlayerMove()
    {
        qtyMoves++;
        // qtyMoves is never reset, so this block runs only on the seventh counted move.
        // ShowTutorialGif1 later gives movement back and sets keepPressingTutorial.
        if (qtyMoves == 7)
        {
            InputManager.Instance.detectionEnabled = false;
            GameManager.Instance.player.canMove = false;
            GameManager.Instance.player.qtyMovesInSequence = 0;
            tutorialFirstLevel.StartTutorial();

            Invoke("ShowTutorialGif1", 3.5f);
        }

        if (!alreadyShowDefeatEnemy)
        {
            if (LocationManager.Instance.currentStage.id == 0)
            {
                if (GameManager.Instance.player.currentPosIndex[0] == 11)
                {
                    alreadyShowDefeatEnemy = true;
                    ScreenManager.Instance.screenFirstTutorial.ShowTutorialGif(2);
                }
            }
        }
    }

    /// <summary>
    /// This only fades in the swipe overlay; a tutorial card appears only through ShowTutorialGif.
    /// </summary>
    public void Show(float delay = 0f)
    {
        gameObject.SetActive(true);
        canvasSwipeLocation.DOFade(0.8f, 0.2f);
    }

    public void Hide()
    {
        AnimateHide();
    }

    public void Confirm()
    {
        if (!ScreenManager.Instance.Animating)
        {
            ButtonCloseTutorial();
        }
    }

    public void Back()
    {
        if (!ScreenManager.Instance.Animating)
        {
            ButtonCloseTutorial();
        }
    }

    void EndShow()
    {
        ScreenManager.Instance.Animating = false;
    }

    void EndHide()
    {
        gameObject.SetActive(false);
    }

    void AnimateOpen()
    {
        ScreenManager.Instance.Animating = true;
    }

    void AnimateHide()
    {
        canvasSwipeLocation.DOFade(0f, 0.5f).OnComplete(EndHide);     
    }

    public void ButtonBack() { }

    public void ButtonCloseTutorial()
    {
        if (canClose)
        {
            canClose = false;
            if (!closedFirstTutorial)
            {
                closedFirstTutorial = true;
            }
            canvasGroupTutorialGif.DOFade(0f, 0.2f).OnComplete(() => { animatorTutorialGif.gameObject.SetActive(false); });
        }
    }

    /// <summary>
    /// Text keys use the index as given, but the animator trigger is one higher. For example, index
    /// 1 reads TutorialFirstStage1 and fires Tutorial2.
    /// </summary>
    public void ShowTutorialGif(int index, bool canCloseImediatelly = false)
    {
        StartCoroutine(DisablePlayerMovementAndEnableAgain());
        canClose = canCloseImediatelly;
        // Alpha is reset first so that every card fades in from zero, even if an earlier fade left
        // it visible.
        canvasGroupTutorialGif.alpha = 0f;
        GameManager.Instance.player.direction = Extensions.Direction.None;
        animatorTutorialGif.gameObject.SetActive(true);
        textTutorialGif.text = Localization.Get("TutorialFirstStage" + index, true);
        canvasGroupTutorialGif.DOFade(1f, 0.35f);
        animatorTutorialGif.SetTrigger("Tutorial" + (index + 1));
        if (!canCloseImediatelly)
            Invoke("EnableClose", 2f);
    }

    void EnableClose()
    {
        canClose = true;
    }

    public void HighlightSwipeArea()
    {
        // Both swipe effects are skipped while the card's animator object is active.
        // ButtonCloseTutorial deactivates that object only after its fade-out completes.
        if (animatorTutorialGif.gameObject.activeSelf)
            return;

        if (!highlighted)
        {
            highlighted = true;
            unfocused = false;
            canvasSwipeLocation.DOKill();
            transformTextSwipe.DOKill();
            transformTextSwipe.SetScale(1f);
            canvasSwipeLocation.DOFade(1f, 0.1f);
            canvasSwipeLocation.DOFade(1f, 0.15f).SetLoops(4, LoopType.Yoyo).SetDelay(0.1f).OnComplete(() => { highlighted = false; });
            // Four 0.15 s yoyo loops after a 0.1 s delay scale the text to 1.3 and back twice,
            // about 0.7 s in all. The loop's OnComplete then clears highlighted so another pulse
            // can start.
            transformTextSwipe.DOScale(1.3f, 0.15f).SetLoops(4, LoopType.Yoyo).SetDelay(0.1f);
            imageBackgroundHighlight.DOFade(0.09f, 0.15f).SetLoops(4, LoopType.Yoyo).SetDelay(0.1f);
        }
    }

    public void UnfocusSwipeArea()
    {
        if (animatorTutorialGif.gameObject.activeSelf)
            return;

        if (!unfocused)
        {
            // DOKill drops a running highlight tween without firing its OnComplete, which is why
            // highlighted is cleared by hand below.
            canvasSwipeLocation.DOKill();
            canvasSwipeLocation.DOFade(0.18f, 0.2f);
            unfocused = true;
            highlighted = false;
        }
    }
}

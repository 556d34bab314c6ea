/*
 * Runs the second-level tutorial while this screen is enabled. Show resets the kill counter,
 * activates the object and starts the tutorial. OnEnable and OnDisable add and remove the
 * "PlayerKilledEnemy" listener, so kills are counted only while the object is active.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;

public class ScreenSecondTutorial : MonoBehaviour, IScreen
{
    public TutorialQuestSystem tutorialSecondLevel;

    int qtyKilledEnemies;


    private void OnEnable()
    {
        EventManager.StartListening("PlayerKilledEnemy", OnPlayerKillEnemy);
    }

    private void OnDisable()
    {
        EventManager.StopListening("PlayerKilledEnemy", OnPlayerKillEnemy);
    }

    void OnPlayerKillEnemy()
    {
        qtyKilledEnemies++;

        // The test is equality rather than >=, so quest 0 is completed exactly once, on the third
        // kill. Later kills keep incrementing the counter without calling SetQuestCompleted again.
        if (qtyKilledEnemies == 3)
        {
            tutorialSecondLevel.SetQuestCompleted(0);
        }
    }


    public void Show(float delay = 0f)
    {

        qtyKilledEnemies = 0;
        gameObject.SetActive(true);
        tutorialSecondLevel.StartTutorial();
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    public void Confirm()
    {

    }

    public void Back()
    {

    }

    void EndShow()
    {
        ScreenManager.Instance.Animating = false;
    }

    void EndHide()
    {
        ScreenManager.Instance.Animating = false;
        gameObject.SetActive(false);
    }

    void AnimateOpen()
    {
        ScreenManager.Instance.Animating = true;
    }

    void AnimateHide()
    {
        ScreenManager.Instance.Animating = true;

    }


    public void ButtonBack()
    {

    }
}

/*
 * Plays pop-up text for critical hits and evasions. Each text is reset, then faded, scaled and
 * lifted by DOTween, and disabled when its final fade ends. A critical hit also makes the player
 * invulnerable and briefly sets the global time scale to zero, giving a hit-stop. Evasion has no
 * such side effects.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using Firebase.Analytics;
using TMPro;
using DG.Tweening;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using DarkTonic.MasterAudio;

public class IngameUI : MonoBehaviour
{
    public TextMeshPro textCritical;
    public TextMeshPro textEvasion;
    private Coroutine criticalCoroutine;

    public void AnimateCritical(Vector2 startPosition)
    {
        this.textCritical.DOKill();
        this.textCritical.transform.DOKill();
        this.textCritical.transform.localPosition = startPosition;
        this.textCritical.alpha = 0;
        this.textCritical.enabled = true;
        // Stopping the earlier run lets a new critical restart the sequence instead of running two
        // at once.
        if (this.criticalCoroutine != null)
        {
            StopCoroutine(this.criticalCoroutine);
        }
        this.criticalCoroutine = StartCoroutine(this.CoroutineAnimateCritical(startPosition));
    }

    private IEnumerator CoroutineAnimateCritical(Vector2 startPosition)
    {
        GameManager.Instance.player.invulnerable = true;

        // Real-time waits are used because the scaled clock stops while timeScale is 0. The freeze
        // lasts about 0.15 real seconds.
        yield return new WaitForSecondsRealtime(0.05f);

        Time.timeScale = 0;

        this.textCritical.DOFade(1f, 0.15f);

        this.textCritical.transform.DOScale(1.3f, 0.3f).SetEase(Ease.OutBack);
        // The 0.3 s delay starts this shrink when the pop-up ends, so the scale goes 1 to 1.3 and
        // back to 1 over 0.5 s.
        this.textCritical.transform.DOScale(1f, 0.2f).SetEase(Ease.InQuad).SetDelay(0.3f);
        this.textCritical.transform.DOLocalMoveY(startPosition.y + 0.4f, 0.5f).SetEase(Ease.OutQuad);
        this.textCritical.DOFade(0f, 0.1f).SetDelay(0.5f).OnComplete(() => this.textCritical.enabled = false);

        yield return new WaitForSecondsRealtime(0.15f);

        Time.timeScale = 1;

        // This wait is scaled, so the player stays invulnerable for 0.2 s of game time after the
        // freeze ends.
        yield return new WaitForSeconds(0.2f);

        GameManager.Instance.player.invulnerable = false;

    }
    
    public void AnimateEvasion(Vector2 startPosition)
    {
        this.textEvasion.DOKill();
        this.textEvasion.transform.DOKill();
        this.textEvasion.transform.localPosition = startPosition;
        this.textEvasion.alpha = 0;
        
        // No handle is kept here, so each evasion starts its own coroutine alongside any that are
        // still running.
        StartCoroutine(this.CoroutineAnimateEvasion(startPosition));
    }
    
    private IEnumerator CoroutineAnimateEvasion(Vector2 startPosition)
    {
        this.textEvasion.enabled = true;
        
        this.textEvasion.DOFade(1f, 0.15f);

        this.textEvasion.transform.DOScale(1.3f, 0.3f).SetEase(Ease.OutBack);
        this.textEvasion.transform.DOScale(1f, 0.2f).SetEase(Ease.InQuad).SetDelay(0.3f);
        this.textEvasion.transform.DOLocalMoveY(startPosition.y + 0.4f, 0.5f).SetEase(Ease.OutQuad);
        this.textEvasion.DOFade(0f, 0.1f).SetDelay(0.5f).OnComplete(() => this.textEvasion.enabled = false);

        yield return new WaitForSecondsRealtime(0.01f);
    }
}

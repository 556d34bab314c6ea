/*
 * Drives the boss health slider with DOTween. Set picks which size variant is shown and empties
 * the slider. Show slides the bar in and fills it while playing fill sounds. UpdateHp tweens the
 * slider to the new fraction with a pulse. Hide slides the bar out and deactivates it once that
 * tween ends.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using DarkTonic.MasterAudio;

public class BossHealthBar : MonoBehaviour
{
	public GameObject bar;
	public Slider sliderBossHp;
	public RectTransform rectTransformBossBar;
	public GameObject[] barSizesContent;

	private int loopCount = 18;
	
	public void Set(int hp)
    {
		for (var a = 0; a < this.barSizesContent.Length; a++)
		{
			// Only the entry at index hp - 3 stays active, so hp 3 enables element 0; values below
			// 3 or past the array's end leave every entry off.
			this.barSizesContent[a].SetActive((hp - 3) == a);
		}

		this.sliderBossHp.value = 0f;
		
	}

    public void UpdateHp(int qty, int max)
    {
		this.sliderBossHp.DOValue((float)qty / max, 0.2f);
		this.rectTransformBossBar.DOScale(1.4f, 0.13f).SetLoops(2, LoopType.Yoyo).SetEase(Ease.InOutQuad);
	}

	public IEnumerator Show()
    {
        this.bar.SetActive(true);
		this.sliderBossHp.value = 0f;

		this.rectTransformBossBar.DOAnchorPosY(-9f, 0.2f);

		yield return new WaitForSeconds(0.4f);

		this.sliderBossHp.DOValue(1f, 1.5f).SetEase(Ease.InCubic);

		for (var i = 0; i < this.loopCount; i++)
        {
			// The slider runs from 0 to 1, so the fill sounds rise in pitch from 1 to 1.5 as the
			// bar fills.
			MasterAudio.PlaySoundAndForget("ui_bar_boss_fill", 1f, 1f+(this.sliderBossHp.value/2));
			yield return new WaitForSeconds(0.05f);
		}

		MasterAudio.PlaySoundAndForget("ui_bar_boss_fill_complete");
	}

	public void Hide()
    {
		this.rectTransformBossBar.DOAnchorPosY(10, 0.2f).OnComplete(() => this.bar.SetActive(false));
        
    }
    
    
}

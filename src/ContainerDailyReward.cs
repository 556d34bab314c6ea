/*
 * Displays one day of the daily reward calendar. Set fills the day label, reward title and amount
 * from the reward type and applies claimed or unclaimed styling. AnimateCurrentDay marks the
 * current day with a looping pulse tagged by an id, and AnimateClaim stops that pulse by the same
 * id before playing the claim effects.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;

public class ContainerDailyReward : MonoBehaviour
{
    public RectTransform rectParent;

    public Transform content;
    public TextMeshProUGUI textQtyReward;
    public TextMeshProUGUI textRewardTitle;
    public TextMeshProUGUI textDay;
    public Image imageReward;
    public Image imageBg;
    public Image imageArrow;
    public Image imageCheck;
    public Image imageBgCheck;

    public ParticleSystem particleCoins;
    public ParticleSystem particleGems;

    /// <summary>
    /// Kept by Set so AnimateClaim can choose its particles; any type other than Coins plays gems.
    /// </summary>
    private DailyRewardManager.Reward reward;

    public Sprite spriteBgNormal;
    public Sprite spriteBgRewardDay;

    public void AnimateClaim()
    {
        if (reward.type == DailyRewardManager.RewardType.Coins)
        {
            particleCoins.Play();
        }
        else
        {
            particleGems.Play();
        }

        // Stops the looping pulse from AnimateCurrentDay without jumping it to its end;
        // SetUpdate(true) lets these tweens run even while Time.timeScale is zero.
        DOTween.Kill("CurrentDailyReward", false);
        content.DOScale(1.2f, 0.1f).SetEase(Ease.OutBack).SetUpdate(true);
        content.DOScale(1f, 0.1f).SetDelay(0.1f).SetEase(Ease.OutBack).SetUpdate(true);
        imageBgCheck.SetAlpha(0f);
        imageBgCheck.enabled = true;
        imageCheck.transform.SetScale(0f);
        imageCheck.enabled = true;
        // The check pops in from 0.4 s to 0.7 s, after the 0.2 s bounce; the overlay and arrow end
        // near the claimed look that Set gives.
        imageCheck.transform.DOScale(1f, 0.3f).SetDelay(0.4f).SetEase(Ease.OutBack).SetUpdate(true);
        imageBgCheck.DOFade(0.5f, 0.3f).SetDelay(0.4f).SetUpdate(true);
        imageArrow.DOColor(new Color(0.73f, 0.65f, 0.65f), 0.3f).SetDelay(0.4f).SetUpdate(true);
    }

    void EndClaim()
    {
        imageBg.sprite = spriteBgNormal;
    }

    public void AnimateCurrentDay()
    {
        imageBg.sprite = spriteBgRewardDay;
        imageBgCheck.DOFade(0f, 0.2f);
        content.SetScale(1f);
        content.DOScale(new Vector2(1.08f, 1.08f), 0.8f).SetEase(Ease.InOutQuad).SetLoops(-1, LoopType.Yoyo).SetId("CurrentDailyReward").SetUpdate(true);
    }

    public void SetCurrentDay()
    {
        imageBgCheck.SetAlpha(0f);
    }

    public void Set(bool claimed, int day, DailyRewardManager.Reward reward)
    {
        this.reward = reward;
        imageCheck.enabled = claimed;
        // Claimed days get a darker overlay (0.6) than open ones (0.25).
        imageBgCheck.SetAlpha(claimed ? 0.6f : 0.25f);
        imageArrow.color = claimed ? new Color(0.73f, 0.65f, 0.65f) : Color.white;
        textDay.text = string.Format(Localization.Get("DayX"), day);
        textRewardTitle.text = Localization.Get(reward.type == DailyRewardManager.RewardType.Gems ? "Gems" : "Coins");
        textQtyReward.text = (reward.type == DailyRewardManager.RewardType.Gems ? reward.qtyGems : reward.qtyCoins).ToString();
        imageBg.sprite = spriteBgNormal;
        content.SetScale(1f);
    }


}

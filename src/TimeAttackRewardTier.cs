/*
 * Fills one reward tier with coin and gem counts, shows the decoration slot when the decoration id
 * is above -1, then shows the tier.
 */
using UnityEngine;
using TMPro;

public class TimeAttackRewardTier : MonoBehaviour
{
    public TextMeshProUGUI textCoins;
    public TextMeshProUGUI textGems;
    public GameObject contentDecoration;
    public UnityEngine.UI.Image imageDecoration;

    public Sprite[] spritesIconDecoration;

    public void Set(TimeAttackManager.TimeAttackReward reward, int rewardOrder)
    {
        textCoins.text = reward.qtyCoins.ToString();
        textGems.text = reward.qtyGems.ToString();
        contentDecoration.SetActive(reward.decoration.id > -1);

        // Orders 1 and 2 take icon sprites 0 and 1; higher orders keep the image's current sprite.
        if (rewardOrder < 3)
        {
            imageDecoration.sprite = spritesIconDecoration[rewardOrder-1];
        }
        
        transform.SetScale(1f);
        gameObject.SetActive(true);
    }
}

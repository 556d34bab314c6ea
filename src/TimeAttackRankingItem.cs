/*
 * Fills one ranking row with position, name and time, swaps the number for a medal on the top
 * three places, and tints the row whose user id matches AccountManager's.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class TimeAttackRankingItem : MonoBehaviour
{
    int userId;
    public TextMeshProUGUI textPosition;
    public Image imageMedal;
    public TextMeshProUGUI textName;
    public TextMeshProUGUI textTime;
    public Image imageBackground;

    public void Set(TimeAttackManager.TARankingPosition rankingPos)
    {
        userId = rankingPos.userId;
        textPosition.text = string.Format("{0}.", rankingPos.position);
        textName.text = rankingPos.username;
        // For example, 1 min 5 s 42 ms shows "01:05:042".
        textTime.text = string.Format("{0:D2}:{1:D2}:{2:D3}", rankingPos.time.Minutes, rankingPos.time.Seconds, rankingPos.time.Milliseconds);

        if (rankingPos.position <= 3)
        {
            
            textPosition.enabled = false;
            // Positions 1 to 3 map to medal sprites 0 to 2.
            imageMedal.sprite = ScreenManager.Instance.screenRankingTimeAttack.spritesMedal[rankingPos.position - 1];
            imageMedal.enabled = true;
        }

        if (AccountManager.Instance.UserId == userId)
        {
            imageBackground.color = new Color(1f, 0.992f, 0.952f);
        }
        gameObject.SetActive(true);
    }

}

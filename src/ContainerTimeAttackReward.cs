/*
 * Fills one time attack reward row with coins, gems only when positive, an optional decoration
 * icon and the ranking positions it covers, then shows the row at full scale.
 */
using UnityEngine;
using TMPro;

public class ContainerTimeAttackReward : MonoBehaviour
{
    public TextMeshProUGUI textCoins;
    public TextMeshProUGUI textGems;
    public TextMeshProUGUI textPositionRange;
    public GameObject contentGem;
    public GameObject contentDecoration;
    public UnityEngine.UI.Image imageDecoration;

    public void Set(TimeAttackManager.TimeAttackReward reward, int[] positionRange)
    {
        textCoins.text = reward.qtyCoins.ToString();

        if (reward.qtyGems > 0)
        {
            textGems.text = reward.qtyGems.ToString();
            contentGem.SetActive(true);
        }
        else
        {
            contentGem.SetActive(false);
        }

        contentDecoration.SetActive(reward.decoration.id > -1); 


        // Only the first value decides the case: 501 shows "501+", 1 to 3 show the localized
        // "Position1" to "Position3", and {4, 10} shows "4-10".
        if (positionRange[0] > 500)
        {
            textPositionRange.text = positionRange[0] + "+";
        }
        else if (positionRange[0] < 4)
        {
            textPositionRange.text = string.Format(Localization.Get("Position" + positionRange[0]));
        }
        else
        {
            textPositionRange.text = string.Format("{0}-{1}", positionRange[0], positionRange[1]);
        }

        if (reward.decoration.id > -1)
        {
            imageDecoration.sprite = reward.decoration.iconSprite;

            // Custom-colored decorations get their colors swapped on the image; otherwise clearing
            // the material returns it to the default UI material.
            if (reward.decoration.customColor)
            {
                ColorSwapTool.Instance.ChangeToTargetColors(imageDecoration, reward.decoration.listColorSwap);
            }
            else
            {
                imageDecoration.material = null;
            }

        }

        transform.SetScale(1f);
        gameObject.SetActive(true);
    }
}

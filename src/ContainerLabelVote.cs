/*
 * Switches a label vote slot between its vote button and its result; showing a result writes the
 * percentage, e.g. 42 becomes "42%", and hides the button.
 */
using UnityEngine;
using DG.Tweening;
using TMPro;

public class ContainerLabelVote : MonoBehaviour
{
    public GameObject  buttonVote;
    public GameObject  result;
    public TextMeshProUGUI textResult;
    
    public void ShowButton(string labelName)
    {
        result.SetActive(false);
        buttonVote.SetActive(true);
    }

    public void ShowPercent(int percent, string labelName)
    {
        textResult.text = string.Format("{0}%", percent);
        buttonVote.SetActive(false);
        result.SetActive(true);
    }
}

/*
 * An NPC dialogue box that reveals text one character at a time. StartDialogue chooses the NPC's
 * portrait and background by enum value, loads the localization keys prefix0, prefix1 and so on
 * until one is missing, opens the screen through ScreenManager.ShowUpon, and starts the reveal
 * coroutine. Tapping the box first completes the line being revealed and then moves to the next
 * one. currentDialogueIndex, stringsDialogue and coroutineShowDialogue hold the progress that the
 * coroutine and the tap handlers share. After the last line, the screen hides, the in-game HUD
 * comes back unless the caller asked to keep it hidden, and the stored callback runs. Show stops
 * the player's movement and hides the alternative controls; Hide turns input detection and those
 * controls back on and restores the music volume.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using DG.Tweening;
using DarkTonic.MasterAudio;
using System.Collections;
using System.Collections.Generic;

public class ScreenDialogue : MonoBehaviour, IScreen
{
    public Transform contentScreen;
    public Image imageNpcBackground;
    public CanvasGroup degradeBackground;
    public TextMeshProUGUI textName;
    public TextMeshProUGUI textDialogue;

    /// <summary>
    /// Each StartDialogue replaces this callback, and OnEndDialogue calls it once the last line has
    /// been passed.
    /// </summary>
    private System.Action methodToCallAfterCompleteDialogue;
    public GameObject[] npcs;
    public Color[] colorsBackground;

    private int currentDialogueIndex;
    private bool keepScreenIngameHiddenAfterComplete;
    private List<string> stringsDialogue = new List<string>();
    private Coroutine coroutineShowDialogue;

    void Start()
    {
        textDialogue.enableWordWrapping = true;
    }

    public void StartDialogue(NpcName npcName, string dialoguePrefix, System.Action methodAfterComplete = null, bool keepScreenIngameHiddenAfterComplete = false, List<object[]> customDialogueParameters = null)
    {
        this.keepScreenIngameHiddenAfterComplete = keepScreenIngameHiddenAfterComplete;

        // The NpcName value indexes colorsBackground and npcs, so both arrays must follow the
        // enum's order.
        imageNpcBackground.color = colorsBackground[(int)npcName];
        for (int i = 0; i < npcs.Length; i++)
        {
            npcs[i].SetActive(i == (int)npcName);
        }

        textName.text = Localization.Get("NpcName" + npcName.ToString());
        ScreenManager.Instance.screenIngame.SetVisible(false);


        ScreenManager.Instance.ShowUpon(this);
        methodToCallAfterCompleteDialogue = methodAfterComplete;
        stringsDialogue.Clear();
        currentDialogueIndex = 0;


        // Keys are read in sequence until the first one that is missing: with the prefix "Intro"
        // and keys Intro0 to Intro2 present, three lines load. A gap in the numbering ends the
        // list.
        for (int i = 0; Localization.Has(dialoguePrefix + i); i++)
        {
            if (customDialogueParameters == null)
            {
                stringsDialogue.Add(Localization.Get(dialoguePrefix + i));
            }
            else
            {
                // Line i is formatted with customDialogueParameters[i] as its argument array, so
                // the list needs one entry for each line.
                stringsDialogue.Add(string.Format(Localization.Get(dialoguePrefix + i), customDialogueParameters[i]));
            }
        }

        coroutineShowDialogue = StartCoroutine(ShowNextDialogue());
    }

    public void Show(float delay = 0f)
    {
        InputManager.Instance.StopPlayerMovement();
        InputManager.Instance.SetVisibleAlternativeControls(false);

        gameObject.SetActive(true);
        AnimateOpen();

        DarkTonic.MasterAudio.MasterAudio.FadePlaylistToVolume(0.3f, 0.5f);
    }

    public void Hide()
    {
        InputManager.Instance.detectionEnabled = true;
        InputManager.Instance.SetVisibleAlternativeControls(true);

        AnimateHide();

        DarkTonic.MasterAudio.MasterAudio.FadePlaylistToVolume(1f, 0.5f);
    }

    public void Confirm()
    {
    }

    public void Back()
    {
    }

    void EndShow()
    {
    }

    void EndHide()
    {
        gameObject.SetActive(false);
    }

    void AnimateOpen()
    {
        degradeBackground.alpha = 0f;
        contentScreen.SetScale(0f);

        // SOUND
        MasterAudio.PlaySoundAndForget("ui_dialogue_open");

        contentScreen.DOScale(1f, 0.35f).SetUpdate(true).SetEase(Ease.OutBack).OnComplete(EndShow);
        degradeBackground.DOFade(1f, 0.2f).SetUpdate(true);
    }

    void AnimateHide()
    {
        degradeBackground.DOFade(0f, 0.2f).SetUpdate(true);
        contentScreen.DOScale(0f, 0.2f).SetUpdate(true).SetEase(Ease.InBack).OnComplete(EndHide);
    }

    public void ButtonClose()
    {
    }

    private IEnumerator ShowNextDialogue()
    {
        textDialogue.text = stringsDialogue[currentDialogueIndex];
        // ForceMeshUpdate makes textInfo.characterCount count the new string right away instead of
        // on the next render.
        textDialogue.ForceMeshUpdate();
        int totalVisibleCharacters = textDialogue.textInfo.characterCount;
        int counter = 0;

        while (true)
        {
            // The loop stops when counter reaches the total, so visibleCount equals counter and
            // runs from 0 to the total. A 5-character line shows 0, 1, 2, 3, 4 and then 5
            // characters.
            int visibleCount = counter % (totalVisibleCharacters + 1);
            textDialogue.maxVisibleCharacters = visibleCount;

            // SOUND

            MasterAudio.PlaySoundAndForget("ui_dialogue_increment");

            if (visibleCount >= totalVisibleCharacters)
            {
                if (currentDialogueIndex + 1 < stringsDialogue.Count)
                {
                }
                yield break;
            }

            counter += 1;
            // The pause depends on the last visible character: 0.1s after ',' and 0.2s after '.',
            // '!' or '?', plus a 0.03s base each step, all in scaled time. The clamp makes the
            // first step read character 0.
            yield return new WaitForSeconds(DelayTimePunctuation(textDialogue.text[Mathf.Clamp(visibleCount - 1, 0, textDialogue.text.Length - 1)]));
            yield return new WaitForSeconds(0.03f);
        }
    }

    float DelayTimePunctuation(char character)
    {
        float delay = 0f;
        switch (character)
        {
            case ',':
                delay = 0.1f;
                break;
            case '.':
                delay = 0.2f;
                break;
            case '!':
                delay = 0.2f;
                break;
            case '?':
                delay = 0.2f;
                break;
        }

        return delay;
    }

    public void ButtonDialogueBox()
    {
        if (coroutineShowDialogue != null) StopCoroutine(coroutineShowDialogue);
        // A tap during the reveal shows the whole line at once; a tap on a finished line moves to
        // the next line.
        if (textDialogue.maxVisibleCharacters == textDialogue.textInfo.characterCount)
        {
            SkipDialogue();
        }
        else
        {
            textDialogue.maxVisibleCharacters = textDialogue.textInfo.characterCount;
            // SOUND
            MasterAudio.PlaySoundAndForget("ui_dialogue_skip");
        }
    }

    public void SkipDialogue()
    {
        // When the index reaches Count, the screen hides and OnEndDialogue runs. Later taps push
        // the index past Count, match neither branch, and so never call the callback again.
        currentDialogueIndex++;
        if (currentDialogueIndex < stringsDialogue.Count)
        {
            // SOUND
            MasterAudio.PlaySoundAndForget("ui_dialogue_next");
            coroutineShowDialogue = StartCoroutine(ShowNextDialogue());
        }
        else if (currentDialogueIndex == stringsDialogue.Count)
        {
            ScreenManager.Instance.Hide(this);
            OnEndDialogue();
        }
    }

    void OnEndDialogue()
    {
        // Callers that move straight into another hidden-HUD state pass
        // keepScreenIngameHiddenAfterComplete, so the HUD doesn't flash back on.
        if (!keepScreenIngameHiddenAfterComplete) ScreenManager.Instance.screenIngame.SetVisible(true);
        if (methodToCallAfterCompleteDialogue != null)
        {
            methodToCallAfterCompleteDialogue();
        }
    }

    /// <summary>
    /// These values are the indexes into npcs and colorsBackground, and they also form the
    /// "NpcName" localization key for the speaker's name.
    /// </summary>
    public enum NpcName
    {
        Clothes,
        Accessories,
        TimeAttack,
        Workshop
    }
}

/*
 * Picks the localization language, shows the loading screen and loads scene build index 1
 * asynchronously while a slider tracks progress.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class LoadingScene : MonoBehaviour
{

    public Slider sliderLoading;
    public ScreenLoading screenLoading;

    // Start is called before the first frame update
    void Start()
    {
        string lang = "English";

        // English, Portuguese or Spanish system languages are used as they are; any other falls
        // back to English.
        if (Application.systemLanguage == SystemLanguage.English || Application.systemLanguage == SystemLanguage.Portuguese || Application.systemLanguage == SystemLanguage.Spanish)
            lang = Application.systemLanguage.ToString();
        else
            lang = "English";

        // A saved "Language" preference overrides the system default.
        Localization.language = PlayerPrefs.GetString("Language", lang);

        screenLoading.ShowInstant();

        StartCoroutine(LoadLevelAsync());
    }

    IEnumerator LoadLevelAsync()
    {
        AsyncOperation async = Application.LoadLevelAsync(1);

        while (!async.isDone) {
            // Unity reports progress from 0 to 1, holding near 0.9 until the scene activates, so
            // the slider may not reach its end.
            sliderLoading.value = async.progress;

            yield return null;
        }
    }

}

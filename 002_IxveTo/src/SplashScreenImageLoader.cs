/*
 * Splash screen driver that waits for LocalizationManager and a loaded language before reading
 * numbered tip and loading-message keys into two lists. It then starts two independent coroutines.
 * One fades a random tip in and out on targetText forever. The other swaps statusText to a random
 * loading message every four seconds until DatabaseManager reports visualProgress of 1. A tip
 * string can hold a heading and a description separated by '|'.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class SplashScreenImageLoader : MonoBehaviour
{
    [Header("UI Reference")]
    public Image targetImage;
    public TextMeshProUGUI targetText;
    public TextMeshProUGUI statusText;

    [Header("Sprites List")]
    public List<Sprite> spriteList = new List<Sprite>();

    [Header("Image Timing")]
    [SerializeField] private float imageFadeDuration = 2.0f;
    [SerializeField] private float imageStayDuration = 4.0f;

    [Header("Text Timing")]
    [SerializeField] private float textFadeDuration = 1.0f;
    [SerializeField] private float textStayDuration = 5.0f;
    
    private int lastTipIndex = -1; 
    private List<string> racingTips = new List<string>();
    private List<string> loadingMessages = new List<string>();

    IEnumerator Start()
    {
        // WaitForSeconds and the Time.deltaTime fades use scaled time, so a timeScale of 0 left
        // over from a previous scene would freeze both loops.
        Time.timeScale = 1f;

        // 1. Wait until LocalizationManager.Instance exists
        while (LocalizationManager.Instance == null)
        {
            yield return null;
        }

        // 2. Wait until the language is actually loaded (not empty)
        yield return new WaitUntil(() => !string.IsNullOrEmpty(LocalizationManager.Instance.currentLanguage));

        // 3. NOW load the texts and start loops
        LoadLocalizedTexts();

        // Each loop starts only if its text component is assigned, so a missing reference skips
        // that loop instead of failing inside it.
        if (targetText != null)
            StartCoroutine(PlayTextLoop());
            
        if (statusText != null)
            StartCoroutine(ChangeLoadingText());
    }

    /// <summary>
    /// Both lists are cleared first, so calling this again after a language change replaces the
    /// entries instead of appending to them.
    /// </summary>
    void LoadLocalizedTexts()
    {
        // Clear existing lists to prevent duplicates
        racingTips.Clear();
        loadingMessages.Clear();

        int i = 1;
        while(true)
        {
            string key = "SplashTip_" + i;
            string val = LocalizationManager.Instance.GetText(key);
            // GetText returning the key itself is treated as "not found". Keys are therefore read
            // from 1 up to the first gap: with _1, _2 and _4 defined, only two entries load.
            if (val == key) break; // Key not found
            racingTips.Add(val);
            i++;
        }

        i = 1;
        while(true)
        {
            string key = "SplashLoading_" + i;
            string val = LocalizationManager.Instance.GetText(key);
            if (val == key) break;
            loadingMessages.Add(val);
            i++;
        }
    }

    IEnumerator PlayImageLoop()
    {
        int index = 0;
        while (true)
        {
            targetImage.sprite = spriteList[index];
            yield return StartCoroutine(FadeImage(0f, 1f));
            yield return new WaitForSeconds(imageStayDuration);
            yield return StartCoroutine(FadeImage(1f, 0f));

            index++;
            if (index >= spriteList.Count) index = 0;
        }
    }

    IEnumerator FadeImage(float start, float end)
    {
        float timer = 0;
        Color color = targetImage.color;
        while (timer < imageFadeDuration)
        {
            timer += Time.deltaTime;
            float newAlpha = Mathf.Lerp(start, end, timer / imageFadeDuration);
            targetImage.color = new Color(color.r, color.g, color.b, newAlpha);
            yield return null;
        }
        targetImage.color = new Color(color.r, color.g, color.b, end);
    }

    /// <summary>
    /// Each cycle picks a tip, fades it in over textFadeDuration, holds it for textStayDuration,
    /// then fades it out. With the defaults that is 1 + 5 + 1 = 7 seconds per tip.
    /// </summary>
    IEnumerator PlayTextLoop()
    {
        while (true)
        {
            UpdateRandomTip();
            yield return StartCoroutine(FadeText(0f, 1f));
            yield return new WaitForSeconds(textStayDuration);
            yield return StartCoroutine(FadeText(1f, 0f));
        }
    }
    
    void UpdateRandomTip()
    {
        // With no tips loaded, the text keeps whatever it last showed while the fades keep
        // running.
        if (racingTips == null || racingTips.Count == 0) return;

        // The integer Random.Range excludes the upper bound, so any index from 0 to Count-1 can
        // come up, including the tip just shown.
        int randomIndex = Random.Range(0, racingTips.Count);
        string fullText = racingTips[randomIndex];
        // "Brake late|Carry speed" shows "Brake late" bold at size 35 over "Carry speed" at size
        // 25. A tip without '|' gets an empty description line.
        string[] parts = fullText.Split('|');

        string heading = parts[0];
        string description = (parts.Length > 1) ? parts[1] : "";
        targetText.text = "<size=35><b>" + heading + "</b></size>\n<size=25>" + description + "</size>";
    }
    
    IEnumerator FadeText(float start, float end)
    {
        // Alpha is lerped by timer / textFadeDuration while the captured RGB is kept. The final
        // assignment pins alpha exactly to end, and a duration of 0 skips the loop and jumps
        // straight there.
        float timer = 0;
        Color color = targetText.color;
        while (timer < textFadeDuration)
        {
            timer += Time.deltaTime;
            float newAlpha = Mathf.Lerp(start, end, timer / textFadeDuration);
            targetText.color = new Color(color.r, color.g, color.b, newAlpha);
            yield return null;
        }
        targetText.color = new Color(color.r, color.g, color.b, end);
    }

    IEnumerator ChangeLoadingText()
    {
        // Progress is checked only every four seconds, so the last message can stay up to four
        // seconds after loading completes. The same message may repeat, and an empty list leaves
        // the text unchanged.
        while (DatabaseManager.Instance.visualProgress < 1f)
        {
            if (loadingMessages.Count > 0)
            {
                statusText.text = loadingMessages[Random.Range(0, loadingMessages.Count)];
            }
            yield return new WaitForSeconds(4.0f); 
        }
    }

    private void ApplyCorrectFont(TextMeshProUGUI textComp)
    {
        if (LocalizationManager.Instance == null) return;
        
        string lang = LocalizationManager.Instance.currentLanguage;
        LocalizationManager lm = LocalizationManager.Instance;

        switch (lang)
        {
            case "ta": textComp.font = lm.tamilFont; break;
            case "te": textComp.font = lm.teluguFont; break;
            case "hi": textComp.font = lm.hindiFont; break;
            case "mr": textComp.font = lm.marathiFont; break;
            case "gu": textComp.font = lm.gujaratiFont; break;
            case "bn": textComp.font = lm.bengaliFont; break;
            case "kn": textComp.font = lm.kanadaFont; break;
            case "ml": textComp.font = lm.malayalamFont; break;
            case "pa": textComp.font = lm.punjabiFont; break;
            default: textComp.font = lm.englishFont; break;
        }
    }
}

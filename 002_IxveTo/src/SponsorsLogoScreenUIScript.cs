/*
 * Plays a sponsor logo popup and then hands over to the weather cast screen. InitialFunctionality
 * hides the CanvasGroup, activates the popup and starts PlaySequence. PlaySequence waits for
 * ShowSponsorPopup (fade in, hold, fade out, deactivate), then waits two more seconds of unscaled
 * time. After that it swaps two background objects on the Race_Manager and starts the weather cast
 * UI.
 */
using IxveTo;
using System.Collections;
using UnityEngine;

public class SponsorsLogoScreenUIScript : MonoBehaviour
{
    public CanvasGroup sponsorCanvas;
    public RectTransform sponsorPopup;

    public float fadeTime = 1.2f;
    [Header("Timings")]
    float sponsorLogoHoldTime = 5f;

    public Race_Manager race_Manager;

    public void InitialFunctionality()
    {
        Debug.Log($"InitialFunctionality");
        sponsorCanvas.alpha = 0;
        sponsorPopup.gameObject.SetActive(true);

        StartCoroutine(PlaySequence());
    }

    IEnumerator PlaySequence()
    {
        Debug.Log($"PlaySequence");
        // ---------- SHOW SPONSOR ----------
        yield return StartCoroutine(ShowSponsorPopup());

        // ---------- HOLD ----------
        yield return new WaitForSecondsRealtime(2f);

        // Runs only after the popup has faded out and been deactivated, so the sponsor background
        // is removed only once the logo is gone.
        race_Manager.sponsorsLogoPreTransitionScreenBG.SetActive(false);
        race_Manager.tournamentWeatherBG.SetActive(true);
        race_Manager.tournamentWeatherCastUI.InitialFunctionality();
    }

    IEnumerator ShowSponsorPopup()
    {
        Debug.Log($"ShowSponsorPopup");
        yield return StartCoroutine(FadeCanvas(sponsorCanvas, true));

        // This wait uses scaled time, unlike the unscaled two-second wait in PlaySequence, so a
        // time scale of 0 stops the sequence here.
        yield return new WaitForSeconds(sponsorLogoHoldTime);

        yield return StartCoroutine(FadeCanvas(sponsorCanvas, false));
        sponsorPopup.gameObject.SetActive(false);
    }

    IEnumerator FadeCanvas(CanvasGroup canvas, bool fadeIn)
    {
        // Direction is picked by fadeIn, e.g. fadeIn false gives alpha 1 → 0 over fadeTime; the
        // start value is forced first, so the popup's current alpha is not used.
        float start = fadeIn ? 0 : 1;
        float end = fadeIn ? 1 : 0;
        float t = 0;

        canvas.alpha = start;

        while (t < fadeTime)
        {
            t += Time.deltaTime;
            canvas.alpha = Mathf.Lerp(start, end, t / fadeTime);
            yield return null;
        }

        canvas.alpha = end;
    }
}

/*
 * Coroutines that fade a full-screen image's alpha while keeping its colour. FadeIn takes it from
 * opaque to clear and FadeOut from clear to opaque. The combined methods chain the two through
 * this component's StartCoroutine, so they halt if this object is deactivated.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class ScreenFader : MonoBehaviour
{
    [SerializeField] private Image fadeImage;

    public IEnumerator FadeIn(float duration = 0.5f)
    {
        var time = 0f;

        Debug.Log("FadeIn start");
        while (time < duration)
        {
            time += Time.deltaTime;
            var color = fadeImage.color;
            // Alpha restarts at 1 whatever its current value is. Lerp clamps time / duration, so a
            // frame that overshoots still lands on 0.
            color.a = Mathf.Lerp(1f, 0f, time / duration);
            fadeImage.color = color;
            yield return null;
        }

        Debug.Log("FadeIn complete");
        // Ensure fully transparent at end
        var finalColor = fadeImage.color;
        finalColor.a = 0f;
        fadeImage.color = finalColor;
    }

    public IEnumerator FadeOut(float duration = 0.5f)
    {
        var time = 0f;
        while (time < duration)
        {
            time += Time.deltaTime;
            var color = fadeImage.color;
            color.a = Mathf.Lerp(0f, 1f, time / duration);
            fadeImage.color = color;
            yield return null;
        }

        // Ensure fully opaque at end
        var finalColor = fadeImage.color;
        finalColor.a = 1f;
        fadeImage.color = finalColor;
    }

    public IEnumerator FadeOutIn(float fadeOutDuration = 0.5f, float fadeInDuration = 0.5f)
    {
        yield return StartCoroutine(FadeOut(fadeOutDuration));
        yield return StartCoroutine(FadeIn(fadeInDuration));
    }
    
    public IEnumerator FadeInOut(float fadeOutDuration = 0.5f, float fadeInDuration = 0.5f)
    {
        // Whatever the parameter names say, the first argument times the clearing fade and the
        // second times the covering one.
        yield return StartCoroutine(FadeIn(fadeOutDuration));
        yield return StartCoroutine(FadeOut(fadeInDuration));
    }

}

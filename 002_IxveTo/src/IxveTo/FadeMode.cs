using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace IxveTo
{
    /// <summary>
    /// The menu's screen fade, on the full-screen image it darkens: Do_Fade darkens that image
    /// over fadeTime and clears it again over the same time, so a panel switched on or off in
    /// between (MainUtility waits its fadeDelay) changes behind the dark screen. Realtime, so it
    /// also runs while the game is paused.
    /// </summary>
    public class FadeMode : MonoBehaviour
    {
        public float fadeTime = 0.25f;

        Image fadeImage;

        void Awake()
        {
            fadeImage = GetComponentInChildren<Image>(true);
        }

        public void Do_Fade()
        {
            if (fadeImage == null) return;
            StopAllCoroutines();
            StartCoroutine(Fade());
        }

        IEnumerator Fade()
        {
            yield return FadeTo(1f);
            yield return FadeTo(0f);
        }

        IEnumerator FadeTo(float alpha)
        {
            float start = fadeImage.color.a;
            float time = 0f;
            while (time < fadeTime)
            {
                time += Time.unscaledDeltaTime;
                SetAlpha(Mathf.Lerp(start, alpha, time / fadeTime));
                yield return null;
            }
            SetAlpha(alpha);
        }

        void SetAlpha(float alpha)
        {
            Color color = fadeImage.color;
            color.a = alpha;
            fadeImage.color = color;
        }
    }
}

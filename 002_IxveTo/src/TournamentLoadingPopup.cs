/*
 * Animates the loader's fill from empty to full each time the object is enabled, adding fillSpeed
 * per second, so at 0.5 a full fill takes about two seconds.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class TournamentLoadingPopup : MonoBehaviour
{
    public Image loaderFillImage;
    public float fillSpeed = 0.5f;

    void OnEnable()
    {
        // Reset fill
        loaderFillImage.fillAmount = 0f;

        // Start filling
        StartCoroutine(StartLoadingProcess());
    }

    IEnumerator StartLoadingProcess()
    {
        float currentFill = 0f;

        while (currentFill < 1f)
        {
            currentFill += Time.deltaTime * fillSpeed;
            loaderFillImage.fillAmount = currentFill;
            yield return null;
        }
    }
}

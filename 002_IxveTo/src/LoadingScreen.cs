/*
 * Runs a timed, simulated loading sequence. Each time the object is enabled it resets the slider
 * and the car, shows a random motto and starts two coroutines. One swaps the motto every 2.5
 * seconds. The other fills the slider and slides the car across the bar over fakeLoadingTime.
 * Disabling stops both, so re-enabling starts again from zero.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class LoadingScreen : MonoBehaviour
{
    [Header("UI")]
    public Slider progressBar;
    public RectTransform car;
    public RectTransform bar;
    public TMP_Text mottoText;

    [Header("Loading")]
    public string nextScene = "Game";
    public float fakeLoadingTime = 5f;

    private readonly string[] mottos =
    {
        "GO FAST.",
        "CHASE THE APEX.",
        "NO FEAR. FULL THROTTLE.",
        "EVERY LAP COUNTS.",
        "BORN TO RACE.",
        "LEAVE THEM BEHIND.",
        "BE THE ONE.",
        "VICTORY AWAITS.",
        "SPEED IS EVERYTHING.",
        "PEDAL TO THE METAL.",
        "LEGENDS NEVER BRAKE.",
        "OWN THE TRACK.",
        "RACE. WIN. REPEAT.",
        "PUSH BEYOND LIMITS.",
        "ONE MORE LAP.",
        "YOUR RIVAL IS TIME."
    };

    private float startX;
    private float endX;

    private void OnEnable()
    {
        // Clears coroutines left from an earlier enable so the motto and fill loops are never
        // doubled.
        StopAllCoroutines();

        // Insets half the car's width at each end so the car stays inside the bar; e.g. bar 800
        // and car 100 wide give startX -350 and endX 350.
        startX = -bar.rect.width * 0.5f + car.rect.width * 0.5f;
        endX = bar.rect.width * 0.5f - car.rect.width * 0.5f;

        progressBar.value = 0f;

        Vector2 startPos = car.anchoredPosition;
        startPos.x = startX;
        car.anchoredPosition = startPos;

        // The integer Random.Range excludes its max, so the index is 0 to 15; the same motto can
        // be picked twice in a row.
        mottoText.text = mottos[UnityEngine.Random.Range(0, mottos.Length)];

        StartCoroutine(ChangeMotto());
        StartCoroutine(FakeLoading());
    }

    private void OnDisable()
    {
        StopAllCoroutines();
    }

    private System.Collections.IEnumerator ChangeMotto()
    {
        while (true)
        {
            yield return new WaitForSeconds(2.5f);

            mottoText.text = mottos[UnityEngine.Random.Range(0, mottos.Length)];
        }
    }

    private System.Collections.IEnumerator FakeLoading()
    {
        var timer = 0f;
        while (timer < fakeLoadingTime)
        {
            timer += Time.deltaTime;

            // The clamp makes the last frame read exactly 1 when timer overshoots, e.g. 5.02 / 5.
            // With fakeLoadingTime at zero or below the loop never runs and progress stays 0.
            var progress = Mathf.Clamp01(timer / fakeLoadingTime);
            progressBar.value = progress;
            MoveCar(progress);

            yield return null;
        }
    }

    private void MoveCar(float progress)
    {
        Vector2 pos = car.anchoredPosition;
        pos.x = Mathf.Lerp(startX, endX, progress);
        car.anchoredPosition = pos;
    }
}

/*
 * Shows one row of a position list: a position number, a name that can be held back and faded in
 * later, and a CanvasGroup for the whole row's alpha. SetData or SetPendingName stores the name
 * while the text stays blank. FadeInName then reveals it once through a coroutine that ramps the
 * text colour's alpha. FadeIn is returned as an IEnumerator, so the caller has to start it as a
 * coroutine.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CenterGridRow : MonoBehaviour
{
    public TMP_Text positionText;
    public TMP_Text nameText;
    public CanvasGroup canvas;

    /// <summary>
    /// The name held back for FadeInName; a fade starts only while nameVisible is false and this is
    /// non-empty.
    /// </summary>
    private string pendingName;
    private bool nameVisible = false;

    /// <summary>
    /// Initialize row data.
    /// delayName = true → row exists but name appears later
    /// </summary>
    public void SetData(int pos, string name, bool delayName)
    {
        positionText.text = pos.ToString();

        // With delayName the text is blanked and the name kept for later; otherwise it shows at
        // once, and later FadeInName calls return early because nameVisible is already true.
        if (delayName)
        {
            nameText.text = "";
            pendingName = name;
            nameVisible = false;
        }
        else
        {
            nameText.text = name;
            nameVisible = true;
        }
    }

    /// <summary>
    /// Smoothly reveals the driver name
    /// </summary>
    public void FadeInName(float duration = 0.6f)
    {
        // nameVisible is set true as soon as the coroutine starts, so a second call during a fade
        // does nothing; only SetPendingName makes the name fade-able again.
        if (nameVisible || string.IsNullOrEmpty(pendingName))
            return;

        StartCoroutine(FadeNameCoroutine(duration));
    }

    private IEnumerator FadeNameCoroutine(float duration)
    {
        Color c = nameText.color;
        c.a = 0f;
        nameText.color = c;

        nameText.text = pendingName;
        nameVisible = true;

        // A zero duration skips the loop and the alpha is set straight to 1; inside the loop
        // Mathf.Lerp clamps t/duration, so the alpha never goes past 1.
        float t = 0f;
        while (t < duration)
        {
            t += Time.deltaTime;
            c.a = Mathf.Lerp(0f, 1f, t / duration);
            nameText.color = c;
            yield return null;
        }

        c.a = 1f;
        nameText.color = c;
    }
    /// <summary>
    /// Copies only the visible texts and the row alpha; pendingName and nameVisible stay as they
    /// were on this row.
    /// </summary>
    public void CopyFrom(CenterGridRow other)
    {
        // Position number
        positionText.text = other.positionText.text;

        // Driver name
        nameText.text = other.nameText.text;

        // Row visibility
        canvas.alpha = other.canvas.alpha;
    }

    public IEnumerator FadeIn(float time)
    {
        canvas.alpha = 0f;
        float t = 0;
        while (t < time)
        {
            t += Time.deltaTime;
            canvas.alpha = Mathf.Lerp(0f, 1f, t / time);
            yield return null;
        }
        canvas.alpha = 1f;
    }

    public void SetPendingName(string name)
    {
        pendingName = name;
        nameVisible = false;
        nameText.text = "";
    }
}

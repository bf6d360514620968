/*
 * Fades a CanvasGroup in when the mouse is within showZoneHeight pixels of the top of the screen.
 * It fades out once the mouse has stayed below that zone for hideDelay seconds.
 */
using UnityEngine;

public class TopBarAutoHide : MonoBehaviour
{
    public CanvasGroup canvasGroup;
    public float showZoneHeight = 10f;
    public float hideDelay = 0.3f;
    public float fadeSpeed = 10f;

    private float timer;
    private float targetAlpha;

    void Update()
    {
        float mouseY = Input.mousePosition.y;
        float screenH = Screen.height;

        if (mouseY >= screenH - showZoneHeight)
        {
            targetAlpha = 1f;
            timer = 0f;
        }
        else
        {
            timer += Time.deltaTime;
            if (timer >= hideDelay)
                targetAlpha = 0f;
        }

        canvasGroup.alpha = Mathf.Lerp(canvasGroup.alpha, targetAlpha, Time.deltaTime * fadeSpeed);
        // Below 0.1 alpha the bar stops catching clicks, even while it is still faintly visible.
        canvasGroup.blocksRaycasts = canvasGroup.alpha > 0.1f;
    }
}

/*
 * Runs a timed loading screen. Each time the object is enabled, a coroutine starts from zero and
 * fills a radial image from 0 to 1 over loadingDuration seconds. It also steps the label through
 * loadingMessages in equal time slices. Update spins a container at the same time but
 * independently, and OnDisable stops the coroutine.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LoadingProgressScript : MonoBehaviour
{
    [Header("UI References")]
    public Image fillImage; // Radial filled image
    public TMP_Text loadingLabel;

    [Header("Loading Settings")]
    [SerializeField]
    private float loadingDuration = 5f; // Total duration
    public float rotationSpeed = 180f;

    [Header("Loading Messages")]
    public string[] loadingMessages;

    [Header("Rotate Object")]
    public Transform rotatingObject; // <-- Assign in Inspector (container)

    /// <summary>
    /// Kept so OnDisable can stop the animation; enabling again starts a new one from zero.
    /// </summary>
    private Coroutine loadingRoutine;

    private void OnEnable()
    {
        loadingRoutine = StartCoroutine(LoadingAnimation());
    }

    private void OnDisable()
    {
        if (loadingRoutine != null)
            StopCoroutine(loadingRoutine);
    }

    private void Update()
    {
        // Rotate container
        if (rotatingObject != null)
        {
            // A negative Z angle turns the container clockwise at rotationSpeed degrees per
            // second; at 180 that is half a turn each second.
            rotatingObject.Rotate(0f, 0f, -rotationSpeed * Time.deltaTime);
        }
    }

    private IEnumerator LoadingAnimation()
    {
        float timer = 0f;
        int currentMessageIndex = 0;
        // Each message gets an equal slice of the duration; with 5 seconds and 4 messages, that is
        // 1.25 seconds each.
        float messageInterval = loadingDuration / loadingMessages.Length;

        while (timer < loadingDuration)
        {
            timer += Time.deltaTime;

            // Fill progress
            float progress = Mathf.Clamp01(timer / loadingDuration);
            if (fillImage != null)
                fillImage.fillAmount = progress;

            // Update message index
            int newIndex = Mathf.FloorToInt(timer / messageInterval);
            // The timer can overshoot on the last frame, so this clamp keeps the index in range;
            // for example, 5.02 / 1.25 floors to 4 and is clamped to 3.
            newIndex = Mathf.Clamp(newIndex, 0, loadingMessages.Length - 1);

            // The label is written only when the slice changes, so during slice 0 it keeps
            // whatever text it already had.
            if (newIndex != currentMessageIndex)
            {
                currentMessageIndex = newIndex;
                loadingLabel.text = loadingMessages[currentMessageIndex];
            }

            yield return null;
        }

        // Ensure final fill
        if (fillImage != null)
            fillImage.fillAmount = 1f;
    }
}

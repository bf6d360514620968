using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Pulses this Image's colour between two greys while active, so a tile can stand in for content
/// that is still loading.
/// </summary>
[RequireComponent(typeof(Image))]
public class ShimmerEffect : MonoBehaviour
{
    [SerializeField] private float speed = 2.5f; // Slightly faster for a "pro" feel
    [SerializeField] private Color baseColor = new Color(0.8f, 0.8f, 0.8f, 1f);
    [SerializeField] private Color highlightColor = new Color(0.9f, 0.9f, 0.9f, 1f);

    private Image shimmerImage;

    void Awake()
    {
        shimmerImage = GetComponent<Image>(); // This grabs the Image attached to the same GameObject
    }

    /// <summary>
    /// PingPong over Time.time: at speed 2.5 one full base-to-highlight-to-base cycle takes 0.8
    /// seconds.
    /// </summary>
    void Update()
    {
        // PingPong makes the value go from 0 to 1 and back to 0
        float lerp = Mathf.PingPong(Time.time * speed, 1);

        // Blends the colors
        shimmerImage.color = Color.Lerp(baseColor, highlightColor, lerp);
    }
    // Method to activate the shimmer effect
    public void Show()
    {
        gameObject.SetActive(true);
    }

    // Method to deactivate the shimmer effect
    public void Hide()
    {
        // Deactivating the GameObject also stops Update, so the colour freezes until Show is
        // called.
        gameObject.SetActive(false);
    }
}

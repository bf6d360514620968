/*
 * Draws a sponsor logo onto a writable copy of a renderer's main texture, centered on a fixed UV
 * point. Start copies the current main texture into an RGBA32 texture and assigns it back,
 * SetBaseTexture rebuilds that copy from a new texture, and SetSelectedSponsor picks the logo from
 * GarageDatabase. Each path ends in PlaceLogoAtFixedPosition once a logo is set, which turns the
 * UV point into pixels and has StampLogo write the logo's pixels.
 */
using UnityEngine;

public class SponsorLogoPlacer : MonoBehaviour
{
    [Header("References")]
    public Camera mainCamera;
    public GarageDatabase garageDatabase;

    [Header("Renderer")]
    public Renderer targetRenderer;

    [Header("Logo Settings")]
    private float logoScale = 0.5f;

    [Header("Fixed Texture Position (UV)")]
    [Range(0, 1)] public float fixedU = 0.73f;   // X position (0–1)
    [Range(0, 1)] public float fixedV = 0.64f;   // Y position (0–1)

    /// <summary>
    /// Writable copy shown on the renderer; logos are drawn into it, while baseTexture is only
    /// read.
    /// </summary>
    private Texture2D runtimeTexture;
    private Texture2D baseTexture;
    public Texture2D selectedSponsorTexture;

    void Start()
    {
        if (targetRenderer == null)
        {
            Debug.LogError("Target Renderer not assigned!");
            return;
        }

        // Reading material gives this renderer its own material instance, so the swap below leaves
        // other objects sharing the material unchanged; GetPixels needs the base texture to be
        // readable.
        baseTexture = targetRenderer.material.mainTexture as Texture2D;

        if (baseTexture == null)
        {
            Debug.LogError("Renderer has no main texture!");
            return;
        }

        runtimeTexture = new Texture2D(
            baseTexture.width,
            baseTexture.height,
            TextureFormat.RGBA32,
            false);

        runtimeTexture.SetPixels(baseTexture.GetPixels());
        runtimeTexture.Apply();

        targetRenderer.material.mainTexture = runtimeTexture;

        PlaceLogoAtFixedPosition();
    }

    // =========================
    // SELECTED SPONSOR LOGO
    // =========================
    public void SetSelectedSponsor(int selectedSponsorIndex)
    {
        Debug.Log("SetSelectedSponsor called with index: " + selectedSponsorIndex);

        // The index must be valid for sponserLogoList. Each call stamps over the current runtime
        // texture, so an earlier logo stays underneath unless SetBaseTexture rebuilds the copy.
        SponserLogo sponserLogo = garageDatabase.sponserLogoList[selectedSponsorIndex];

        selectedSponsorTexture = sponserLogo.sponserLogoThumbnail;

        PlaceLogoAtFixedPosition();

        Debug.Log("Sponsor texture assigned: " + selectedSponsorTexture.name);
    }

    // =========================
    // BASE TEXTURE
    // =========================
    public void SetBaseTexture(Texture2D newBaseTexture)
    {
        if (newBaseTexture == null) return;

        baseTexture = newBaseTexture;

        runtimeTexture = new Texture2D(
            baseTexture.width,
            baseTexture.height,
            TextureFormat.RGBA32,
            false);

        runtimeTexture.SetPixels(baseTexture.GetPixels());
        runtimeTexture.Apply();

        // The copy is filled and stamped before it replaces the renderer's texture.
        if (selectedSponsorTexture != null)
        {
            PlaceLogoAtFixedPosition();
        }

        targetRenderer.material.mainTexture = runtimeTexture;
    }

    // =========================
    // FIXED POSITION LOGIC
    // =========================
    void PlaceLogoAtFixedPosition()
    {
        if (selectedSponsorTexture == null || runtimeTexture == null)
            return;

        // Convert UV → Pixel
        float pixelX = fixedU * runtimeTexture.width;
        float pixelY = fixedV * runtimeTexture.height;

        Debug.Log($"AUTO LOGO → UV: ({fixedU}, {fixedV}) | Pixel: ({pixelX}, {pixelY})");

        // Stamp logo
        StampLogo(runtimeTexture, selectedSponsorTexture, pixelX, pixelY, logoScale);

        // Apply uploads the SetPixel changes so the renderer shows them.
        runtimeTexture.Apply();
    }

    // =========================
    // STAMP FUNCTION
    // =========================
    void StampLogo(
        Texture2D baseTex,
        Texture2D logo,
        float centerX,
        float centerY,
        float scale)
    {
        int logoWidth = Mathf.RoundToInt(logo.width * scale);
        int logoHeight = Mathf.RoundToInt(logo.height * scale);

        for (int x = 0; x < logoWidth; x++)
        {
            for (int y = 0; y < logoHeight; y++)
            {
                // Centers the logo on the point: a 128-pixel logo at x 747.52 covers x 683 to 810,
                // and pixels falling outside the texture are skipped.
                int finalX = Mathf.FloorToInt(centerX + x - logoWidth / 2f);
                int finalY = Mathf.FloorToInt(centerY + y - logoHeight / 2f);

                // Bounds check
                if (finalX < 0 ||
                    finalY < 0 ||
                    finalX >= baseTex.width ||
                    finalY >= baseTex.height)
                {
                    continue;
                }

                float u = (float)x / logoWidth;
                float v = (float)y / logoHeight;

                float sampleY = 1f - v;
                float sampleX = u;

                Color logoColor =
                    logo.GetPixelBilinear(sampleY, sampleX);

                // Logo pixels with alpha 0.01 or less leave the base pixel as it was; all others
                // replace it outright, without blending.
                if (logoColor.a > 0.01f)
                {
                    baseTex.SetPixel(
                        finalX,
                        finalY,
                        logoColor);
                }
            }
        }
    }
}

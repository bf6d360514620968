/*
 * At Start, chooses one of four materials from the session's rain flag and terrain type, and gives
 * the same material to the skid-mark and tyre-track renderers; UpdateMaterials can be called again
 * to reapply it.
 */
using UnityEngine;

public class SkidmarkVisualController : MonoBehaviour
{
    [Header("Managers in Scene")]
    public IxveTo.Skidmarks_Manager skidManager;
    public TyreTrack_Manager tyreTrackManager;

    [Header("Materials")]
    public Material matDryRoad;
    public Material matWetRoad;
    public Material matDryMud;
    public Material matWetMud;

    void Start()
    {
        UpdateMaterials();
    }

    public void UpdateMaterials()
    {
        bool isRain = GameSessionManager.Instance.isRaining;
        string track = GameSessionManager.Instance.terrainType;

        if (skidManager != null)
        {
            var renderer = skidManager.GetComponent<Renderer>();
            if (renderer != null)
            {
                // Only the exact string "Road" selects the road pair. Any other terrain, including
                // null, gets mud. Rain picks the wet variant in both cases.
                if (track == "Road") renderer.material = isRain ? matWetRoad : matDryRoad;
                else renderer.material = isRain ? matWetMud : matDryMud;
            }
        }

        if (tyreTrackManager != null)
        {
            var renderer = tyreTrackManager.GetComponent<Renderer>();
            if (track == "Road") renderer.material = isRain ? matWetRoad : matDryRoad;
            else renderer.material = isRain ? matWetMud : matDryMud;
        }
    }
}

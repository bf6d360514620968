/*
 * Restyles one car instance using GarageDatabase entries chosen by index. The spoiler and
 * wheel-ring setters copy the mesh and material of the chosen prefab onto this car's own objects.
 * The texture setters swap the main texture on every body material, taking the texture directly,
 * from an AssetBundle, or from Resources. Every index lookup expects the caller to pass a position
 * that exists in the database lists.
 */
using System.Collections.Generic;
using UnityEngine;

public class UpdateCarModelScript : MonoBehaviour
{
    [Header("Car Body Mesh")]
    public List<Renderer> carBodyRenderer;

    [Header("Wheel Rims (FR, FL, RR, RL)")]
    public List<GameObject> tyreList;
    /// <summary>
    /// Every non-null renderer here gets the same wheel mesh and material, so each one needs a
    /// MeshFilter on the same object.
    /// </summary>
    public List<Renderer> wheelRing;
    public GameObject spoiler;

    /// <summary>
    /// Source of all options. The setters index its lists directly, so an index outside a list
    /// throws ArgumentOutOfRangeException.
    /// </summary>
    public GarageDatabase garbageDatabase;
    public bool playerCarModel;

    void Start()
    {

    }

    public void SetSpoiler(int selectedSpoilerIndex)
    {
        Debug.Log("iiii");
        var currentSpoiler = garbageDatabase.spoilerList[selectedSpoilerIndex];
        Debug.Log("iiii222" + selectedSpoilerIndex);
        if (spoiler == null)
        {
            Debug.Log("Wheel ring is NULL!");
            return;
        }
        // The prefab root itself must carry the MeshFilter and MeshRenderer, because only the top
        // object is read and not its children.
        var mesh = currentSpoiler.SpoilersPrefab
                              .GetComponent<MeshFilter>().sharedMesh;

        var material = currentSpoiler.SpoilersPrefab
                                    .GetComponent<MeshRenderer>().sharedMaterial;

        // Assigning through .mesh and .material changes only this spoiler object; the prefab's
        // shared assets are referenced, not edited.
        spoiler.GetComponent<MeshFilter>().mesh = mesh;
        spoiler.GetComponent<MeshRenderer>().material = material;

    }

    public void SetTyre(int selectedTyreIndex)
    {
        Debug.Log("iiii");
        var currentTyre = garbageDatabase.tyreList[selectedTyreIndex];

        if (currentTyre == null)
        {
            Debug.Log("Tyre is NULL!");
            return;
        }

        // The tyre mesh is looked up four levels down, each time through the first child, so the
        // prefab hierarchy must keep that shape.
        var mesh = currentTyre.tyrePrefab.transform.GetChild(0).GetChild(0).GetChild(0).GetChild(0)
                   .GetComponent<MeshFilter>().sharedMesh;

        var material = currentTyre.tyrePrefab.transform.GetChild(0).GetChild(0).GetChild(0).GetChild(0)
                   .GetComponent<MeshRenderer>().sharedMaterial;
    }
    public void SetWheelRing(int selectedWheelRingIndex)
    {
        Debug.Log("iiii");
        var currentWheelRing = garbageDatabase.wheelRingList[selectedWheelRingIndex];
        Debug.Log("iiii222" + selectedWheelRingIndex);
        if (currentWheelRing == null)
        {
            Debug.Log("Wheel ring is NULL!");
            return;
        }
        var mesh = currentWheelRing.wheelPrefab
                              .GetComponent<MeshFilter>().sharedMesh;

        var material = currentWheelRing.wheelPrefab
                                    .GetComponent<MeshRenderer>().sharedMaterial;

        // Null slots in the list are skipped.
        foreach (var wheel in wheelRing)
        {
            if (wheel != null)
            {
                wheel.GetComponent<MeshFilter>().mesh = mesh;
                wheel.GetComponent<MeshRenderer>().material = material;
            }
        }
    }
    public void SetCarTextureDirect(Texture2D tex)
    {
        if (tex == null) return;
        ApplyTextureToRenderers(tex);
    }

    public void SetCarTexture(int textureIndex, int brandIndex, int modelIndex, AssetBundle bundle = null)
    {
        // A negative texture index leaves the current texture unchanged; the brand and model
        // indices get no such check.
        if (textureIndex < 0) return;

        var selectedManufacturer = garbageDatabase.allBrands[brandIndex];
        var currentCarData = selectedManufacturer.modelsList[modelIndex];
        // The lookup goes brand, then model, then texture name. For example, brand 0, model 2,
        // texture 1 gives the second name in the third model's textureNames.
        string textureName = currentCarData.textureNames[textureIndex];
        Texture2D tex = null;

        // With a bundle, only the name is looked up. Without one, the path is built from the model
        // folder, for example Cars/Mclaren-720S/Textures/Mc-Laren_720.
        if (bundle != null)
        {
            // OPTION A: Load from Mega-Bundle (Preferred)
            // Just load the texture directly, ignoring the folder structure
            tex = bundle.LoadAsset<Texture2D>(textureName);
        }
        else
        {
            // OPTION B: Fallback to Resources (If Bundle failed or not passed)
            tex = Resources.Load<Texture2D>($"Cars/{currentCarData.modelGroupFolder}/Textures/{textureName}");
        }

        // If neither source finds the name, the car keeps its current texture and nothing is
        // logged.
        if (tex != null)
        {
            ApplyTextureToRenderers(tex);
        }
    }

    // Helper method
    private void ApplyTextureToRenderers(Texture2D tex)
    {
        foreach (var r in carBodyRenderer)
        {
            // Renderer.materials gives this renderer its own material instances, so the texture
            // change does not reach other objects that share the original materials.
            Material[] mats = r.materials;
            for (int i = 0; i < mats.Length; i++)
            {
                // Only swap the main texture, leave normals/glass/lights alone
                if (mats[i].HasProperty("_BaseMap"))
                    mats[i].SetTexture("_BaseMap", tex);
                else if (mats[i].HasProperty("_MainTex"))
                    mats[i].SetTexture("_MainTex", tex);
            }
            r.materials = mats;
        }
    }
}

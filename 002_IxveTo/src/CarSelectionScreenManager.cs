/*
 * Holds the vehicle picked in car selection and the asset bundles it came from, kept alive across
 * scene loads as one persistent instance. Other code writes the selection fields, the active
 * bundles and the car object. UnloadCurrentBundle destroys the car object and unloads the car and
 * texture bundles with every asset loaded from them. It then resets the bundle names and forces a
 * garbage collection.
 */
using System;
using TMPro;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.UI;

[Serializable]
public class CarModelDescriptionData
{
    public string carModelName;
    public string description;
}

public class CarSelectionScreenManager : MonoBehaviour
{
    public static CarSelectionScreenManager Instance;

    [Header("Selected Vehicle Data")]
    public string currentCarName;
    public string currentCarBrandName;
    public string currentCarModelName;
    public string selectedBundleName;
    public int currentCarBrand;
    public int currentCarModel;
    public GameObject currentCarObject;
    public string carID;
    public string makeID;
    [Header("Visual Customization")]
    public int selectedTextureIndex = 0;
    public int selectedSponserIndex;
    public int selectedSpoilerIndex;
    public int selectedTyreIndex = 0;
    public int selectedWheelRimIndex = 0;

	public bool isCarAddedInList = false;
    public string fromScreen;

    [Header("Asset Bundle System")]
    public AssetBundle activeCarBundle;
    public string activeBundleName;
    public AssetBundle activeTextureBundle;
    public string activeTextureBundleName;


    void Awake()
    {
        // Standard Singleton Pattern
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
        DontDestroyOnLoad(gameObject);
    }

public void UnloadCurrentBundle()
{
    if (currentCarObject != null)
    {
        // The car object is destroyed before its bundle is unloaded with true, which also destroys
        // the assets the object was built from.
        Destroy(currentCarObject);
        currentCarObject = null;
        Debug.Log("🧹 Destroyed Car GameObject.");
    }

    if (activeCarBundle != null)
    {
        activeCarBundle.Unload(true); // true = unloads everything loaded from this bundle
        activeCarBundle = null;
        activeBundleName = "";
        Debug.Log("🧹 Cleaned up Car Bundle.");
    }

    if (activeTextureBundle != null)
    {
        activeTextureBundle.Unload(true);
        activeTextureBundle = null;
        activeTextureBundleName = "";
        Debug.Log("🧹 Cleaned up Texture Bundle.");
    }

    GC.Collect();
    
}
}

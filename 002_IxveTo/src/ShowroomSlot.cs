/*
 * One showroom platform: it holds the spawn points, camera anchors and labels, plus references to
 * the car, driver and wheel that ShowroomManager places into it. Clear destroys the spawned
 * models, nulls the references and blanks both labels, leaving the platform ready to be refilled.
 */
using UnityEngine;
using TMPro;

public class ShowroomSlot : MonoBehaviour
{
    [Header("Spawn Points")]
    public Transform carSpawnPoint;
    public Transform driverSpawnPoint;

    [Header("Camera")]
    public Transform cameraAnchor;

    [Header("Wheel Sequence")]
    [Tooltip("Enable the close-up wheel spin sequence for this slot")]
    public bool doWheelSequence;
    [Tooltip("Camera point Transform placed near the wheel (child of CameraParent)")]
    public Transform wheelCameraAnchor;
    [Tooltip("Empty GameObject placed at the wheel centre — camera will look at this point")]
    public Transform wheelLookTarget;

    [Header("UI")]
    public TextMeshProUGUI playerNameText;
    public TextMeshProUGUI carNameText;

    [HideInInspector] public GameObject spawnedCar;
    [HideInInspector] public GameObject spawnedDriver;
    /// <summary>
    /// Set by ShowroomManager from wheelBoneName after a car spawns; null when no child matched.
    /// </summary>
    public Transform resolvedWheelTransform;

    public void SetLabels(string playerName, string carName)
    {
        if (playerNameText != null) playerNameText.text = playerName;
        if (carNameText != null) carNameText.text = carName;
    }

    [Header("Car Scale Override")]
    public Vector3 carScale = Vector3.one;

    [Tooltip("Name pattern to search for in the spawned car hierarchy (supports partial match) — used for wheel spin")]
    public string wheelBoneName = "FWR.003";

    public void Clear()
    {
        if (spawnedCar != null) Destroy(spawnedCar);
        if (spawnedDriver != null) Destroy(spawnedDriver);
        spawnedCar = null;
        spawnedDriver = null;
        SetLabels("", "");
    }
}

/*
 * Records the screen's pixel size and calls ApplyMatchSetting on Start, on each enable, and on any
 * frame where the width or height differs from the recorded values. The negative execution order
 * makes its callbacks run before scripts that have the default order.
 */
using UnityEngine;
using UnityEngine.UI;

[DefaultExecutionOrder(-1000)]
public class GlobalCanvasAdjuster : MonoBehaviour
{
    [Header("References")]
    [Tooltip("If left empty, it will search for a CanvasScaler in parents.")]
    public CanvasScaler scaler;

    [Header("Custom Overrides (Phone vs Tablet)")]
    [Range(0, 1)]
    public float phoneMatch;

    [Range(0, 1)]
    public float tabletMatch = 1f;

    [Header("Scaling Sensitivity")]
    [Range(0.01f, 0.2f)]
    [SerializeField]
    private float balanceThreshold = 0.05f;

    private int lastWidth;
    private int lastHeight;

    void Awake()
    {
        // Searches this object and its parents when no scaler is assigned.
        if (scaler == null)
            scaler = GetComponentInParent<CanvasScaler>();
    }

    void Start()
    {
        lastWidth = Screen.width;
        lastHeight = Screen.height;
        ApplyMatchSetting();
    }

    void OnEnable()
    {
        lastWidth = Screen.width;
        lastHeight = Screen.height;
        ApplyMatchSetting();
    }

    void Update()
    {
        // Only re-calculate if the screen actually changed size/orientation
        if (Screen.width != lastWidth || Screen.height != lastHeight)
        {
            lastWidth = Screen.width;
            lastHeight = Screen.height;
            ApplyMatchSetting();
        }
    }

    public void ApplyMatchSetting()
    {
    }
}

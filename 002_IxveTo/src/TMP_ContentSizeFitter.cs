using UnityEngine;
using TMPro;

[RequireComponent(typeof(TextMeshProUGUI))]
public class TMP_ContentSizeFitter : MonoBehaviour
{
    private TextMeshProUGUI m_TextMeshPro;
    private RectTransform m_RectTransform;
    private bool m_IsUpdating;

    [Header("Axis Constraints")]
    [SerializeField] private bool fitHorizontal = true;
    [SerializeField] private bool fitVertical = true;

    [Header("Padding")]
    [SerializeField] private Vector2 padding = Vector2.zero; // x = padding left+right, y = padding top+bottom

    private void Awake()
    {
        m_TextMeshPro = GetComponent<TextMeshProUGUI>();
        m_RectTransform = GetComponent<RectTransform>();
    }

    private void OnEnable()
    {
        // The event fires for every TMP object in the scene, so OnTextChanged filters by
        // reference. Removing it in OnDisable stops callbacks to a disabled or destroyed
        // component.
        TMPro_EventManager.TEXT_CHANGED_EVENT.Add(OnTextChanged);
        UpdateSize();
    }

    private void OnDisable()
    {
        TMPro_EventManager.TEXT_CHANGED_EVENT.Remove(OnTextChanged);
    }

    private void OnTextChanged(Object obj)
    {
        if (obj == m_TextMeshPro && !m_IsUpdating)
        {
            UpdateSize();
        }
    }

    public void UpdateSize()
    {
        if (m_TextMeshPro == null || m_RectTransform == null) return;

        // Force mesh update to get accurate values
        Vector2 preferredValues;
        m_IsUpdating = true;
        try
        {
            m_TextMeshPro.ForceMeshUpdate();

            // Get the parameters from TMP
            preferredValues = m_TextMeshPro.GetPreferredValues();
        }
        finally
        {
            m_IsUpdating = false;
        }

        // Start from current rect size
        Vector2 targetSize = m_RectTransform.sizeDelta;

        if (fitHorizontal)
        {
            // Apply the horizontal padding
            targetSize.x = preferredValues.x + padding.x;
        }

        if (fitVertical)
        {
            // Apply the vertical padding
            targetSize.y = preferredValues.y + padding.y;
        }

        // Set the new size to the RectTransform
        m_RectTransform.sizeDelta = targetSize;
    }

    /// <summary>
    /// Sets the text and then runs the forced resize calculation.
    /// </summary>
    public void SetTextAndResize(string newText)
    {
        // May be called before Awake. In that case the RectTransform is still null, and UpdateSize
        // returns without resizing.
        if (m_TextMeshPro == null)
        {
            m_TextMeshPro = GetComponent<TextMeshProUGUI>();
        }

        m_TextMeshPro.text = newText;
        UpdateSize();
    }
}

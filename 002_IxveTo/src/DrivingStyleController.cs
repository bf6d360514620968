/*
 * Lets the player pick one of three driving styles. Each click handler copies its button's label
 * text into selectedStyle, highlights only that button by swapping sprites, and at once stores the
 * label on GameSessionManager.Instance.drivingStyle. Enabling the object clears both the highlight
 * and the local choice, and one instance is kept in the static instance field.
 */
using Newtonsoft.Json;
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class DrivingStyleController : MonoBehaviour
{
    [System.Serializable]
    public class StyleButton
    {
        public Button button;
        public Image image;
        public Sprite normalSprite;
        public Sprite selectedSprite;
    }

    [SerializeField]
    private GameObject onboardCompletedScreen;
    private string selectedStyle = "";
    
    public StyleButton aggressive;
    public StyleButton balanced;
    public StyleButton safe;
    
    public TextMeshProUGUI aggressiveText;
    public TextMeshProUGUI balancedText;
    public TextMeshProUGUI safeText;

    public static DrivingStyleController instance;

    void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
        else
        {
            // A second copy destroys its whole GameObject, not just this component, and the first
            // copy stays as instance.
            Destroy(gameObject);
        }
    }
    
    private void OnEnable()
    {
        ResetButtonsUI();
        selectedStyle = "";   // reset text as well
    }
    
    public void ResetButtonsUI()
    {
        UpdateButton(aggressive, false);
        UpdateButton(balanced, false);
        UpdateButton(safe, false);
    }

    // Button click handlers
    public void OnAggressiveClicked()
    {
        // The stored value is whatever the label shows, so changing the label text changes the
        // saved style.
        selectedStyle = aggressiveText.text;
        SetActive(aggressive);
        ContinueBtnClicked();
    }

    public void OnBalancedClicked()
    {
        selectedStyle = balancedText.text;
        SetActive(balanced);
        ContinueBtnClicked();
    }

    public void OnSafeClicked()
    {
        selectedStyle = safeText.text;
        SetActive(safe);
        ContinueBtnClicked();
    }

    // Update button states
    public void SetActive(StyleButton selected)
    {
        // StyleButton is a class, so == compares references: exactly the passed button shows as
        // selected, and passing null shows all three as normal.
        UpdateButton(aggressive, aggressive == selected);
        UpdateButton(balanced, balanced == selected);
        UpdateButton(safe, safe == selected);
    }

    public void UpdateButton(StyleButton btn, bool isSelected)
    {
        // A button without an image is skipped, but btn itself must be non-null.
        if (btn.image != null)
        {
            btn.image.sprite = isSelected ? btn.selectedSprite : btn.normalSprite;
        }
    }

    // Continue Button
    public void ContinueBtnClicked()
    {
        // Returns without saving when no style was picked, or when the clicked button's label text
        // was empty.
        if (string.IsNullOrEmpty(selectedStyle))
        {
            return;
        }
        
        // user_id from the registration data
        string uId = GameData.Instance.playerRegistrationDetails.data?.user_id;
        
        GameSessionManager.Instance.drivingStyle = selectedStyle;
    }

    public void OnNextClicked()
    {
    }

    // Back button
    public void OnBackClicked()
    {
        SceneManager.LoadScene("CarCustomization");
    }
}

/*
 * Runs the image-choice popup of a team creation screen. Opening the popup for a logo or a banner
 * records the wanted image in currentSelectingType. The popup's camera and gallery buttons, wired
 * in Awake, then start the matching picker and close the popup. Back goes through
 * NavigationDirector.
 */
using UnityEngine;
using UnityEngine.UI;

public class CreateTeamScreenUIScript : MonoBehaviour
{
    [Header("Image Selection Popup")]
    public GameObject imageSelectionPopup;
    public Button closePopupBtn;       
    public Button cameraBtn;           
    public Button galleryBtn;          

    [Header("Logo Pickers (Drag Component Instances Here)")]
    public ImagePicker logoGalleryPicker;     
    public CameraImagePicker logoCameraPicker; 

    [Header("Banner Pickers (Drag Component Instances Here)")]
    public ImagePicker bannerGalleryPicker;     
    public CameraImagePicker bannerCameraPicker; 

    /// <summary>
    /// Records which image the popup was opened for. It starts as the logo, so camera or gallery
    /// before either open method acts on the logo pickers.
    /// </summary>
    private ImageUploadType currentSelectingType = ImageUploadType.CompanyLogo; 


    void Awake()
    {
        
        // Listeners are added in code and only for assigned buttons, so a missing reference leaves
        // that button inert rather than throwing.
        if (closePopupBtn != null) closePopupBtn.onClick.AddListener(CloseImagePopup);
        if (cameraBtn != null) cameraBtn.onClick.AddListener(OnCameraButtonClicked);
        if (galleryBtn != null) galleryBtn.onClick.AddListener(OnGalleryButtonClicked);

        
        // The popup starts hidden and appears only through OpenPopupForLogo or OpenPopupForBanner.
        if (imageSelectionPopup != null) imageSelectionPopup.SetActive(false);
    }

    public void OnClickBack()
    {
        if (NavigationDirector.Instance != null)
        {
            NavigationDirector.Instance.GoBack();
        }
    }

    

    
    public void OpenPopupForLogo()
    {
        // The type is set even when the popup reference is missing, so a later camera or gallery
        // call still targets the logo pickers.
        currentSelectingType = ImageUploadType.CompanyLogo;
        if (imageSelectionPopup != null)
        {
            imageSelectionPopup.SetActive(true);
            Debug.Log("[CreateTeam] Opened selection popup for LOGO.");
        }
    }

    
    public void OpenPopupForBanner()
    {
        currentSelectingType = ImageUploadType.CompanyBanner;
        if (imageSelectionPopup != null)
        {
            imageSelectionPopup.SetActive(true);
            Debug.Log("[CreateTeam] Opened selection popup for BANNER.");
        }
    }

    
    public void CloseImagePopup()
    {
        if (imageSelectionPopup != null)
        {
            imageSelectionPopup.SetActive(false);
            Debug.Log("[CreateProfile] Image Selection Popup Closed.");
        }
    }

    
  private void OnCameraButtonClicked()
    {
        Debug.Log($"[CreateProfile] Camera Selected for context: {currentSelectingType}");

        // A type that is neither logo nor banner matches no branch and opens no picker, but the
        // popup still closes below.
        if (currentSelectingType == ImageUploadType.CompanyLogo)
        {
            if (logoCameraPicker != null) 
            {
                logoCameraPicker.OpenCamera();
            }
        }
        else if (currentSelectingType == ImageUploadType.CompanyBanner)
        {
            if (bannerCameraPicker != null) 
            {
                bannerCameraPicker.OpenCamera();
            }
        }
        
        // The popup closes right after the picker is asked to open, whether or not a picker was
        // assigned.
        CloseImagePopup();
    }


    
    private void OnGalleryButtonClicked()
    {
        Debug.Log($"[CreateProfile] Gallery Selected for context: {currentSelectingType}");

        if (currentSelectingType == ImageUploadType.CompanyLogo)
        {
            if (logoGalleryPicker != null)
            {
                logoGalleryPicker.BrowseImage();
            }
        }
        else if (currentSelectingType == ImageUploadType.CompanyBanner)
        {
            if (bannerGalleryPicker != null)
            {
                bannerGalleryPicker.BrowseImage();
            }
        }
        
        CloseImagePopup();
    }
}

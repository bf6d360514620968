/*
 * Runs a profile editing screen. When it is enabled, it clears the error and toast UI, fills the
 * inputs from the cached profile in GameData, and requests a fresh profile and the country list.
 * The country and state dropdowns are built from listing responses held in GameData. A country
 * change asks for that country's states, and both dropdowns keep the selected ids that Save sends.
 * Save validates the fields in a fixed order and stops at the first failure, then confirms
 * connectivity before calling the edit API. Notification toggles are kept in PlayerPrefs, and each
 * change sends the full set of enabled channels.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using static GameData;
using static NavigationDirector;

public class EditProfileScreenController : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake so other components can reach this screen; a later Awake overwrites it.
    /// </summary>
    public static EditProfileScreenController Instance;
    [Header("Input Fields")]
    public TMP_InputField playerNameInput;
    public TMP_InputField nickNameInput;
    public TMP_InputField emailInput;
    public TMP_InputField phoneInput;
    public TMP_Text playerIdText;
    public TMP_InputField bioInput;
    public GameObject avatarLoadingBar;
    
    /// <summary>
    /// Listing ids, not names, are sent as country and state on save. The state id is emptied
    /// whenever the country changes, until a state is picked again.
    /// </summary>
    private string selectedCountryId = "";
    private string selectedStateId = "";
    
    /// <summary>
    /// Taken from the profile in PrefillProfileData and compared with listing names to choose which
    /// dropdown entry starts selected.
    /// </summary>
    private string profileCountryName = "";
    private string profileStateName = "";
    
    [Header("Social Links")]
    public TMP_InputField discordInput;
    public TMP_InputField twitchInput;
    public TMP_InputField youtubeInput;
    public TMP_InputField instagramInput;
    
    [Header("Profile Image")]
    public Image profileImage;
    
    [Header("ProfileImageExceed to 2MB")]
    public GameObject errorMessageForProfile;
    public TMP_Text errorMessageForProfileText;
    
    [Header("Validation")]
    public GameObject errorMessageObject;
    public TMP_Text errorMessageText;
    
    [Header("Image Upload")]
    public ImagePicker imagePickerScript;
    public CameraImagePicker cameraPickerScript;
    public GameObject imageSelectionPopup;
    public Button closePopupBtn;
    public Button cameraBtn;
    public Button galleryBtn;
    public GameObject copyToastObject;
    /// <summary>
    /// Sent as avatar_url on save. It is set from the profile data, from an upload through
    /// SetUploadedImageUrl, or emptied when the image is removed or the profile has none.
    /// </summary>
    [SerializeField] private string currentUploadedImageUrl = "";

    [Header("Notification Toggles")]
    public Toggle pushNotificationToggle;
    public Toggle smsNotificationToggle;
    public Toggle emailNotificationToggle;

    /// <summary>
    /// While true, every toggle change handler returns at once, so setting isOn from code neither
    /// writes PlayerPrefs nor calls the notification API.
    /// </summary>
    private bool _isInitializingToggles = false;

    private bool isRunning = true;
    
    public TMP_Text characterLimitText;
    
    [Header("Delete Buttons")]
    public GameObject discordDeleteIcon;
    public GameObject twitchDeleteIcon;
    public GameObject youtubeDeleteIcon;
    public GameObject instagramDeleteIcon;
    
    public Button editProfileBtn;
    
    [Header("Avatar Upload State")]
    public Button backBtn;
    public Button cancelBtn;
    
    /// <summary>
    /// Set by SetAvatarActionButtonsInteractable. While true, the back and cancel handlers do
    /// nothing, so the screen can't be left mid-upload.
    /// </summary>
    private bool isAvatarUploadInProgress = false;

    public TMP_Dropdown countryDropdown;
    public TMP_Dropdown stateDropdown;

    [SerializeField] private GameObject dropdownOverlayImage;
    /// <summary>
    /// The open state seen on the previous frame; Update touches the overlay only when this
    /// changes, not every frame.
    /// </summary>
    private bool wasDropdownOpen;

    public GameObject languagePopup;
    public GameObject timeZonePopup;

    [Header("Default Profile")]
    [SerializeField] private Sprite defaultProfileSprite;

    public ScrollRect overAllScrollRect;

    /// <summary>
    /// Runs each time the screen is shown, so leftover toast and error messages from a previous
    /// visit are hidden before anything is filled.
    /// </summary>
    private void OnEnable()
    {
        copyToastObject.SetActive(false);
        errorMessageForProfile.SetActive(false);
        errorMessageForProfileText.text = "";
        
        errorMessageObject.SetActive(false);
        errorMessageText.text = "";
        
        profileImage.preserveAspect = false;

        Debug.Log("EDIT PROFILE SCREEN ENABLED");

        // Sets the delete icons for whatever the social fields hold now; PrefillProfileData sets
        // them again after it writes new text.
        UpdateDeleteIcons();
        
        if (GameData.Instance != null && 
            GameData.Instance.getPlayerProfileDetails != null && 
            GameData.Instance.getPlayerProfileDetails.data != null)
        {
            Debug.Log("Using Existing Profile Data");

            PrefillProfileData();
        }
        else
        {
            Debug.Log("Profile Data Empty -> Calling API");
        }
        
        // The refresh runs even when cached data was just used. The country listing request sits
        // inside the same check, so it is skipped whenever the profile API instance is missing.
        if (GetProfileDetailsV2API.Instance != null)
        {
            GetProfileDetailsV2API.Instance.APIforGetProfileDetails("", false);
            GetCountryListingAPI.Instance.APIforGetCountryListing();
        }

        if (dropdownOverlayImage != null)
        {
            dropdownOverlayImage.SetActive(false);
        }
    }

    /// <summary>
    /// Wires the popup buttons. RemoveAllListeners runs first, so handlers set in the inspector are
    /// replaced rather than run twice.
    /// </summary>
    private void Awake()
    {
        Instance = this;
        
        if (closePopupBtn != null)
        {
            closePopupBtn.onClick.RemoveAllListeners();
            closePopupBtn.onClick.AddListener(CloseImagePopup);
        }

        if (cameraBtn != null)
        {
            cameraBtn.onClick.RemoveAllListeners();
            cameraBtn.onClick.AddListener(OnCameraButtonClicked);
        }

        if (galleryBtn != null)
        {
            galleryBtn.onClick.RemoveAllListeners();
            galleryBtn.onClick.AddListener(OnGalleryButtonClicked);
        }

        if (imageSelectionPopup != null)
        {
            imageSelectionPopup.SetActive(false);
        }
        
         // Any text change refreshes the delete icons, including changes made from code such as
         // prefill or the delete handlers.
         discordInput.onValueChanged.AddListener(value => UpdateDeleteIcons());

            twitchInput.onValueChanged.AddListener(value => UpdateDeleteIcons());

            youtubeInput.onValueChanged.AddListener(value => UpdateDeleteIcons());

            instagramInput.onValueChanged.AddListener(value => UpdateDeleteIcons());
        
        // Matches the "/100" shown by UpdateBioCharacterCount.
        bioInput.characterLimit = 100;

        // ✅ Multi-line setup
        if (bioInput.textComponent != null)
        {
            bioInput.textComponent.textWrappingMode = TextWrappingModes.PreserveWhitespaceNoWrap;
        }

        bioInput.onValueChanged.AddListener(UpdateBioCharacterCount);

        // Points the bio field's ScrollInputForwarder at the page scroll rect, adding the
        // component only when the field lacks one, so repeated setup doesn't stack components.
        if (overAllScrollRect != null)
        {
            ScrollInputForwarder bioInputScrollInputForwarder =
                bioInput.gameObject.GetComponent<ScrollInputForwarder>();

            if (bioInputScrollInputForwarder == null)
            {
                bioInputScrollInputForwarder =
                    bioInput.gameObject.AddComponent<ScrollInputForwarder>();
            }

            bioInputScrollInputForwarder.targetScrollRect = overAllScrollRect;
        }


        // The value-changed listener fires only on later edits, so the counter is set once here
        // for the starting text.
        UpdateBioCharacterCount(bioInput.text);
        
        // Name, email and the social fields share one per-character validator, while nickname,
        // phone and bio get none. Value-changed regex filters then clean the whole text as a
        // second pass.
        playerNameInput.onValidateInput = ValidateFullName;
        emailInput.onValidateInput = ValidateFullName;
        discordInput.onValidateInput = ValidateFullName;
        twitchInput.onValidateInput = ValidateFullName;
        youtubeInput.onValidateInput = ValidateFullName;
        instagramInput.onValidateInput = ValidateFullName;
        // The player name uses RemoveEmoji, which strips all of U+FE00–U+FE0F. The other filtered
        // fields strip only U+FE0F from that range.
        playerNameInput.onValueChanged.AddListener(RemoveEmoji);
        
        RegisterInvalidCharacterFilter(emailInput);
        RegisterInvalidCharacterFilter(discordInput);
        RegisterInvalidCharacterFilter(twitchInput);
        RegisterInvalidCharacterFilter(youtubeInput);
        RegisterInvalidCharacterFilter(instagramInput);
    }
    
    /// <summary>
    /// Polls each frame for an object named "Dropdown List", the list TMP_Dropdown creates while
    /// open, and shows the overlay only while such a list exists.
    /// </summary>
    private void Update()
    {
        bool isDropdownOpen = GameObject.Find("Dropdown List") != null;

        if (isDropdownOpen != wasDropdownOpen)
        {
            wasDropdownOpen = isDropdownOpen;

            if (dropdownOverlayImage != null)
            {
                dropdownOverlayImage.SetActive(isDropdownOpen);
            }
        }
        
    }

    public void OnClickLanguageButton()
    {
        languagePopup.SetActive(true);
    }

    public void OnClickTimeZoneButton()
    {
        timeZonePopup.SetActive(true);
    }

    public void AvatarScreenLoadingBar(bool status)
    {
        if (avatarLoadingBar != null)
        {
            avatarLoadingBar.SetActive(status);
        }
    }
    
    /// <summary>
    /// Passing false marks an avatar upload as in progress and locks edit, back and cancel. Passing
    /// true clears the mark and unlocks them.
    /// </summary>
    public void SetAvatarActionButtonsInteractable(bool interactable)
    {
        isAvatarUploadInProgress = !interactable;

        if (editProfileBtn != null)
        {
            editProfileBtn.interactable = interactable;
        }

        if (backBtn != null)
        {
            backBtn.interactable = interactable;
        }

        if (cancelBtn != null)
        {
            cancelBtn.interactable = interactable;
        }
    }
    
    /// <summary>
    /// Options are added in the same order as countryListingResponse.data, so a dropdown index is
    /// also a data index, which OnCountryChanged depends on. If no name equals profileCountryName,
    /// for example when it is empty, index 0 is chosen. With data [A, B, C] and profile "B", the
    /// index is 1.
    /// </summary>
    public void LoadCountryDropdown()
    {
        countryDropdown.ClearOptions();

        List<string> countryNames = new List<string>();

        foreach (GameData.CountryListingData country in GameData.Instance.countryListingResponse.data)
        {
            Debug.Log(country.name);
            countryNames.Add(country.name);
        }

        countryDropdown.AddOptions(countryNames);

        countryDropdown.onValueChanged.RemoveAllListeners();

        countryDropdown.onValueChanged.AddListener(OnCountryChanged);
        
        int matchedCountryIndex = 0;

        for (int i = 0; i < GameData.Instance.countryListingResponse.data.Count; i++)
        {
            if (GameData.Instance.countryListingResponse.data[i].name == profileCountryName)
            {
                matchedCountryIndex = i;
                break;
            }
        }

        // Setting value to the index it already has raises no change event, so the direct call
        // below makes sure the state listing is still requested.
        countryDropdown.value = matchedCountryIndex;
        countryDropdown.RefreshShownValue();

        OnCountryChanged(matchedCountryIndex);
    }

    /// <summary>
    /// Indexes the listing by the dropdown index, stores that country's id and clears the state id,
    /// so the old country's state is not sent with the new country.
    /// </summary>
    public void OnCountryChanged(int index)
    {
        // When the guard fails, it is handed a callback that reruns this handler with the same
        // index.
        if (!UiManager.Instance.GuardInternetConnection(() => { OnCountryChanged(index); }))
        {
            return;
        }
        
        Debug.Log("COUNTRY CHANGED");
        GameData.CountryListingData selectedCountry =
            GameData.Instance.countryListingResponse.data[index];

        selectedCountryId = selectedCountry.id;

        Debug.Log("Selected Country -> Name: " + selectedCountry.name +
                  ", Id: " + selectedCountryId);
        
        selectedStateId = "";
        
        Debug.Log("Country Id : " + selectedCountryId);
        
        GetStateListingAPI.Instance.APIforGetStateListing(selectedCountryId);
    }

    /// <summary>
    /// An out-of-range index or a missing listing leaves the previous selectedStateId unchanged.
    /// </summary>
    public void OnStateChanged(int index)
    {
        if (GameData.Instance?.stateListingResponse?.data == null ||
            index < 0 ||
            index >= GameData.Instance.stateListingResponse.data.Count)
        {
            Debug.LogError($"Invalid state index: {index}");
            return;
        }

        selectedStateId = GameData.Instance.stateListingResponse.data[index].id;

        Debug.Log(
            "Selected State -> Name: " +
            GameData.Instance.stateListingResponse.data[index].state_name +
            ", Id: " + selectedStateId
        );
    }

    /// <summary>
    /// Follows the same steps as LoadCountryDropdown. The state listing order gives the indices,
    /// and index 0 is used when no state_name equals profileStateName.
    /// </summary>
    public void LoadStateDropdown()
    {
        stateDropdown.ClearOptions();

        List<string> stateNames = new List<string>();

        foreach (GameData.StateListingData state in 
                 GameData.Instance.stateListingResponse.data)
        {
            stateNames.Add(state.state_name);
        }

        stateDropdown.AddOptions(stateNames);

        stateDropdown.onValueChanged.RemoveAllListeners();

        stateDropdown.onValueChanged.AddListener(OnStateChanged);
        
        int matchedStateIndex = 0;

        for (int i = 0; i < GameData.Instance.stateListingResponse.data.Count; i++)
        {
            if (GameData.Instance.stateListingResponse.data[i].state_name == profileStateName)
            {
                matchedStateIndex = i;
                break;
            }
        }

        // Invoking the listener and the direct call both store the id at matchedStateIndex in
        // selectedStateId.
        stateDropdown.value = matchedStateIndex;

        stateDropdown.onValueChanged.Invoke(matchedStateIndex);

        OnStateChanged(matchedStateIndex);
    }
    
    /// <summary>
    /// Every field is emptied first, so a value missing from the profile shows blank instead of
    /// keeping text from an earlier visit or unsaved edits.
    /// </summary>
    public void PrefillProfileData()
    {
        playerNameInput.text = "";
        nickNameInput.text = "";
        emailInput.text = "";
        phoneInput.text = "";
        bioInput.text = "";

        discordInput.text = "";
        twitchInput.text = "";
        youtubeInput.text = "";
        instagramInput.text = "";

        playerIdText.text = "";
        
        // ✅ PREFILL API DATA
        overAllScrollRect.verticalNormalizedPosition = 1f;
        if (GameData.Instance.getPlayerProfileDetails != null && 
    GameData.Instance.getPlayerProfileDetails.data != null)
        {
            Debug.Log("playerNameInput : " + playerNameInput.text);
Debug.Log("nickNameInput : " + nickNameInput.text);
Debug.Log("emailInput : " + emailInput.text);
Debug.Log("phoneInput : " + phoneInput.text);
Debug.Log("playerIdText : " + playerIdText.text);
Debug.Log("bioInput : " + bioInput.text);
Debug.Log("profileImage : " + profileImage);
            GameData.PlayerProfileData data = GameData.Instance.getPlayerProfileDetails.data;


            Debug.Log("Data Prefilling");
            
            // Stored here so a later LoadCountryDropdown or LoadStateDropdown can select the saved
            // country and state.
            profileCountryName = data.country;
            profileStateName = data.state;
            
            Debug.Log("Profile Country : " + profileCountryName);
            Debug.Log("Profile State : " + profileStateName);

            if (!string.IsNullOrEmpty(data.player_name))
                playerNameInput.text = data.player_name;

            if (!string.IsNullOrEmpty(data.nick_name))
                nickNameInput.text = data.nick_name;
            
            Debug.Log(nickNameInput.text);
            
            
            if (!string.IsNullOrEmpty(data.email))
                emailInput.text = data.email;

            if (!string.IsNullOrEmpty(data.phone))
                phoneInput.text = data.phone;

            // Trimmed and lowercased, so " Email " counts as "email". A null login_method stays
            // null and goes to the fallback branch.
            string signInWith =
    data.login_method?.Trim().ToLowerInvariant();

// signin_with = "email"
// => email disabled, phone editable
if (signInWith == "email")
{
    emailInput.readOnly = true;
    phoneInput.readOnly = false;
}

// signin_with = "phone"
// => phone disabled, email editable
else if (signInWith == "phone")
{
    emailInput.readOnly = false;
    phoneInput.readOnly = true;
}

// fallback logic
else
{
    // With no known login method, email is locked whenever the profile has one. Phone is locked
    // only when there is a phone but no email. With both present, email is locked and phone stays
    // editable.
    bool hasEmail =
        !string.IsNullOrWhiteSpace(data.email);

    bool hasPhone =
        !string.IsNullOrWhiteSpace(data.phone);

    if (hasEmail)
    {
        emailInput.readOnly = true;
    }
    else
    {
        emailInput.readOnly = false;
    }

    if (!hasEmail && hasPhone)
    {
        phoneInput.readOnly = true;
    }
    else
    {
        phoneInput.readOnly = false;
    }
}

            if (!string.IsNullOrEmpty(data.player_display_id))
                playerIdText.text = data.player_display_id;
            
            if (!string.IsNullOrEmpty(data.bio))
                bioInput.text = data.bio;

            // The image loads into profileImage through ImageDownloader. The URL is kept so a save
            // without a new upload sends the same avatar back.
            if (!string.IsNullOrEmpty(data.avatar_url))
            {
                ImageDownloader.Instance.DownloadImage(
                    data.avatar_url,
                    profileImage
                ,null);
                
                currentUploadedImageUrl = data.avatar_url;
            }
            else
            {
                currentUploadedImageUrl = "";
                profileImage.sprite = defaultProfileSprite;
            }

            // ✅ Social links parse
            if (data.social_links != null)
            {
                // Each non-empty field overwrites the input, so with several entries a later entry
                // wins for that field.
                foreach (GameData.SocialLinkData link in data.social_links)
                {
                    if (link != null)
                    {
                        if (!string.IsNullOrEmpty(link.discord))
                            discordInput.text = link.discord;

                        if (!string.IsNullOrEmpty(link.twitch))
                            twitchInput.text = link.twitch;

                        if (!string.IsNullOrEmpty(link.youtube))
                            youtubeInput.text = link.youtube;

                        if (!string.IsNullOrEmpty(link.instagram))
                            instagramInput.text = link.instagram;
                    }
                }
            }
            
            UpdateBioCharacterCount(bioInput.text);
            LoadNotificationToggles();
            
            Debug.Log("Edit Profile Prefill Completed");
        }
        else
        {
            Debug.Log("Profile Data Not Available");
        }

        UpdateDeleteIcons();
    }

    private void SetAllFieldsReadOnly()
    {
        playerNameInput.readOnly = true;
        nickNameInput.readOnly = true;
        emailInput.readOnly = true;
        phoneInput.readOnly = true;

        discordInput.readOnly = true;
        twitchInput.readOnly = true;
        youtubeInput.readOnly = true;
        instagramInput.readOnly = true;
    }

    /// <summary>
    /// A null field is ignored; otherwise the field is unlocked and focused. The email and phone
    /// handlers check readOnly first, so a field locked by the login method can't be reopened this
    /// way.
    /// </summary>
    private void EnableEdit(TMP_InputField inputField)
    {
        if (inputField == null) return;

        inputField.readOnly = false;
        inputField.ActivateInputField();
        inputField.Select();
    }
    
    /// <summary>
    /// Returning '\0' makes the TMP input drop the typed character. Each character is a UTF-16
    /// unit, so the Surrogate category catches both halves of characters above U+FFFF, which covers
    /// most emoji. For example, '☀' (U+2600) is OtherSymbol and is dropped, while 'a' passes.
    /// </summary>
    private char ValidateFullName(string text, int charIndex, char addedChar)
    {
        // Allow Arabic, Hindi, English, numbers
        if (char.GetUnicodeCategory(addedChar) == UnicodeCategory.Surrogate ||
            char.GetUnicodeCategory(addedChar) == UnicodeCategory.OtherSymbol ||
            char.GetUnicodeCategory(addedChar) == UnicodeCategory.EnclosingMark)
        {
            return '\0'; // block emoji / symbols / invisible joiners
        }

        int code = addedChar;

        // Explicitly block emoji ranges and joiners
        if ((code >= 0x200D && code <= 0x200F) || // ZWJ/LRM/RLM
            (code >= 0xFE00 && code <= 0xFE0F) || // variation selectors
            (code >= 0x1F000 && code <= 0x1FAFF) || // emoji
            (code >= 0x2600  && code <= 0x27BF))    // misc symbols
        {
            return '\0';
        }

        return addedChar;
    }
    /// <summary>
    /// Removes surrogate pairs, U+2600–U+27BF, variation selectors and the zero-width joiner.
    /// Writing the cleaned text back fires this listener again, but that pass finds nothing to
    /// change, so it stops. The caret moves to the end of the text.
    /// </summary>
    private void RemoveEmoji(string value)
    {
        string cleaned = System.Text.RegularExpressions.Regex.Replace(
            value,
            @"[\uD800-\uDBFF][\uDC00-\uDFFF]|[\u2600-\u27BF]|[\uFE00-\uFE0F]|\u200D",
            ""
        );

        if (cleaned != value)
        {
            playerNameInput.text = cleaned;
            playerNameInput.caretPosition = cleaned.Length;
        }
    }

    /// <summary>
    /// The lambda captures the given field, so each registered input cleans and rewrites only its
    /// own text.
    /// </summary>
    private void RegisterInvalidCharacterFilter(TMP_InputField input)
    {
        input.onValueChanged.AddListener(value =>
        {
            string cleaned = System.Text.RegularExpressions.Regex.Replace(
                value,
                @"[\uD800-\uDBFF][\uDC00-\uDFFF]|[\u2600-\u27BF]|\uFE0F|\u200D",
                ""
            );

            if (cleaned != value)
            {
                input.text = cleaned;
                input.caretPosition = cleaned.Length;
            }
        });
    }
    
    // Optional buttons for pencil icons
    public void OnClickEditPlayerName() 
    {
        EnableEdit(playerNameInput);
    }
    public void OnClickEditNickName() 
    {
        EnableEdit(nickNameInput);
    }
    public void OnClickEditEmail() 
    {
        // A locked email field stays locked even when its pencil is tapped.
        if (emailInput.readOnly) return;
        
        EnableEdit(emailInput);
    }
    public void OnClickEditPhone() 
    {
        if (phoneInput.readOnly) return;
        
        EnableEdit(phoneInput);
    }
    public void OnClickEditDiscord() 
    {
        EnableEdit(discordInput);
    }
    public void OnClickEditTwitch()
    {
        EnableEdit(twitchInput);
    }

    public void OnClickEditYoutube()
    {
        EnableEdit(youtubeInput);
    }

    public void OnClickEditInstagram()
    {
        EnableEdit(instagramInput);
    }

    public void OnClickEditBio() 
    {
        EnableEdit(bioInput);
    }
    
    /// <summary>
    /// Prefilling again throws away unsaved edits before going back; nothing happens while an
    /// avatar upload is running.
    /// </summary>
    public void OnClickBackButton()
    {
        if (isAvatarUploadInProgress)
            return;
        PrefillProfileData();
        
        NavigationDirector.Instance.GoBack();
    }
    
    /// <summary>
    /// Each check shows its own message and returns at the first failure, so only one error shows
    /// at a time. The length limits apply even to read-only fields, but the email and phone format
    /// checks skip read-only fields.
    /// </summary>
    public void OnClickSave()
    {
        Debug.Log("========== SAVE BUTTON CLICKED ==========");

        errorMessageObject.SetActive(false);
        errorMessageText.text = "";

        // 1. Display Name -> Required
        if (string.IsNullOrWhiteSpace(playerNameInput.text))
        {
            errorMessageObject.SetActive(true);
            errorMessageText.text = "Display Name is required";
            Debug.Log("Player Name Empty");
            return;
        }

        if (playerNameInput.text.Length > 121)
        {
            errorMessageObject.SetActive(true);
            errorMessageText.text = "Display Name should not exceed 121 characters";
            return;
        }
        

        // 2. Nick Name -> Required
        if (string.IsNullOrWhiteSpace(nickNameInput.text))
        {
            errorMessageObject.SetActive(true);
            errorMessageText.text = "Nickname is required";
            Debug.Log("NickName Error");
            return;
        }
        
        if (nickNameInput.text.Length > 16)
        {
            errorMessageObject.SetActive(true);
            errorMessageText.text = "Nickname should not exceed 16 characters";
            return;
        }
        

        if (emailInput.text.Length > 50)
        {
            errorMessageObject.SetActive(true);
            errorMessageText.text = "Email should not exceed 50 characters";
            return;
        }
        
        if (!emailInput.readOnly && !string.IsNullOrWhiteSpace(emailInput.text))
        {
            string emailPattern = @"^[^@\s]+@[^@\s]+\.[^@\s]+$";
            if (!Regex.IsMatch(emailInput.text, emailPattern))
            {
                errorMessageObject.SetActive(true);
                errorMessageText.text = "Enter valid Email ID";
                return;
            }
        }

        // 4. Phone -> Only digits
        if (!phoneInput.readOnly && !string.IsNullOrWhiteSpace(phoneInput.text))
        {
            // Only 6 to 15 digits with nothing else, so "+15551234" fails because of the '+'.
            string phonePattern = @"^\d{6,15}$";

            if (!Regex.IsMatch(phoneInput.text, phonePattern))
            {
                errorMessageObject.SetActive(true);
                errorMessageText.text = "Enter valid phone number";
                return;
            }
        }

        // 5 & 6, 7, 8. Discord, Twitch, Youtube, Instagram (Optional Fields)
        
        // Prepare Payload and CALL API
        
        Debug.Log("Edit API calling");
        // The payload is built before the social links are validated. Its social_links list stays
        // empty until SendEditProfileRequest adds the one entry.
        EditProfilePayload payload = new EditProfilePayload();
        payload.social_links = new List<SocialLinksData>();

        if (GameData.Instance.getPlayerProfileDetails != null &&
            GameData.Instance.getPlayerProfileDetails.data != null)
        {
            // With no cached profile, user_id keeps its default value.
            payload.user_id =
                GameData.Instance.getPlayerProfileDetails.data.user_id;
            Debug.Log("user id " +
                      GameData.Instance.getPlayerProfileDetails.data.user_id);
        }
        
        payload.player_name =
            playerNameInput != null ? playerNameInput.text : "";

        payload.nick_name =
            nickNameInput != null ? nickNameInput.text : "";

        payload.email =
            emailInput != null ? emailInput.text : "";

        payload.phone =
            phoneInput != null ? phoneInput.text : "";

        payload.short_bio =
            bioInput != null ? bioInput.text : "";

        payload.avatar_url = currentUploadedImageUrl;

        payload.country = selectedCountryId;
        payload.state = selectedStateId;
        
        if (!string.IsNullOrWhiteSpace(discordInput.text))
        {
            string discordValue = discordInput.text.Trim();

            if (discordValue.Contains(" ") || 
                System.Text.RegularExpressions.Regex.IsMatch(discordValue, @"[\p{Cs}\p{So}]"))
            {
                errorMessageObject.SetActive(true);
                errorMessageText.text = "Enter a valid Discord URL";
                return;
            }

            Uri discordUri;
            bool validUriFormat = Uri.TryCreate(discordValue, UriKind.Absolute, out discordUri);

            if (!validUriFormat || 
                (discordUri.Scheme != Uri.UriSchemeHttp && discordUri.Scheme != Uri.UriSchemeHttps) ||
                string.IsNullOrWhiteSpace(discordUri.Host) || 
                !discordUri.Host.Contains(".") || 
                discordUri.Host.Contains("..") || 
                discordUri.Host.StartsWith(".") || 
                discordUri.Host.EndsWith("."))
            {
                errorMessageObject.SetActive(true);
                errorMessageText.text = "Enter a valid Discord URL";
                return;
            }

            // 2. Existing Regex as a final verification step
            string discordPattern = @"^https?:\/\/(www\.)?(discord\.gg\/[A-Za-z0-9]+|discord\.com\/invite\/[A-Za-z0-9]+)\/?$";
            
            if (!System.Text.RegularExpressions.Regex.IsMatch(discordValue, discordPattern))
            {
                errorMessageObject.SetActive(true);
                errorMessageText.text = "Enter a valid Discord URL";
                return;
            }
        }

        // Twitch Validation
        if (!string.IsNullOrWhiteSpace(twitchInput.text))
        {
            // Unlike Discord, Twitch, YouTube and Instagram are not trimmed before checking;
            // leading or trailing whitespace is rejected, and the scheme may be left out.
            string twitchValue = twitchInput.text;
            
            if (twitchValue != twitchValue.Trim() || twitchValue.Contains(" ") || 
                twitchValue.Contains("@") || twitchValue.Contains("#") ||
                System.Text.RegularExpressions.Regex.IsMatch(twitchValue, @"[\p{Cs}\p{So}]"))
            {
                errorMessageObject.SetActive(true);
                errorMessageText.text = "Enter a valid Twitch URL";
                return;
            }

            // The channel name must be 4 to 25 letters, digits or underscores, so "twitch.tv/abcd"
            // passes and "twitch.tv/abc" fails.
            string twitchPattern = @"^(https?:\/\/)?(www\.)?twitch\.tv\/[A-Za-z0-9_]{4,25}\/?$";

            if (!System.Text.RegularExpressions.Regex.IsMatch(twitchValue, twitchPattern))
            {
                errorMessageObject.SetActive(true);
                errorMessageText.text = "Enter a valid Twitch URL";
                return;
            }
        }

        // YouTube Validation
        if (!string.IsNullOrWhiteSpace(youtubeInput.text))
        {
            string youtubeValue = youtubeInput.text;
            
            if (youtubeValue != youtubeValue.Trim() || youtubeValue.Contains(" ") || 
                System.Text.RegularExpressions.Regex.IsMatch(youtubeValue, @"[\p{Cs}\p{So}]"))
            {
                errorMessageObject.SetActive(true);
                errorMessageText.text = "Enter a valid YouTube URL";
                return;
            }

            // Accepts channel/, c/, user/ or @handle paths on youtube.com, or a youtu.be id, with
            // an optional query string. "youtube.com/watch?v=x" fails because watch is not one of
            // those paths.
            string youtubePattern = @"^(https?:\/\/)?(www\.)?(youtube\.com\/(channel\/|c\/|user\/|@)[A-Za-z0-9_\-\/]+|youtu\.be\/[A-Za-z0-9_\-]+)\/?(\?.*)?$";

            if (!System.Text.RegularExpressions.Regex.IsMatch(youtubeValue, youtubePattern))
            {
                errorMessageObject.SetActive(true);
                errorMessageText.text = "Enter a valid YouTube URL";
                return;
            }
        }

        // Instagram Validation
        if (!string.IsNullOrWhiteSpace(instagramInput.text))
        {
            string instagramValue = instagramInput.text;
            
            if (instagramValue != instagramValue.Trim() || instagramValue.Contains(" ") || 
                System.Text.RegularExpressions.Regex.IsMatch(instagramValue, @"[\p{Cs}\p{So}]"))
            {
                errorMessageObject.SetActive(true);
                errorMessageText.text = "Enter a valid Instagram URL";
                return;
            }

            // Accepts an instagram.com path of letters, digits, dots and underscores, with an
            // optional trailing slash and query string.
            string instagramPattern = @"^(https?:\/\/)?(www\.)?instagram\.com\/[A-Za-z0-9._]+\/?(\?.*)?$";

            if (!System.Text.RegularExpressions.Regex.IsMatch(instagramValue, instagramPattern))
            {
                errorMessageObject.SetActive(true);
                errorMessageText.text = "Enter a valid Instagram URL";
                return;
            }
        }
        
        // 1. Quick Local Validation (Speedy)
        if (!UiManager.Instance.GuardInternetConnection(OnClickSave)) return;

        // 2. Background Check (No Loading Visuals)
        StartCoroutine(UiManager.Instance.CheckInternetAvailable(reachable =>
        {
            if (!reachable)
            {
                UiManager.Instance.noInternetConnectAction = OnClickSave;
                UiManager.Instance.SetNoInternetScreen(true, true);
                return;
            }

            // 3. Network confirmed, continue with API call
            SendEditProfileRequest(payload);
        }));
    }

    /// <summary>
    /// Adds exactly one social links entry with trimmed values, where blank fields become empty
    /// strings. It then disables the edit button and shows the loading bar through
    /// ScreenLoadingBar.
    /// </summary>
    private void SendEditProfileRequest(EditProfilePayload payload)
    {
        payload.social_links.Add(new SocialLinksData
        {
            discord = discordInput.text.Trim(),
            twitch = twitchInput.text.Trim(),
            youtube = youtubeInput.text.Trim(),
            instagram = instagramInput.text.Trim()
        });

        Debug.Log("========== CALL EDIT PROFILE API ==========");

        // Serialized only for the log line; the API receives the payload object itself.
        string json = JsonUtility.ToJson(payload, true);

        Debug.Log("EDIT PROFILE PAYLOAD : \n" + json);

        Debug.Log("===========================================");

        // 🔥 REST API CALL

         if (EditProfileAPI.Instance != null)
         {
             editProfileBtn.interactable = false;

             EditProfileAPI.Instance.APIForEditProfile(payload);
             
             ScreenLoadingBar(true);
         }
         else
         {
             Debug.LogError("EditProfileAPI Instance NULL");
         }
        
    }

    public void OnClickMenu()
    {
        NavigationDirector.Instance.OpenPopup(
            NavigationDirector.UIPopup.menuPopup);
    }
    public void OnClickDeleteDiscord()
    {
        Debug.Log("Discord Cleared");
        
        // Clears the field only when it is editable. The icon update is also called directly, on
        // top of the value-changed listener.
        if (!discordInput.readOnly)
        {
            discordInput.text = "";
            UpdateDeleteIcons();
        }
    }

    public void OnClickDeleteTwitch()
    {
        Debug.Log("Twitch Cleared");
        
        if (!twitchInput.readOnly)
        {
            twitchInput.text = "";
            UpdateDeleteIcons();
        }
    }

    public void OnClickDeleteYoutube()
    {
        Debug.Log("Youtube Cleared");
        
        if (!youtubeInput.readOnly)
        {
            youtubeInput.text = "";
            UpdateDeleteIcons();
        }
    }

    public void OnClickDeleteInstagram()
    {
        Debug.Log("Instagram  Cleared");

        // Clears Instagram without the readOnly check that the Discord, Twitch and YouTube
        // handlers use.
        instagramInput.text = "";
        UpdateDeleteIcons();
    }
    
    /// <summary>
    /// Opening the popup also hides any earlier image size error.
    /// </summary>
    public void OpenImagePopup()
    {
        if (imageSelectionPopup != null)
        {
            imageSelectionPopup.SetActive(true);
        }
        
        errorMessageForProfile.SetActive(false);
        errorMessageForProfileText.text = "";
    }

    public void CloseImagePopup()
    {
        if (imageSelectionPopup != null)
        {
            imageSelectionPopup.SetActive(false);
        }
    }

    /// <summary>
    /// The popup closes right after the camera is asked to open. The gallery handler below follows
    /// the same order.
    /// </summary>
    private void OnCameraButtonClicked()
    {
        if (cameraPickerScript != null)
        {
            cameraPickerScript.OpenCamera();
        }

        CloseImagePopup();
    }

    private void OnGalleryButtonClicked()
    {
        Debug.Log("Gallery Button Clicked");
        Debug.Log("imagePickerScript : " + imagePickerScript);

        if (imagePickerScript != null)
        {
            imagePickerScript.BrowseImage();
        }

        CloseImagePopup();
    }
    
    /// <summary>
    /// The sprite becomes null rather than defaultProfileSprite, and the emptied URL means the next
    /// save sends an empty avatar_url.
    /// </summary>
    public void OnDeleteProfileImage()
    {
        profileImage.sprite = null;
        currentUploadedImageUrl = "";

        Debug.Log("Profile Image Cleared");
    }
    
    public void SetUploadedImageUrl(string url)
    {
        currentUploadedImageUrl = url;
        Debug.Log("Uploaded URL : " + currentUploadedImageUrl);
    }
    
    /// <summary>
    /// Throws away unsaved edits and errors like the back button does. When NavigateBackToScreen
    /// returns false, the profile screen is pushed instead.
    /// </summary>
    public void OnClickCancel()
    {
        if (isAvatarUploadInProgress)
            return;
        PrefillProfileData();
        errorMessageObject.SetActive(false);
        errorMessageText.text = "";
        if (!NavigationDirector.Instance.NavigateBackToScreen(UIScreen.profileScreen))
        {
            NavigationDirector.Instance.PushScreen(UIScreen.profileScreen);
        }
    }
    
    public void OnClickCopyPlayerID()
    {
        Debug.Log("Copy button clicked");
        // Copies the shown display id text, which is an empty string when the profile had none.
        GUIUtility.systemCopyBuffer = playerIdText.text;

        Debug.Log("Player ID Copied : " + playerIdText.text);
        
        StartCoroutine(ShowCopyToast());
    }

    private bool ShouldShowCustomToast()
    {
        RuntimePlatform platform = Application.platform;
        return true;
    }
    
    /// <summary>
    /// A generic IEnumerator is also a plain IEnumerator, so StartCoroutine accepts this. Two quick
    /// taps start two coroutines, and the first one hides the toast at its own two seconds.
    /// </summary>
    private IEnumerator<WaitForSeconds> ShowCopyToast()
    {
        copyToastObject.SetActive(true);

        yield return new WaitForSeconds(2f);

        copyToastObject.SetActive(false);
    }
    
    /// <summary>
    /// An icon shows whenever its field has any text, including only whitespace, and hides when the
    /// field is empty.
    /// </summary>
    private void UpdateDeleteIcons()
{
    if (discordDeleteIcon != null)
        discordDeleteIcon.SetActive(!string.IsNullOrEmpty(discordInput.text));

    if (twitchDeleteIcon != null)
        twitchDeleteIcon.SetActive(!string.IsNullOrEmpty(twitchInput.text));

    if (youtubeDeleteIcon != null)
        youtubeDeleteIcon.SetActive(!string.IsNullOrEmpty(youtubeInput.text));

    if (instagramDeleteIcon != null)
        instagramDeleteIcon.SetActive(!string.IsNullOrEmpty(instagramInput.text));
}
    
    /// <summary>
    /// ScreenLoadingBar uses this object as the save progress indicator.
    /// </summary>
    public GameObject otpLoadingBar;
    
    public void ScreenLoadingBar(bool status)
    {
        if (otpLoadingBar != null)
        {
            otpLoadingBar.SetActive(status);
        }
    }
    
    /// <summary>
    /// The counter counts UTF-16 units, so 37 characters shows "37/100".
    /// </summary>
    private void UpdateBioCharacterCount(string text)
    {
        characterLimitText.text = text.Length.ToString() + "/100";
    }
    
    /// <summary>
    /// Values come only from PlayerPrefs, and a missing key counts as on (1). The profile's
    /// notification list is logged, not applied.
    /// </summary>
    public void LoadNotificationToggles()
    {
        // ✅ Stop all listeners from firing during initialization
        _isInitializingToggles = true;

        bool pushEnabled  = PlayerPrefs.GetInt("notif_push",  1) == 1;
        bool smsEnabled   = PlayerPrefs.GetInt("notif_sms",   1) == 1;
        bool emailEnabled = PlayerPrefs.GetInt("notif_email", 1) == 1;

        // Optional: log GameData notification for debugging
        var profileData = GameData.Instance?.getPlayerProfileDetails?.data;
        if (profileData != null && profileData.notification != null)
        {
            Debug.Log($"[LOAD TOGGLES] GameData notification = [{string.Join(", ", profileData.notification)}]");
        }

        // These assignments run while the flag is set, so the change handlers return without
        // saving or calling the API.
        if (pushNotificationToggle  != null) pushNotificationToggle.isOn  = pushEnabled;
        if (smsNotificationToggle   != null) smsNotificationToggle.isOn   = smsEnabled;
        if (emailNotificationToggle != null) emailNotificationToggle.isOn = emailEnabled;

        _isInitializingToggles = false;
    }
    
        /// <summary>
        /// The toggle shows on only when the preference is on and permission is granted, or when
        /// there is no manager to ask. The stored preference is left as it is, so a pref of 1 with
        /// permission denied shows off but stays 1.
        /// </summary>
        public void RefreshPushToggle()
        {
            bool permissionGranted = FirebaseNotificationManager.Instance == null ||
                                     FirebaseNotificationManager.Instance
                                         .IsNotificationPermissionGranted();

            bool prefEnabled = PlayerPrefs.GetInt("notif_push", 1) == 1;

            _isInitializingToggles = true;

            if (pushNotificationToggle != null)
                pushNotificationToggle.isOn = permissionGranted && prefEnabled;

            _isInitializingToggles = false;
        }
    
    /// <summary>
    /// Turning push on without permission puts the toggle back to off under the flag, opens the
    /// device settings and saves nothing. Turning it off always saves.
    /// </summary>
    public void OnPushToggleChanged(bool value)
    {
        if (_isInitializingToggles) return;
    
        if (!UiManager.Instance.GuardInternetConnection(() => { OnPushToggleChanged(value); }))
        {
            return;
        }
        // ✅ Turning ON — check actual permission first
        if (value)
        {
            bool granted = FirebaseNotificationManager.Instance == null ||
                           FirebaseNotificationManager.Instance.IsNotificationPermissionGranted();

            if (!granted)
            {
                // The flag stops this reset from running this handler again.
                _isInitializingToggles = true;
                pushNotificationToggle.isOn = false;
                _isInitializingToggles = false;

                if (FirebaseNotificationManager.Instance != null)
                    FirebaseNotificationManager.Instance.OpenDeviceAppSettings();

                return;
            }
        }

        // The preference is saved before the API call, so the toggle's state on the next load
        // matches what was sent.
        PlayerPrefs.SetInt("notif_push", value ? 1 : 0);
        PlayerPrefs.Save();
        CallNotificationAPI();
    }

    public void OnSmsToggleChanged(bool value)
    {
        if (_isInitializingToggles) return;
        
        // On a failed guard, the callback reruns this handler with the same value.
        if (!UiManager.Instance.GuardInternetConnection(() => { OnSmsToggleChanged(value); }))
        {
            return;
        }

        PlayerPrefs.SetInt("notif_sms", value ? 1 : 0);
        CallNotificationAPI();
    }

    public void OnEmailToggleChanged(bool value)
    {
        if (_isInitializingToggles)
        {
            Debug.Log("[EMAIL TOGGLE] Ignored because toggles are initializing.");
            return;
        }

        // The email toggle follows the same guard-then-save order as push, without any permission
        // step.
        if (!UiManager.Instance.GuardInternetConnection(() => { OnEmailToggleChanged(value); }))
        {
            Debug.Log("[EMAIL TOGGLE] Internet Guard blocked the call.");
            return;
        }

        PlayerPrefs.SetInt("notif_email", value ? 1 : 0);
        PlayerPrefs.Save();

        CallNotificationAPI();
    }
    
    /// <summary>
    /// The list is built from the toggles' current isOn values, not from PlayerPrefs, and a missing
    /// toggle counts as off. "inapp" is always first, so push on, sms off and email on gives
    /// ["inapp", "push", "email"].
    /// </summary>
    private void CallNotificationAPI()
    {
        List<string> selectedList = new List<string>();

        selectedList.Add("inapp"); // always included

        if (pushNotificationToggle != null && pushNotificationToggle.isOn)
            selectedList.Add("push");

        if (smsNotificationToggle != null && smsNotificationToggle.isOn)
            selectedList.Add("sms");

        if (emailNotificationToggle != null && emailNotificationToggle.isOn)
            selectedList.Add("email");

        // Call API
        if (UpdateNotificationAPI.Instance != null)
        {
            UpdateNotificationAPI.Instance.APIforUpdateNotification(selectedList);
        }
    }
}

/*
 * Runs a Unity profile-creation screen that collects a full name, a nickname, one of four driving
 * styles and an optional avatar image, and enables the save button only when both names are
 * non-blank and the nickname tick is showing. Nickname typing is debounced in Update: each edit
 * restarts a one-second timer, after which the name goes to NicknameCheckAPI, whose answer comes
 * back through SetNicknameStatus. Several coroutines share a pending flag so that pressing Enter
 * on an unverified nickname keeps focus on that field. Saving writes values to GameSessionManager
 * and PlayerPrefs, then a coroutine resolves country and state IDs from geolocation and two
 * listing requests before calling UpdateProfileAPI. OnEnable resets the whole form each time the
 * screen is shown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Best.HTTP;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;

public class CreateProfileController : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake, so the last instance to wake is the one it points to.
    /// </summary>
    public static CreateProfileController Instance;
    /// <summary>
    /// Geolocation endpoint read by GetRegionDetails while saving; its JSON is parsed into
    /// RegionDetails.
    /// </summary>
    private const string RegionDetailsUrl = "https://ipinfo.io/json";
    private const string CountryListingUrlPath = "organizer/country/list";
    /// <summary>
    /// Ends in the query key, so GetStateListing appends the country id directly; an id of 5 yields
    /// a path ending "list?country_id=5".
    /// </summary>
    private const string StateListingUrlPath = "organizer/states/list?country_id=";

    [HeaderAttribute("Input Fields")]
    public TMP_InputField playerNameInput;
    public TMP_InputField nickNameInput;
    public GameObject fullNameText;

    [HeaderAttribute("External References")]
    public ImagePicker imagePickerScript;
    public CameraImagePicker cameraPickerScript;

    [HeaderAttribute("Action Buttons")]
    public Button saveProfileBtn;
    public Button backBtn;

    [HeaderAttribute("Nickname Feedback")]
    public TextMeshProUGUI nicknameErrorText;
    public GameObject nicknameErrorImage;
    public GameObject nicknameTickImage;
    public GameObject nicknameText;
    /// <summary>
    /// Seconds since the last nickname edit; only counted while isTyping is true, and reset to zero
    /// by every non-empty edit.
    /// </summary>
    private float typingTimer = 0f;
    private bool isTyping = false;
    private const float TYPING_DELAY = 1.0f;
    /// <summary>
    /// True while an Enter submit is forcing focus back onto the nickname field; the deferred
    /// deselect handler reads it so it does not show the empty-state label during that refocus.
    /// </summary>
    private bool nicknameSubmitRefocusPending = false;
    /// <summary>
    /// Handles kept so each new coroutine of the same kind can stop the previous one, leaving at
    /// most one of each running.
    /// </summary>
    private Coroutine nicknameDeselectCoroutine;
    private Coroutine nicknameRefocusCoroutine;
    [HeaderAttribute("Uploaded Data")]
    [SerializeField] private string currentUploadedImageUrl = "";

    [HeaderAttribute("Default Assets")]
    public Sprite defaultProfileSprite;

    [HeaderAttribute("Image Selection Popup")]
    public GameObject imageSelectionPopup;
    public Button closePopupBtn;
    public Button cameraBtn;
    public Button galleryBtn;
    // ---------------------------------------------------------
    // 1. INSPECTOR CLASS & VARIABLES
    // ---------------------------------------------------------
    [System.Serializable]
    public class StyleButton
    {
        /// <summary>
        /// One driving-style option; UpdateButton swaps the sprite, tick and text colour of these
        /// fields by selection state.
        /// </summary>
        public Button button;
        public Image image;
        public Sprite normalSprite;
        public Sprite selectedSprite;
        public Image tickImage;
        public TextMeshProUGUI driveTypetext; // Updated to TextMeshPro
    }

    [System.Serializable]
    private class RegionDetails
    {
        public string region;
        public string country_name;
        public string country;
        public string country_code;
    }

    public StyleButton rookie;
    public StyleButton skilled;
    public StyleButton expert;
    public StyleButton legend;

    // Assign your separate TMP texts for each button here!
    public TextMeshProUGUI rookieText;
    public TextMeshProUGUI skilledText;
    public TextMeshProUGUI expertText;
    public TextMeshProUGUI legendText;

    // Image types to match the TMP text pattern
    public Image rookietick;
    public Image skilledtick;
    public Image experttick;
    public Image legendtick;

    /// <summary>
    /// Holds the label text of the chosen style button; empty blocks the save, and the text is
    /// lowercased before it is sent.
    /// </summary>
    private string selectedStyle = "";
    public GameObject otpVerifyLoadingBar;
    public GameObject avatarLoadingBar;

    [HeaderAttribute("Error Handling")]
    public GameObject errorTextObject;
    public TextMeshProUGUI errorText;
    public GameObject placeholderImageObject;
    /// <summary>
    /// Hooked as the name field's onValidateInput: returning '\0' drops the typed character and
    /// anything else is inserted. Each UTF-16 unit is checked on its own, so the Surrogate test
    /// rejects both halves of a pair. Example: typing 'A' (category UppercaseLetter, value 0x41)
    /// passes every check and is returned unchanged.
    /// </summary>
    private char ValidateFullName(string text, int charIndex,
                                   char addedChar)
    {
        UnicodeCategory cat = char.GetUnicodeCategory(addedChar);

        // BLOCK FIRST because Emoji Starters are "OtherSymbol"
        if (cat == UnicodeCategory.Surrogate ||
            cat == UnicodeCategory.EnclosingMark ||
            cat == UnicodeCategory.OtherSymbol)
        {
            return '\0';
        }

        // THEN ALLOW - After emoji blocked, safe to allow all letters
        // Reject emoji-specific high codepoints
        int cp = (int)addedChar;
        if ((cp >= 0x200D && cp <= 0x200F) ||   // joiner, directional marks
            (cp >= 0xFE00 && cp <= 0xFE0F) ||   // variation selectors
            (cp >= 0x1F000 && cp <= 0x1FAFF) || // common emoji area
            (cp >= 0x2600 && cp <= 0x27BF))     // misc symbols
        {
            return '\0';
        }

        return addedChar;
    }

    /// <summary>
    /// Unity calls OnEnable before Start on first activation, so the reset has already run;
    /// ValidateInputs then leaves save disabled with empty fields, and SetDefaultProfileImage puts
    /// the default sprite on both pickers' images.
    /// </summary>
    void Start()
    {
        Debug.Log("[CreateProfile] States not found in GameData. Calling GetStateListAPI...");

        saveProfileBtn.onClick.AddListener(OnSaveProfileClicked);

        playerNameInput.onSelect.AddListener(OnPlayerNameSelected);
        playerNameInput.onDeselect.AddListener(OnPlayerNameDeselected);
        nickNameInput.onSelect.AddListener(OnNickNameSelected);
        nickNameInput.onDeselect.AddListener(OnNickNameDeselected);
        playerNameInput.onValueChanged.AddListener(OnPlayerNameChanged);
        nickNameInput.onValueChanged.AddListener(OnNicknameChanged);
        // Clearing first means Enter in the nickname field runs only OnNicknameSubmitted, whatever
        // listeners the inspector had added.
        nickNameInput.onSubmit.RemoveAllListeners();
        nickNameInput.onSubmit.AddListener(OnNicknameSubmitted);

        playerNameInput.onValidateInput = ValidateFullName;

        ValidateInputs();
        SetDefaultProfileImage();


    }

    /// <summary>
    /// Focus moves to the full-name field only when the nickname tick is showing; a blank or
    /// unverified nickname keeps focus here. Update also reacts to Enter, so a press with save
    /// enabled starts a save at the same time.
    /// </summary>
    private void OnNicknameSubmitted(string value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            Debug.Log("[CreateProfile] Empty nickname submitted. Keeping Nickname input active.");
            RetainNicknameFocus();
            return;
        }

        // Check if nickname is verified using nicknameTickImage
        if (nicknameTickImage != null && nicknameTickImage.activeSelf && playerNameInput != null)
        {
            // Cleared so the deselect coroutine started as focus leaves for the name field runs
            // its normal empty-field handling.
            nicknameSubmitRefocusPending = false;
            Debug.Log("[CreateProfile] Nickname verified. Focus shifted to Player Name Input.");
            playerNameInput.ActivateInputField();
            playerNameInput.Select();
        }
        else
        {
            Debug.LogWarning("[CreateProfile] Cannot shift focus. Nickname tick mark is missing/not active.");
            RetainNicknameFocus();
        }
    }

    /// <summary>
    /// While selected, the TMP placeholder is shown instead of the separate fullNameText label.
    /// </summary>
    private void OnPlayerNameSelected(string value)
    {
        Debug.Log("[CreateProfile] OnPlayerNameSelected");
        playerNameInput.placeholder.gameObject.SetActive(true);
        fullNameText.SetActive(false);
    }

    private void OnPlayerNameDeselected(string value)
    {
        // The label comes back only for an empty field; typed text stays visible on its own.
        if (string.IsNullOrEmpty(playerNameInput.text))
        {
            Debug.Log("[CreateProfile] OnPlayerNameDeselected");
            fullNameText.SetActive(true);
            playerNameInput.placeholder.gameObject.SetActive(false);
        }
    }

    private void OnNickNameSelected(string value)
    {
        Debug.Log("[CreateProfile] OnNickNameSelected");
        CancelNicknameDeselectCoroutine();
        ShowNicknameSelectedState();
    }

    /// <summary>
    /// The deselect is handled a few frames later, because a deselect can come from the same Enter
    /// press that submits; waiting lets RetainNicknameFocus set its flag first.
    /// </summary>
    private void OnNickNameDeselected(string value)
    {
        CancelNicknameDeselectCoroutine();
        nicknameDeselectCoroutine = StartCoroutine(HandleNickNameDeselectedNextFrame());
    }

    /// <summary>
    /// The flag is set before anything else so a deselect coroutine already waiting sees it on its
    /// next frame; the refocus coroutine is restarted so only one runs.
    /// </summary>
    private void RetainNicknameFocus()
    {
        nicknameSubmitRefocusPending = true;
        ShowNicknameSelectedState();
        CancelNicknameRefocusCoroutine();
        nicknameRefocusCoroutine = StartCoroutine(RefocusNicknameInput());
    }

    /// <summary>
    /// Waits one frame so the submit's own focus change settles, then reactivates the field and
    /// polls up to 15 frames for isFocused. The pending flag is cleared only once focus is
    /// confirmed or the field is gone; if focus never comes back within 15 frames the flag stays
    /// true until a later run or a verified submit clears it.
    /// </summary>
    private IEnumerator RefocusNicknameInput()
    {
        yield return null;

        if (nickNameInput == null)
        {
            nicknameSubmitRefocusPending = false;
            yield break;
        }

        // Already focused: nothing to reactivate, so the flag is cleared right away.
        if (nickNameInput.isFocused)
        {
            ShowNicknameSelectedState();
            nicknameSubmitRefocusPending = false;
            nicknameRefocusCoroutine = null;
            yield break;
        }

        nickNameInput.ActivateInputField();
        nickNameInput.Select();

        for (int i = 0; i < 15; i++)
        {
            yield return null;
            if (nickNameInput.isFocused)
            {
                break;
            }
        }

        ShowNicknameSelectedState();

        if (nickNameInput.isFocused)
        {
            nicknameSubmitRefocusPending = false;
        }

        nicknameRefocusCoroutine = null;
    }

    /// <summary>
    /// Polls for 15 frames (about a quarter second at 60 fps); a pending refocus or regained focus
    /// on any frame cancels it and keeps the selected look. Only when focus stays away for all 15
    /// frames and the text is empty does the nicknameText label return.
    /// </summary>
    private IEnumerator HandleNickNameDeselectedNextFrame()
    {
        for (int i = 0; i < 15; i++)
        {
            yield return null;

            if (nicknameSubmitRefocusPending || (nickNameInput != null && nickNameInput.isFocused))
            {
                Debug.Log("[CreateProfile] OnNickNameDeselected ignored due to submit refocus.");
                ShowNicknameSelectedState();
                nicknameDeselectCoroutine = null;
                yield break;
            }
        }

        if (nickNameInput != null && string.IsNullOrEmpty(nickNameInput.text))
        {
            Debug.Log("[CreateProfile] OnNickNameDeselected");
            nicknameText.SetActive(true);
            nickNameInput.placeholder.gameObject.SetActive(false);
        }

        nicknameDeselectCoroutine = null;
    }

    private void CancelNicknameDeselectCoroutine()
    {
        if (nicknameDeselectCoroutine == null) return;

        // Nulling the handle after stopping lets the next start tell that no coroutine is running.
        StopCoroutine(nicknameDeselectCoroutine);
        nicknameDeselectCoroutine = null;
    }

    private void CancelNicknameRefocusCoroutine()
    {
        if (nicknameRefocusCoroutine == null) return;

        StopCoroutine(nicknameRefocusCoroutine);
        nicknameRefocusCoroutine = null;
    }

    /// <summary>
    /// The selected look is TMP placeholder on and custom label off; null checks guard calls from
    /// coroutines that can run frames later.
    /// </summary>
    private void ShowNicknameSelectedState()
    {
        if (nickNameInput != null && nickNameInput.placeholder != null)
        {
            nickNameInput.placeholder.gameObject.SetActive(true);
        }

        if (nicknameText != null)
        {
            nicknameText.SetActive(false);
        }
    }

    /// <summary>
    /// Both branches hide fullNameText; the placeholder shows only for empty text. Revalidating on
    /// every edit keeps the save button in step with the name.
    /// </summary>
    private void OnPlayerNameChanged(string val)
    {
        // Syncs full name UI while the user types
        if (!string.IsNullOrEmpty(val))
        {
            fullNameText.SetActive(false);
            playerNameInput.placeholder.gameObject.SetActive(false);
        }
        else
        {
            fullNameText.SetActive(false);
            playerNameInput.placeholder.gameObject.SetActive(true);
        }

        ValidateInputs();
    }

    /// <summary>
    /// Debounce for the nickname check: two edits at 0.0 s and 0.6 s reset the timer, so the check
    /// fires once at about 1.6 s, and isTyping is cleared before the call so it does not repeat.
    /// </summary>
    void Update()
    {
        if (isTyping)
        {
            typingTimer += Time.deltaTime;
            if (typingTimer >= TYPING_DELAY)
            {
                isTyping = false;
                PerformNicknameCheck();
            }
        }

        // Enter key press — trigger Continue button if active
        if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
        {
            if (saveProfileBtn != null && saveProfileBtn.interactable)
            {
                Debug.Log("[CreateProfile] Enter pressed -> Continue");
                OnSaveProfileClicked();
            }
        }
    }

    /// <summary>
    /// Runs before OnEnable and Start, so the popup listeners exist and the popup is hidden before
    /// the first reset.
    /// </summary>
    void Awake()
    {
        Instance = this;

        // Setup Listeners
        if (closePopupBtn != null) closePopupBtn.onClick.AddListener(CloseImagePopup);
        if (cameraBtn != null) cameraBtn.onClick.AddListener(OnCameraButtonClicked);
        if (galleryBtn != null) galleryBtn.onClick.AddListener(OnGalleryButtonClicked);

        // Ensure popup is hidden at start
        if (imageSelectionPopup != null) imageSelectionPopup.SetActive(false);

        playerNameInput.onValidateInput = ValidateFullName;
        // A second onValueChanged listener on the name field; Start adds OnPlayerNameChanged
        // alongside it.
        playerNameInput.onValueChanged.AddListener(RemoveEmoji);
    }

    /// <summary>
    /// Cleans the whole string after each change, catching surrogate pairs, the listed symbol and
    /// selector ranges, the zero-width joiner, lone surrogates and OtherSymbol. Example: "Ann"
    /// followed by one emoji pair becomes "Ann" with the caret at 3. Writing the text back raises
    /// onValueChanged again, but the cleaned string no longer matches, so that second call changes
    /// nothing.
    /// </summary>
    void RemoveEmoji(string value)
    {
        // Remove emoji and symbols
        string cleaned = System.Text.RegularExpressions.Regex.Replace(
            value,
            @"[\uD800-\uDBFF][\uDC00-\uDFFF]|[\u2600-\u27BF]|[\uFE00-\uFE0F]|\u200D|[\p{Cs}\p{So}]",
            ""
        );

        if (cleaned != value)
        {
            playerNameInput.text = cleaned;
            playerNameInput.caretPosition = cleaned.Length;
        }
    }


    // ---------------------------------------------------------
    // POPUP METHODS
    // ---------------------------------------------------------
    public void OpenImagePopup()
    {
        if (imageSelectionPopup == null) return;

        // CHECK EXISTING IMAGES
        bool hasImage = false;

        // Check Gallery Image
        if (imagePickerScript != null && imagePickerScript.profileDisplayImage != null)
        {
            if (imagePickerScript.profileDisplayImage.sprite != null &&
                imagePickerScript.profileDisplayImage.sprite != defaultProfileSprite)
            {
                hasImage = true;
            }
        }

        // Check Camera Image
        if (cameraPickerScript != null && cameraPickerScript.selectedImage != null)
        {
            if (cameraPickerScript.selectedImage.sprite != null &&
                cameraPickerScript.selectedImage.sprite != defaultProfileSprite)
            {
                hasImage = true;
            }
        }

        // Log Status
        if (hasImage)
        {
            Debug.Log("[CreateProfile] Image already assigned! Opening popup for reselect options.");
        }

        // Open Popup
        imageSelectionPopup.SetActive(true);
        Debug.Log("[CreateProfile] Image Selection Popup Opened.");
    }

    public void CloseImagePopup()
    {
        if (imageSelectionPopup != null)
        {
            imageSelectionPopup.SetActive(false);
            Debug.Log("[CreateProfile] Image Selection Popup Closed.");
        }
    }

    void OnCameraButtonClicked()
    {
        Debug.Log("[CreateProfile] Camera Selected.");
        // Capture is started first, then the popup closes.
        cameraPickerScript.OpenCamera();
        CloseImagePopup();
    }

    void OnGalleryButtonClicked()
    {
        Debug.Log("[CreateProfile] Gallery Selected.");
        if (imagePickerScript != null)
        {
            imagePickerScript.BrowseImage();
        }
        CloseImagePopup();
    }

    /// <summary>
    /// Called only from Update once the debounce expires; the user id falls back to empty when
    /// registration data is missing, and a blank nickname sends no request.
    /// </summary>
    void PerformNicknameCheck()
    {
        string userId = GameData.Instance.playerRegistrationDetails.data?.user_id ?? "";
        string nickname = nickNameInput.text.Trim();
        
        if (!string.IsNullOrEmpty(nickname))
        {
            NicknameCheckAPI.Instance.APIforCheckNickname(userId, nickname);
        }
    }

    /// <summary>
    /// Result callback for the nickname check. The tick's active state is the only nickname gate in
    /// ValidateInputs, so showing it here is what can enable save; the message text is set only
    /// when the error image is assigned.
    /// </summary>
    public void SetNicknameStatus(bool isAvailable, string message)
    {
        if (isAvailable)
        {
            Debug.Log("[CreateProfile] Nickname is available!");
            if (nicknameErrorImage != null)
            {
                nicknameErrorImage.gameObject.SetActive(false);
            }
            if (nicknameTickImage != null)
            {
                nicknameTickImage.SetActive(true);
            }
        }
        else
        {
            Debug.LogWarning("[CreateProfile] Nickname taken: " + message);
            if (nicknameErrorImage != null)
            {
                nicknameErrorImage.gameObject.SetActive(true);
                nicknameErrorText.text = message;
            }
            if (nicknameTickImage != null)
            {
                nicknameTickImage.SetActive(false);
            }
        }
        ValidateInputs();
    }

    /// <summary>
    /// Any edit hides both tick and error, so a name that was verified must be checked again, and
    /// the ValidateInputs call disables save meanwhile.
    /// </summary>
    private void OnNicknameChanged(string val)
    {
        if (!string.IsNullOrEmpty(val))
        {
            Debug.Log("[CreateProfile] OnNicknameChanged NotEqualString");
            nicknameText.SetActive(false);
            nickNameInput.placeholder.gameObject.SetActive(false);
        }
        else
        {
            Debug.Log("[CreateProfile] OnNicknameChanged EqualString");
            nicknameText.SetActive(false);
            nickNameInput.placeholder.gameObject.SetActive(true);
        }

        if (nicknameErrorImage != null) nicknameErrorImage.gameObject.SetActive(false);
        if (nicknameTickImage != null) nicknameTickImage.SetActive(false);
        ValidateInputs();

        // Empty text stops the debounce so no check runs for a blank name; non-empty text restarts
        // the one-second timer.
        if (string.IsNullOrEmpty(val))
        {
            isTyping = false;
            ValidateInputs();
            return;
        }

        isTyping = true;
        typingTimer = 0f;
    }

    /// <summary>
    /// Public entry point: geolocation request first, then PopulateDropdownWithState from its
    /// callback.
    /// </summary>
    public void InitializeStateDropdown()
    {
        FetchUserLocationViaBestHTTP();
    }


    /// <summary>
    /// Uses a separate geolocation service from RegionDetailsUrl; the response is delivered to
    /// OnReverseGeocodeFinished.
    /// </summary>
    void FetchUserLocationViaBestHTTP()
    {
        // Send the request
        HTTPRequest request = new HTTPRequest(new Uri("https://ipapi.co/json/"), HTTPMethods.Get, OnReverseGeocodeFinished);
        request.Send();
    }


    void OnReverseGeocodeFinished(HTTPRequest req, HTTPResponse resp)
    {
        // Stays empty when the request fails or parsing throws, and becomes null when the JSON has
        // no region key; the dropdown step runs in every case.
        string userState = "";

        if (resp != null && resp.IsSuccess)
        {
            try
            {
                JObject json = JObject.Parse(resp.DataAsText);
                userState = json["region"]?.ToString();

                Debug.Log("[CreateProfile] BestHTTP Detected State: " + userState);
            }
            catch (Exception e)
            {
                Debug.LogError("[CreateProfile] JSON Parse Error: " + e.Message);
            }
        }
        else
        {
            Debug.LogWarning("[CreateProfile] Location API failed. Defaulting to first index.");
        }

        // Populate Dropdown with State Names
        PopulateDropdownWithState(userState);
    }

    /// <summary>
    /// Returns without revalidating when GameData holds no states.
    /// </summary>
    void PopulateDropdownWithState(string autoDetectedState)
    {
        List<GameData.StateData> states = GameData.Instance.stateListDetails.data;
        if (states == null || states.Count == 0) return;

        List<string> stateNames = new List<string>();

        for (int i = 0; i < states.Count; i++)
        {
            string currentStateName = states[i].state_name;
            stateNames.Add(currentStateName);
        }

        ValidateInputs();
    }

    /// <summary>
    /// Three conditions: non-blank name, non-blank nickname and a visible nickname tick. Example: a
    /// name of "  " trims to empty, so save stays disabled even when the tick is showing.
    /// </summary>
    void ValidateInputs()
    {
        // Check trimmed strings
        bool isPlayerNameValid = !string.IsNullOrEmpty(playerNameInput.text.Trim());
        bool isNickNameValid = !string.IsNullOrEmpty(nickNameInput.text.Trim());

        // STRICTLY use nicknameTickImage so submit cannot advance before API success
        bool isNicknameValid = (nicknameTickImage != null && nicknameTickImage.activeSelf);

        saveProfileBtn.interactable = (isPlayerNameValid && isNickNameValid && isNicknameValid);
    }

    // When clicked, new profile url and data will update in database
    void OnSaveProfileClicked()
    {
        if (!UiManager.Instance.GuardInternetConnection(OnSaveProfileClicked))
        {
            return;
        }

        OTPScreenLoadingBar(true);

        // The user id for saving comes from the OTP verification response, not the registration
        // details used by the nickname check.
        string uid = GameData.Instance.verifyOTPResponse.data?.user_id ?? "";

        string pName = playerNameInput.text.Trim();
        string pNick = nickNameInput.text.Trim();
        string pAvatar = currentUploadedImageUrl;

        GameSessionManager.Instance.driverName = playerNameInput.text.Trim();
        GameSessionManager.Instance.nickName = nickNameInput.text.Trim();
        PlayerPrefs.SetString("Player_Name", GameSessionManager.Instance.driverName);
        PlayerPrefs.SetString("Player_NickName", GameSessionManager.Instance.nickName);

        if (string.IsNullOrEmpty(selectedStyle))
        {
            OTPScreenLoadingBar(false);
            return;
        }
        GameSessionManager.Instance.drivingStyle = selectedStyle;
        PlayerPrefs.SetString("Player_DrivingStyle", GameSessionManager.Instance.drivingStyle);

        Debug.Log("create profile continue btn clicked");
        Debug.Log("userId" + uid);
        Debug.Log("pName" + pName);
        Debug.Log("pNick" + pNick);
        Debug.Log("pAvatar" + pAvatar);

        // Called before the coroutine starts, so session image data is set even while the region
        // lookup is still pending.
        SaveProfileImageToSession();

        // The style is lowercased here, so a label such as "Expert" is sent as "expert".
        StartCoroutine(ResolveRegionAndCreateProfile(uid, pName, pNick, selectedStyle.ToLower(), pAvatar));
        Debug.Log("[CreateProfile] Initiating Profile Save for User: " + uid);
    }

    /// <summary>
    /// GetRegionIds reports on every path, with empty strings on failure, so the profile update is
    /// always sent and at worst carries blank country and state IDs.
    /// </summary>
    IEnumerator ResolveRegionAndCreateProfile(string userId, string playerName, string nickName, string drivingStyle, string avatarUrl)
    {
        string countryId = "";
        string stateId = "";

        yield return GetRegionIds((resolvedCountryId, resolvedStateId) =>
        {
            countryId = resolvedCountryId;
            stateId = resolvedStateId;
        });

        Debug.Log("[CreateProfile] Resolved Region IDs | Country: " + countryId + ", State: " + stateId);
        UpdateProfileAPI.Instance.APIUpdateProfileDetails(userId, playerName, nickName, drivingStyle, avatarUrl, countryId, stateId);
    }

    /// <summary>
    /// Three stages, each waiting on the one before: geolocation, country listing, then state
    /// listing for the matched country. A failed state match still returns the country id; for
    /// example a country matched as "101" with no state match gives ("101", "").
    /// </summary>
    IEnumerator GetRegionIds(Action<string, string> onComplete)
    {
        RegionDetails regionDetails = null;
        GameData.CountryListingResponse countryListing = null;
        GameData.StateListingResponse stateListing = null;

        yield return GetRegionDetails(result => regionDetails = result);

        if (regionDetails == null)
        {
            Debug.LogWarning("[CreateProfile] Region details unavailable. Continuing without country/state IDs.");
            onComplete?.Invoke("", "");
            yield break;
        }

        yield return GetCountryListing(result => countryListing = result);
        GameData.CountryListingData matchedCountry = FindMatchingCountry(countryListing, regionDetails);

        if (matchedCountry == null)
        {
            Debug.LogWarning("[CreateProfile] Country not found in listing: " + GetDetectedCountryName(regionDetails));
            onComplete?.Invoke("", "");
            yield break;
        }

        yield return GetStateListing(matchedCountry.id, result => stateListing = result);
        GameData.StateListingData matchedState = FindMatchingState(stateListing, regionDetails.region);

        onComplete?.Invoke(matchedCountry.id, matchedState != null ? matchedState.id : "");
    }

    /// <summary>
    /// The isDone flag bridges the request callback to this coroutine through WaitUntil; the result
    /// stays null on a failed request or a parse error.
    /// </summary>
    IEnumerator GetRegionDetails(Action<RegionDetails> onComplete)
    {
        bool isDone = false;
        RegionDetails result = null;

        HTTPRequest request = new HTTPRequest(new Uri(RegionDetailsUrl), HTTPMethods.Get, (req, resp) =>
        {
            if (resp != null && resp.IsSuccess)
            {
                try
                {
                    result = JsonUtility.FromJson<RegionDetails>(resp.DataAsText);
                    Debug.Log("[CreateProfile] Region API: " + GetDetectedCountryName(result) + ", " + result.region);
                }
                catch (Exception e)
                {
                    Debug.LogError("[CreateProfile] Region JSON Parse Error: " + e.Message);
                }
            }
            else
            {
                Debug.LogWarning("[CreateProfile] Region API failed.");
            }

            isDone = true;
        });

        request.Send();
        yield return new WaitUntil(() => isDone);
        onComplete?.Invoke(result);
    }

    /// <summary>
    /// A cached non-empty country list in GameData is returned without any request; a response
    /// whose response_code equals APIResponseCode.SUCCESS is parsed and stored as that cache, and
    /// any other reply yields null.
    /// </summary>
    IEnumerator GetCountryListing(Action<GameData.CountryListingResponse> onComplete)
    {
        bool isDone = false;
        GameData.CountryListingResponse result = null;

        if (GameData.Instance.countryListingResponse != null &&
            GameData.Instance.countryListingResponse.data != null &&
            GameData.Instance.countryListingResponse.data.Count > 0)
        {
            onComplete?.Invoke(GameData.Instance.countryListingResponse);
            yield break;
        }

        HTTPRequest request = new HTTPRequest(
            new Uri(BaseApiManager.GetApiUrl("v2/", CountryListingUrlPath)),
            HTTPMethods.Get,
            (req, resp) =>
            {
            if (resp != null && resp.IsSuccess)
            {
                try
                {
                    JObject json = JObject.Parse(resp.DataAsText);
                    if (json["response_code"]?.ToString() == APIResponseCode.SUCCESS)
                    {
                        result = json.ToObject<GameData.CountryListingResponse>();
                        GameData.Instance.countryListingResponse = result;
                    }
                }
                catch (Exception e)
                {
                    Debug.LogError("[CreateProfile] Country Listing Parse Error: " + e.Message);
                }
            }
            else
            {
                Debug.LogWarning("[CreateProfile] Country Listing API failed.");
            }

            isDone = true;
            });

        request.Send();
        yield return new WaitUntil(() => isDone);
        onComplete?.Invoke(result);
    }

    /// <summary>
    /// No cache is read here, so each call requests the list again; a successful parse is stored in
    /// GameData.stateListingResponse.
    /// </summary>
    IEnumerator GetStateListing(string countryId, Action<GameData.StateListingResponse> onComplete)
    {
        bool isDone = false;
        GameData.StateListingResponse result = null;

        HTTPRequest request = new HTTPRequest(
            new Uri(BaseApiManager.GetApiUrl("v2/", StateListingUrlPath + countryId)),
            HTTPMethods.Get,
            (req, resp) =>
            {
            if (resp != null && resp.IsSuccess)
            {
                try
                {
                    JObject json = JObject.Parse(resp.DataAsText);
                    if (json["response_code"]?.ToString() == APIResponseCode.SUCCESS)
                    {
                        result = json.ToObject<GameData.StateListingResponse>();
                        GameData.Instance.stateListingResponse = result;
                    }
                }
                catch (Exception e)
                {
                    Debug.LogError("[CreateProfile] State Listing Parse Error: " + e.Message);
                }
            }
            else
            {
                Debug.LogWarning("[CreateProfile] State Listing API failed.");
            }

            isDone = true;
            });

        request.Send();
        yield return new WaitUntil(() => isDone);
        onComplete?.Invoke(result);
    }

    /// <summary>
    /// Match is trimmed and case-insensitive, and the first hit wins; "United States " in the
    /// listing matches a detected "united states".
    /// </summary>
    GameData.CountryListingData FindMatchingCountry(GameData.CountryListingResponse countryListing, RegionDetails regionDetails)
    {
        if (countryListing == null || countryListing.data == null || regionDetails == null)
        {
            return null;
        }

        string detectedCountryName = NormalizeRegionText(GetDetectedCountryName(regionDetails));

        return countryListing.data.FirstOrDefault(country => NormalizeRegionText(country.name) == detectedCountryName);
    }

    /// <summary>
    /// An empty detected state returns null without scanning the list.
    /// </summary>
    GameData.StateListingData FindMatchingState(GameData.StateListingResponse stateListing, string detectedState)
    {
        if (stateListing == null || stateListing.data == null || string.IsNullOrEmpty(detectedState))
        {
            return null;
        }

        string normalizedState = NormalizeRegionText(detectedState);

        return stateListing.data.FirstOrDefault(state => NormalizeRegionText(state.state_name) == normalizedState);
    }

    string NormalizeRegionText(string value)
    {
        // Null or empty input becomes "", so a missing name compares equal only to other missing
        // names.
        return string.IsNullOrEmpty(value) ? "" : value.Trim().ToLowerInvariant();
    }

    /// <summary>
    /// Order: country_name, then country, then country_code. A code goes through RegionInfo, so
    /// "US" becomes "United States"; a code RegionInfo rejects is logged and returned as is, which
    /// then has to equal a listing name exactly to match.
    /// </summary>
    string GetDetectedCountryName(RegionDetails regionDetails)
    {
        if (regionDetails == null)
        {
            return "";
        }

        if (!string.IsNullOrEmpty(regionDetails.country_name))
        {
            return regionDetails.country_name;
        }

        string countryCode = !string.IsNullOrEmpty(regionDetails.country)
            ? regionDetails.country
            : regionDetails.country_code;

        if (string.IsNullOrEmpty(countryCode))
        {
            return "";
        }

        try
        {
            return new System.Globalization.RegionInfo(countryCode).EnglishName;
        }
        catch (Exception e)
        {
            Debug.LogWarning("[CreateProfile] Country code parse failed: " + countryCode + ", " + e.Message);
            return countryCode;
        }
    }

    // When image uploaded, call API, url will got fetched
    public void SetUploadedImageUrl(string url)
    {
        currentUploadedImageUrl = url;
        GameSessionManager.Instance.selectedDriverProfileUrl = url;

        PlayerPrefs.SetString("Player_ProfileURL", GameSessionManager.Instance.selectedDriverProfileUrl);

        if (!string.IsNullOrEmpty(url) && placeholderImageObject != null)
        {
            placeholderImageObject.SetActive(false);
            Debug.Log("[CreateProfile] Image uploaded: Disabling Placeholder.");
        }
        else if (string.IsNullOrEmpty(url) && placeholderImageObject != null)
        {
            placeholderImageObject.SetActive(true);
        }

        Debug.Log("[CreateProfile] Received URL from API: " + currentUploadedImageUrl);
        ValidateInputs();
    }

    /// <summary>
    /// Deletes the uploaded profile image by clearing both camera and gallery image references.
    /// Resets the UI to show the default placeholder image and clears the uploaded URL.
    /// </summary>
    public void OnDeleteProfileImage()
    {
        Debug.Log("[CreateProfile] Deleting uploaded profile image...");

        // Clear Gallery Image
        if (imagePickerScript.profileDisplayImage != null)
        {
            imagePickerScript.profileDisplayImage.sprite = null;
            imagePickerScript.profileDisplayImage.enabled = false;
        }

        // Clear Camera Image
        if (cameraPickerScript.selectedImage != null)
        {
            cameraPickerScript.selectedImage.sprite = null;
            cameraPickerScript.selectedImage.enabled = false;
        }

        // Re-enable placeholder
        if (placeholderImageObject != null)
        {
            placeholderImageObject.SetActive(true);
        }

        // Clear global data
        if (GameData.Instance.playerRegistrationDetails.data != null)
        {
            GameData.Instance.playerRegistrationDetails.data.avatar_url = "";
        }

        // Ensure your global variable is cleared so it doesn't send the old image later
        currentUploadedImageUrl = "";

        Debug.Log("[CreateProfile] Profile image cleared. Placeholder Re-enabled.");
    }

    /// <summary>
    /// Runs each time the screen is activated, so every visit starts from an empty form.
    /// </summary>
    void OnEnable()
    {
        ResetCreateProfileScreen();
    }
    // ---------------------------------------------------------
    // 3. BUTTON CLICK METHODS
    // ---------------------------------------------------------
    public void ResetButtonsUI()
    {
        UpdateButton(rookie, false);
        UpdateButton(skilled, false);
        UpdateButton(expert, false);
        UpdateButton(legend, false);
    }

    // Assigns the text from its specific TMP variable

    public void OnRookieClicked()
    {
        selectedStyle = rookieText.text;
        SetActive(rookie);
        rookietick.gameObject.SetActive(true);
        rookieText.color = new Color32(252, 145, 19, 255);  // Change text color 
    }

    public void OnSkilledClicked()
    {
        selectedStyle = skilledText.text;
        SetActive(skilled);
        skilledtick.gameObject.SetActive(true);
        skilledText.color = new Color32(252, 145, 19, 255); // Change text color 
    }

    public void OnExpertClicked()
    {
        selectedStyle = expertText.text;
        SetActive(expert);
        experttick.gameObject.SetActive(true);
        expertText.color = new Color32(252, 145, 19, 255); // Change text color 
    }

    public void OnLegendClicked()
    {
        selectedStyle = legendText.text;
        SetActive(legend);
        legendtick.gameObject.SetActive(true);
        legendText.color = new Color32(252, 145, 19, 255);  // Change text color 
    }


    // ---------------------------------------------------------
    // 4. LOGIC FOR UPDATING BUTTON STATE
    // ---------------------------------------------------------
    public void SetActive(StyleButton selected)
    {
        UpdateButton(rookie, rookie == selected);
        UpdateButton(skilled, skilled == selected);
        UpdateButton(expert, expert == selected);
        UpdateButton(legend, legend == selected);
    }

    /// <summary>
    /// btn itself must be non-null, since its fields are read without a check; each visual part is
    /// updated only when assigned.
    /// </summary>
    public void UpdateButton(StyleButton btn, bool isSelected)
    {
        // 1. Update Background Image
        if (btn.image != null)
        {
            btn.image.sprite = isSelected ? btn.selectedSprite : btn.normalSprite;
        }

        // 2. Update Tick Image
        if (btn.tickImage != null)
        {
            btn.tickImage.gameObject.SetActive(isSelected);
        }

        // 3. Update Text Color
        if (btn.driveTypetext != null)
        {
            if (isSelected)
            {
                if (ColorUtility.TryParseHtmlString("#FC9113", out Color blue))
                {
                    btn.driveTypetext.color = blue;
                }
            }
            else
            {
                btn.driveTypetext.color = Color.white;
            }
        }
    }

    public void OnBackClicked()
    {
        NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.loginScreen);
    }

    /// <summary>
    /// Showing the loading bar locks the form, and hiding it unlocks it with ValidateInputs
    /// deciding the save button.
    /// </summary>
    public void OTPScreenLoadingBar(bool status)
    {
        if (otpVerifyLoadingBar != null) otpVerifyLoadingBar.SetActive(status);
        SetProfileFormInteractable(!status);
    }

    /// <summary>
    /// On unlock, save is left to ValidateInputs so unlocking never enables it on an invalid form;
    /// on lock, save is forced off.
    /// </summary>
    private void SetProfileFormInteractable(bool interactable)
    {
        if (playerNameInput != null)
        {
            playerNameInput.interactable = interactable;
        }

        if (nickNameInput != null)
        {
            nickNameInput.interactable = interactable;
        }

        if (rookie?.button != null)
        {
            rookie.button.interactable = interactable;
        }

        if (skilled?.button != null)
        {
            skilled.button.interactable = interactable;
        }

        if (expert?.button != null)
        {
            expert.button.interactable = interactable;
        }

        if (legend?.button != null)
        {
            legend.button.interactable = interactable;
        }

        if (cameraBtn != null)
        {
            cameraBtn.interactable = interactable;
        }

        if (galleryBtn != null)
        {
            galleryBtn.interactable = interactable;
        }

        if (backBtn != null)
        {
            backBtn.interactable = interactable;
        }

        if (interactable)
        {
            ValidateInputs();
        }
        else if (saveProfileBtn != null)
        {
            saveProfileBtn.interactable = false;
        }
    }

    public void AvatarScreenLoadingBar(bool status)
    {
        if (avatarLoadingBar != null) avatarLoadingBar.SetActive(status);
    }

    /// <summary>
    /// Affects only the back and save buttons, with the same rule for save as
    /// SetProfileFormInteractable.
    /// </summary>
    public void SetAvatarActionButtonsInteractable(bool interactable)
    {

        if (backBtn != null)
        {
            backBtn.interactable = interactable;
        }

        // Do not re-enable Continue from this helper; Continue is controlled by form validation.
        if (interactable)
        {
            ValidateInputs();
        }
        else if (saveProfileBtn != null)
        {
            saveProfileBtn.interactable = false;
        }
    }

    /// <summary>
    /// Message text and log are set only when errorText is assigned; nothing in this class hides
    /// the error object again.
    /// </summary>
    public void ShowErrorMessages(string message)
    {
        if (errorTextObject != null)
        {
            errorTextObject.SetActive(true);
            if (errorText != null)
            {
                errorText.text = message;
                Debug.Log("[SignupEmail] Displaying Error: " + message);
            }
        }
    }

    /// <summary>
    /// Sets the button directly, bypassing validation; the next ValidateInputs call overrides this.
    /// </summary>
    public void DisableUpdateButton(bool disable)
    {
        if (saveProfileBtn == null) return;
        saveProfileBtn.interactable = !disable;
    }

    /// <summary>
    /// Both pickers' images get the default sprite, which the open-popup and save-image checks
    /// treat as having no image.
    /// </summary>
    private void SetDefaultProfileImage()
    {
        // Set gallery image
        if (imagePickerScript != null && imagePickerScript.profileDisplayImage != null)
        {
            imagePickerScript.profileDisplayImage.sprite = defaultProfileSprite;
        }

        // Set camera image
        if (cameraPickerScript != null && cameraPickerScript.selectedImage != null)
        {
            cameraPickerScript.selectedImage.sprite = defaultProfileSprite;
        }

        currentUploadedImageUrl = "";
    }

    /// <summary>
    /// The camera image takes precedence over the gallery image, and the default sprite is stored
    /// when neither holds a real image. The URL is overwritten in every case, so it is empty unless
    /// an upload set it.
    /// </summary>
    private void SaveProfileImageToSession()
    {
        if (cameraPickerScript != null &&
            cameraPickerScript.selectedImage != null &&
            cameraPickerScript.selectedImage.sprite != null &&
            cameraPickerScript.selectedImage.sprite != defaultProfileSprite)
        {
            GameSessionManager.Instance.selectedDriverProfileSprite = cameraPickerScript.selectedImage.sprite;
            Debug.Log("Saved Camera Image");
        }

        else if (imagePickerScript != null &&
                 imagePickerScript.profileDisplayImage != null &&
                 imagePickerScript.profileDisplayImage.sprite != null &&
                 imagePickerScript.profileDisplayImage.sprite != defaultProfileSprite)
        {
            GameSessionManager.Instance.selectedDriverProfileSprite = imagePickerScript.profileDisplayImage.sprite;
            Debug.Log("Saved Gallery Image");
        }
        else
        {
            GameSessionManager.Instance.selectedDriverProfileSprite = defaultProfileSprite;
            Debug.Log("Saved Default Image");
        }

        GameSessionManager.Instance.selectedDriverProfileUrl = currentUploadedImageUrl;
        PlayerPrefs.SetString("Player_ProfileURL", GameSessionManager.Instance.selectedDriverProfileUrl);

    }

    /// <summary>
    /// Order matters: fields are cleared first, focus is dropped, image and session data are wiped,
    /// nickname status is hidden, Rookie becomes the default style, and validation runs last so
    /// save ends up disabled for the empty names.
    /// </summary>
    public void ResetCreateProfileScreen()
    {
        // ==========================================
        // 1. RESET INPUT FIELDS
        // ==========================================
        ResetInputField(playerNameInput);
        ResetInputField(nickNameInput);

        // Dropping the EventSystem selection keeps no input field focused after the reset.
        if (UnityEngine.EventSystems.EventSystem.current != null)
        {
            UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(null);
        }

        // ==========================================
        // 2. RESET IMAGE FIELDS (Fixed to Enable Placeholder)
        // ==========================================
        currentUploadedImageUrl = "";

        // Clear Session Data
        GameSessionManager.Instance.driverName = "";
        GameSessionManager.Instance.nickName = "";
        GameSessionManager.Instance.selectedDriverProfileUrl = "";
        GameSessionManager.Instance.selectedDriverProfileSprite = null;

        // Reset Gallery
        if (imagePickerScript != null && imagePickerScript.profileDisplayImage != null)
        {
            imagePickerScript.profileDisplayImage.sprite = null;
            imagePickerScript.profileDisplayImage.enabled = false;
        }

        // Reset Camera
        if (cameraPickerScript != null && cameraPickerScript.selectedImage != null)
        {
            cameraPickerScript.selectedImage.sprite = null;
            cameraPickerScript.selectedImage.enabled = false;
        }

        // RE-ENABLE PLACEHOLDER HERE
        if (placeholderImageObject != null)
        {
            placeholderImageObject.SetActive(true);
        }

        // ==========================================
        // 3. RESET NICKNAME STATUS
        // ==========================================
        if (nicknameErrorImage != null)
        {
            nicknameErrorImage.gameObject.SetActive(false);
        }
        if (nicknameTickImage != null)
        {
            nicknameTickImage.SetActive(false); // Hides the tick
        }

        // ==========================================
        // 4. RESET DRIVING STYLE SELECTION
        // ==========================================
        selectedStyle = "";
        ResetButtonsUI();
        OnRookieClicked();

        // ==========================================
        // 5. VALIDATE BUTTONS
        // ==========================================
        ValidateInputs();

        Debug.Log("[CreateProfile] Screen and Cursor Reset Complete. Placeholder Enabled.");
    }

    /// <summary>
    /// Universal function to clear text, cursor position, and colors/sizes
    /// </summary>
    private void ResetInputField(TMP_InputField inputField)
    {
        // A null field is skipped, so unassigned inspector references do not stop the reset.
        if (inputField == null) return;

        // 1. Clear the actual text string
        inputField.text = string.Empty;

        // 2. Reset Cursor Position back to index 0
        inputField.caretPosition = 0;
        inputField.selectionAnchorPosition = 0;
        inputField.selectionFocusPosition = 0;

        // 3. Hard deactivate and safely refresh mesh to drop ghost highlights
        inputField.DeactivateInputField(false);
        inputField.ForceLabelUpdate();

        // 4. Restore the screen-specific placeholder UI properties
        if (inputField == playerNameInput)
        {
            if (fullNameText != null) fullNameText.SetActive(true);
            if (inputField.placeholder != null) inputField.placeholder.gameObject.SetActive(false);
        }
        else if (inputField == nickNameInput)
        {
            if (nicknameText != null) nicknameText.SetActive(true);
            if (inputField.placeholder != null) inputField.placeholder.gameObject.SetActive(false);
        }
    }

}

/*
 * Runs a one-time-code entry screen: a row of single-digit boxes, a resend countdown, the verify,
 * back and resend buttons, and the routing that follows a successful check. InitializeOTP stores
 * the contact, shows it masked, clears the boxes and starts the timer. On desktop and in the
 * editor, typed digits go through OnInputChanged, which moves _currentIndex and repaints through
 * UpdateBoxStates. Update handles backspace on an empty box by comparing against _lastBoxValues,
 * which LateUpdate refreshes each frame. On mobile devices a hidden off-screen field can take all
 * typing, and codes from OtpAutoFillBridge arrive through ApplyAutoFilledOtp. OnVerifyClicked
 * joins the digits and sends them to VerifyOTPAPI, and HandleVerificationSuccess picks the next
 * screen.
 */
using System.Collections;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Newtonsoft.Json;

public partial class OTPScreenScript : MonoBehaviour
{
    /// <summary>
    /// Singleton instance of OTPScreenScript.
    /// </summary>
    public static OTPScreenScript Instance;

    /// <summary>
    /// Represents the box state.
    /// </summary>
    public enum BoxState
    {
        /// <summary>
        /// UpdateBoxStates sets these values: the box at _currentIndex is Enabled, and any other
        /// box is Completed when it holds text and Disabled when it is empty. The state then picks
        /// the box sprite.
        /// </summary>
        Disabled,
        Enabled,
        Completed
    }

    /// <summary>
    /// Represents the otpsource.
    /// </summary>
    public enum OTPSource
    {
        Registration,
        SignIn
    }

    /// <summary>
    /// Represents the OTPBox.
    /// </summary>
    [System.Serializable]
    public class OTPBox
    {
        /// <summary>
        /// Each box is set up in the inspector. SetupOTPBoxes limits the field to one integer
        /// character, and UpdateBoxStates rewrites state on every repaint.
        /// </summary>
        public TMP_InputField inputField;
        public BoxState state;
    }

    #region Scene References

    [Header("UI References")]
    [SerializeField] TextMeshProUGUI topPhoneNoText;
    [SerializeField] TextMeshProUGUI topMailText;
    [SerializeField] private Button verifyBtn;
    [SerializeField] private Button backBtn;
    [SerializeField] private Button editBtn;
    [SerializeField] private Button editText;
    [SerializeField] private TextMeshProUGUI countDownTxt;
    [SerializeField] private TextMeshProUGUI countResendLabelTxt;
    /// <summary>
    /// Hidden while the countdown runs and shown once TimerRoutine reaches zero. If this reference
    /// is null, TimerRoutine exits before it touches any countdown UI.
    /// </summary>
    [SerializeField] private GameObject resendOTPBtn;
    /// <summary>
    /// phoneErrorText and phoneErrorObj are always shown and hidden together. ShowErrorMessage
    /// writes the message into a TextMeshProUGUI on phoneErrorText when it has one.
    /// </summary>
    [SerializeField] private GameObject phoneErrorText;
    [SerializeField] private GameObject phoneErrorObj;
    [SerializeField] private GameObject emailParent;
    [SerializeField] private GameObject phoneNumberParent;
    /// <summary>
    /// ApplyContactInfo shows either the email pair or the phone pair of these objects, depending
    /// on whether the contact contains '@'.
    /// </summary>
    [SerializeField] private GameObject verifyEmailTopImage, verifyphoneNumberTopImage;
    [SerializeField] private Image TimerImg;

    [Header("Box Sprites")]
    [SerializeField] private Sprite enableSprite;
    [SerializeField] private Sprite disableSprite;
    [SerializeField] private Sprite completedSprite;

    [Header("OTP Configuration")]
    [SerializeField] private OTPBox[] otpBoxes;

    [Header("Debug")]
    [SerializeField] private bool enableOtpDebugLogs = false;

    [Header("Mobile Behavior")]
    [Tooltip("When Backspace is pressed on an empty box, clear previous digit (common OTP UX).")]
    [SerializeField] private bool mobileEmptyBackspaceClearsPrevious = true;

    [Header("Mobile Keyboard (Android/iOS)")]
    [Tooltip("Mobile-only: uses a single hidden input field to capture OTP reliably (fixes Android backspace not firing on empty boxes).")]
    [SerializeField] private bool useUnifiedMobileKeyboard = true;
    /// <summary>
    /// Controls whether OnEnable and OnDisable attach to OtpAutoFillBridge, and whether init and
    /// reset restart its listening.
    /// </summary>
    [Tooltip("Mobile-only: listen for SMS OTP auto-fill (Android SMS consent + iOS oneTimeCode).")]
    [SerializeField] private bool enableOtpAutoFill = true;

    /// <summary>
    /// Built at runtime by SetupMobileHiddenInput and left null elsewhere, so every method that
    /// uses it checks for null first.
    /// </summary>
    private TMP_InputField _mobileHiddenInput;

    /// <summary>
    /// Index of the box treated as active. The assignments shown keep it within 0 to
    /// otpBoxes.Length - 1, and Update and HandleBackspaceFromEmptyCurrent range-check it before
    /// use.
    /// </summary>
    public int _currentIndex = 0;
    /// <summary>
    /// While set, OnInputChanged ignores value changes. HandleBackspaceFromEmptyCurrent sets it so
    /// that clearing the previous box in code does not count as typing.
    /// </summary>
    private bool _isBackspacing = false;
    /// <summary>
    /// OnInputChanged returns at once while this flag is set.
    /// </summary>
    private bool _isPasting = false;
    /// <summary>
    /// Per-box text snapshot taken in LateUpdate. During Update and OnInputChanged it still holds
    /// the previous frame's text, so a backspace on a box that was already empty can be told apart
    /// from one that just deleted a digit.
    /// </summary>
    private string[] _lastBoxValues;
    /// <summary>
    /// Unscaled time of each box's last real text change, stamped in OnInputChanged only when the
    /// new value differs from the snapshot.
    /// </summary>
    private float[] _lastEditAt;
    private Coroutine _focusCoroutine;
    private Coroutine _mobileFocusCoroutine;
    /// <summary>
    /// Set by OnGUI when it sees a Backspace KeyDown event. The next Update reads it as an extra
    /// backspace source and then clears it.
    /// </summary>
    private bool _backspacePressedThisFrame;
    /// <summary>
    /// Seconds shown by TimerRoutine. With 30 the label counts 30s down to 1s, and the resend
    /// button appears after about 30 seconds.
    /// </summary>
    private int _countDownDuration = 30;
    private Coroutine _timerCoroutine;
    /// <summary>
    /// Holds the phone when it is non-empty, otherwise the email. ApplyContactInfo and
    /// OnVerifyClicked both check it for '@' to decide whether it is an email or a phone.
    /// </summary>
    private string _pendingContactInfo;
    private OTPSource _currentSource;
    /// <summary>
    /// The original phone and email are kept apart so that a resend can pass both to
    /// RegisterUserAPI unchanged.
    /// </summary>
    private string _phone, _email;
    #endregion

    #region Unity Callbacks
    /// <summary>
    /// Handles the initial setup when the screen loads.
    /// </summary>
    void Awake()
    {
        Debug.Log("OTP Screen Awake : " + this.gameObject.name);

        // The first instance becomes Instance, and any later copy destroys its whole GameObject.
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
        }
    }

    private void OnEnable()
    {
        // The subscription is paired with the unsubscribe in OnDisable, so the handler is attached
        // only while the screen is enabled.
        if (enableOtpAutoFill)
        {
            OtpAutoFillBridge.OtpReceived += HandleAutoFilledOtp;
            OtpAutoFillBridge.StartListening();
        }
    }

    private void OnDisable()
    {
        // Stops a pending hidden-field focus so it cannot fire after the screen is disabled.
        if (_mobileFocusCoroutine != null)
        {
            StopCoroutine(_mobileFocusCoroutine);
            _mobileFocusCoroutine = null;
        }

        if (_mobileHiddenInput != null)
        {
            // Releases the hidden field's input focus when the screen goes away.
            _mobileHiddenInput.DeactivateInputField();
        }

        if (enableOtpAutoFill)
        {
            OtpAutoFillBridge.OtpReceived -= HandleAutoFilledOtp;
            OtpAutoFillBridge.StopListening();
        }
    }

    void Start()
    {
        // Boxes are wired first because SetupMobileHiddenInput reads otpBoxes[0] and
        // otpBoxes.Length.
        SetupOTPBoxes();
        if (ShouldUseUnifiedMobileKeyboard())
        {
            SetupMobileHiddenInput();
        }
    }
    #endregion

    #region Initialization
    /// <summary>
    /// Common initialization logic for both OTP flows.
    /// </summary>
    public void InitializeOTP(string phone, string email, bool startTimer = true)
    {
        // Verify starts disabled and is enabled only when AllBoxesFilled becomes true.
        _phone = phone;
        _email = email;
        
        verifyBtn.interactable = false;
        backBtn.interactable = true;
        editBtn.interactable = true;
        editText.interactable = true;

        // Initial UI reset
        _pendingContactInfo = !string.IsNullOrEmpty(phone) ? phone : email;
        // When both a phone and an email are given, the phone is shown and later verified.
        ApplyContactInfo(_pendingContactInfo);
        ResetAllOTPBoxes();
        if (startTimer)
        {
            // Passing false leaves any running countdown untouched.
            StartCountdown();
        }
        if (enableOtpAutoFill)
        {
            OtpAutoFillBridge.StartListening();
        }
    }

    /// <summary>
    /// Reads is_new_user from GameData. A value of 1 goes to profile creation; any other value goes
    /// to the car download screen, then the driver download screen, then the dashboard, taking the
    /// first that applies. Each branch pushes exactly one screen.
    /// </summary>
    public void HandleVerificationSuccess()
    {
        int isNewUser = GameData.Instance.playerRegistrationDetailscheck.data.is_new_user;
        Debug.Log("OTP Verified via Splash Flow. User Status: " + (isNewUser == 1 ? "NEW" : "EXISTING"));

        if (isNewUser == 1)
        {
            // NEW USER: Skip local checks and send to profile creation
            Debug.Log("➡️ Navigating to: Create Profile");
            // The flag is set before the push so the profile screen sees the new-user flow as
            // active.
            GameSessionManager.Instance.isNewUserFlowActive = true;
            NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.createProfileScreen);
        }
        else
        {
            // EXISTING USER: Run the asset check evaluation
            Debug.Log("[OTP Flow] Evaluating Splash asset constraints maps...");

            AppSessionManager.SetProfileDone(true);

            // Safety check if GameSessionManager resets
            if (GameSessionManager.Instance == null)
            {
                Debug.LogError("[OTP Flow] GameSessionManager instance reference is missing! Routing to dashboard fallback container.");
                NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.dashBoardScreen);
                return;
            }

            // 🚗 STEP 1: ASSET CHECK -> CAR VERIFICATION
            if (GameSessionManager.Instance.isCarUpdateNeeded)
            {
                Debug.Log("➡️ [Asset Route] Car update required! Redirecting player to Car Downloading screen layout.");
                // The download screen is looked up in the scene; its back button is hidden and its
                // skip button shown. If it is not found, navigation still happens and the buttons
                // are left as they are.
                CarDriverDownloadingUIScript carUI = UnityEngine.Object.FindAnyObjectByType<CarDriverDownloadingUIScript>();
                if (carUI != null)
                {
                    carUI.backButtonForCarDownloadScreen_1.SetActive(false);
                    carUI.skipNowButtonforCarDownloadScreen_1.SetActive(true);
                }
                NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.carDownloadingScreen);
                return;
            }

            // 👮 STEP 2: ASSET CHECK -> POLICE/DRIVER VERIFICATION
            if (GameSessionManager.Instance.isDriverUpdateNeeded)
            {
                Debug.Log("➡️ [Asset Route] Driver update required! Redirecting player to Driver Downloading screen layout.");
                CarDriverDownloadingUIScript carUI = UnityEngine.Object.FindAnyObjectByType<CarDriverDownloadingUIScript>();
                if (carUI != null)
                {
                    carUI.backButtonForDriverDownloadScreen_1.SetActive(false);
                    carUI.skipNowButtonforDriverDownloadScreen_1.SetActive(true);
                }
                NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.driverDownloadingScreen);
                return;
            }

            // 🏁 STEP 3: SUCCESS -> All assets are fresh! Go to Dashboard
            Debug.Log("➡️ [Asset Route] All flags clean! Navigating straight to DashBoard Screen workspace window.");
            AppSessionManager.SetProfileDone(true);
            NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.dashBoardScreen);
        }
    }

    /// <summary>
    /// Applies the contact info to the UI.
    /// </summary>
    void ApplyContactInfo(string info)
    {
        // Null or empty input leaves the current contact UI as it is.
        if (string.IsNullOrEmpty(info)) return;

        if (info.Contains("@"))
        {
            emailParent.SetActive(true);
            verifyEmailTopImage.SetActive(true);
            phoneNumberParent.SetActive(false);
            verifyphoneNumberTopImage.SetActive(false);
            string[] parts = info.Split('@');
            if (parts[0].Length > 1)
            {
                string firstPart = parts[0];
                string masked = firstPart[0] + new string('*', firstPart.Length - 1) + "@" + parts[1];
                topMailText.text = masked;
            }
            else
            {
                topMailText.text = info;
            }
        }
        else
        {
            emailParent.SetActive(false);
            verifyEmailTopImage.SetActive(false);
            phoneNumberParent.SetActive(true);
            verifyphoneNumberTopImage.SetActive(true);
            // Every digit but the last four is starred, for example "9876543210" becomes "+91
            // ******3210". Input shorter than four characters is shown as it is.
            if (info.Length >= 4)
            {
                string masked = new string('*', info.Length - 4) + info.Substring(info.Length - 4);
                topPhoneNoText.text = "+91 " + masked;
            }
            else
            {
                topPhoneNoText.text = "+91 " + info;
            }
        }
    }

    #endregion

    #region OTP Box Logic
    void SetupOTPBoxes()
    {
        // Snapshot arrays are sized to the box count and start as empty strings, so the first
        // backspace check sees every box as empty.
        _lastBoxValues = new string[otpBoxes.Length];
        _lastEditAt = new float[otpBoxes.Length];
        for (int i = 0; i < otpBoxes.Length; i++)
        {
            _lastBoxValues[i] = "";
        }
        for (int i = 0; i < otpBoxes.Length; i++)
        {
            // The index is copied into a local so each lambda keeps its own box number rather than
            // the loop variable's final value.
            int index = i;
            TMP_InputField field = otpBoxes[i].inputField;

            field.characterLimit = 1;
            field.contentType = TMP_InputField.ContentType.IntegerNumber;
            field.onValueChanged.AddListener((value) =>
            {
                OnInputChanged(index, value);
            });

            field.interactable = true;

            // With the unified keyboard, tapping a visible box moves focus to the hidden field on
            // a later frame, so the visible boxes only display digits.
            field.onSelect.AddListener((value) =>
            {
                if (!ShouldUseUnifiedMobileKeyboard())
                {
                    return;
                }
                FocusMobileHiddenInputNextFrame(field);
            });
        }
    }

    /// <summary>
    /// Runs after Update and the input callbacks of the frame, so the next frame's backspace logic
    /// compares against this frame's text.
    /// </summary>
    private void LateUpdate()
    {
        if (_lastBoxValues == null || otpBoxes == null) return;
        int len = Mathf.Min(_lastBoxValues.Length, otpBoxes.Length);
        for (int i = 0; i < len; i++)
        {
            TMP_InputField f = otpBoxes[i].inputField;
            _lastBoxValues[i] = f != null ? f.text : "";
        }
    }

    /// <summary>
    /// OnGUI can run several times per frame; it only raises a flag, and Update handles it once.
    /// </summary>
    private void OnGUI()
    {
        if (Event.current == null) return;
        if (Event.current.type != EventType.KeyDown) return;
        if (Event.current.keyCode != KeyCode.Backspace) return;
        _backspacePressedThisFrame = true;
        if (enableOtpDebugLogs)
        {
            Debug.Log("[OTP] Backspace detected via OnGUI Event.current");
        }
    }

    void Update()
    {
        if (!ShouldUseUnifiedMobileKeyboard())
        {
            // Ctrl+V counts as paste here, but on macOS the next assignment replaces it with
            // Cmd+V.
            bool pasteModifierPressed = (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl)) &&
                                        Input.GetKeyDown(KeyCode.V);

            if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.OSXPlayer)
            {
                pasteModifierPressed = (Input.GetKey(KeyCode.LeftCommand) || Input.GetKey(KeyCode.RightCommand)) &&
                                       Input.GetKeyDown(KeyCode.V);
            }

            if (pasteModifierPressed)
            {
                HandleDesktopPaste();
                return;
            }

            // Enter or keypad Enter submits only while Verify is interactable, that is, when all
            // boxes are filled and no verify request is in progress.
            if (!ShouldUseUnifiedMobileKeyboard() &&
                (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter)))
            {
                if (verifyBtn != null && verifyBtn.interactable)
                {
                    OnVerifyClicked();
                }
                return;
            }
        }

        // On the unified mobile path the hidden field handles all editing, so the backspace logic
        // below never runs there.
        if (ShouldUseUnifiedMobileKeyboard())
        {
            return;
        }

        // Backspace is detected from three sources: Input.GetKeyDown, a '\b' in Input.inputString,
        // or the OnGUI flag. The flag is cleared every frame, whether or not it was used.
        bool isBackspace = Input.GetKeyDown(KeyCode.Backspace);

        if (!isBackspace && !string.IsNullOrEmpty(Input.inputString))
        {
            isBackspace = Input.inputString.Any(c => c == '\b');
        }
        if (!isBackspace && _backspacePressedThisFrame)
        {
            isBackspace = true;
        }
        _backspacePressedThisFrame = false;

        if (enableOtpDebugLogs && isBackspace)
        {
            string input = Input.inputString;
            if (!string.IsNullOrEmpty(input))
            {
                input = input.Replace("\b", "<BS>");
            }
            Debug.Log("[OTP] Backspace detected. " +
                      $"platformMobile={Application.isMobilePlatform} editor={Application.isEditor} " +
                      $"currentIndex={_currentIndex} currentText='{otpBoxes[_currentIndex].inputField.text}' " +
                      $"lastText='{_lastBoxValues[_currentIndex]}' inputString='{input}'");
        }

        if (!isBackspace) return;
        // Backspace on box 0, or with an index outside the array, does nothing here.
        if (_currentIndex <= 0 || _currentIndex >= otpBoxes.Length) return;
        if (enableOtpDebugLogs)
        {
            Debug.Log("_currentIndex: " + _currentIndex);
        }
        Debug.Log("otpBoxes.Length: " + otpBoxes.Length);

        bool currentWasEmpty = string.IsNullOrEmpty(_lastBoxValues[_currentIndex]);
        // If the current box had a digit last frame, the field deletes it itself and
        // OnInputChanged handles that change.
        if (!currentWasEmpty) return;
        if (enableOtpDebugLogs)
        {
            Debug.Log("currentWasEmpty: " + currentWasEmpty);
        }

        // On a real device the inspector flag decides whether the previous digit is cleared;
        // otherwise it is always cleared. For example, on desktop with box 3 empty, backspace
        // clears box 2 and makes it current.
        bool mobileSoft = Application.isMobilePlatform && !Application.isEditor;
        if (enableOtpDebugLogs)
        {
            Debug.Log($"[OTP] Empty-current backspace. mobileSoft={mobileSoft} -> clearPrev={!mobileSoft}");
        }

        bool clearPrevOnEmpty = mobileSoft ? mobileEmptyBackspaceClearsPrevious : true;
        if (enableOtpDebugLogs)
        {
            Debug.Log($"[OTP] Empty-current backspace decision: clearPrevOnEmpty={clearPrevOnEmpty}");
        }
        HandleBackspaceFromEmptyCurrent(clearPrevOnEmpty);
    }

    void OnInputChanged(int index, string value)
    {
        // Changes made by code during a backspace or a paste are skipped so they do not move the
        // index again.
        if (_isBackspacing) return;
        if (_isPasting) return;

        bool hadBeforeValue = !string.IsNullOrEmpty(_lastBoxValues[index]);
        bool isNowEmpty = string.IsNullOrEmpty(value);
        if (enableOtpDebugLogs)
        {
            Debug.Log($"[OTP] OnInputChanged idx={index} value='{value}' hadBefore={hadBeforeValue} nowEmpty={isNowEmpty} currentIndex={_currentIndex}");
        }

        if (!string.Equals(_lastBoxValues[index], value, System.StringComparison.Ordinal))
        {
            _lastEditAt[index] = Time.unscaledTime;
        }

        // On mobile, an empty value in the current box that was already empty, with text in the
        // box before it, is treated like backspace on an empty box.
        if (Application.isMobilePlatform && isNowEmpty && !hadBeforeValue && index == _currentIndex && index > 0)
        {
            if (!string.IsNullOrEmpty(otpBoxes[index - 1].inputField.text))
            {
                if (enableOtpDebugLogs)
                {
                    Debug.Log($"[OTP] Mobile fallback: empty idx={index} -> backspace-on-empty behavior. clearPrev={mobileEmptyBackspaceClearsPrevious}");
                }
                HandleBackspaceFromEmptyCurrent(mobileEmptyBackspaceClearsPrevious);
                verifyBtn.interactable = AllBoxesFilled();
                return;
            }
        }

        // A digit clears any shown error and advances to the next box. With six boxes, a digit in
        // box 2 moves to box 3, while a digit in box 5 keeps box 5 current.
        if (!string.IsNullOrEmpty(value))
        {
            if (phoneErrorText != null && phoneErrorText.activeSelf)
            {
                phoneErrorText.SetActive(false);
                phoneErrorObj.SetActive(false);
            }
            if (index < otpBoxes.Length - 1)
            {
                _currentIndex = index + 1;
                UpdateBoxStates();
            }
            else
            {
                _currentIndex = index;
                UpdateBoxStates();
            }
        }
        else
        {
            // An emptied box triggers a repaint only when it is the current one.
            if (index == _currentIndex)
            {
                UpdateBoxStates();
            }
        }
        // Verify is re-enabled only when every box holds text, and this is rechecked after each
        // handled change.
        verifyBtn.interactable = AllBoxesFilled();
    }

    /// <summary>
    /// Moves the active box back by one, optionally clearing its digit under the _isBackspacing
    /// guard. The repaint skips activating the field, and focus is applied on the next frame
    /// instead.
    /// </summary>
    private void HandleBackspaceFromEmptyCurrent(bool clearPreviousDigit)
    {
        if (_currentIndex <= 0 || _currentIndex >= otpBoxes.Length)
        {
            return;
        }

        int previousIndex = _currentIndex - 1;
        if (previousIndex < 0 || previousIndex >= otpBoxes.Length)
        {
            return;
        }

        if (enableOtpDebugLogs)
        {
            Debug.Log($"[OTP] HandleBackspaceFromEmptyCurrent cur={_currentIndex} prev={previousIndex} clearPrev={clearPreviousDigit} prevText='{otpBoxes[previousIndex].inputField.text}'");
        }
        if (clearPreviousDigit)
        {
            _isBackspacing = true;
            otpBoxes[previousIndex].inputField.text = "";
            _isBackspacing = false;
        }

        _currentIndex = previousIndex;
        UpdateBoxStates(false);
        FocusCurrentBoxNextFrame();
    }

    /// <summary>
    /// Any pending focus routine is stopped first, so only the latest request moves focus.
    /// </summary>
    private void FocusCurrentBoxNextFrame()
    {
        if (_focusCoroutine != null)
        {
            StopCoroutine(_focusCoroutine);
        }
        _focusCoroutine = StartCoroutine(FocusCurrentBoxRoutine());
    }

    private IEnumerator FocusCurrentBoxRoutine()
    {
        // Waiting one frame lets the field finish handling the current key before focus moves to
        // another box.
        yield return null;
        if (_currentIndex < 0 || _currentIndex >= otpBoxes.Length)
        {
            yield break;
        }
        TMP_InputField field = otpBoxes[_currentIndex].inputField;
        if (field == null)
        {
            yield break;
        }
        if (EventSystem.current != null)
        {
            EventSystem.current.SetSelectedGameObject(field.gameObject);
        }
        field.Select();
        field.ActivateInputField();
        if (enableOtpDebugLogs)
        {
            Debug.Log($"[OTP] Focused index={_currentIndex}");
        }
    }

    /// <summary>
    /// Scans from the last box toward the first. Returns 0 both when only box 0 is filled and when
    /// every box is empty.
    /// </summary>
    int GetLastFilledIndex()
    {
        for (int i = otpBoxes.Length - 1; i >= 0; i--)
        {
            if (!string.IsNullOrEmpty(otpBoxes[i].inputField.text))
                return i;
        }
        return 0;
    }

    /// <summary>
    /// Only the current box stays interactable, so the others cannot be tapped out of order. When
    /// activateInput is true, the current box is also selected and activated, but only off the
    /// unified mobile path.
    /// </summary>
    void UpdateBoxStates(bool activateInput = true)
    {
        for (int i = 0; i < otpBoxes.Length; i++)
        {
            var box = otpBoxes[i];
            Image boxImg = box.inputField.GetComponent<Image>();
            if (i == _currentIndex)
            {
                box.state = BoxState.Enabled;
                box.inputField.interactable = true; // Keep interactable for tap-to-select
                boxImg.sprite = enableSprite;
                if (activateInput && !ShouldUseUnifiedMobileKeyboard())
                {
                    if (EventSystem.current != null)
                    {
                        EventSystem.current.SetSelectedGameObject(box.inputField.gameObject);
                    }
                    box.inputField.Select();
                    box.inputField.ActivateInputField();
                }
            }
            else
            {
                box.state = string.IsNullOrEmpty(box.inputField.text)
                    ? BoxState.Disabled
                    : BoxState.Completed;
                box.inputField.interactable = false; // Disable interaction for non-current boxes
                boxImg.sprite = box.state == BoxState.Completed ? completedSprite : disableSprite;
            }
        }
    }

    /// <summary>
    /// Needs both the inspector flag and a mobile platform that is not the editor.
    /// </summary>
    private bool ShouldUseUnifiedMobileKeyboard()
    {
        if (!useUnifiedMobileKeyboard)
        {
            return false;
        }
        return Application.isMobilePlatform && !Application.isEditor;
    }

    /// <summary>
    /// Does nothing if the field already exists or if the first box or its Canvas is missing.
    /// Otherwise it builds a 1x1 field at -10000,-10000 with transparent size-1 text, so it can
    /// take keyboard input without being seen.
    /// </summary>
    private void SetupMobileHiddenInput()
    {
        if (_mobileHiddenInput != null)
        {
            return;
        }
        if (otpBoxes == null || otpBoxes.Length == 0 || otpBoxes[0].inputField == null)
        {
            return;
        }

        Canvas canvas = otpBoxes[0].inputField.GetComponentInParent<Canvas>();
        if (canvas == null)
        {
            return;
        }

        GameObject root = new GameObject("OTP_HiddenInput", typeof(RectTransform));
        root.transform.SetParent(canvas.transform, false);
        RectTransform rootRect = root.GetComponent<RectTransform>();
        rootRect.anchorMin = Vector2.zero;
        rootRect.anchorMax = Vector2.zero;
        rootRect.sizeDelta = Vector2.one;
        rootRect.anchoredPosition = new Vector2(-10000f, -10000f);

        GameObject textObj = new GameObject("Text", typeof(RectTransform));
        textObj.transform.SetParent(root.transform, false);
        TextMeshProUGUI text = textObj.AddComponent<TextMeshProUGUI>();
        text.text = "";
        text.fontSize = 1;
        text.color = new Color(0, 0, 0, 0);

        _mobileHiddenInput = root.AddComponent<TMP_InputField>();
        _mobileHiddenInput.textComponent = text;
        // The limit equals the box count, so the field holds at most one digit per box.
        _mobileHiddenInput.characterLimit = otpBoxes.Length;
        _mobileHiddenInput.contentType = TMP_InputField.ContentType.IntegerNumber;
        _mobileHiddenInput.lineType = TMP_InputField.LineType.SingleLine;
        _mobileHiddenInput.resetOnDeActivation = false;
        _mobileHiddenInput.restoreOriginalTextOnEscape = false;
        _mobileHiddenInput.onFocusSelectAll = false;
        _mobileHiddenInput.shouldHideMobileInput = true;
        _mobileHiddenInput.richText = false;

        // Every change to the hidden field, including text set in code, is passed to
        // OnMobileUnifiedInputChanged.
        _mobileHiddenInput.onValueChanged.AddListener(OnMobileUnifiedInputChanged);
    }

    private void HandleAutoFilledOtp(string otp)
    {
        // Null or empty auto-fill payloads are ignored.
        if (string.IsNullOrEmpty(otp))
        {
            return;
        }

        ApplyAutoFilledOtp(otp);
    }

    public void ApplyAutoFilledOtp(string otp)
    {
        // ExtractOtpDigits is given the box count; an empty result leaves the boxes unchanged.
        string digits = OtpAutoFillBridge.ExtractOtpDigits(otp, otpBoxes.Length);
        if (string.IsNullOrEmpty(digits))
        {
            return;
        }

        if (phoneErrorText != null && phoneErrorText.activeSelf)
        {
            phoneErrorText.SetActive(false);
            phoneErrorObj.SetActive(false);
        }

        if (ShouldUseUnifiedMobileKeyboard() && _mobileHiddenInput != null)
        {
            // Setting the hidden field's text raises its onValueChanged, which hands the digits to
            // OnMobileUnifiedInputChanged.
            _mobileHiddenInput.text = digits;
            return;
        }

        for (int j = 0; j < otpBoxes.Length; j++)
        {
            // Each assignment also runs OnInputChanged, and boxes beyond the extracted digits are
            // cleared.
            otpBoxes[j].inputField.text = j < digits.Length ? digits[j].ToString() : "";
        }
        // _currentIndex is set after the writes. With six boxes, four digits make box 4 current,
        // and six digits make box 5 current.
        _currentIndex = Mathf.Clamp(digits.Length, 0, otpBoxes.Length - 1);
        if (_currentIndex >= otpBoxes.Length)
        {
            _currentIndex = otpBoxes.Length - 1;
        }
        UpdateBoxStates();
        verifyBtn.interactable = AllBoxesFilled();
        if (enableOtpDebugLogs)
        {
            Debug.Log($"[OTP] Auto-filled digits='{digits}'");
        }
    }

    /// <summary>
    /// Selects and activates the hidden field, then on later frames moves the caret to the end and,
    /// when auto-fill is on, applies the native auto-fill hint.
    /// </summary>
    private void FocusMobileHiddenInput()
    {
        if (_mobileHiddenInput == null)
        {
            return;
        }
        if (EventSystem.current != null)
        {
            EventSystem.current.SetSelectedGameObject(_mobileHiddenInput.gameObject);
        }
        _mobileHiddenInput.Select();
        _mobileHiddenInput.ActivateInputField();
        StartCoroutine(FixMobileCaretSelection());
        if (enableOtpAutoFill)
        {
            StartCoroutine(ApplyAutofillHintNextFrame());
        }
    }

    private void FocusMobileHiddenInputNextFrame(TMP_InputField visibleField)
    {
        if (_mobileFocusCoroutine != null)
        {
            StopCoroutine(_mobileFocusCoroutine);
        }
        _mobileFocusCoroutine = StartCoroutine(FocusMobileHiddenInputRoutine(visibleField));
    }

    /// <summary>
    /// Waits one frame so the tap's own selection settles, deactivates the tapped box, then waits
    /// one more frame before focusing the hidden field. isActiveAndEnabled is checked after each
    /// wait, and the coroutine field is cleared on every exit.
    /// </summary>
    private IEnumerator FocusMobileHiddenInputRoutine(TMP_InputField visibleField)
    {
        yield return null;

        if (!isActiveAndEnabled || !ShouldUseUnifiedMobileKeyboard() || _mobileHiddenInput == null)
        {
            _mobileFocusCoroutine = null;
            yield break;
        }

        if (visibleField != null && visibleField.isFocused)
        {
            visibleField.DeactivateInputField();
        }

        yield return null;

        if (!isActiveAndEnabled)
        {
            _mobileFocusCoroutine = null;
            yield break;
        }

        FocusMobileHiddenInput();
        _mobileFocusCoroutine = null;
    }

    private IEnumerator ApplyAutofillHintNextFrame()
    {
        yield return null;
        OtpAutoFillBridge.ApplyNativeAutofillHint();
    }

    /// <summary>
    /// Puts the caret and selection at the end of the existing text, so new digits are added after
    /// it instead of replacing selected text.
    /// </summary>
    private IEnumerator FixMobileCaretSelection()
    {
        yield return null;
        
        if (_mobileHiddenInput == null) yield break;

        int pos = _mobileHiddenInput.text.Length;
        
        _mobileHiddenInput.caretPosition = pos;
        _mobileHiddenInput.stringPosition = pos;
        _mobileHiddenInput.selectionAnchorPosition = pos;
        _mobileHiddenInput.selectionFocusPosition = pos;
        
        _mobileHiddenInput.MoveTextEnd(false);
        
        if (enableOtpDebugLogs)
        {
            Debug.Log("[OTP] Fixed mobile text selection. Caret moved to end.");
        }
    }
    #endregion

    #region Button Handlers
    /// <summary>
    /// GuardInternetConnection is given this method as a callback and stops the click when it
    /// returns false. Otherwise the buttons stay locked and the loading bar stays shown until
    /// ResetVerifyLoadingState or ShowErrorMessage re-enables them.
    /// </summary>
    public void OnVerifyClicked()
    {
        if (!UiManager.Instance.GuardInternetConnection(OnVerifyClicked))
            return;
        // Prevent double clicks
        verifyBtn.interactable = false;
        backBtn.interactable = false;
        editBtn.interactable = false;
        editText.interactable = false;
        OTPScreenLoadingBar(true);
        string otp = GetOTP();
        Debug.Log("Verifying OTP");

        string email = "";
        string phone = "";

        // Only one of email and phone is non-empty, matching the contact chosen in InitializeOTP.
        if (_pendingContactInfo.Contains("@"))
        {
            email = _pendingContactInfo;
        }
        else
        {
            phone = _pendingContactInfo;
        }

        // Pass 'email' or 'phone' string so the API knows which one it's verifying
        VerifyOTPAPI.Instance.APIforVerifyOTP(otp, phone, email);
    }

    /// <summary>
    /// Hides the resend button and the error, clears the boxes, restarts the countdown and asks
    /// RegisterUserAPI to send again with the stored phone and email.
    /// </summary>
    public void OnResendOtpClicked()
    {
        if (!UiManager.Instance.GuardInternetConnection(OnResendOtpClicked))
            return;
        Debug.Log("Resend Clicked");
        Debug.Log("[OTP] Resending code to: " + _pendingContactInfo);
        Debug.Log($"Resend Clicked Frame:{Time.frameCount}");
        resendOTPBtn.SetActive(false);
        phoneErrorText.SetActive(false);
        phoneErrorObj.SetActive(false);
        ResetAllOTPBoxes();
        StartCountdown();
        RegisterUserAPI.Instance.APIforRegisterUser(_phone, _email, true);
    }

    /// <summary>
    /// Sets the login screen's input mode string, navigates back, and revalidates the login inputs
    /// when the login screen instance exists.
    /// </summary>
    public void OnBackClicked()
    {
        Debug.Log("STEP 1");
        // Cleanup before going back
        if (phoneErrorText != null)
        {
            phoneErrorText.SetActive(false);
            phoneErrorObj.SetActive(false);
        }
        Debug.Log("STEP 2");
        GameSessionManager.Instance.isEnterInputfieldInLogin = "EnterEmaailorPhone";
        Debug.Log("STEP 3");
        Debug.Log("Navigation : " + NavigationDirector.Instance);
        NavigationDirector.Instance.GoBack();
        Debug.Log("STEP 4");
        Debug.Log("LoginScreen : " + LoginScreenScript.instance);
        if (LoginScreenScript.instance != null)
        {
            LoginScreenScript.instance.ValidateInputs();
        }
        Debug.Log("STEP 5");
    }
    #endregion

    #region Helpers
    /// <summary>
    /// Returns false at the first empty box; with no boxes it returns true.
    /// </summary>
    bool AllBoxesFilled()
    {
        foreach (var box in otpBoxes)
        {
            if (string.IsNullOrEmpty(box.inputField.text))
                return false;
        }
        return true;
    }

    /// <summary>
    /// Gets the otp.
    /// </summary>
    public string GetOTP()
    {
        // Joins the box texts in array order, for example "1","2","3","4","5","6" becomes
        // "123456". Empty boxes add nothing, so a partial code is shorter.
        string otp = "";
        foreach (var box in otpBoxes)
        {
            otp += box.inputField.text;
        }
        return otp;
    }

    /// <summary>
    /// Starts the countdown.
    /// </summary>
    public void StartCountdown()
    {
        Debug.Log("StartCountdown called. Frame: " + Time.frameCount);
        // ALWAYS stop the previous coroutine before starting a new one
        if (_timerCoroutine != null)
        {
            StopCoroutine(_timerCoroutine);
        }

        _timerCoroutine = StartCoroutine(TimerRoutine());
    }

    /// <summary>
    /// Handles the timer routine logic.
    /// </summary>
    IEnumerator TimerRoutine()
    {
       Debug.Log("Timer Started");

        // Each pass shows the remaining time and then waits one scaled second. With 30 the label
        // runs from "30s" to "1s", and 0 is never shown.
        int time = _countDownDuration;

        if (resendOTPBtn == null) yield break;

        resendOTPBtn.SetActive(false);
        countResendLabelTxt.gameObject.SetActive(true);
        countDownTxt.gameObject.SetActive(true);

        while (time > 0)
        {
            countDownTxt.text = $"<color=#FFD800>{time}s</color>";
            yield return new WaitForSeconds(1);
            time--;
        }

        countDownTxt.gameObject.SetActive(false);
        countResendLabelTxt.gameObject.SetActive(false);
        TimerImg.gameObject.SetActive(false);
        resendOTPBtn.SetActive(true);
    }

    /// <summary>
    /// Resets all OTP boxes.
    /// </summary>
    public void ResetAllOTPBoxes()
    {
        // The index is reset before the boxes are cleared, so the empty-value callbacks run with
        // box 0 current. Clearing the snapshot makes the backspace logic see every box as empty.
        _currentIndex = 0;
        if (_mobileHiddenInput != null)
        {
            _mobileHiddenInput.text = "";
        }
        foreach (var box in otpBoxes)
        {
            box.inputField.text = "";
        }
        if (_lastBoxValues != null)
        {
            for (int i = 0; i < _lastBoxValues.Length; i++) _lastBoxValues[i] = "";
        }
        UpdateBoxStates();
        verifyBtn.interactable = false;
        if (enableOtpAutoFill)
        {
            OtpAutoFillBridge.StartListening();
        }
    }

    private void FocusFirstBox()
    {
        // On the unified mobile path the hidden field takes focus; otherwise box 0 becomes current
        // and is focused on the next frame.
        if (ShouldUseUnifiedMobileKeyboard())
        {
            FocusMobileHiddenInput();
            return;
        }
        _currentIndex = 0;
        FocusCurrentBoxNextFrame();
    }

    /// <summary>
    /// Shows the error message.
    /// </summary>
    public void ShowErrorMessage(string message)
    {
        // The back and edit buttons are re-enabled only when the error text object exists. The
        // boxes are cleared and the first box refocused either way, and Verify stays disabled
        // until the code is entered again.
        if (phoneErrorText != null)
        {
            backBtn.interactable = true;
            editBtn.interactable = true;
            editText.interactable = true;
            phoneErrorText.SetActive(true);
            phoneErrorObj.SetActive(true);
            TextMeshProUGUI txt = phoneErrorText.GetComponent<TextMeshProUGUI>();
            if (txt != null)
            {
                txt.text = message;
            }
        }

        ResetAllOTPBoxes();

        FocusFirstBox();
    }
    #endregion

    #region Links
    /// <summary>
    /// Opens the link.
    /// </summary>
    public void OpenLink(string url)
    {
        // The given URL is handed straight to Application.OpenURL.
        Application.OpenURL(url);
    }
    #endregion

    #region Loading Bar
    /// <summary>
    /// Optional; OTPScreenLoadingBar does nothing while this is unassigned.
    /// </summary>
    public GameObject otpVerifyLoadingBar;

    /// <summary>
    /// Shows or hides the OTP screen loading bar.
    /// </summary>
    public void OTPScreenLoadingBar(bool status)
    {
        if (otpVerifyLoadingBar != null)
        {
            otpVerifyLoadingBar.SetActive(status);
        }
    }

    /// <summary>
    /// Resets the verify loading state.
    /// </summary>
    public void ResetVerifyLoadingState()
    {
        // Hides the loading bar and unlocks the buttons. Verify is re-enabled only if every box
        // still holds a digit.
        OTPScreenLoadingBar(false);
        if (verifyBtn != null) verifyBtn.interactable = AllBoxesFilled();
        if (backBtn != null) backBtn.interactable = true;
        if (editBtn != null) editBtn.interactable = true;
        if (editText != null) editText.interactable = true;
    }
    #endregion
}

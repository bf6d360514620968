using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine.InputSystem;

/// <summary>
/// Pop-up tournament picker whose search field and NoDataAvailable banner live inside
/// contentContainerParent beside the generated rows; every refresh destroys all other children of
/// that container.
/// </summary>
public class TournamentSearchDropdownHandler : MonoBehaviour
{
    [Header("Main Control Buttons & Text")]
    public Button chooseTournamentButton;
    public TextMeshProUGUI chooseTournamentButtonText;
    public GameObject dropdownPopupPanel;

    [Header("Layout Hierarchy Container Configuration")]
    public Transform contentContainerParent;
    public GameObject tournamentItemPrefab;

    // --- Dynamic references tracked up to runtime structure ---
    private TMP_InputField runtimeSearchInput;
    private TextMeshProUGUI runtimePlaceholderText;
    private Button runtimeSearchCancelButton;
    private GameObject runtimeNoDataObject;
    
    public string currentSearchKey = "";
    private bool isInitialLoad = false;
    public float maxPopupHeight = 500f;

    /// <summary>
    /// Static so it survives this screen being disabled and re-enabled; the first enable reloads
    /// and clears it, and later enables keep the current tournament and fixtures until something
    /// sets it back to true.
    /// </summary>
    public static bool ShouldReloadTournamentDropdown = true;

    /// <summary>
    /// Arguments are id, name and mode, in that order, as passed to
    /// CustomTournamentItemUI.SetupItem.
    /// </summary>
    public Action<string, string, string> OnTournamentSelected;
    public FixturesListingController fixturesListingController;

    [Header("Overlay")]
    [SerializeField] private GameObject dropdownOverlayImage;

    private void Start()
    {
        if (chooseTournamentButton != null)
        {
            // Prevent multiple subscriptions if Start() triggers again unexpectedly
            chooseTournamentButton.onClick.RemoveAllListeners();
            chooseTournamentButton.onClick.AddListener(ToggleDropdownPopupPanel);
        }
        ExtractFixedTemplateObjects();
    }

    /// <summary>
    /// Runs on every re-enable, so the popup and overlay always start closed whether or not the
    /// list is reloaded.
    /// </summary>
    private void OnEnable()
    {
        Debug.Log("[CustomDropdown] Screen enabled. Resetting filter state for initial load.");
        
        Debug.Log("OnEnable - ShouldReloadTournamentDropdown = " + ShouldReloadTournamentDropdown);

        // Called here as well as in Start because OnEnable runs before Start on first activation,
        // and the runtime references must exist before ResetSearchFilterState and the fetch below.
        ExtractFixedTemplateObjects();

        if (dropdownPopupPanel != null)
        {
            dropdownPopupPanel.SetActive(false);
        }

        if (dropdownOverlayImage != null)
        {
            dropdownOverlayImage.SetActive(false);
        }

        if (ShouldReloadTournamentDropdown)
        {
            Debug.Log("[CustomDropdown] Fresh entry. Reloading Tournament API.");
            // Must be set before the fetch so the first response auto-selects its first
            // tournament.
            isInitialLoad = true;
            ResetSearchFilterState();
            FetchDropdownDataFromServer("");
            ShouldReloadTournamentDropdown = false;
        }
        else
        {
            Debug.Log("[CustomDropdown] Returned back. Keeping existing tournament & fixtures.");
            isInitialLoad = false; 
        }
    }

    /// <summary>
    /// Closes the popup on any press that does not land on the popup's own hierarchy or on the
    /// toggle button.
    /// </summary>
    void Update()
    {
        // Only run dropdown closure verification when the list panel layout is active
        if (dropdownPopupPanel != null && dropdownPopupPanel.activeInHierarchy)
        {
            // Verify pointer clicks immediately using the native New Input System
            if (Pointer.current != null && Pointer.current.press.wasPressedThisFrame)
            {
                // EventSystem must be active to look up UI element target paths
                if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject != null)
                {
                    GameObject clickedUI = EventSystem.current.currentSelectedGameObject;

                    // Ignore clicks on the toggle button itself; it handles opening and closing
                    if (chooseTournamentButton != null &&
                        clickedUI == chooseTournamentButton.gameObject)
                    {
                        // Returning here leaves the close to ToggleDropdownPopupPanel; closing
                        // here too would let the toggle reopen the panel on the same click.
                        return;
                    }
                    // Rows, the search box and the cancel button are all children of the panel, so
                    // selecting any of them keeps it open.
                    if (!clickedUI.transform.IsChildOf(dropdownPopupPanel.transform))
                    {
                        Debug.Log("[CustomDropdown] Click detected outside the dropdown boundaries. Closing panel.");
                        dropdownPopupPanel.SetActive(false);
                        if (dropdownOverlayImage != null)
                        {
                            dropdownOverlayImage.SetActive(false);
                        }
                    }
                }
                else
                {
                    // If EventSystem.current is null or no valid UI element is selected, this guarantees 
                    // that ANY tap taken outside active layout rows forcefully shuts it down!
                    Debug.Log("[CustomDropdown] Click registered on blank viewport workspace space. Dismissing dropdown popup window panel.");
                    // A press that leaves nothing selected counts as outside, so taps on
                    // non-selectable parts inside the panel also close it.
                    dropdownPopupPanel.SetActive(false);
                    if (dropdownOverlayImage != null)
                    {
                        dropdownOverlayImage.SetActive(false);
                    }
                }
            }
        }
    }



    public void FetchDropdownDataFromServer(string searchKeyword)
    {
        if (FixturesTournamentDropdownAPI.Instance != null)
        {
            Debug.Log("FetchDropdownDataFromServer");
            // Unsubscribing first keeps exactly one subscription however many times this is
            // called.
            FixturesTournamentDropdownAPI.Instance.OnTournamentDropdownFetched -= OnDataReceivedFromServer;
            FixturesTournamentDropdownAPI.Instance.OnTournamentDropdownFetched += OnDataReceivedFromServer;
            FixturesTournamentDropdownAPI.Instance.APIForTournamentDropdown(searchKeyword);
        }
        else
        {
            Debug.LogWarning("[CustomDropdown] FixturesTournamentDropdownAPI.Instance was null; retrying shortly.");
            // Retries every 0.2 seconds with no limit until the API instance exists.
            StartCoroutine(RetryFetchDropdownDataNextFrame(searchKeyword));
        }
    }

    private IEnumerator RetryFetchDropdownDataNextFrame(string searchKeyword)
    {
        yield return new WaitForSeconds(0.2f);
        FetchDropdownDataFromServer(searchKeyword);
    }

    // Runs in Start and OnEnable to extract hierarchy items and wire listeners
    private void ExtractFixedTemplateObjects()
    {
        if (contentContainerParent == null) {
            Debug.LogError("[CustomDropdown] contentContainerParent is missing unassigned reference properties!"); 
            return;
        }

        // 1. Pull structural references
        Transform searchTf = contentContainerParent.Find("TournamentPopupSearchInput");
        // Falls back to the container's first child when the search input is not found by name.
        if (searchTf == null && contentContainerParent.childCount > 0) 
            searchTf = contentContainerParent.GetChild(0);

        if (searchTf != null)
        {
            runtimeSearchInput = searchTf.GetComponent<TMP_InputField>();
            
            Transform placeholderTf = searchTf.Find("Text Area/Placeholder");
            if (placeholderTf != null) 
                runtimePlaceholderText = placeholderTf.GetComponent<TextMeshProUGUI>();
            else Debug.LogWarning("[CustomDropdown] Placeholder not found under tournament search input.");

            Transform closeTf = searchTf.Find("CloseTouchArea");
            if (closeTf != null) 
                runtimeSearchCancelButton = closeTf.GetComponent<Button>();
            else Debug.LogWarning("[CustomDropdown] CloseTouchArea not found under tournament search input.");

            // 2. Wire permanent real-time listeners
            if (runtimeSearchInput != null)
            {
                // A. Called during real-time onValueChanged typing
                runtimeSearchInput.onValueChanged.RemoveAllListeners();
                runtimeSearchInput.onValueChanged.AddListener(OnSearchInputTyped);

                // B. Called during onSelect when user clicks inside the box
                runtimeSearchInput.onSelect.RemoveAllListeners();
                runtimeSearchInput.onSelect.AddListener(OnSearchSelected);
                
                // Called during onDeselect when user exits
                runtimeSearchInput.onDeselect.RemoveAllListeners();
                runtimeSearchInput.onDeselect.AddListener(OnSearchDeselected);

                // Called during onEndEdit
                runtimeSearchInput.onEndEdit.RemoveAllListeners();
                runtimeSearchInput.onEndEdit.AddListener(OnSearchSubmit);
            }

            if (runtimeSearchCancelButton != null)
            {
                runtimeSearchCancelButton.onClick.RemoveAllListeners();
                runtimeSearchCancelButton.onClick.AddListener(OnClickSearchCancel);
                runtimeSearchCancelButton.gameObject.SetActive(false); // Start hidden
            }
        }

        Transform noDataTf = contentContainerParent.Find("NoDataAvailable");
        if (noDataTf != null) 
            runtimeNoDataObject = noDataTf.gameObject;
        else Debug.LogWarning("[CustomDropdown] NoDataAvailable object not found.");
    }

    // =========================================================================
    // REAL-TIME EVENT HANDLERS
    // =========================================================================

    // 1. Real-time typing updates: Placeholder visibility & Cancel X button visibility updates LIVE.
    private void OnSearchInputTyped(string value)
    {
        // Handle Placeholder visibility instantly based on character count
        if (runtimePlaceholderText != null && runtimeSearchInput != null)
        {
            // Show placeholder only if field is empty AND not currently focused for typing
            bool isEmpty = string.IsNullOrWhiteSpace(value);
            // isFocused is usually true while typing, so the placeholder mostly stays hidden until
            // OnSearchDeselected re-checks it.
            runtimePlaceholderText.gameObject.SetActive(isEmpty && !runtimeSearchInput.isFocused); 
        }

        // Handle Cancel Button 'x' visibility instantly
        if (runtimeSearchCancelButton != null)
            runtimeSearchCancelButton.gameObject.SetActive(!string.IsNullOrWhiteSpace(value));

        // Keep the search key tracker updated
        currentSearchKey = value ?? "";
        Debug.Log($"[CustomDropdown] Search typing updated -> Filter key: '{currentSearchKey}'");
        // Sends a server request on every keystroke, with no debounce.
        FetchDropdownDataFromServer(currentSearchKey);
    }

    // 2. When user taps box: Hide placeholder immediately so they can type
    private void OnSearchSelected(string value)
    {
        if (runtimePlaceholderText != null) 
            runtimePlaceholderText.gameObject.SetActive(false);
    }

    // 3. When box focus is removed: Re-evaluate if text remains or keep visibility untouched
    private void OnSearchDeselected(string value)
    {
        // If the box lost focus, show placeholder only if text buffer is totally clear
        if (runtimePlaceholderText != null && runtimeSearchInput != null)
        {
            runtimePlaceholderText.gameObject.SetActive(string.IsNullOrWhiteSpace(runtimeSearchInput.text));
        }
    }

    // 4. Called when user presses the Enter/Submit key on their keyboard
    private void OnSearchSubmit(string value)
    {
        // When offline, the guard holds a retry of this same call and this call stops.
        if(!UiManager.Instance.GuardInternetConnection(()=>OnSearchSubmit(value))){
            return;
        }
        // Trimmed here, while live typing sends the untrimmed value; the text rewrite after the
        // response then puts the trimmed key back into the field.
        currentSearchKey = value.Trim();
        FetchDropdownDataFromServer(currentSearchKey);
    }

    // 5. When the [x] cancel button is explicitly clicked
    private void OnClickSearchCancel()
    {
        if(!UiManager.Instance.GuardInternetConnection(OnClickSearchCancel)){
            return;
        }
        // SetTextWithoutNotify avoids OnSearchInputTyped firing a second fetch alongside the one
        // below.
        if (runtimeSearchInput != null) runtimeSearchInput.SetTextWithoutNotify("");
        if (runtimePlaceholderText != null) runtimePlaceholderText.gameObject.SetActive(true);
        if (runtimeSearchCancelButton != null) runtimeSearchCancelButton.gameObject.SetActive(false);

        currentSearchKey = "";
        FetchDropdownDataFromServer("");
    }

    private void OnDataReceivedFromServer(bool success)
    {
        if (!success)
        {
            if (fixturesListingController != null)
            {
                fixturesListingController.HideTableLoader();
            }
            UiManager.Instance.SetConnectionTimeoutScreen(true, false);
            // Retry uses the key current when Retry is pressed, not when the request failed.
            UiManager.Instance.connectionTimeoutRetryAction = () => FetchDropdownDataFromServer(currentSearchKey);
            return;
        }

        // =========================================================================
        // 🔥 PERFECT STABILITY WORKAROUND: Snapshot active characters via lightweight tracker
        // =========================================================================
        if (runtimeSearchInput != null)
        {
            // 1. Temporarily detach real-time typing update tracking listener explicitly
            runtimeSearchInput.onValueChanged.RemoveListener(OnSearchInputTyped);

            // 2. Set the text backing buffer with your saved tracking element directly
            runtimeSearchInput.text = currentSearchKey;
            // Moves the caret to the end so typing continues after the rewritten text.
            runtimeSearchInput.caretPosition = runtimeSearchInput.text.Length;

            // 3. Re-attach real-time typing update tracking listener securely back
            runtimeSearchInput.onValueChanged.AddListener(OnSearchInputTyped);
        }

        // Safely add the downloaded items to the container without destroying the search field
        PopulateDynamicTournamentItems();
    }

    private void PopulateDynamicTournamentItems()
    {
        // =========================================================================
        // 1. Purge old tournament child rows — FULLY PROTECT the searchTf object!
        // =========================================================================
        if (contentContainerParent != null && contentContainerParent.childCount > 0)
        {
            // Iterates backwards because children are removed while looping; Destroy is deferred
            // to end of frame, so destroyed rows still count in childCount this frame.
            for (int i = contentContainerParent.childCount - 1; i >= 0; i--)
            {
                Transform childTf = contentContainerParent.GetChild(i);
                if (childTf == null) continue;

                // EXCEPT IF: It is our persistent search box, OR our persistent NoDataAvailable banner object!
                if (childTf.gameObject == runtimeSearchInput?.gameObject || 
                   (runtimeNoDataObject != null && childTf.gameObject == runtimeNoDataObject)) 
                    continue; 

                Destroy(childTf.gameObject);
            }
            Debug.Log("[CustomDropdown] Purged legacy element rows while protecting baseline search components safely.");
        }

        // =========================================================================
        // 2. Validate if the returned API array buffer is completely empty or null
        // =========================================================================
        var service = GameData.Instance.fixturesTournamentDropdownResponse;

        Debug.Log($"SEARCH TEXT = {currentSearchKey}");
        Debug.Log($"API RESULT COUNT = {(service != null && service.data != null ? service.data.Count : 0)}");

        // Empty covers a null response, null data and zero items alike.
        bool isDataEmpty = (service == null || service.data == null || service.data.Count == 0);
        Debug.Log("[CustomDropdown] runtimeNoDataObject = " + (runtimeNoDataObject != null ? runtimeNoDataObject.name : "NULL"));
        Debug.Log("[CustomDropdown] Response Count = " + (service != null && service.data != null ? service.data.Count : -1));
        Debug.Log("[CustomDropdown] isDataEmpty = " + isDataEmpty);
        // 🔥 EMPTY STATE LOGIC: If record set contains 0 items, turn on the "No Data Available" background object!
        if (runtimeNoDataObject != null)
        {
            runtimeNoDataObject.SetActive(isDataEmpty);
        }

        // 3. Build out and populate available downloaded tournament rows from the persistent template gameObject
        if (!isDataEmpty)
        {
            foreach (var item in service.data)
            {
                GameObject instantiatedItem = Instantiate(tournamentItemPrefab, contentContainerParent, false);
                instantiatedItem.SetActive(true); 
                
                CustomTournamentItemUI itemUI = instantiatedItem.GetComponent<CustomTournamentItemUI>();
                if (itemUI != null)
                {
                    // Setup the item using the ID, name and mode
                    itemUI.SetupItem(item.id, item.name, item.mode, HandleItemRowClickedCallback);
                }
            }
        }

        // 4. Force resize panel to fit updated list perfectly
        StartCoroutine(AdjustContentParentHeight());

        if (contentContainerParent != null && contentContainerParent.parent != null)
        {
            Debug.Log($"ContentContainerParent Name : {contentContainerParent.parent.GetComponent<RectTransform>().gameObject.name}");
            Debug.Log($"ContentContainerParent Height : {contentContainerParent.GetComponent<RectTransform>().rect.height}");
        }

        // 5. Initial Load Handling: Auto-fetch first item fixtures ONLY if this load event is NOT a search filter update!
        if (!isDataEmpty && service.data.Count > 0 && isInitialLoad)
        {
            var firstItem = service.data[0];
            
            // Set text paths and callback
            if (chooseTournamentButtonText != null) chooseTournamentButtonText.text = firstItem.name;
            Debug.Log($"[CustomDropdown] Initial Load pass complete. Triggering baseline tournament: {firstItem.name}");
            
            OnTournamentSelected?.Invoke(firstItem.id, firstItem.name, firstItem.mode);
            isInitialLoad = false;
        }
        else if (isInitialLoad)
        {
            // First load but no data found at all! Reset controller safely
            isInitialLoad = false;
            if (fixturesListingController != null)
            {
                fixturesListingController.NoTournamentDataFoundCallBack();
            }
            Debug.Log("[CustomDropdown] Initial setup phase completed with an empty dataset payload.");
        }
    }

    /// <summary>
    /// Waits for end of frame because rows destroyed this frame are only gone then; rebuilding
    /// earlier would measure them too.
    /// </summary>
    public IEnumerator AdjustContentParentHeight()
    {
        yield return new WaitForEndOfFrame(); 
        LayoutRebuilder.ForceRebuildLayoutImmediate(contentContainerParent.GetComponent<RectTransform>());

        RectTransform panelRect = dropdownPopupPanel.GetComponent<RectTransform>();
        float contentHeight = contentContainerParent.GetComponent<RectTransform>().rect.height;
        // Panel height tracks content but is capped, e.g. 800 of content with a cap of 500 gives
        // 500 and the rest scrolls.
        float finalHeight = Mathf.Min(contentHeight, maxPopupHeight);
        panelRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, finalHeight);

        // Reset scroll bar down to the top viewport edge
        ScrollRect scrollRect = dropdownPopupPanel.GetComponent<ScrollRect>();
        // 1 is the top in ScrollRect's normalized vertical scale.
        if (scrollRect != null) scrollRect.verticalNormalizedPosition = 1f;
    }

    private void HandleItemRowClickedCallback(string chosenId, string chosenName, string chosenMode)
    {
        Debug.Log($"[CustomDropdown] Item physically clicked by user -> Name: {chosenName}");

        // Successfully keep button layout descriptive text clean
        if (chooseTournamentButtonText != null) 
            chooseTournamentButtonText.text = chosenName;

        // Fire the callback with all three parameters so FixturesListingController
        // can store proper tournament info for createFixturePayload
        OnTournamentSelected?.Invoke(chosenId, chosenName, chosenMode);

        // Hide popup panel safely on item click
        if (dropdownPopupPanel != null)
        {
            dropdownPopupPanel.SetActive(false);
        }

        if (dropdownOverlayImage != null)
        {
            dropdownOverlayImage.SetActive(false);
        }
    }

    public void ToggleDropdownPopupPanel()
    {
        if (dropdownPopupPanel == null) return;

        // Calculate next desired state safely using SetActive() to preserve all child objects
        bool nextState = !dropdownPopupPanel.activeSelf;

        if (nextState)
        {
            // Only opening needs the network; closing always goes through.
            if(!UiManager.Instance.GuardInternetConnection(ToggleDropdownPopupPanel))
            {
                return;
            }
            // Opening: Wipe search text only, do NOT destroy currently visible loaded fixtures
            Debug.Log("[CustomDropdown] Panel opening via toggle click. Wiping text fields without changing listing grids.");
            ResetSearchFilterState();
            // Opening always resets the filter and refetches the full list; isInitialLoad is false
            // here, so the selection is not changed.
            FetchDropdownDataFromServer(""); //reload full unfiltered tournament list
        }


        // This uses SetActive(false) instead of Destroy, keeping the search fields protected.
        dropdownPopupPanel.SetActive(nextState);

        if (dropdownOverlayImage != null)
        {
            dropdownOverlayImage.SetActive(nextState);
        }

        Debug.Log($"[CustomDropdown] Toggled popup layout panel view state explicitly to: {nextState}");
    }

    private void ResetSearchFilterState()
    {
        currentSearchKey = "";
        if (runtimeSearchInput != null)
        {
            // Detaching stops the text reset from triggering a second fetch through
            // OnSearchInputTyped.
            runtimeSearchInput.onValueChanged.RemoveListener(OnSearchInputTyped); // Prevent fake triggers
            runtimeSearchInput.text = "";
            if (runtimePlaceholderText != null) runtimePlaceholderText.gameObject.SetActive(true);
            if (runtimeSearchCancelButton != null) runtimeSearchCancelButton.gameObject.SetActive(false);
            runtimeSearchInput.onValueChanged.AddListener(OnSearchInputTyped);
        }
    }

    private void OnDisable()
    {
        // Pairs with the subscription in FetchDropdownDataFromServer so a disabled screen gets no
        // response callbacks.
        if (FixturesTournamentDropdownAPI.Instance != null)
        {
            FixturesTournamentDropdownAPI.Instance.OnTournamentDropdownFetched -= OnDataReceivedFromServer;
        }
    }
}

/*
 * Shows the user's cars as a three-slot 3D carousel (left, center, right) that the player moves
 * through with buttons or horizontal pointer drags. The car list is read from GameData.
 * InitializeCarList builds the first window. LoadCarAtRoutine instantiates each car from an asset
 * bundle or from Resources and caches it in activeCars by list index. SwitchCarRoutine animates
 * one step and trims that cache back to the new window, while isAnimating and totalUserCars gate
 * swiping and UpdateUI copies the centered car into CarSelectionScreenManager and the fields the
 * Use button sends. In asset bundle mode, each scene-leaving action unloads the bundles this
 * script still holds.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.InputSystem;
using TMPro;
using UnityEngine.SceneManagement;

public class MyCarListUIScript : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance to wake; any later copy destroys its own GameObject in Awake.
    /// </summary>
    public static MyCarListUIScript Instance;

    [Header("UI")]
    public Button nextButton;
    public Button previousButton;
    public TextMeshProUGUI carNameText;
    public GameObject inUseButton;
    public TextMeshProUGUI myCarListErrorTxt;
    public GameObject customizeButton;
    public GameObject loadingSpinner;

    [Header("Setup")]
    public GarageDatabase gameDB;
    public Transform spawnPointContainer;

    [Header("Preview Points")]
    public Transform leftSpawnPoint;
    public Transform centerSpawnPoint;
    public Transform rightSpawnPoint;

    [Header("Animation Settings")]
    public float transitionDuration = 0.3f;

    [Header("Drag Settings")]
    public float dragThreshold = 50f;

    /// <summary>
    /// Off-screen start and end points for cars entering or leaving the window, computed once in
    /// Start.
    /// </summary>
    private Vector3 farLeftPos;
    private Vector3 farRightPos;

    /// <summary>
    /// True while SwitchCarRoutine runs; swipes and drags are ignored until it clears.
    /// </summary>
    private bool isAnimating = false;
    private Vector2 dragStartPos;
    private Vector2 dragEndPos;

    /// <summary>
    /// Index into GameData's car list of the car in the center slot.
    /// </summary>
    private int currentIndex = 0;
    private int totalUserCars;

    /// <summary>
    /// Instantiated preview cars keyed by their index in the car list; normally the cars of the
    /// current window, plus the incoming car while a switch runs.
    /// </summary>
    private Dictionary<int, GameObject> activeCars = new Dictionary<int, GameObject>();
    /// <summary>
    /// Bundles opened by LoadCarAtRoutine, reused by name through GetLoadedBundle and released
    /// together by UnloadAllBundles.
    /// </summary>
    private List<AssetBundle> loadedBundles = new List<AssetBundle>();

    private string bundlePathBase;

    /// <summary>
    /// Details of the centered car, refreshed by UpdateUI; player_Car_ID is what CarUseInBtnClick
    /// sends.
    /// </summary>
    private string player_Car_ID;
    private string car_BrandName;
    private string car_ModelName;

    public GameObject exitButton;
    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
        }
    }


    private void Start()
    {
        // The exit button is shown only when CommunicationManager exists and reports
        // isCommunicate; in every other case it stays hidden.
        if (CommunicationManager.Instance != null)
        {
            if (CommunicationManager.Instance.isCommunicate)
            {
                exitButton.SetActive(true);
            }
            else
            {
                exitButton.SetActive(false);
            }
        }
        else
        {
            exitButton.SetActive(false);
        }

        bundlePathBase = Path.Combine(GameSessionManager.Instance.basePath, "GameAssets");

        // Each far point sits 1.5 times the slot offset beyond the side slot, e.g. center at x 0
        // and right at x 4 give far right at x 10.
        Vector3 dirRight = rightSpawnPoint.position - centerSpawnPoint.position;
        Vector3 dirLeft = leftSpawnPoint.position - centerSpawnPoint.position;

        farRightPos = rightSpawnPoint.position + (dirRight * 1.5f);
        farLeftPos = leftSpawnPoint.position + (dirLeft * 1.5f);

        if (GetUserCarListAPI.Instance != null)
            GetUserCarListAPI.Instance.APIforGetUserCarList();
    }


    // =====================================================
    // INIT
    // =====================================================

    public void InitializeCarList()
    {
        var cars = GameData.Instance.getUserCarListDetails.data;

        // An empty or missing list shows the empty-state text, switches off the navigation
        // buttons, hides Use and Customize and drops the loading screen without loading any car.
        if (cars == null || cars.Count == 0)
        {
            SetEmptyState(true);
            UiManager.Instance.SetLoadingScreen(false);
            return;
        }

        SetEmptyState(false);

        // Every rebuild starts at the first car; the loading screen stays up until
        // InitializeWindowRoutine finishes.
        totalUserCars = cars.Count;
        currentIndex = 0;

        UiManager.Instance.SetLoadingScreen(true);
        StartCoroutine(InitializeWindowRoutine());
    }

    IEnumerator InitializeWindowRoutine()
    {
        // Bundles and cars from an earlier window are dropped first, so a refreshed list never
        // mixes with stale previews.
        UnloadAllBundles();
        ClearAllCars();

        // Loads run one after another, each awaited, so a bundle opened for one car is already in
        // loadedBundles when the next car of the same group looks it up.
        yield return StartCoroutine(LoadCarAtRoutine(0, centerSpawnPoint));

        // Two cars use fixed slots, car 0 center and car 1 right, matching the swap animation in
        // SwitchCarRoutine; with three or more the neighbours wrap, e.g. 4 cars give center 0,
        // right 1, left 3.
        if (totalUserCars == 2)
        {
            yield return StartCoroutine(LoadCarAtRoutine(1, rightSpawnPoint));
        }
        else if (totalUserCars >= 3)
        {
            int next = (currentIndex + 1) % totalUserCars;
            yield return StartCoroutine(LoadCarAtRoutine(next, rightSpawnPoint));

            int prev = (currentIndex - 1 + totalUserCars) % totalUserCars;
            yield return StartCoroutine(LoadCarAtRoutine(prev, leftSpawnPoint));
        }

        UpdateUI(currentIndex);
        UiManager.Instance.SetLoadingScreen(false);
    }
    // =====================================================
    // SLIDE NAVIGATION
    // =====================================================

    public void SwipeLeft()
    {
        // Moves to the next car (direction +1): the center car slides left and the right one comes
        // in. With two cars, index 1 is already the last, so the call does nothing there.
        if (isAnimating || totalUserCars <= 1) return;

        if (totalUserCars == 2 && currentIndex == 1)
            return;

        StartCoroutine(SwitchCarRoutine(1));
    }

    public void SwipeRight()
    {
        // Moves to the previous car (direction -1); with two cars nothing happens at index 0.
        if (isAnimating || totalUserCars <= 1) return;

        if (totalUserCars == 2 && currentIndex == 0)
            return;

        StartCoroutine(SwitchCarRoutine(-1));
    }

    IEnumerator SwitchCarRoutine(int direction)
    {
        // Set for the whole routine, including the awaited load, so a second swipe can't start a
        // switch over a half-built window.
        isAnimating = true;

        if (loadingSpinner)
            loadingSpinner.SetActive(true);

        int targetIndex;

        // With two cars both stay loaded under keys 0 and 1 and only swap between center and a
        // side slot; no car enters or leaves.
        if (totalUserCars == 2)
        {
            // 👉 TWO CARS ONLY: swap them (no third car)
            targetIndex = currentIndex + direction;

            GameObject car1 = activeCars.ContainsKey(0) ? activeCars[0] : null;
            GameObject car2 = activeCars.ContainsKey(1) ? activeCars[1] : null;

            float timer = 0f;

            while (timer < transitionDuration)
            {
                timer += Time.deltaTime;
                float t = timer / transitionDuration;
                // Smoothstep easing of the linear fraction, e.g. a quarter of the duration gives
                // 0.15625 and the midpoint stays 0.5.
                t = t * t * (3f - 2f * t);

                // Forward moves car 0 from center to left and car 1 from right to center; backward
                // reverses it, returning car 1 to the right slot.
                if (direction == 1)
                {
                    if (car1)
                    {
                        car1.transform.position = Vector3.Lerp(centerSpawnPoint.position, leftSpawnPoint.position, t);
                        car1.transform.rotation = Quaternion.Lerp(centerSpawnPoint.rotation, leftSpawnPoint.rotation, t);
                    }

                    if (car2)
                    {
                        car2.transform.position = Vector3.Lerp(rightSpawnPoint.position, centerSpawnPoint.position, t);
                        car2.transform.rotation = Quaternion.Lerp(rightSpawnPoint.rotation, centerSpawnPoint.rotation, t);
                    }
                }
                else
                {
                    if (car1)
                    {
                        car1.transform.position = Vector3.Lerp(leftSpawnPoint.position, centerSpawnPoint.position, t);
                        car1.transform.rotation = Quaternion.Lerp(leftSpawnPoint.rotation, centerSpawnPoint.rotation, t);
                    }

                    if (car2)
                    {
                        car2.transform.position = Vector3.Lerp(centerSpawnPoint.position, rightSpawnPoint.position, t);
                        car2.transform.rotation = Quaternion.Lerp(centerSpawnPoint.rotation, rightSpawnPoint.rotation, t);
                    }
                }

                yield return null;
            }
        }
        else
        {
            // 👉 3-CAR LOGIC
            targetIndex = (currentIndex + direction + totalUserCars) % totalUserCars;

            int prev = (currentIndex - 1 + totalUserCars) % totalUserCars;
            int next = (currentIndex + 1) % totalUserCars;
            int incomingIndex = (targetIndex + direction + totalUserCars) % totalUserCars;

            // Objects are read before the incoming load. With exactly three cars the incoming
            // index equals prev (forward) or next (backward), so that same object is moved to the
            // far point and slides in from the other side.
            GameObject currentObj = activeCars.ContainsKey(currentIndex) ? activeCars[currentIndex] : null;
            GameObject prevObj = activeCars.ContainsKey(prev) ? activeCars[prev] : null;
            GameObject nextObj = activeCars.ContainsKey(next) ? activeCars[next] : null;

            GameObject incomingObj = null;

            // Incoming cars start off-screen on the side they enter from, with the rotation of the
            // side slot they end in; after that only their position is animated.
            Vector3 spawnPos = direction == 1 ? farRightPos : farLeftPos;
            Quaternion spawnRot = direction == 1 ? rightSpawnPoint.rotation : leftSpawnPoint.rotation;

            // A car not yet cached is loaded at this component's transform; a cached one is
            // reused. Either way it is moved to the spawn point below.
            yield return StartCoroutine(LoadCarAtRoutine(incomingIndex, transform));

            // If loading failed no entry exists, and the animation runs without an incoming car.
            if (activeCars.ContainsKey(incomingIndex))
            {
                incomingObj = activeCars[incomingIndex];
                incomingObj.transform.position = spawnPos;
                incomingObj.transform.rotation = spawnRot;
                incomingObj.SetActive(true);
            }

            float timer = 0f;

            while (timer < transitionDuration)
            {
                timer += Time.deltaTime;
                float t = timer / transitionDuration;
                t = t * t * (3f - 2f * t);

                if (direction == 1)
                {
                    if (currentObj)
                    {
                        currentObj.transform.position = Vector3.Lerp(centerSpawnPoint.position, leftSpawnPoint.position, t);
                        currentObj.transform.rotation = Quaternion.Lerp(centerSpawnPoint.rotation, leftSpawnPoint.rotation, t);
                    }

                    if (nextObj)
                    {
                        nextObj.transform.position = Vector3.Lerp(rightSpawnPoint.position, centerSpawnPoint.position, t);
                        nextObj.transform.rotation = Quaternion.Lerp(rightSpawnPoint.rotation, centerSpawnPoint.rotation, t);
                    }

                    if (incomingObj)
                    {
                        incomingObj.transform.position = Vector3.Lerp(farRightPos, rightSpawnPoint.position, t);
                    }

                    // Skipped when the outgoing left car is also the incoming one (three cars),
                    // since it was already placed on the far right; outgoing cars keep their
                    // rotation and only move.
                    if (prevObj && prevObj != incomingObj)
                    {
                        prevObj.transform.position = Vector3.Lerp(leftSpawnPoint.position, farLeftPos, t);
                    }
                }
                else
                {
                    if (currentObj)
                    {
                        currentObj.transform.position = Vector3.Lerp(centerSpawnPoint.position, rightSpawnPoint.position, t);
                        currentObj.transform.rotation = Quaternion.Lerp(centerSpawnPoint.rotation, rightSpawnPoint.rotation, t);
                    }

                    if (prevObj)
                    {
                        prevObj.transform.position = Vector3.Lerp(leftSpawnPoint.position, centerSpawnPoint.position, t);
                        prevObj.transform.rotation = Quaternion.Lerp(leftSpawnPoint.rotation, centerSpawnPoint.rotation, t);
                    }

                    if (incomingObj)
                    {
                        incomingObj.transform.position = Vector3.Lerp(farLeftPos, leftSpawnPoint.position, t);
                    }

                    // Mirror of the forward case: with three cars, next is the incoming car and
                    // follows the far-left path instead.
                    if (nextObj && nextObj != incomingObj)
                    {
                        nextObj.transform.position = Vector3.Lerp(rightSpawnPoint.position, farRightPos, t);
                    }
                }

                yield return null;
            }

            // Keeps only the new window, e.g. 5 cars moving from 0 to target 1 keep 0, 1 and 2 and
            // destroy the car at 4.
            int newNext = (targetIndex + 1) % totalUserCars;
            int newPrev = (targetIndex - 1 + totalUserCars) % totalUserCars;

            // Keys are collected first and removed after the loop, since a Dictionary can't be
            // changed while it is being enumerated.
            List<int> keysToRemove = new List<int>();

            foreach (var kvp in activeCars)
            {
                if (kvp.Key != targetIndex && kvp.Key != newNext && kvp.Key != newPrev)
                {
                    Destroy(kvp.Value);
                    keysToRemove.Add(kvp.Key);
                }
            }

            foreach (int key in keysToRemove)
                activeCars.Remove(key);
        }

        if (loadingSpinner)
            loadingSpinner.SetActive(false);

        // currentIndex changes only after the animation, so the objects looked up above and the UI
        // stay with the old center until the switch ends.
        currentIndex = targetIndex;

        UpdateUI(currentIndex);

        isAnimating = false;
    }

    // =====================================================
    // UI
    // =====================================================

    private void UpdateUI(int index)
    {
        var list = GameData.Instance.getUserCarListDetails.data;
        // An index outside the list leaves the UI and the shared selection as they were.
        if (index < 0 || index >= list.Count) return;

        var car = list[index];

        carNameText.text = car.car.name;
        UpdateInUseButton(car.is_selected);

        CarSelectionScreenManager.Instance.currentCarModel = index;
        CarSelectionScreenManager.Instance.currentCarBrandName = car.make.name;
        CarSelectionScreenManager.Instance.currentCarModelName = car.car.name;

        // Kept for CarUseInBtnClick, which sends player_Car_ID for the centered car.
        player_Car_ID = car.id;
        car_BrandName = car.make.name;
        car_ModelName = car.car.name;

        // Two cars have no wrap-around, so only the button toward the other car is active; three
        // or more wrap and keep both active.
        if (totalUserCars <= 1)
        {
            previousButton.interactable = false;
            nextButton.interactable = false;
        }
        else if (totalUserCars == 2)
        {
            previousButton.interactable = (index == 1);
            nextButton.interactable = (index == 0);
        }
        else
        {
            previousButton.interactable = true;
            nextButton.interactable = true;
        }
    }
    private IEnumerator LoadCarAtRoutine(int listIndex, Transform targetTransform)
    {
        // Indexes outside the list end the routine without loading anything.
        if (listIndex < 0 || listIndex >= totalUserCars) yield break;

        // A cached car is only moved and re-activated, so loading the same index again never
        // creates a second instance.
        if (activeCars.ContainsKey(listIndex))
        {
            GameObject cached = activeCars[listIndex];
            if (cached != null)
            {
                cached.transform.position = targetTransform.position;
                cached.transform.rotation = targetTransform.rotation;
                cached.SetActive(true);
            }
            yield break;
        }

        var list = GameData.Instance.getUserCarListDetails.data;
        GameData.UserCarListData userCar = list[listIndex];

        // FindIndex gives -1 when the brand or model name is not in the database; such a car loads
        // nothing and its slot stays empty.
        int brandIndex = gameDB.allBrands.FindIndex(b => b.brandName == userCar.make.name);
        if (brandIndex < 0) yield break;
        int modelIndex = gameDB.allBrands[brandIndex].modelsList.FindIndex(m => m.carName == userCar.car.name);
        if (modelIndex < 0) yield break;
        CarData carData = gameDB.allBrands[brandIndex].modelsList[modelIndex];

        AssetBundle carBundle = null;

        if (GameSessionManager.Instance.isAssetBundleMode)
        {
            // Bundle names are the model group folder lowercased, with spaces and commas turned
            // into underscores, e.g. a folder "Sport Cars, GT" maps to "sport_cars__gt".
            string bundleName = carData.modelGroupFolder.ToLower().Replace(" ", "_").Replace(",", "_");
            string prefabName = carData.carName;

            // A bundle already opened for another car of the same group is reused, so its file is
            // opened once while it stays in loadedBundles.
            carBundle = GetLoadedBundle(bundleName);

            if (carBundle == null)
            {
                string fullPath = Path.Combine(bundlePathBase, bundleName);
                // A missing bundle file leaves carBundle null, and the car is not loaded and no
                // error is logged.
                if (File.Exists(fullPath))
                {
                    var req = AssetBundle.LoadFromFileAsync(fullPath);
                    yield return req;
                    carBundle = req.assetBundle;
                    if (carBundle != null) loadedBundles.Add(carBundle);
                }
            }

            if (carBundle != null)
            {
                // The prefab inside the bundle is looked up by the car's name.
                var prefabReq = carBundle.LoadAssetAsync<GameObject>(prefabName);
                yield return prefabReq;

                GameObject prefabAsset = prefabReq.asset as GameObject;

                if (prefabAsset != null)
                {
                    // Clones go under spawnPointContainer and are registered under their list
                    // index for reuse and later trimming.
                    GameObject clone = Instantiate(prefabAsset, targetTransform.position, targetTransform.rotation, spawnPointContainer);
                    activeCars[listIndex] = clone;
                }
            }
        }
        else
        {
            string modelFolderName = carData.modelGroupFolder;
            string subfolderName = modelFolderName + "_Car";
            // Resources path is Cars/<folder>/<folder>_Car/<carName>, e.g. folder GT and car X
            // give Cars/GT/GT_Car/X.
            string prefabName = "Cars/" + modelFolderName + "/" + subfolderName + "/" + carData.carName;

            var request = Resources.LoadAsync<GameObject>(prefabName);
            yield return request;

            GameObject prefabAsset = request.asset as GameObject;

            if (prefabAsset != null)
            {
                GameObject clone = Instantiate(prefabAsset, targetTransform.position, targetTransform.rotation, spawnPointContainer);
                activeCars[listIndex] = clone;
            }
            else
            {
                Debug.LogError("Resource Prefab not found: " + prefabName);
            }
        }
    }

    private AssetBundle GetLoadedBundle(string bundleName)
    {
        // Linear search by AssetBundle.name; returns null when no opened bundle matches.
        foreach (var b in loadedBundles)
            if (b.name == bundleName) return b;
        return null;
    }

    private void UnloadAllBundles()
    {
        // Unload(true) also destroys the assets loaded from each bundle, so any car still built
        // from them loses them; CustomizeButtonClick removes its car's bundle from the list first
        // to keep it loaded.
        foreach (var b in loadedBundles)
            if (b != null) b.Unload(true);

        loadedBundles.Clear();
    }

    private void ClearAllCars()
    {
        // Destroy takes effect at the end of the frame, but the dictionary is emptied now, so
        // later lookups treat every index as unloaded.
        foreach (var kvp in activeCars)
            Destroy(kvp.Value);

        activeCars.Clear();
    }

    private void SetEmptyState(bool isEmpty)
    {
        myCarListErrorTxt.text = isEmpty ? "You have not added any cars yet." : "";
        // Uses Button.enabled rather than interactable, so the empty state switches the button
        // components themselves off.
        nextButton.enabled = !isEmpty;
        previousButton.enabled = !isEmpty;
        inUseButton.SetActive(!isEmpty);
        customizeButton.SetActive(!isEmpty);
    }

    private void DisableCarPhysics(GameObject car)
    {
        // Makes a Rigidbody kinematic with gravity off so physics leaves a preview car where it
        // was placed; cars without a Rigidbody are left as they are.
        if (!car) return;

        Rigidbody rb = car.GetComponent<Rigidbody>();

        if (rb)
        {
            rb.isKinematic = true;
            rb.useGravity = false;
        }
    }
    private void UpdateInUseButton(bool isUsing)
    {
        if (inUseButton == null) return;

        // Expects the button's first child to hold the label; the car already in use shows "Using"
        // and can't be pressed.
        inUseButton.GetComponent<Button>().interactable = !isUsing;
        inUseButton.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = isUsing ? "Using" : "Use";
    }

    public void ResetSelectedItem()
    {
        // Returns the shared brand and model selection to the first entries.
        CarSelectionScreenManager.Instance.currentCarBrand = 0;
        CarSelectionScreenManager.Instance.currentCarModel = 0;
    }

    public void CarUseInBtnClick()
    {
        // When the connection guard returns false nothing is sent; the method passes itself to the
        // guard.
        if (!UiManager.Instance.GuardInternetConnection(CarUseInBtnClick)) return;

        UseInCarAPI.Instance.APIforUseInCarAPI(player_Car_ID, true);
    }

    public void UseInCarSuccessCallBack()
    {
        // Drops the loading screen and asks for the car list again instead of changing the local
        // is_selected flags.
        UiManager.Instance.SetLoadingScreen(false);
        GetUserCarListAPI.Instance.APIforGetUserCarList();
    }

    public void CustomizeButtonClickInPopup()
    {
        CustomizeButtonClick();
    }
    public void CustomizeButtonClick()
    {
        // Records where the customize scene was entered from and that the car is already in the
        // user's list.
        CarSelectionScreenManager.Instance.fromScreen = "UserCarList";
        CarSelectionScreenManager.Instance.isCarAddedInList = true;
        // With no car cached at the center index nothing is handed over, and the scene still
        // loads.
        if (activeCars.ContainsKey(currentIndex))
        {
            GameObject carObj = activeCars[currentIndex];

            // Reparented under CarSelectionScreenManager so the car no longer sits in this list's
            // spawn container.
            carObj.transform.SetParent(CarSelectionScreenManager.Instance.transform);

            // Always disable before handoff.
            carObj.SetActive(false);

            CarSelectionScreenManager.Instance.currentCarObject = carObj;

            // The car's bundle is given to CarSelectionScreenManager and taken out of
            // loadedBundles, so the UnloadAllBundles call below leaves it loaded; the brand and
            // model lookup repeats the one in LoadCarAtRoutine.
            if (GameSessionManager.Instance.isAssetBundleMode)
            {
                GameData.UserCarListData userCar = GameData.Instance.getUserCarListDetails.data[currentIndex];
                int brandIndex = gameDB.allBrands.FindIndex(b => b.brandName == userCar.make.name);
                int modelIndex = gameDB.allBrands[brandIndex].modelsList.FindIndex(m => m.carName == userCar.car.name);
                string bundleName = gameDB.allBrands[brandIndex].modelsList[modelIndex].modelGroupFolder.ToLower().Replace(" ", "_").Replace(",", "_");

                AssetBundle loadedBundle = GetLoadedBundle(bundleName);
                if (loadedBundle != null)
                {
                    CarSelectionScreenManager.Instance.activeCarBundle = loadedBundle;
                    loadedBundles.Remove(loadedBundle);
                }
            }
        }

        if (GameSessionManager.Instance.isAssetBundleMode)
        {
            UnloadAllBundles();
        }

        SceneManager.LoadScene("CarCustomizeScene");
    }
    public void BackBtnClick()
    {
        // Cars and the selection are cleared and bundles released before any scene change,
        // whichever route is taken.
        ResetSelectedItem();
        ClearAllCars();

        if (GameSessionManager.Instance.isAssetBundleMode)
        {
            UnloadAllBundles();
        }

        // Routing follows GameData.toMyCarScreen, which is cleared before leaving: FromLobbyScene
        // goes to MainMenuScene and FromDefaultCarScene to CarShowRoomScene. FromFlutter is
        // handled only when CommunicationManager reports isCommunicate, quitting through it; any
        // other value keeps this scene.
        if (CommunicationManager.Instance != null)
        {
            if (!CommunicationManager.Instance.isCommunicate)
            {
                if (GameData.Instance.toMyCarScreen == "FromLobbyScene")
                {
                    GameData.Instance.toMyCarScreen = "";
                    SceneManager.LoadScene("MainMenuScene");
                    return;
                }
                else if (GameData.Instance.toMyCarScreen == "FromDefaultCarScene")
                {
                    GameData.Instance.toMyCarScreen = "";
                    SceneManager.LoadScene("CarShowRoomScene");
                    return;
                }
            }
            else
            {
                if (GameData.Instance.toMyCarScreen == "FromLobbyScene")
                {
                    GameData.Instance.toMyCarScreen = "";
                    SceneManager.LoadScene("MainMenuScene");
                    return;
                }
                else if (GameData.Instance.toMyCarScreen == "FromDefaultCarScene")
                {
                    GameData.Instance.toMyCarScreen = "";
                    SceneManager.LoadScene("CarShowRoomScene");
                    return;
                }
                else if (GameData.Instance.toMyCarScreen == "FromFlutter")
                {
                    GameData.Instance.toMyCarScreen = "";

                    if (GameSessionManager.Instance.isAssetBundleMode)
                    {
                        UnloadAllBundles();
                    }
                    CommunicationManager.Instance.QuitApplication("QuitApplication");
                    return;
                }
            }
        }
        else
        {
            if (GameData.Instance.toMyCarScreen == "FromLobbyScene")
            {
                GameData.Instance.toMyCarScreen = "";
                SceneManager.LoadScene("MainMenuScene");
                return;
            }
            else if (GameData.Instance.toMyCarScreen == "FromDefaultCarScene")
            {
                GameData.Instance.toMyCarScreen = "";
                SceneManager.LoadScene("CarShowRoomScene");
            }
        }
    }

    public void GoToMyCarClick()
    {
        // Reloads MyCarListScene after releasing the current cars and, in bundle mode, the
        // bundles.
        ClearAllCars();

        if (GameSessionManager.Instance.isAssetBundleMode)
        {
            UnloadAllBundles();
        }

        SceneManager.LoadScene("MyCarListScene");
    }


    /// <summary>
    /// Applies the car_kit texture, spoiler, tyre and rim indices to the car's
    /// UpdateCarModelScript, passing the bundle and the brand and model indices to SetCarTexture; a
    /// car without that component is left unchanged.
    /// </summary>
    private void ApplyCustomization(
    GameObject carObj,
    GameData.UserCarListData userCar,
    int brandIndex,
    int modelIndex,
    AssetBundle bundle)
    {
        UpdateCarModelScript carModel = carObj.GetComponent<UpdateCarModelScript>();

        if (carModel != null)
        {
            carModel.SetCarTexture(userCar.car_kit.selectedTextureIndex, brandIndex, modelIndex, bundle);
            carModel.SetSpoiler(userCar.car_kit.selectedSpoilerIndex);
            carModel.SetTyre(userCar.car_kit.selectedTyreIndex);
            carModel.SetWheelRing(userCar.car_kit.selectedRimsIndex);
        }
    }

    private void Update()
    {
        HandleInput();
    }

    private void HandleInput()
    {
        // Nothing is read while a switch animates or when there is one car or fewer.
        if (isAnimating || totalUserCars <= 1) return;

        if (Pointer.current != null && Pointer.current.press.wasPressedThisFrame)
        {
            dragStartPos = Pointer.current.position.ReadValue();
        }

        if (Pointer.current != null && Pointer.current.press.wasReleasedThisFrame)
        {
            dragEndPos = Pointer.current.position.ReadValue();

            // Only horizontal movement counts, e.g. press at x 300 and release at x 380 is 80
            // pixels, over the default 50, so it is a swipe.
            if (Mathf.Abs(dragEndPos.x - dragStartPos.x) > dragThreshold)
            {
                float dragDirection = dragEndPos.x - dragStartPos.x;

                // LAST ITEM → Drag LEFT blocked
                // FIRST ITEM → Drag RIGHT blocked

                if (totalUserCars == 2)
                {
                    if (currentIndex == 0 && dragDirection > 0) return; // first item & drag right → block
                    if (currentIndex == 1 && dragDirection < 0) return; // last item & drag left → block
                }

                // Dragging right shows the previous car and dragging left the next, like pulling
                // the carousel by hand; the two-car checks above match the guards in SwipeLeft and
                // SwipeRight.
                if (dragDirection > 0) SwipeRight();
                else SwipeLeft();
            }
        }
    }

    public void QuitApplication()
    {
        // Releases the bundles before asking CommunicationManager to quit.
        if (GameSessionManager.Instance.isAssetBundleMode)
        {
            UnloadAllBundles();
        }

        CommunicationManager.Instance.QuitApplication("QuitApplication");
    }

}

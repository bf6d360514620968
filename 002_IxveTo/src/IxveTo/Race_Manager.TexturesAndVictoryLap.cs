/*
 * Loads and applies car and driver liveries to race cars, either from asset bundles or from
 * Resources folders, and then cuts rendering cost on opponent cars. Bundles come from the
 * session-wide cache or from the database manager. The driver paths switch on the model for the
 * given gender, wait one frame, initialise its animator, link the driver's dashboard widgets into
 * the car controller, and then pass the bundle or name to the skin holder. When a car finishes,
 * the victory-lap half freezes the other AI cars and hands the player's car to its own AI. A
 * coroutine then drives that car by setting wheel torques directly, brakes it to rest, publishes
 * its final pose to the Photon room in Compete mode and asks every client to disable it.
 */
using Best.HTTP;
using ExitGames.Client.Photon;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine.Rendering;

namespace IxveTo
{
    public partial class Race_Manager : MonoBehaviourPunCallbacks, IPunObservable
    {
        // =================================================================
        // CAR TEXTURE LOADING (NEW FUNCTIONS - Bundle System)
        // =================================================================
        public IEnumerator LoadAndApplyDriverTexture(GameObject carObj, string driverName, string gender, bool isOpponent, bool preferCacheOnly = false)
        {
            // An empty resolved path ends the coroutine with an error, so no texture is applied
            // and the caller simply resumes.
            string fullPath = ResolveDriverTextureBundlePath(driverName);

            if (string.IsNullOrEmpty(fullPath))
            {
                Debug.LogError($"❌ [DriverSync] Path not found for driver: {driverName}");
                yield break;
            }

            AssetBundle bundle = null;

            // With preferCacheOnly, the session cache is checked first, keyed by the lower-cased
            // file name of the path. For example, a path ending ".../Bundles/Driver_One" gives the
            // key "driver_one".
            if (preferCacheOnly)
            {
                string targetName = Path.GetFileName(fullPath).ToLower();
                // Unity objects that have been destroyed compare equal to null, so a stale cache
                // entry counts as a miss and falls through to the load.
                if (
                    GameSessionManager.Instance.raceAssetBundleCache.TryGetValue(targetName, out AssetBundle cachedBundle)
                    && cachedBundle != null
                )
                {
                    bundle = cachedBundle;
                }
                else
                {
                    Debug.LogWarning($"⚠️ [DriverSync] '{targetName}' wasn't pre-loaded for {driverName}. Falling back to load.");
                    // GetOrLoadCachedBundle hands its result back through the callback. If it
                    // yields nothing, bundle stays null and the apply step below exits early.
                    yield return DatabaseManager.Instance.GetOrLoadCachedBundle(
                        fullPath,
                        b => bundle = b
                    );
                }
            }
            else
            {
                yield return DatabaseManager.Instance.GetOrLoadCachedBundle(fullPath, b => bundle = b);
            }

            // The nested yield runs the apply coroutine to completion, so anyone waiting on this
            // coroutine sees the driver fully set up.
            yield return ApplyDriverTextureFromLoadedBundle(carObj, bundle, driverName, gender, isOpponent);
        }

        /// <summary>
        /// Applies car body textures from an already-loaded bundle through the CarSkinHolder on the
        /// root car object, matched by the car prefix. Without that component nothing happens, not
        /// even the opponent quality reduction. The bundle is not unloaded here.
        /// </summary>
        public IEnumerator ApplyCarTextureFromLoadedBundle(GameObject carObj, AssetBundle textureBundle, string carPrefix, bool isOpponent)
        {
            Debug.Log("ApplyCarTextureFromLoadedBundle : Car Prefix : " + carPrefix);
            if (carObj == null || textureBundle == null) yield break;

            CarSkinHolder cs = carObj.GetComponent<CarSkinHolder>();
            if (cs != null)
            {
                // ✅ BUNDLE NAME: Textures hain car prefix ke saath
                Debug.Log($"🎨 [CarTexture] Applying textures from {textureBundle.name}...");
                cs.ApplyTexturesFromBundle(textureBundle, carPrefix);
                
                Debug.Log($"♻️ [CarTexture] Bundle {textureBundle.name} remains in memory for stability.");

                if (isOpponent)
                {
                    ReduceOpponentQuality(carObj);
                }
            }
        }

        /// <summary>
        /// Matching on gender is exact and case-sensitive. Any value other than "male" or "female"
        /// leaves driverTransform null, so activation, dashboard wiring and texturing are skipped,
        /// but InitDriverAnimator still runs once at the end.
        /// </summary>
        public IEnumerator ApplyDriverTextureFromLoadedBundle(GameObject carObj, AssetBundle correctBundle, string driverName, string gender, bool isOpponent)
        {
           Debug.Log($"🔍 [DriverSync] ApplyDriverTextureFromLoadedBundle started. driverName: {driverName}, gender: {gender}, isOpponent: {isOpponent}");

            Debug.Log("gender : " + gender);
            if (carObj == null || correctBundle == null)
            {
                Debug.LogWarning($"⚠️ [DriverSync] Early exit: carObj is {(carObj == null ? "NULL" : "Valid")}, correctBundle is {(correctBundle == null ? "NULL" : "Valid")}");
                yield break;
            }

            Debug.Log($"✅ [DriverSync] Using AssetBundle: {correctBundle.name}");


            DriverSkinHolder ds = null;
            string actualGenderPath = gender;
            Transform driverTransform = null;

            // 👤 DRIVER GENDER
            EasyCarController carController = carObj.GetComponent<EasyCarController>();
            Debug.Log($"🚗 [DriverSync] EasyCarController fetched: {(carController != null ? "Success" : "FAILED")}");

            if (actualGenderPath == "male")
            {
                Debug.Log("👦 [DriverSync] Processing 'male' gender logic.");

                if (carController.maleDriver != null)
                {
                    driverTransform = carController.maleDriver.transform;
                    Debug.Log("👦 [DriverSync] Found maleDriver transform from carController.");
                }
                else
                {
                    // With no controller reference for the requested gender, the first
                    // DriverSkinHolder anywhere under the car is taken as the driver, inactive
                    // objects included. Nothing checks that it belongs to that gender.
                    Debug.LogWarning("⚠️ [DriverSync] carController.maleDriver is null. Searching in children...");
                    DriverSkinHolder dsInChild = carObj.GetComponentInChildren<DriverSkinHolder>(true);

                    if (dsInChild != null)
                    {
                        driverTransform = dsInChild.transform;
                        Debug.Log($"👦 [DriverSync] Found DriverSkinHolder in children for male driver: {driverTransform.name}");
                    }
                }
            }
            else if (actualGenderPath == "female")
            {
                Debug.Log("👧 [DriverSync] Processing 'female' gender logic.");

                if (carController.femaleDriver != null)
                {
                    driverTransform = carController.femaleDriver.transform;
                    Debug.Log("👧 [DriverSync] Found femaleDriver transform from carController.");
                }
                else
                {
                    Debug.LogWarning("⚠️ [DriverSync] carController.femaleDriver is null. Searching in children...");
                    DriverSkinHolder dsInChild = carObj.GetComponentInChildren<DriverSkinHolder>(true);

                    if (dsInChild != null)
                    {
                        driverTransform = dsInChild.transform;
                        Debug.Log($"👧 [DriverSync] Found DriverSkinHolder in children for female driver: {driverTransform.name}");
                    }
                }
            }

            if (driverTransform != null)
            {
                Debug.Log($"🔧 [DriverSync] Setting driverTransform ({driverTransform.name}) to Active.");
                // The driver is activated before the frame wait so its Animator exists on an
                // active object when InitDriverAnimator is called.
                driverTransform.gameObject.SetActive(true);

                // Deactivate the other gender
                if (actualGenderPath == "male" && carController.femaleDriver != null)
                {
                    Debug.Log("🚫 [DriverSync] Deactivating femaleDriver GameObject.");
                    carController.femaleDriver.SetActive(false);
                }
                else if (actualGenderPath == "female" && carController.maleDriver != null)
                {
                    Debug.Log("🚫 [DriverSync] Deactivating maleDriver GameObject.");
                    carController.maleDriver.SetActive(false);
                }

                // Wait for end of frame
                Debug.Log("⏳ [DriverSync] Waiting for EndOfFrame for Animator initialization...");
                // The coroutine resumes after the current frame has finished rendering, which
                // gives the newly active driver a frame to initialise.
                yield return new WaitForEndOfFrame();

                // The first animator pass runs before the skin change. The final pass after
                // texturing runs as well.
                Debug.Log($"⚙️ [DriverSync] Calling InitDriverAnimator (first pass) for gender: {gender}");
                carController.InitDriverAnimator(gender);

                // Dashboard wiring
                Debug.Log("🎛️ [DriverSync] Searching for 'Dashboard' in driverTransform children...");

                // The search uses an exact name across all descendants, inactive ones included.
                // FirstOrDefault returns the first match in hierarchy order, or null.
                Transform dashboard = driverTransform.GetComponentsInChildren<Transform>(true)
                    .FirstOrDefault(t => t.name == "Dashboard");

                if (dashboard != null)
                {
                    Debug.Log("🎛️ [DriverSync] Dashboard found. Linking UI elements to carController...");

                    // Find takes paths relative to the dashboard. The null-conditional chain
                    // writes null into the controller field when a child or component is missing,
                    // replacing any earlier reference.
                    carController.speedText = dashboard.Find("SpeedText")?.GetComponent<TextMeshProUGUI>();
                    carController.gearText = dashboard.Find("GearText")?.GetComponent<TextMeshProUGUI>();

                    Transform fill = dashboard.Find("Speed/SpeedFill");
                    carController.speedSlider = fill?.GetComponent<Image>();

                    Debug.Log($"🎛️ [DriverSync] UI Linked -> SpeedText: {carController.speedText != null}, GearText: {carController.gearText != null}, SpeedSlider: {carController.speedSlider != null}");
                }
                else
                {
                    Debug.LogWarning("⚠️ [DriverSync] 'Dashboard' transform not found under driverTransform.");
                }

                // Get skinholder
                ds = driverTransform.GetComponentInChildren<DriverSkinHolder>();
                Debug.Log($"🏷️ [DriverSync] skinHolder component assignment result: {(ds != null ? "Found" : "Not Found")}");
            }
            else
            {
                Debug.LogWarning("⚠️ [DriverSync] driverTransform is null. Driver toggling and dashboard logic skipped.");
            }

            // With no skin holder the bundle goes unused, but the opponent reduction and the final
            // animator pass below still run.
            if (ds != null)
            {
                Debug.Log($"🎨 [DriverSync] Calling skinHolder.ApplyFromBundle for {driverName}...");
                ds.ApplyFromBundle(correctBundle, driverName);
                Debug.Log($"✅ [DriverSync] Applied {driverName} textures.");
            }
            else
            {
                Debug.LogWarning($"⚠️ [DriverSync] skinHolder is null, texture applying skipped.");

            }

            // If this is an opponent, reduce quality
            if (isOpponent)
            {
                Debug.Log("🏎️ [DriverSync] Opponent car detected. Triggering ReduceOpponentQuality...");
                // The reduction runs even when no driver or skin holder was found, since it only
                // touches car-wide renderers, cameras and lights.
                ReduceOpponentQuality(carObj);
            }

            // Init driver animator with driver's gender (second pass)
            Debug.Log($"⚙️ [DriverSync] Calling InitDriverAnimator (final pass) for gender: {gender}");
            // The second pass lets the animator see the driver after textures are applied. For an
            // unrecognised gender this is the only call.
            carController.InitDriverAnimator(gender);

            Debug.Log($"🏁 [DriverSync] ApplyDriverTextureFromLoadedBundle finished successfully.");

        }

        /// <summary>
        /// The quality suffix depends on whether the car is an opponent. In default free mode, a
        /// prefix outside the expected default family is replaced by a fixed default prefix, and
        /// the folder comes from DefaultAssetManager. Otherwise the path is built by hand: prefix
        /// "Car A" with suffix "High" gives "Cars/Car A/High/Car A_Texture/Textures".
        /// </summary>
        public IEnumerator ApplyCarTextureFromResources(
            GameObject carObj,
            string carPrefix,
            bool isOpponent
        )
        {
            if (carObj == null || string.IsNullOrEmpty(carPrefix))
                yield break;

            string desiredQuality = GetResourceQualitySuffix(isOpponent);
            bool useDefaultAssets = ShouldUseDefaultFreeModeAssets();
            string fixedCarPrefix = carPrefix;
            string resourcePath;
            if (useDefaultAssets)
            {
                fixedCarPrefix = carPrefix.StartsWith("F1-75-V")
                    ? carPrefix
                    : "F1-75-V 0.1";
                resourcePath = DefaultAssetManager.Instance.GetDefaultCarTextureResourcePath(desiredQuality, fixedCarPrefix);
            }
            else
            {
                // 1️⃣ Correct Path Format
                string texturesFolderName = carPrefix + "_Texture";

                // 2️⃣ Resources/Cars/F1-75-V 0.7/High/F1-75-V0.7_Texture/Textures
                resourcePath = "Cars/" + carPrefix + "/" + desiredQuality + "/" + texturesFolderName + "/Textures";
            }

            Debug.Log("🎨 [ResourceLoad] Loading folder: " + resourcePath);

            CarSkinHolder cs = carObj.GetComponent<CarSkinHolder>();
            if (cs == null)
            {
                Debug.LogError("❌ CarSkinHolder missing!");
                yield break;
            }

            // The possibly replaced prefix is passed, so texture names are matched against the
            // prefix that the default folder was chosen for.
            cs.ApplyTexturesFromResourcesFolder(resourcePath, fixedCarPrefix);

            if (isOpponent)
            {
                ReduceOpponentQuality(carObj);
            }

            // The final one-frame yield lets callers that chain these coroutines resume on the
            // next frame.
            yield return null;
        }

        /// <summary>
        /// bundleName only gates entry here. The Resources lookup further down passes driverName
        /// for both arguments of ApplyFromResources.
        /// </summary>
        public IEnumerator ApplyDriverTextureFromResources(
            GameObject carObj,
            string driverName,
            string bundleName,
            string gender,
            bool isOpponent
        )
        {
            if (carObj == null || string.IsNullOrEmpty(bundleName))
                yield break;

            // In default free mode, all three inputs are replaced by a fixed default male driver,
            // so the caller's values have no effect.
            if (ShouldUseDefaultFreeModeAssets())
            {
                driverName = "Lando White";
                bundleName = "lando_white";
                gender = "male";
            }

            EasyCarController carController = carObj.GetComponent<EasyCarController>();
            if (carController == null)
            {
                Debug.LogError("EasyCarController missing on car!");
                yield break;
            }

            Transform driverTransform;

            // -------- GENDER ACTIVATION --------
            if (gender == "male")
            {
                // Unlike the bundle path, this path does not search children for a missing driver,
                // and the female case does not null-check its driver before activating it.
                if (carController.maleDriver == null)
                {
                    Debug.LogError("Male driver missing on car!");
                    yield break;
                }
                carController.maleDriver.SetActive(true);
                if (carController.femaleDriver != null)
                    carController.femaleDriver.SetActive(false);

                driverTransform = carController.maleDriver.transform;
            }
            else if (gender == "female")
            {
                carController.femaleDriver.SetActive(true);
                if (carController.maleDriver != null)
                    carController.maleDriver.SetActive(false);

                driverTransform = carController.femaleDriver.transform;
            }
            else
            {
                Debug.LogError("Unknown Gender Selected!");
                yield break;
            }

            // The driver is activated before this frame wait so its Animator is live when
            // InitDriverAnimator runs.
            yield return new WaitForEndOfFrame();

            carController.InitDriverAnimator(gender);

            // 🎯 Directly find the "Dashboard" child transform under the Driver GameObject.
            if (driverTransform == null)
            {
                Debug.LogError("Driver Transform is NULL!");
                yield break;
            }

            // The lookup is the same as in the bundle path: an exact-name search through all
            // descendants, and the first match wins.
            Transform dashboard = driverTransform
                .GetComponentsInChildren<Transform>(true)
                .FirstOrDefault(t => t.name == "Dashboard");

            if (dashboard != null)
            {
                // Link known UI elements using relative paths
                carController.speedText = dashboard.Find("SpeedText")?.GetComponent<TextMeshProUGUI>();
                carController.gearText = dashboard.Find("GearText")?.GetComponent<TextMeshProUGUI>();

                Transform fill = dashboard.Find("Speed/SpeedFill");
                carController.speedSlider = fill?.GetComponent<UnityEngine.UI.Image>();
            }
            else
            {
                Debug.Log("Dashboard not found on driver!");
            }


            // -------- APPLY DRIVER TEXTURE FROM RESOURCES --------
            DriverSkinHolder ds = driverTransform.GetComponentInChildren<DriverSkinHolder>();

            // Here opponent reduction happens only when a skin holder was found, unlike the bundle
            // path, where it runs regardless.
            if (ds != null)
            {
                ds.ApplyFromResources(driverName, driverName);
                if (isOpponent)
                {
                    ReduceOpponentQuality(carObj);
                }

                // One frame passes after the textures are applied before the success is logged.
                yield return null;

                Debug.Log("✅ Applied Driver Textures for " + driverName);
            }
            else
            {
                Debug.LogError("❌ DriverSkinHolder missing on " + driverTransform.name);
            }
        }

        /// <summary>
        /// Lowers the per-frame cost of a non-player car. It puts LODs under automatic control,
        /// disables child cameras, and removes light shadows. On devices whose quality band is 2 or
        /// less it reduces skinning to two bones, and on bands 0 and 1 it disables shadow casting
        /// on all renderers. Each step sets fixed values, so calling it twice for the same car,
        /// once after car textures and once after driver textures, gives the same result.
        /// </summary>
        private void ReduceOpponentQuality(GameObject opponentCar)
        {
            if (opponentCar == null)
                return;

            LODGroup[] lodGroups = opponentCar.GetComponentsInChildren<LODGroup>(true);
            for (int i = 0; i < lodGroups.Length; i++)
            {
                if (lodGroups[i] == null)
                    continue;

                // Keep LOD mode active so opponent cars do not stay at LOD0.
                lodGroups[i].enabled = true;
                // ForceLOD(-1) returns the group to automatic, distance-based LOD selection,
                // undoing any forced level.
                lodGroups[i].ForceLOD(-1);
            }

            // Opponent cars can carry their own cameras, and disabling them stops those extra
            // views from rendering.
            Camera[] cams = opponentCar.GetComponentsInChildren<Camera>(true);
            for (int i = 0; i < cams.Length; i++)
            {
                if (cams[i] != null)
                    cams[i].enabled = false;
            }

            Light[] lights = opponentCar.GetComponentsInChildren<Light>(true);
            for (int i = 0; i < lights.Length; i++)
            {
                if (lights[i] != null)
                    lights[i].shadows = LightShadows.None;
            }

            SkinnedMeshRenderer[] skinnedRenderers = opponentCar
                .GetComponentsInChildren<SkinnedMeshRenderer>(true);
            for (int i = 0; i < skinnedRenderers.Length; i++)
            {
                SkinnedMeshRenderer skinnedRenderer = skinnedRenderers[i];
                if (skinnedRenderer == null)
                    continue;

                // When false, the skinned mesh is not updated while none of its bounds are visible
                // to any camera.
                skinnedRenderer.updateWhenOffscreen = false;

                // GetBand is queried once per renderer. Bands 0 to 2 get two-bone skinning, and
                // higher bands keep whatever quality the renderer already had.
                if ((int)DeviceQualityAdvisor.GetBand(-1) <= 2)
                {
                    skinnedRenderer.quality = SkinQuality.Bone2;
                }
            }

            // Low-tier devices have a hard draw budget. Shadows from many AI cars
            // are expensive and barely visible while emissive liveries carry the
            // car, so drop them on bands 0-1. High-tier devices keep them.
            if ((int)DeviceQualityAdvisor.GetBand(-1) <= 1)
            {
                // Inactive renderers are included, so parts that are switched on later also stay
                // shadowless.
                Renderer[] allRenderers = opponentCar.GetComponentsInChildren<Renderer>(true);
                for (int i = 0; i < allRenderers.Length; i++)
                {
                    if (allRenderers[i] != null)
                        allRenderers[i].shadowCastingMode = ShadowCastingMode.Off;
                }
            }

            // Only a CameraSwitch on the root object is disabled here. The victory coroutine looks
            // for one in children instead.
            CameraSwitch cameraSwitch = opponentCar.GetComponent<CameraSwitch>();
            if (cameraSwitch != null)
                cameraSwitch.enabled = false;
        }

        // -------------------- UTILITIES --------------------
        private string ConvertToBundleName(string driverName)
        {
            // Trims the name, turns each space into an underscore, lower-cases it with the current
            // culture and removes every character outside a–z, 0–9 and underscore. For example, "
            // Car Driver-2 " becomes "Car_Driver-2", then "car_driver-2", then "car_driver2". Two
            // adjacent spaces produce two underscores, and non-ASCII letters are dropped.
            if (string.IsNullOrEmpty(driverName))
                return "";

            driverName = driverName.Trim();    // ✨ removes leading/trailing spaces

            string cleaned = driverName.Replace(" ", "_").ToLower();
            cleaned = Regex.Replace(cleaned, @"[^a-z0-9_]", ""); // remove unwanted symbols
            return cleaned;
        }

        /// <summary>
        /// Partly reverses ConvertToBundleName: "car_driver2" becomes "car driver2" and then "Car
        /// Driver2". Characters removed during conversion cannot be recovered.
        /// </summary>
        private string FormatDriverName(string bundleName)
        {
            if (string.IsNullOrEmpty(bundleName)) return "";

            // Menu ke liye pehle Underscore (_) ko space ( ) se replace karna zaroori hai
            string nameWithSpaces = bundleName.Replace("_", " ");

            // The name is lower-cased first because ToTitleCase leaves words that are entirely
            // upper case unchanged.
            return CultureInfo.CurrentCulture.TextInfo.ToTitleCase(nameWithSpaces.ToLower());
        }

        /// <summary>
        /// With isBotCompleted true, the only effect is to start the stop coroutine for that car.
        /// Otherwise every other active Car_AI car is frozen on every call, and the player's car is
        /// switched to AI control once, guarded by victoryLapStarted.
        /// </summary>
        public void EnableVictoryLap(GameObject carObj, bool isBotCompleted)
        {
            if (carObj == null) return;

            if (!isBotCompleted)
            {
                // 1. SABKO RUKNE KE LIYE (Stop AI & Bots)
                Car_AI[] allCars = FindObjectsByType<Car_AI>(FindObjectsSortMode.None);
                foreach (var car in allCars)
                {
                    if (car.gameObject != carObj)
                    {
                        // AI disable
                        car.enabled = false; // raceStarted = false kafi nahi hota kyunki FixedUpdate block hota hai
                        car.raceStarted = false;

                        // Physics Stop
                        var botController = car.GetComponent<EasyCarController>();
                        if (botController != null)
                        {
                            botController.throttleInput = 0f;
                            botController.brakePower = 50000f; // Force brake
                        }

                        // Rigidbody Force Stop (taaki ghisakte hue na jayein)
                        Rigidbody rb = car.GetComponent<Rigidbody>();
                        if (rb != null)
                        {
                            // A Lerp factor of 0.5 halves the velocity instead of zeroing it, so
                            // 40 m/s becomes 20 m/s. The 50000 brake torque set above then holds
                            // the car.
                            rb.linearVelocity = Vector3.Lerp(rb.linearVelocity, Vector3.zero, 0.5f);
                            rb.angularVelocity = Vector3.zero;
                        }

                        // Input component disable
                        botController.enabled = false;

                        Debug.Log($"<color=orange>Stopped Bot: {car.gameObject.name} because player finished.</color>");
                    }
                }

                // The flag is set only after the bots are stopped, so repeated calls still freeze
                // newly found bots. The stop coroutine at the end is also started on each call.
                if (victoryLapStarted) return;
                victoryLapStarted = true;

                Debug.Log("<color=cyan>--- STARTING VICTORY LAP (AI MODE) ---</color>");

                // 2. PLAYER KO AI DE DO (Activate Autonomous Lap)
                Car_AI playerAI = carObj.GetComponent<Car_AI>();
                if (playerAI != null)
                {
                    playerAI.enabled = true;
                    playerAI.raceStarted = true; // Wapas ON
                }

                // 3. PHYSICS RESTORE (Taaki AI chal sake)
                EasyCarController ecc = carObj.GetComponent<EasyCarController>();
                if (ecc != null)
                {
                    // The player's car was skipped by the freeze loop, so this only restores the
                    // normal brake value and keeps the controller enabled while Car_AI supplies
                    // the inputs.
                    ecc.brakePower = 1023f; // Normal brake power
                    ecc.enabled = true; // AI is controlling inputs
                }

                // 4. CAMERA ON CAR
                CameraSwitch camSwitch = carObj.GetComponent<CameraSwitch>();
                if (camSwitch != null)
                {
                    camSwitch.SelectCamera(5); // Back Camera
                }

                // 5. LOCK CONTROLS (Touch wala hatao)
                if (FindFirstObjectByType<InputSystem>()) FindFirstObjectByType<InputSystem>().canControl = false;
                if (mobileControls) mobileControls.SetActive(false);

                // 6. UI UPDATES
                if (winnerUI != null)
                {
                    // Hides the in-race HUD through the Start_Finish_UI found on the winner panel.
                    winnerUI.GetComponent<Start_Finish_UI>().raceUI.SetActive(false);
                }
            }

            // Coroutine start karo jo AI rokega
            StartCoroutine(StopVictoryLapRoutine(carObj, isBotCompleted));
        }


        private void CloseActivePauseMenuPopups()
        {
            // Hides the pause menu and its settings popup, but only the ones that are currently
            // active. If no Pause_Menu exists in the scene, nothing changes.
            Pause_Menu pauseMenu = FindFirstObjectByType<Pause_Menu>();

            if (pauseMenu == null)
                return;

            if (pauseMenu.pauseMenu != null && pauseMenu.pauseMenu.activeSelf)
                pauseMenu.pauseMenu.SetActive(false);

            if (pauseMenu.settingsPopupParent != null && pauseMenu.settingsPopupParent.activeSelf)
                pauseMenu.settingsPopupParent.SetActive(false);
        }


        /// <summary>
        /// Silences the car, disables its AI and controller, and then steers it directly through
        /// its wheel colliders for up to 15 seconds. It then brakes the car for one second, makes
        /// it kinematic, and in Compete mode publishes the owner's final pose and tells all clients
        /// to disable the car.
        /// </summary>
        IEnumerator StopVictoryLapRoutine(GameObject carObj, bool isBotCompleted)
        {
            if (carObj == null) yield break;

            Rigidbody rb = carObj.GetComponent<Rigidbody>();
            Transform carTransform = carObj.transform;

            WheelCollider[] wheels = carObj.GetComponentsInChildren<WheelCollider>();
            EasyCarController ecc = carObj.GetComponent<EasyCarController>();
            PhotonView carPv = carObj.GetComponent<PhotonView>();

            EasyCarAudio audio = carObj.GetComponent<EasyCarAudio>();
            if (audio == null) audio = carObj.GetComponentInChildren<EasyCarAudio>();
            if (audio != null)
            {
                audio.engineVolume = 0f;
                if (audio.engineSource != null)
                {
                    audio.engineSource.volume = 0f;
                    audio.engineSource.Stop();
                }
                AudioSource[] allAudio = carObj.GetComponentsInChildren<AudioSource>();
                foreach (var src in allAudio) src.Stop();
            }

            // AI Controller ke dakhal onward disable karein
            if (carObj.GetComponent<Car_AI>()) carObj.GetComponent<Car_AI>().enabled = false;
            if (ecc != null) ecc.enabled = false;

            // Seeding with the Photon view ID gives every client the same straight-drive time for
            // the same networked car. Offline cars use the instance ID instead. This reseeds
            // Unity's global random generator.
            UnityEngine.Random.InitState(carPv != null ? carPv.ViewID : carObj.GetInstanceID());

            // Victory Finish until the car travels further and moves toward the
            // pit lane (entry path) adjacent to the main track looping cycles.
            // Electron butter movement from the finish line toward the pit entry path slowly
            float driveStraightTime = UnityEngine.Random.Range(0.1f, 1f); // Car drives straight off the finish line for a random 0.1s to 1s
            Vector3 startPos = carTransform.position;
            float timer = 0f;
            bool hasReachedShoulder = false;
            bool isCloseToFinishPoint = false;

            // The loop ends after at most 15 seconds of frame time, or earlier once the shoulder
            // is reached and the car is either near the stop point or past 5 seconds.
            while (timer < 15f) // Max timeout 15s
            {
                if (carObj == null) yield break;

                Vector3 velVect = rb.linearVelocity;
                float currentMps = velVect.magnitude;

                // --- GETTING INTO PIT LANE MOMENT AND ANGLE CHECK ---
                Vector3 carDir = carTransform.forward;
                Vector3 toCar = carTransform.position - startPos;
                // The y-component of forward × displacement is the sideways offset of the car's
                // travel from its current heading. For example, 10 m travelled at 40° off the
                // heading gives 10·sin40 ≈ 6.4, which exceeds 5.5. At 30° it gives 5.0, which does
                // not. Once set, the flag is never cleared.
                float driftAngle = Mathf.Abs(Vector3.Cross(carDir, toCar).y); // Angular investment displacement directly toward the pit

                // Tuned to 5.5: step in when car drifts 5.5m radially directly into the main pit lane route
                if (driftAngle > 5.5f)
                {
                    hasReachedShoulder = true;
                }

                // --- Victory Route up to the Target Finish (if assigned) ---
                if (victoryStopPoint != null)
                {
                    float distToGoal = Vector3.Distance(carTransform.position, victoryStopPoint.transform.position);
                    // The constant's value is used here as a distance in world units, measured to
                    // the assigned stop point.
                    if (distToGoal < HOST_FINAL_SUMMARY_DELAY_SECONDS)
                    {
                        isCloseToFinishPoint = true;
                    }
                }

                // For example, at timer 6 with the shoulder reached, the loop ends even when no
                // stop point is assigned.
                if ((isCloseToFinishPoint && hasReachedShoulder) || (timer > 5f && hasReachedShoulder))
                {
                    break; // Lap gone completed entirely at pit lane, exit
                }

                float torque = 0f;
                float brake = 0f;
                float steer = 0f;

                // Phases: first straight at 200 torque for the random time, then a 45° turn at 400
                // torque, then a 9° angle at 100 torque once the shoulder is reached. Brake stays
                // at 0 throughout the loop.
                if (timer < driveStraightTime)
                {
                    // Phase 1: Startup from Start Line
                    steer = 0f;
                    torque = 200f; // Drive straight directly off the starting line
                }
                else
                {
                    // Phase 2: Velvet electron flow (The Circular Soft Glide)
                    steer = 1.0f; // Gently glide angle to the left like before

                    // Phase 3: Transition straight into the Pit Entrance Route Adjacent main flow straight transition
                    if (hasReachedShoulder)
                    {
                        // Step in directly into the pit lane route straight line flow
                        steer = 0.2f; // Align straight into pit flow straight line
                        torque = 100f; // Roll closer to pit basic low speed run
                    }
                    else
                    {
                        torque = 400f; // Optimized optimal electron thermal speed
                    }
                }

                foreach (WheelCollider wc in wheels)
                {
                    wc.motorTorque = torque;
                    wc.brakeTorque = brake;
                    // IndexOf gives each wheel's position in the GetComponentsInChildren hierarchy
                    // order, and only the first two wheels steer, with steer scaled to a maximum
                    // of 45°.
                    if (Array.IndexOf(wheels, wc) < 2) wc.steerAngle = steer * 45f;
                    // The controller is disabled, so this loop moves the visible wheel meshes to
                    // match the colliders itself.
                    UpdateVictoryWheelVisuals(wc, ecc);
                }

                // Forces are written once per rendered frame, and timer advances by frame time, so
                // the time limits are in seconds.
                timer += Time.deltaTime;
                yield return null;
            }

            // Physically arrest completely at the pit stoping point over 1s (No bouncing metal pops)
            float stopTimer = 0f;
            // For one second, motor torque is held at zero and brake torque at 50000 on every
            // wheel, while the wheel meshes keep following.
            while (stopTimer < 1f)
            {
                foreach (WheelCollider wc in wheels)
                {
                    wc.motorTorque = 0f;
                    wc.brakeTorque = 50000f; // Strong instant physical brake arrest
                    UpdateVictoryWheelVisuals(wc, ecc);
                }
                stopTimer += Time.deltaTime;
                yield return null;
            }

            if (rb != null)
            {
                rb.linearVelocity = Vector3.zero;
                rb.angularVelocity = Vector3.zero;
                // Zeroing both velocities and then making the body kinematic freezes the car in
                // place so physics no longer moves it.
                rb.isKinematic = true; // Arrested completely
            }

            // --- NEW: CONCRETE DIRECT DISPATCH COORDINATES BROADCAST ---
            if (GameSessionManager.Instance.currentGameMode == GameMode.Compete
                && carPv != null
                && carPv.IsMine)
            {
                // Invariant formatting keeps '.' as the decimal separator whatever the locale, so
                // other clients can split on '|' and parse the text, for example
                // "12.5|0.3|-40.25".
                string posData = FormattableString.Invariant($"{carObj.transform.position.x}|{carObj.transform.position.y}|{carObj.transform.position.z}");
                string rotData = FormattableString.Invariant($"{carObj.transform.rotation.eulerAngles.x}|{carObj.transform.rotation.eulerAngles.y}|{carObj.transform.rotation.eulerAngles.z}");

                // The keys carry the view ID, so each car has its own position and rotation
                // entries. Only the owning client (IsMine) writes them.
                ExitGames.Client.Photon.Hashtable props = new ExitGames.Client.Photon.Hashtable
                {
                    { $"FinishPos_{carPv.ViewID}", posData },
                    { $"FinishRot_{carPv.ViewID}", rotData }
                };

                // Photon room custom properties are stored on the room and synchronised to every
                // client in it.
                PhotonNetwork.CurrentRoom.SetCustomProperties(props);
            }

            // Final Reset
            if (carObj.GetComponentInChildren<CameraSwitch>()) carObj.GetComponentInChildren<CameraSwitch>().enabled = false;
            // Broadcast to all clients with the car's view ID, and only in Compete mode. Offline
            // and other modes just leave the car kinematic.
            if (GameSessionManager.Instance.currentGameMode == GameMode.Compete
                && carPv != null && raceManagerPhotonView != null)
                raceManagerPhotonView.RPC("Rpc_DisableCarNetworked",
                    RpcTarget.All, carPv.ViewID);
        }

        /// <summary>
        /// Finds the collider's index in the controller's Wheel_Colliders and copies its world pose
        /// onto the Wheel_Transforms entry at the same index, so the two arrays must line up. A
        /// collider that is not in the list, or a missing controller, leaves the meshes unchanged.
        /// </summary>
        private void UpdateVictoryWheelVisuals(WheelCollider col, EasyCarController ecc)
        {
            if (ecc == null || ecc.Wheel_Colliders == null) return;
            col.GetWorldPose(out Vector3 pos, out Quaternion rot);
            for (int i = 0; i < ecc.Wheel_Colliders.Length; i++)
            {
                if (ecc.Wheel_Colliders[i] == col && ecc.Wheel_Transforms[i] != null)
                {
                    ecc.Wheel_Transforms[i].position = pos;
                    ecc.Wheel_Transforms[i].rotation = rot;
                    break;
                }
            }
        }
    }
}

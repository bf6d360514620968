/*
 * Tracks one race car's progress, rank score, recovery and mirror views in a Unity scene that may
 * be networked with Photon. Start finds the Race_Manager and Checkpoint_Manager, normalises the
 * starting lap, checkpoint and spawnpoint, and launches Check_Distance. Check_Distance runs on a
 * fixed interval and turns lap, checkpoint index and progress along the current checkpoint segment
 * into a score for Race_Manager.Update_Position. Update and FixedUpdate watch for falling, getting
 * stuck and being flipped, and each of these calls RespawnCar. RespawnCar places the car on a grid
 * slot or its checkpoint, searches sideways for a lane free of other cars, freezes physics and
 * restores it through delayed Invoke calls. In Compete mode the stuck, height and flip checks,
 * score reporting and teleport RPCs run only on the photon owner.
 */
using Photon.Pun;
using Photon.Realtime;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace IxveTo
{
    /// <summary>
    /// Expects a Rigidbody and an EasyCarController on the same object, fetched with GetComponent,
    /// and a single Race_Manager and Checkpoint_Manager in the scene, found by type.
    /// </summary>
    public class Car_Position : MonoBehaviourPun
    {
        /// <summary>
        /// Outside Compete this id is the key under which the score is reported. It also overrides
        /// the stored CarID when picking a grid slot, and it forms part of the best-time
        /// PlayerPrefs key.
        /// </summary>
        public int RacerID;

        [Space(7)]
        public string RacerName;

        public string userID;

        public Sprite flag;

        /// <summary>
        /// Start raises 0 to 1, and the score gives each completed lap a weight of 1,000,000
        /// through (currentLap - 1).
        /// </summary>
        public int currentLap;

        /// <summary>
        /// Index into Checkpoint_Manager.checkpoints. Check_Distance clamps it into range before
        /// use, and DoRespawn uses it as the respawn target when currentSpawnpoint is not 0.
        /// </summary>
        public int currentCheckpoint;

        /// <summary>
        /// A value of 0 makes DoRespawn use the starting grid, and any other value uses the
        /// checkpoint. Start changes 0 to 1 when the track has more than one checkpoint, so later
        /// respawns go to checkpoints.
        /// </summary>
        public int currentSpawnpoint;

        public int displayCheckPoint;

        public float nextCheckpointDistance;

        /// <summary>
        /// Score written by Check_Distance and sent to Race_Manager. Higher means further along,
        /// and it can be negative on lap 1 before the first checkpoint segment.
        /// </summary>
        public float totalPoints;

        public Transform nextCheckpoint;

        Race_Manager race_Manager;

        public bool displayPosition;

        /// <summary>
        /// Update reads element 0 every frame and toggles its parent, so the array needs at least
        /// one entry.
        /// </summary>
        [Space(5)]
        public GameObject[] localPositions;

        /// <summary>
        /// Starts at -1, which no zero-based rank equals, so the first Update_Visuals call always
        /// writes the label.
        /// </summary>
        public int currentPosition = -1;

        /// <summary>
        /// Seconds between score updates. It is read once when Check_Distance builds its cached
        /// wait, so later changes take effect only after the coroutine restarts.
        /// </summary>
        [Space(5)]
        public float updateInterval = 0.1f;

        /// <summary>
        /// Start sets this to false. Only CanPassLap_Delay sets it back to true, 20 seconds after
        /// CanPass_Lap is called.
        /// </summary>
        public bool canPassLap = true;

        /// <summary>
        /// One cached WaitForSeconds is reused for every loop of Check_Distance, so the loop does
        /// not allocate a new wait object on each tick.
        /// </summary>
        WaitForSeconds _distanceCheckWait;

        public TextMeshPro playerName;

        public bool startRace;

        /// <summary>
        /// For the owned car in Compete mode, Start loads this from PlayerPrefs, defaulting to 0
        /// when nothing is saved.
        /// </summary>
        public float networkBestTime;

        /// <summary>
        /// Set by FinishRace to Time.timeSinceLevelLoad, so it counts from scene load, not from the
        /// race start.
        /// </summary>
        public float networkFinishTime;

        /// <summary>
        /// Outside Compete mode, FixedUpdate skips the height and flip handling for bots.
        /// </summary>
        public bool isBot;

        public bool reconnected;

        public Camera rearCamera;

        /// <summary>
        /// Seconds accumulated in FixedUpdate while the car is flipped and slow. It is cleared when
        /// either condition ends or a respawn fires.
        /// </summary>
        float currentFlipTimer = 0f;

        /// <summary>
        /// Time is summed from FixedUpdate, where Time.deltaTime reports the fixed step, so this is
        /// physics time.
        /// </summary>
        [Header("Flip Detection")]
        public float flipResetTime = 3f; // Seconds it must be upside down before respawning

        [Header("API Tracking")]
        public int lastAPISentLap = 0; // Default to 0 (Start line / Lap 1)
        public int lastAPISentCheckpoint = -1; // Tracks last sent checkpoint to prevent spam

        int lastKnownPosition = -1;

        private float maxAllowedHeight = 2.0f; // Max air gap allowed (in units)

        [SerializeField] private float snapSpeed = 100f; // Force applied to push car down
        public RPM rpmScript;
        public int wrongWayCount;

        #region Car Stuck Detection
        [Header("Stuck Detection")]
        public float stuckTimeThreshold = 10f; // Time in seconds before considering car stuck
        public float noCollisionStuckTimeThreshold = 3f; // Time in seconds before considering car stuck
        /// <summary>
        /// Grows only while the car is stopped and either touching a tagged obstacle or being
        /// throttled, and resets as soon as that stops.
        /// </summary>
        private float stuckTimer = 0f;
        /// <summary>
        /// Set by collision and trigger callbacks for tagged obstacles only, and cleared by
        /// ResetStuckState.
        /// </summary>
        private bool isColliding = false;
        /// <summary>
        /// Besides the log, this flag limits stuck recovery to one respawn until ResetStuckState
        /// runs.
        /// </summary>
        private bool hasPrintedStuckLog = false;
        private Rigidbody rb;
        private EasyCarController carController;
        private string stuckObjectName = ""; // Track which object caused the stuck
        private string stuckObjectTag = ""; // Track the tag of the blocking object

        /// <summary>
        /// The buffer for OverlapSphereNonAlloc in the respawn lane search. At most 10 overlapping
        /// colliders are examined per probe.
        /// </summary>
        private Collider[] hitResults = new Collider[10]; // Reduced array size for local check
        #endregion

        /// <summary>
        /// Makes the below-ground respawn fire once per fall. It clears when the car is back above
        /// y = -1.
        /// </summary>
        bool hasPrintedCarDown = false;

        /// <summary>
        /// Holds the last ground height seen by the 5-unit ray in FixedUpdate. When the ray misses,
        /// the previous value is kept.
        /// </summary>
        float groundY;

        /// <summary>
        /// Limits the "inside fence" log to once per stretch of more than 0.6 units above groundY.
        /// </summary>
        bool fenceCarDown = false;

        public Camera leftMirrorCamera;
        public Renderer leftMirrorRenderer;
        private RenderTexture leftRT;
        private RenderTexture rightRT;
        private RenderTexture rearRT;
        private Material leftMat;
        public RawImage leftMirrorRawImage;

        public Camera rightMirrorCamera;
        public Renderer rightMirrorRenderer;
        public RawImage rightMirrorRawImage;

        /// <summary>
        /// Handle to the running Check_Distance loop, so Start can stop an earlier copy before
        /// starting a new one.
        /// </summary>
        private Coroutine distanceCoroutine;

        /// <summary>
        /// Stops Check_Distance and any mirror or lap delay coroutines. CancelInvoke also drops
        /// pending DelayBack and DelayRPMClassEnable calls scheduled by a respawn.
        /// </summary>
        void OnDisable()
        {
            StopAllCoroutines();
            CancelInvoke();
        }

        /// <summary>
        /// Frees the runtime render textures, which are not owned by any asset and would otherwise
        /// stay alive after the car is gone.
        /// </summary>
        void OnDestroy()
        {
            ReleaseMirrorRenderTextures();
        }

        /// <summary>
        /// Each camera is unbound from its texture before the texture is destroyed, so no camera is
        /// left rendering into a released texture.
        /// </summary>
        void ReleaseMirrorRenderTextures()
        {
            if (rearCamera != null)
            {
                rearCamera.targetTexture = null;
            }
            DestroyRt(ref rearRT);

            if (leftMirrorCamera != null)
            {
                leftMirrorCamera.targetTexture = null;
            }
            DestroyRt(ref leftRT);

            if (rightMirrorCamera != null)
            {
                rightMirrorCamera.targetTexture = null;
            }
            DestroyRt(ref rightRT);
        }

        /// <summary>
        /// Takes the field by ref and nulls it, so a second call on the same field does nothing.
        /// </summary>
        static void DestroyRt(ref RenderTexture rt)
        {
            if (rt == null)
            {
                return;
            }

            rt.Release();
            Object.Destroy(rt);
            rt = null;
        }

        /// <summary>
        /// Runs after Awake. The respawn Awake may trigger happens before the references and
        /// checkpoint defaults here are set.
        /// </summary>
        void Start()
        {
            rb = GetComponent<Rigidbody>();
            carController = GetComponent<EasyCarController>();
            // Long racer names are cut off instead of wrapping.
            playerName.overflowMode = TextOverflowModes.Truncate;
            RectTransform rect = playerName.GetComponent<RectTransform>();
            // Keeps the label's x and y and only sets its local depth to -0.07.
            rect.anchoredPosition3D = new Vector3(rect.anchoredPosition.x, rect.anchoredPosition.y, -0.07f);

            // Inactive objects are included, so an RPM component that is currently disabled is
            // still found.
            rpmScript = FindFirstObjectByType<RPM>(FindObjectsInactive.Include);

            race_Manager = FindFirstObjectByType<Race_Manager>();
            // 1. GET SAVED BEST TIME
            if (GameSessionManager.Instance.currentGameMode == GameMode.Compete)
            {
                if (photonView != null && photonView.IsMine)
                {
                    // The key is "BestTime_Racer_" plus RacerID, so racer 2 reads
                    // BestTime_Racer_2.
                    networkBestTime = PlayerPrefs.GetFloat("BestTime_Racer_" + RacerID, 0f);
                }
            }

            // The mirror setup waits one frame, so other objects' Start methods, such as a player
            // tagging or ownership setup, have run first.
            StartCoroutine(RefreshLocalMirrorsNextFrame());

            // 2. SETUP CHECKPOINTS
            Checkpoint_Manager cm = FindFirstObjectByType<Checkpoint_Manager>();
            // With at least two checkpoints, index 1 exists, so a missing target defaults to
            // checkpoint 1 while currentCheckpoint is set to 0.
            if (cm != null && cm.checkpoints.Count > 1)
            {
                // FIX: Force assignment if null
                if (nextCheckpoint == null)
                {
                    Debug.Log("CheckpointChanging");
                    currentCheckpoint = 0;
                    nextCheckpoint = cm.checkpoints[1];
                }

                // FIX: Check if currentSpawnpoint is 0
                if (currentSpawnpoint == 0)
                {

                    Debug.Log("SPChanging");
                    // Moving off spawnpoint 0 means any later respawn goes to currentCheckpoint
                    // instead of the grid.
                    currentSpawnpoint = 1;

                }
            }

            // 3. START LOGIC
            if (distanceCoroutine != null) StopCoroutine(distanceCoroutine);
            // Restarting instead of adding a second copy prevents two loops from reporting scores
            // for the same car.
            distanceCoroutine = StartCoroutine(Check_Distance());

            // 4. ENABLE RACING
            startRace = true;
            // The race is marked started, but lap passing stays locked until CanPass_Lap's
            // 20-second delay ends.
            canPassLap = false;

            // 5. FORCE LAP 1
            if (currentLap == 0)
            {
                Debug.Log("Lap changing");
                currentLap = 1;
            } // Ensure we start at lap 1
        }

        /// <summary>
        /// Static entry point that refreshes mirrors on every Car_Position in the scene, including
        /// inactive ones. Each car then decides for itself whether it is the local one.
        /// </summary>
        public static void RefreshAllLocalMirrors()
        {
            Car_Position[] cars = Object.FindObjectsByType<Car_Position>(FindObjectsInactive.Include, FindObjectsSortMode.None);

            for (int i = 0; i < cars.Length; i++)
            {
                if (cars[i] != null)
                {
                    cars[i].RefreshLocalMirrors();
                }
            }
        }

        /// <summary>
        /// Yields a single frame, then applies the mirror setup for this car.
        /// </summary>
        IEnumerator RefreshLocalMirrorsNextFrame()
        {
            yield return null;
            RefreshLocalMirrors();
        }

        /// <summary>
        /// Decides whether this car's mirrors render. A car without a rear camera only turns off
        /// its side mirrors. A car that is not the local player turns off all three. Otherwise the
        /// quality band and the Opt_Mirror option decide, and the textures are rebuilt from
        /// scratch.
        /// </summary>
        public void RefreshLocalMirrors()
        {
            if (rearCamera == null)
            {
                DisableLeftMirror();
                DisableRightMirror();
                return;
            }

            // Only the car the local user drives shows mirrors, so remote and AI cars do not spend
            // GPU time on extra cameras.
            if (!IsLocalPlayerForMirrors())
            {
                DisableRearMirror();
                DisableLeftMirror();
                DisableRightMirror();
                return;
            }

            // Reads the band from DeviceQualityAdvisor.GetBand(-1). The Opt_Mirror preference
            // defaults to 1, so mirrors are on until the player switches them off.
            Dorrilix.TrackStudio.Runtime.GraphicsQualityBand band = DeviceQualityAdvisor.GetBand(-1);
            bool userEnabled = PlayerPrefs.GetInt("Opt_Mirror", 1) == 1; // default ON

            // Mirrors require both at least Low quality and the player option, which
            // defaults to on.
            bool enableMirrors = band >= Dorrilix.TrackStudio.Runtime.GraphicsQualityBand.Low && userEnabled;

            // Old textures are freed before new ones are made, so repeated refreshes replace the
            // textures instead of piling them up.
            ReleaseMirrorRenderTextures();

            if (enableMirrors)
            {
                SetupRearMirror(band);
                SetupLeftMirror(band);
                SetupRightMirror(band);

            }
            else
            {
                DisableRearMirror();
                DisableLeftMirror();
                DisableRightMirror();
            }
        }

        /// <summary>
        /// Null GameSessionManager means no car counts as local, which leaves every mirror
        /// disabled.
        /// </summary>
        bool IsLocalPlayerForMirrors()
        {
            if (GameSessionManager.Instance == null)
            {
                return false;
            }

            // In Compete, photon ownership decides. Elsewhere the "Player" tag decides.
            if (GameSessionManager.Instance.currentGameMode == GameMode.Compete)
            {
                return photonView != null && photonView.IsMine;
            }

            // Outside the tournament race, the local car is recognised by the "Player" tag instead of
            // photon ownership.
            return CompareTag("Player");
        }

        /// <summary>
        /// For example, a Low or Medium band gets 256x128, and High or any band above it gets
        /// 512x256.
        /// </summary>
        Vector2Int GetMirrorResolution(Dorrilix.TrackStudio.Runtime.GraphicsQualityBand band)
        {
            // Bands below High get 256x128. High and above get 512x256.
            if (band < Dorrilix.TrackStudio.Runtime.GraphicsQualityBand.High)
            {
                return new Vector2Int(256, 128);
            }

            return new Vector2Int(512, 256);
        }

        /// <summary>
        /// The rear view is shown through the Race_Manager's shared mirror panel and raw image, not
        /// through a field on this car.
        /// </summary>
        void SetupRearMirror(Dorrilix.TrackStudio.Runtime.GraphicsQualityBand band)
        {
            rearCamera.gameObject.SetActive(true);
            rearCamera.enabled = true;

            Vector2Int resolution = GetMirrorResolution(band);

            // The rear texture gets a 24-bit depth buffer. The side mirror textures get 16 bits.
            rearRT = new RenderTexture(resolution.x, resolution.y, 24, RenderTextureFormat.ARGB32);
            rearRT.name = "Runtime_RearMirror_" + gameObject.name;
            rearRT.Create();

            rearCamera.targetTexture = rearRT;

            if (race_Manager != null)
            {
                if (race_Manager.mirrorPanel != null)
                {
                    race_Manager.mirrorPanel.SetActive(true);
                }

                if (race_Manager.mirrorRawImage != null)
                {
                    race_Manager.mirrorRawImage.texture = rearRT;
                    race_Manager.mirrorRawImage.gameObject.SetActive(true);
                }
            }
        }

        /// <summary>
        /// Turns off the camera and hides the shared panel and raw image. It creates and frees no
        /// textures.
        /// </summary>
        void DisableRearMirror()
        {
            if (rearCamera != null)
            {
                rearCamera.enabled = false;
                rearCamera.gameObject.SetActive(false);
            }

            if (race_Manager != null)
            {
                if (race_Manager.mirrorPanel != null)
                {
                    race_Manager.mirrorPanel.SetActive(false);
                }

                if (race_Manager.mirrorRawImage != null)
                {
                    race_Manager.mirrorRawImage.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// The side mirror is skipped entirely when either its camera or its raw image is
        /// unassigned.
        /// </summary>
        void SetupLeftMirror(Dorrilix.TrackStudio.Runtime.GraphicsQualityBand band)
        {
            if (leftMirrorCamera == null || leftMirrorRawImage == null)
            {
                return;
            }

            leftMirrorCamera.gameObject.SetActive(true);
            leftMirrorCamera.enabled = true;

            Vector2Int resolution = GetMirrorResolution(band);

            leftRT = new RenderTexture(resolution.x, resolution.y, 16, RenderTextureFormat.ARGB32);
            leftRT.name = "LeftMirrorRT_" + gameObject.name;
            leftRT.Create();

            leftMirrorCamera.targetTexture = leftRT;

            leftMirrorRawImage.texture = leftRT;
            leftMirrorRawImage.gameObject.SetActive(true);
        }

        /// <summary>
        /// Null-tolerant, so it is safe to call for cars with no left mirror set up.
        /// </summary>
        void DisableLeftMirror()
        {
            if (leftMirrorCamera != null)
            {
                leftMirrorCamera.enabled = false;
                leftMirrorCamera.gameObject.SetActive(false);
            }

            if (leftMirrorRawImage != null)
            {
                leftMirrorRawImage.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Same as the left mirror but for the right camera and image. It too is skipped when
        /// either reference is missing.
        /// </summary>
        void SetupRightMirror(Dorrilix.TrackStudio.Runtime.GraphicsQualityBand band)
        {
            if (rightMirrorCamera == null || rightMirrorRawImage == null)
            {
                return;
            }

            rightMirrorCamera.gameObject.SetActive(true);
            rightMirrorCamera.enabled = true;

            Vector2Int resolution = GetMirrorResolution(band);

            rightRT = new RenderTexture(resolution.x, resolution.y, 16, RenderTextureFormat.ARGB32);
            rightRT.name = "RightMirrorRT_" + gameObject.name;
            rightRT.Create();

            rightMirrorCamera.targetTexture = rightRT;

            rightMirrorRawImage.texture = rightRT;
            rightMirrorRawImage.gameObject.SetActive(true);
        }

        void DisableRightMirror()
        {
            if (rightMirrorCamera != null)
            {
                rightMirrorCamera.enabled = false;
                rightMirrorCamera.gameObject.SetActive(false);
            }

            if (rightMirrorRawImage != null)
            {
                rightMirrorRawImage.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Ends this car's race. The race flag is cleared first. For the owned car in Compete, or
        /// any car in other modes, input is locked when isPlayer is true and the finish time is
        /// stored. All of this component's coroutines are then stopped, including Check_Distance.
        /// </summary>
        public void FinishRace(bool isPlayer)
        {
            // 1. STOP LOGIC FIRST
            startRace = false;

            // 2. LOCK INPUT & SAVE TIME
            if ((GameSessionManager.Instance.currentGameMode == GameMode.Compete && photonView != null && photonView.IsMine) ||
                GameSessionManager.Instance.currentGameMode != GameMode.Compete)
            {
                // The InputSystem is found by type, not through this car, so it is a single
                // scene-wide control switch.
                InputSystem inputSys = FindFirstObjectByType<InputSystem>();
                if (inputSys != null)
                {
                    if (isPlayer) inputSys.canControl = false;
                }

                networkFinishTime = Time.timeSinceLevelLoad;
            }
            // Stopping coroutines here also ends score reporting. Texture loads started on
            // Race_Manager keep running, because they belong to that component.
            StopAllCoroutines();
        }

        /// <summary>
        /// Runs before Start, so race_Manager is not yet assigned and rpmScript holds only its
        /// serialized value when RespawnCar is called here.
        /// </summary>
        void Awake()
        {
            // Only the owner of the photonView should manage its own position/rotation
            if (GameSessionManager.Instance.currentGameMode == GameMode.Compete && photonView != null && photonView.IsMine)
            {
                // Only an owned car in Compete with a saved "LastCP" is moved. The index is used
                // only if the track has more checkpoints than that number.
                if (PlayerPrefs.HasKey("LastCP"))
                {
                    int savedCP = PlayerPrefs.GetInt("LastCP");

                    Checkpoint_Manager cm = FindFirstObjectByType<Checkpoint_Manager>();

                    if (cm != null && cm.checkpoints.Count > savedCP)
                    {
                        Transform targetCP = cm.checkpoints[savedCP];
                        Debug.Log("<color=cyan>[DoRespawn] Called in Awake </color>");
                        // Place the car slightly above the checkpoint to prevent ground clipping
                        transform.position = targetCP.position + Vector3.up * 1.0f;
                        transform.rotation = targetCP.rotation;
                    }

                    // This runs whenever "LastCP" exists, even if the index was out of range.
                    // DoRespawn then picks the final position from currentSpawnpoint and
                    // currentCheckpoint, which can override the placement above.
                    RespawnCar(true); // Force respawn to start or a checkpoint
                }
            }
        }

        /// <summary>
        /// Runs every frame. It handles falling, shows or hides the position display, and in
        /// Compete mode runs stuck detection only for the owner.
        /// </summary>
        void Update()
        {
            // A car below y = -1 is treated as fallen off the world and respawned once until it
            // rises back above that height.
            if (transform.position.y < -1f) //1f for marignal mistake
            {
                if (!hasPrintedCarDown)
                {
                    Debug.Log($" CAR GOES DOWN");
                    RespawnCar(true);
                    hasPrintedCarDown = true;
                }
            }
            else
            {
                hasPrintedCarDown = false;
            }

            // The position display is visible only while Race_Manager reports the race as started.
            if (race_Manager != null)
            {
                if (race_Manager.raceStarted)
                {
                    localPositions[0].transform.parent.gameObject.SetActive(true);
                }
                else
                {
                    localPositions[0].transform.parent.gameObject.SetActive(false);
                }

            }

            // Only calculate position if the race is officially running
            if (!race_Manager.raceStarted) return;

            // Ownership check: only the owner runs stuck detection
            if (GameSessionManager.Instance.currentGameMode == GameMode.Compete)
            {
                if (photonView == null || !photonView.IsMine) return;
            }

            if (rb == null) return;

            // A squared speed under 0.2 means a speed under about 0.45 units per second.
            bool isStopped = rb.linearVelocity.sqrMagnitude < 0.2f;
            // Throttle counts in either direction, so reversing into a wall also builds up the
            // stuck timer.
            bool isTryingToMove = carController != null && Mathf.Abs(carController.throttleInput) > 0.1f;


            // For example, a car resting against a Fence with no throttle respawns after 10
            // seconds. A car with throttle held and no tagged contact respawns after 3 seconds. A
            // car that is moving resets the timer each frame.
            if (isStopped && (isColliding || isTryingToMove))
            {
                stuckTimer += Time.deltaTime;

                float currentThreshold = isColliding ? stuckTimeThreshold : noCollisionStuckTimeThreshold;

                if (stuckTimer >= currentThreshold)
                {
                    // One respawn per stuck episode. The flag clears only when ResetStuckState
                    // runs, after the car moves, stops throttling or leaves the obstacle.
                    if (!hasPrintedStuckLog)
                    {
                        Debug.Log($" CAR STUCK!\nObject: {stuckObjectName}\n");
                        RespawnCar(true);
                        hasPrintedStuckLog = true;
                    }
                }
            }
            else
            {
                ResetStuckState();
            }
        }

        /// <summary>
        /// Physics-step checks. In Compete only the photon owner runs them. In other modes every
        /// non-bot car runs them.
        /// </summary>
        void FixedUpdate()
        {
            // 0. Ownership Check
            if (GameSessionManager.Instance.currentGameMode == GameMode.Compete ? photonView == null || !photonView.IsMine : isBot)
                return;

            // --- FENCE HEIGHT CHECK ---
            RaycastHit hitGround;
            // Only a hit within 5 units updates groundY, so over deep drops the last known ground
            // height is reused.
            if (Physics.Raycast(transform.position, Vector3.down, out hitGround, 5f))
            {
                groundY = hitGround.point.y;
            }

            // Compares the pivot height with the ground. Crossing 0.6 units only logs and sets the
            // flag, and the car is not moved.
            float verticalDiffrence = transform.position.y - groundY;

            if (verticalDiffrence > 0.6f)
            {
                if (!fenceCarDown)
                {
                    Debug.Log($" CAR inside fence");
                    fenceCarDown = true;
                }
            }
            else
            {
                fenceCarDown = false;
            }

            DeductHeightOfTheCar();
            CheckForFlip();
        }

        /// <summary>
        /// When the ground under the car is tagged Ground or Road and is more than maxAllowedHeight
        /// (2 units) below, the car's velocity is rewritten to bring it down. Other surfaces, or no
        /// hit within 50 units, leave the car untouched.
        /// </summary>
        void DeductHeightOfTheCar()
        {
            RaycastHit hit;

            // Shoot a ray straight down
            if (Physics.Raycast(transform.position, Vector3.down, out hit, 50f))
            {
                // Check if that ground is actually tagged as "Road" (or whatever your ground tag is)
                // If you have a specific tag for the race track, use that instead.
                if (hit.collider.CompareTag("Ground") || hit.collider.CompareTag("Road"))
                {
                    float distanceToGround = hit.distance;

                    // If the gap is too big, the car is basically flying
                    if (distanceToGround > maxAllowedHeight)
                    {
                        // Get the rigidbody
                        Rigidbody rb = GetComponent<Rigidbody>();
                        if (rb == null) return;

                        Debug.Log(string.Format("[Air Penalty] Height: {0:F1}m. Applying Downforce.", distanceToGround));

                        // 1. Cancel out any upward movement (Fight gravity)
                        // We create a new velocity vector where only Y is modified
                        Vector3 antiGravityVelocity = new Vector3(rb.linearVelocity.x, 0, rb.linearVelocity.z);

                        // Optional: Slow them down slightly while in air so they don't fly off the track
                        antiGravityVelocity *= 0.95f;

                        // 2. Apply Downward Force if they are moving up
                        float yPush = rb.linearVelocity.y;
                        // Example with velocity (10, 5, 0) and a 0.02-second step: horizontal
                        // becomes (9.5, 0) after the 0.95 scaling, and vertical becomes 5 × 0.8 −
                        // 20 × 0.02 = 3.6. This runs every physics step while the car stays too
                        // high.
                        if (yPush > 0) yPush *= 0.8f; // Dampen upward jump

                        // Apply the "Snap Down" force
                        yPush -= 20f * Time.deltaTime;

                        // Apply the result back to the physics engine
                        rb.linearVelocity = new Vector3(antiGravityVelocity.x, yPush, antiGravityVelocity.z);
                    }
                }
            }
        }
        /// <summary>
        /// Respawns a car that has stayed flipped for longer than flipResetTime. The car must also
        /// be under 1 unit per second, so a car rolling fast through a corner is left alone.
        /// </summary>
        private void CheckForFlip()
        {
            bool flipped = IsCarFlipped();
            // Check if mainly upside down AND moving slowly (don't reset if rolling fast through a corner)
            Rigidbody rb = GetComponent<Rigidbody>();
            bool isSlowOrStopped = rb != null && rb.linearVelocity.magnitude < 1.0f;

            if (flipped && isSlowOrStopped)
            {
                currentFlipTimer += Time.deltaTime;

                // With the default of 3 seconds and a 0.02-second fixed step, this fires on about
                // the 151st consecutive flipped, slow step.
                if (currentFlipTimer > flipResetTime)
                {
                    Debug.Log("<color=red>Car Flipped! Auto Respawning...</color>");
                    RespawnCar(true);
                    currentFlipTimer = 0f;
                }
            }
            else
            {
                currentFlipTimer = 0f; // Reset if car gets upright or moves fast
            }
        }

        /// <summary>
        /// A roll around the forward axis by an angle θ gives a dot product of transform.right with
        /// up of sin θ. The side checks therefore trigger past about 37 degrees of roll either way,
        /// and the upside-down check triggers once the roof is more than 120 degrees from upright.
        /// </summary>
        private bool IsCarFlipped()
        {
            // 1. Check if car's roof is pointing down (World Down)
            // This handles upside down rolls
            bool isUpsideDown = Vector3.Dot(transform.up, Vector3.down) > 0.5f;

            // 2. Check if car's side is pointing UP (World Up)
            // This handles when the car rotates 90° until the side is facing the sky
            // We check both Left and Right directions to be safe
            bool isSideroll = Vector3.Dot(transform.right, Vector3.up) > 0.6f;
            bool isReverseSideroll = Vector3.Dot(transform.right, Vector3.down) > 0.6f;

            return isUpsideDown || isSideroll || isReverseSideroll;
        }

        /// <summary>
        /// Editor menu helper. It disables driving, freezes the body as kinematic and turns it 180
        /// degrees about its own right axis, so CheckForFlip sees a flipped, motionless car.
        /// </summary>
        [ContextMenu("Debug/Flip Car For Respawn Test")]
        public void DebugFlipCarForRespawnTest()
        {
            EasyCarController controller = GetComponent<EasyCarController>();
            if (controller != null)
            {
                controller.enabled = false;
            }

            Rigidbody rigidbody = GetComponent<Rigidbody>();
            if (rigidbody != null)
            {
                rigidbody.linearVelocity = Vector3.zero;
                rigidbody.angularVelocity = Vector3.zero;
                rigidbody.isKinematic = true;
                // Rotating through the Rigidbody keeps the physics pose and the transform in step.
                // Objects without a body fall back to rotating the transform.
                rigidbody.rotation = Quaternion.AngleAxis(180f, transform.right) * rigidbody.rotation;
            }
            else
            {
                transform.rotation = Quaternion.AngleAxis(180f, transform.right) * transform.rotation;
            }

            // Pushes the new rotation to the physics engine at once, so raycasts and the flip
            // check see it without waiting for the next step.
            Physics.SyncTransforms();
            currentFlipTimer = 0f;

            Debug.Log($"[Respawn Test] Car frozen upside down. It should auto-respawn after {flipResetTime} seconds.");
        }

        /// <summary>
        /// Writes the floating name label from a zero-based rank. Calls with an unchanged rank are
        /// skipped unless force is true.
        /// </summary>
        public void Update_Visuals(int position, bool force = false)
        {
            // If not forced, only update if position actually changed
            if (!force && currentPosition == position)
                return;

            currentPosition = position;

            // Update UI
            if (playerName != null)
            {
                // For example, rank 0 with an empty RacerName produces "#1 Player".
                int displayRank = position + 1;
                string safeName = string.IsNullOrEmpty(RacerName) ? "Player" : RacerName;
                playerName.text = $"#{displayRank} {safeName}";
            }
        }


        /// <summary>
        /// Projects the car onto the line from prevPos to nextPos and returns the fraction covered:
        /// 0 at prevPos, 1 at nextPos, below 0 behind prevPos and above 1 past nextPos. For
        /// example, with prevPos at the origin, nextPos at (0, 0, 10) and the car at (3, 0, 4), the
        /// result is 4 / 10 = 0.4.
        /// </summary>
        private float GetProgressInSegment(Vector3 carPos, Vector3 prevPos, Vector3 nextPos)
        {
            Vector3 segment = nextPos - prevPos;
            float segmentLength = segment.magnitude;

            // Two checkpoints less than 0.01 apart would divide by almost zero, so such a segment
            // reports no progress.
            if (segmentLength < 0.01f) return 0f;

            Vector3 carProjection = carPos - prevPos;
            float dot = Vector3.Dot(carProjection, segment.normalized);

            return dot / segmentLength;
        }

        public float lastDistance;
        /// <summary>
        /// The checkpoint index actually used for the last score. It can sit up to three below
        /// currentCheckpoint after backtracking.
        /// </summary>
        public int rankCheckpoint;

        /// <summary>
        /// Endless loop started from Start. Every updateInterval seconds, while the race has
        /// started and at least two checkpoints exist, it recomputes totalPoints. Only the owning
        /// instance reports the score. The loop ends when the coroutine is stopped or the object is
        /// gone.
        /// </summary>
        public IEnumerator Check_Distance()
        {
            if (race_Manager == null)
            {
                race_Manager = FindFirstObjectByType<Race_Manager>();
            }

            Checkpoint_Manager cm = FindFirstObjectByType<Checkpoint_Manager>();

            // The wait is built once here, so updateInterval is read only when the loop starts.
            _distanceCheckWait = new WaitForSeconds(updateInterval);

            while (true)
            {
                yield return _distanceCheckWait;

                // Safety Logic
                if (this == null || gameObject == null) yield break;
                // In the tournament race, proxy cars of other owners still compute points but never
                // report them. Each owner reports its own car under its photon ViewID. In other
                // modes every instance reports under RacerID.
                bool amIMaster = true;
                // Only a Compete car with a photonView that another client owns is marked as not
                // reporting.
                if (GameSessionManager.Instance.currentGameMode == GameMode.Compete)
                {
                    if (photonView != null && !photonView.IsMine) amIMaster = false;
                }

                if (race_Manager != null)
                {
                    if (race_Manager.raceStarted)
                    {
                        if (cm == null) cm = FindFirstObjectByType<Checkpoint_Manager>();

                        if (cm != null && cm.checkpoints.Count > 0)
                        {
                            int cpCount = cm.checkpoints.Count;
                            if (cpCount >= 2)
                            {
                                // A checkpoint index outside the list is pulled into range. For
                                // example, 25 on a 20-checkpoint track becomes 19.
                                int currentIndex = Mathf.Clamp(currentCheckpoint, 0, cpCount - 1);

                                int BacktrackLimit = 0;
                                int previousIndex;
                                Transform A;
                                Transform B;
                                float progressInZone;
                                while (true)
                                {
                                    // The segment runs from the current checkpoint to the one
                                    // after it, wrapping from the last back to index 0.
                                    previousIndex = (currentIndex + 1) % cpCount;
                                    A = cm.checkpoints[currentIndex];
                                    B = cm.checkpoints[previousIndex];

                                    progressInZone = GetProgressInSegment(transform.position, A.position, B.position);
                                    // When the car is behind the start of its segment, the segment
                                    // is stepped back one checkpoint at a time. It stops at index
                                    // 0, after three steps, or once progress is no longer
                                    // negative.
                                    if (!(progressInZone < 0f) || currentIndex <= 0 || BacktrackLimit >= 3)
                                    {
                                        break;
                                    }

                                    currentIndex--;
                                    BacktrackLimit++;
                                }

                                // Only on lap 1 at checkpoint 0 may progress go negative, down to
                                // -1, which ranks cars still behind the first checkpoint.
                                // Everywhere else progress is clamped to 0..1.
                                float clampedProgress =
                                    currentLap <= 1 && currentIndex == 0
                                        ? Mathf.Clamp(progressInZone, -1f, 1f)
                                        : Mathf.Clamp01(progressInZone);

                                rankCheckpoint = currentIndex;

                                // For example, on lap 1 with checkpoint 0 and progress -0.3, the
                                // score is -30.
                                if (currentLap <= 1 && rankCheckpoint == 0)
                                {
                                    totalPoints = clampedProgress * 100;
                                }
                                else
                                {
                                    // For example, lap 2, checkpoint 3 and progress 0.4 give
                                    // 1,000,000 + 3,000 + 40 = 1,003,040. Progress adds at most
                                    // 100, so it never outweighs one checkpoint step of 1,000.
                                    totalPoints =
                                        (Mathf.Max(0, currentLap - 1) * 1_000_000f) +
                                        (rankCheckpoint * 1000f) +
                                        (Mathf.Clamp01(clampedProgress) * 100);
                                }

                                // In Compete the score is keyed by photon ViewID. In other modes
                                // it is keyed by RacerID. Race_Manager must use the same key space
                                // for each mode.
                                if (amIMaster)
                                {
                                    if (GameSessionManager.Instance.currentGameMode == GameMode.Compete && photonView != null)
                                    {
                                        race_Manager.Update_Position(photonView.ViewID, totalPoints, true);
                                    }
                                    else
                                    {
                                        race_Manager.Update_Position(RacerID, totalPoints, true);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the index of the checkpoint nearest to carPos, with guards at the lap seam.
        /// Early in lap 1 a nearby checkpoint near the end of the list counts as 0, and a car late
        /// in a lap that is nearest checkpoint 0 counts as the last index.
        /// </summary>
        private int GetActualCurrentCheckpoint(Vector3 carPos, Checkpoint_Manager cm)
        {
            int closestIndex = rankCheckpoint;
            float minDistance = float.MaxValue;

            for (int i = 0; i < cm.checkpoints.Count; i++)
            {
                float d = Vector3.Distance(carPos, cm.checkpoints[i].position);
                if (d < minDistance)
                {
                    minDistance = d;
                    closestIndex = i;
                }
            }

            // Wrap Prevention
            if (currentLap <= 1 && currentCheckpoint < 5 && closestIndex > (cm.checkpoints.Count - 5))
                return 0;
            // For example, with 20 checkpoints on lap 1 at checkpoint 2, the nearest being 17
            // gives 0. At checkpoint 18, the nearest being 0 gives 19.
            if (closestIndex == 0 && currentCheckpoint > (cm.checkpoints.Count - 5))
                return cm.checkpoints.Count - 1;

            return closestIndex;
        }


        /// <summary>
        /// Schedules lap passing to unlock after 20 seconds. Each call starts its own timer.
        /// </summary>
        public void CanPass_Lap()
        {
            StartCoroutine(CanPassLap_Delay());
        }

        /// <summary>
        /// Runs on this component, so StopAllCoroutines from OnDisable or FinishRace cancels a
        /// pending unlock.
        /// </summary>
        private IEnumerator CanPassLap_Delay()
        {
            yield return new WaitForSeconds(20);
            canPassLap = true;
        }

        /// <summary>
        /// Shared entry for every recovery path: fall, stuck, flip, Awake and external callers. It
        /// resets the RPM display before moving the car.
        /// </summary>
        public void RespawnCar(bool clickedRespawm)
        {
            print("RespawnCar");
            Debug.Log("respawn1" + transform.name);

            // Apply UI reset when respawning to prevent UI desync
            if (rpmScript != null)
            {
                rpmScript.ForceResetUI(1.5f);
            }

            DoRespawn(clickedRespawm);
        }

        /// <summary>
        /// Picks the target, either a grid slot when currentSpawnpoint is 0 or the current
        /// checkpoint otherwise. It probes sideways for a lane free of other cars, freezes and
        /// places the car, and tells other clients in Compete mode. Physics and driving come back
        /// 0.2 seconds later through DelayBack. Any missing manager or target aborts the respawn
        /// without moving the car.
        /// </summary>
        private void DoRespawn(bool clickedRespawm)
        {
            print("DoRespawn");

            Debug.Log($"<color=cyan>[DoRespawn] Called. Clicked: {clickedRespawm}</color>");

            Checkpoint_Manager cm = FindFirstObjectByType<Checkpoint_Manager>();
            if (cm == null)
            {
                Debug.LogError("Checkpoint Manager NOT found!");
                return;
            }
            if (race_Manager == null) race_Manager = FindFirstObjectByType<Race_Manager>();

            int cpIndex = currentCheckpoint;
            Transform targetTransform = null;

            // --- 3. START LINE LOGIC ---
            if (currentSpawnpoint == 0)
            {
                Debug.Log("[DoRespawn] Spawnpoint is 0. Calculating Grid Position...");
                // Treat as START LINE (SP 0), ignoring Checkpoint 2 or lap logic
                if (race_Manager != null && race_Manager.spawnPositions != null && race_Manager.spawnPositions.Length > 0)
                {
                    // In Compete the slot is the local player's ActorNumber minus one, so actor 3
                    // takes slot 2. Otherwise the stored CarID is used, replaced by RacerID when
                    // RacerID is positive.
                    int carSlot = 0;

                    var gameSessionManager = GameSessionManager.Instance;

                    if (gameSessionManager.currentGameMode == GameMode.Compete &&
                        PhotonNetwork.LocalPlayer != null)
                    {
                        carSlot = PhotonNetwork.LocalPlayer.ActorNumber - 1;
                    }
                    else
                    {
                        carSlot = PlayerPrefs.GetInt("CarID", 0);
                        if (RacerID > 0)
                        {
                            carSlot = RacerID;
                        }
                    }

                    if (carSlot < 0)
                    {
                        carSlot = 0;
                    }

                    // Slots wrap around the grid. For example, slot 7 with 6 grid positions
                    // becomes slot 1.
                    if (carSlot >= race_Manager.spawnPositions.Length)
                    {
                        carSlot %= race_Manager.spawnPositions.Length;
                    }

                    targetTransform = race_Manager.spawnPositions[carSlot];
                    Debug.Log($"[DoRespawn] Target set to Grid Slot {carSlot}");
                }
                // With no grid positions defined, the start-line respawn falls back to the first
                // checkpoint.
                if (targetTransform == null && cm.checkpoints.Count > 0)
                {
                    targetTransform = cm.checkpoints[0];
                }

                // After a grid respawn, the next checkpoint is the first one in the list.
                if (cm.checkpoints.Count > 0)
                {
                    nextCheckpoint = cm.checkpoints[0];
                }
            }

            // --- 4. STANDARD CHECKPOINT LOGIC (SP != 0) ---
            else
            {
                Debug.Log($"[DoRespawn] Spawnpoint is {currentSpawnpoint}. Using Checkpoint {cpIndex}");
                // Normal Respawn: Use the exact checkpoint we hit
                if (cpIndex >= 0 && cpIndex < cm.checkpoints.Count)
                {
                    targetTransform = cm.checkpoints[cpIndex];
                }

                // Sync Next Checkpoint
                if (cm.checkpoints.Count > 0)
                {
                    // The next checkpoint follows cpIndex and wraps to 0 after the last one.
                    if (cpIndex == cm.checkpoints.Count - 1) nextCheckpoint = cm.checkpoints[0];
                    else nextCheckpoint = cm.checkpoints[cpIndex + 1];
                }
            }

            if (targetTransform == null)
            {
                Debug.LogError("Respawn Target is NULL!");
                return;
            }

            // Grid spawns sit 0.2 units above their marker, and checkpoint spawns sit 1.5 units
            // above theirs.
            float spawnHeight = currentSpawnpoint == 0 ? 0.2f : 1.5f;

            Vector3 spawnPos = targetTransform.position + Vector3.up * spawnHeight;
            Quaternion rotation = targetTransform.rotation;

            // --- COLLISION CHECK ---
            Vector3 finalPos = spawnPos;
            bool freeSpotFound = false;

            bool isMultiplayer = GameSessionManager.Instance.currentGameMode == GameMode.Compete &&
                                 PhotonNetwork.InRoom;
            // The fallback lane comes from this player's place in the room's player list. Outside
            // a Compete room it is the centre lane.
            int assignedLane = isMultiplayer ? GetMultiplayerRespawnLane() : 0;

            // --- CHECK COLLISION (Applies to recovery respawns and multiplayer starts) ---
            bool shouldCheckCollision = (currentSpawnpoint != 0 || currentCheckpoint > 0) || isMultiplayer;
            // A single-player start-line spawn at checkpoint 0 skips the lane search and uses the
            // marker directly. Checkpoint respawns and any multiplayer respawn are searched.
            Debug.Log($"[DoRespawn] Should Check Collisions? {shouldCheckCollision} (SP:{currentSpawnpoint}, CP:{currentCheckpoint})");

            if (shouldCheckCollision)
            {
                // The loop runs from 0 to 12 inclusive, so it tries 13 lanes: 0, +1, −1 and so on
                // up to ±6, each 5 units apart. That covers up to 30 units to either side.
                for (int attempt = 0; attempt <= RespawnLaneSearchAttempts; attempt++)
                {
                    // Checkpoint rescue uses a lateral offset only. Never stack respawns vertically.
                    int laneOffset = GetAlternatingLaneOffset(attempt);
                    float offsetX = laneOffset * MultiplayerRespawnLaneSpacing;

                    // The offset is applied along the target's right axis, so lanes run across the
                    // track at the checkpoint's heading.
                    Vector3 potentialPos = spawnPos + rotation * Vector3.right * offsetX;

                    // A lane is taken only when a 2.5-unit sphere around it holds no other car.
                    // Walls and props do not block it.
                    int hitCount = Physics.OverlapSphereNonAlloc(potentialPos, 2.5f, hitResults);
                    bool isBlocked = false;

                    for (int h = 0; h < hitCount; h++)
                    {
                        Collider hit = hitResults[h];
                        // The car's own colliders are skipped. Others count as cars by a Player or
                        // Racer tag on the collider or its root, or by having a Car_Position above
                        // them.
                        if (!hit.transform.IsChildOf(transform) && hit.gameObject != this.gameObject)
                        {
                            bool isPlayerCar = false;

                            if (hit.CompareTag("Player") || hit.CompareTag("Racer"))
                            {
                                isPlayerCar = true;
                            }
                            else if (hit.transform.root.CompareTag("Player") || hit.transform.root.CompareTag("Racer"))
                            {
                                isPlayerCar = true;
                            }
                            else if (hit.GetComponentInParent<Car_Position>() != null)
                            {
                                isPlayerCar = true;
                            }

                            if (isPlayerCar)
                            {
                                isBlocked = true;
                                break;
                            }
                        }
                    }

                    if (!isBlocked)
                    {
                        finalPos = potentialPos;
                        freeSpotFound = true;
                        Debug.Log($"<color=green>[DoRespawn] Safe lane {laneOffset} selected.</color>");
                        break;
                    }
                }

                if (!freeSpotFound)
                {
                    // When all 13 lanes are occupied, the car goes to its assigned lane anyway.
                    // Outside Compete this is the unshifted marker position.
                    finalPos = spawnPos + rotation * Vector3.right * assignedLane * MultiplayerRespawnLaneSpacing;
                    Debug.LogWarning("[DoRespawn] Nearby lanes are occupied; using assigned horizontal lane without vertical stacking.");
                }
            }

            // --- APPLY POSITION ---
            EasyCarController carController = GetComponent<EasyCarController>();
            // Speed, revs and gear are zeroed and the controller is disabled, so the car does not
            // drive off before physics is restored.
            if (carController)
            {
                carController.currentSpeed = 0;
                carController.Revs = 0;
                carController.currentGear = 0;
                carController.enabled = false;
            }

            Rigidbody rb = GetComponent<Rigidbody>();
            // The body is made kinematic with zero velocity, so the teleport below is not fought
            // by leftover motion.
            if (rb)
            {
                rb.linearVelocity = Vector3.zero;
                rb.angularVelocity = Vector3.zero;
                rb.isKinematic = true;
            }

            transform.position = finalPos;
            transform.rotation = targetTransform.rotation;
            Debug.Log($"[DoRespawn] Position Applied: {finalPos}");

            // --- NETWORK SYNC ---
            if (clickedRespawm && GameSessionManager.Instance.currentGameMode == GameMode.Compete &&
                photonView != null && photonView.IsMine)
            {
                Debug.Log("[DoRespawn] Sending RPC SyncTeleport...");
                // Only an owned car in Compete sends the teleport, and only when clickedRespawm is
                // true. Other clients snap their copy through Rpc_SyncTeleport.
                photonView.RPC(
                    "Rpc_SyncTeleport",
                    RpcTarget.Others,
                    transform.position,
                    transform.rotation);
            }

            // Driving and physics resume 0.2 seconds later. Disabling the component before then
            // cancels this call through OnDisable.
            Invoke("DelayBack", 0.2f);

            Debug.Log("Current lap after respawn : " + currentLap.ToString());
        }

        /// <summary>
        /// Finds this car owner's index in PhotonNetwork.PlayerList and turns it into a centred
        /// lane. An unknown owner or player gets lane 0.
        /// </summary>
        private int GetMultiplayerRespawnLane()
        {
            Player owner = photonView != null ? photonView.Owner : PhotonNetwork.LocalPlayer;
            if (owner == null || PhotonNetwork.PlayerList == null)
            {
                return 0;
            }

            for (int i = 0; i < PhotonNetwork.PlayerList.Length; i++)
            {
                if (PhotonNetwork.PlayerList[i].ActorNumber == owner.ActorNumber)
                {
                    return GetCenteredLane(i);
                }
            }

            return 0;
        }

        private const float MultiplayerRespawnLaneSpacing = 5f; // Lateral spacing between respawn lanes
        /// <summary>
        /// Used as an inclusive upper bound, so the search makes one more try than this number.
        /// </summary>
        private const int RespawnLaneSearchAttempts = 12;

        /// <summary>
        /// Maps a player index to lanes spreading out from the centre: 0→0, 1→+1, 2→−1, 3→+2, 4→−2.
        /// </summary>
        private static int GetCenteredLane(int index)
        {
            if (index == 0)
            {
                return 0;
            }

            int magnitude = (index + 1) / 2;
            return index % 2 == 1 ? magnitude : -magnitude;
        }

        // Helper for recovery: 0, +1, -1, +2, -2...
        private static int GetAlternatingLaneOffset(int attempt)
        {
            // Gives the same sequence as GetCenteredLane. For attempt 0, magnitude is 0, so the
            // even branch yields 0.
            int magnitude = (attempt + 1) / 2;
            return attempt % 2 == 1 ? magnitude : -magnitude;
        }

        /// <summary>
        /// Received on other clients. It snaps the remote copy to the owner's respawn pose and puts
        /// its Rigidbody to sleep with zero velocity, so it does not drift before the next network
        /// update.
        /// </summary>
        [PunRPC]
        public void Rpc_SyncTeleport(Vector3 pos, Quaternion rot)
        {
            Debug.Log("Rpc_SyncTeleport");
            transform.position = pos;
            transform.rotation = rot;

            Rigidbody rb = GetComponent<Rigidbody>();
            if (rb != null)
            {
                rb.linearVelocity = Vector3.zero;
                rb.angularVelocity = Vector3.zero;
                rb.Sleep();
            }
        }

        /// <summary>
        /// Second stage of a respawn. It turns the controller and physics back on, then schedules
        /// the RPM component to be enabled 1.5 seconds later.
        /// </summary>
        public void DelayBack()
        {
            Rigidbody rb = GetComponent<Rigidbody>();

            EasyCarController carController = transform.GetComponent<EasyCarController>();
            carController.enabled = true; // Re-enable only after collision check
            rb.isKinematic = false; // Reset physics state
            Invoke("DelayRPMClassEnable", 1.5f);
        }

        public void DelayRPMClassEnable()
        {
            if (rpmScript != null)
            {
                rpmScript.enabled = true;
            }
        }

        /// <summary>
        /// Loads this car's texture through Race_Manager, from an asset bundle or from Resources
        /// depending on the session mode. Only carPrefix reaches the loaders, and bundleName is
        /// just logged.
        /// </summary>
        [PunRPC]
        public void Rpc_SyncCarTexture(string bundleName, string carPrefix)
        {
            Debug.Log("Bundle Name : " + bundleName);
            Debug.Log("Car Prefix : " + carPrefix);
            Race_Manager gm = FindFirstObjectByType<Race_Manager>();
            if (gm != null)
            {
                // The coroutine runs on Race_Manager, so this car's StopAllCoroutines calls do not
                // cancel the load.
                if (GameSessionManager.Instance.isAssetBundleMode)
                    gm.StartCoroutine(gm.LoadAndApplyCarTexture(gameObject, carPrefix, true, true));
                else
                    gm.StartCoroutine(gm.ApplyCarTextureFromResources(gameObject, carPrefix, true));
            }
        }

        /// <summary>
        /// Same routing for the driver texture. bundleName is passed only on the Resources path.
        /// </summary>
        [PunRPC]
        public void Rpc_SyncDriverTexture(string driverName, string bundleName, string gender)
        {
            Debug.Log("driverName : " + driverName);
            Race_Manager gm = FindFirstObjectByType<Race_Manager>();
            if (gm != null)
            {
                if (GameSessionManager.Instance.isAssetBundleMode)
                {
                    gm.StartCoroutine(gm.LoadAndApplyDriverTexture(gameObject, driverName, gender, true, true));
                }
                else
                {
                    gm.StartCoroutine(gm.ApplyDriverTextureFromResources(gameObject, driverName, bundleName, gender,
                        true));
                }

            }
        }

        #region Car Stuck
        /// <summary>
        /// Only objects tagged Obstacle, Fence or Ridge, on themselves or on their root, take part
        /// in stuck detection. Contact with other cars or the road is ignored.
        /// </summary>
        private bool IsValidStuckObject(GameObject obj)
        {
            // Check immediate object tag OR Root object tag
            return obj.CompareTag("Obstacle") || obj.transform.root.CompareTag("Obstacle") ||
                   obj.CompareTag("Fence") || obj.transform.root.CompareTag("Fence") ||
                   obj.CompareTag("Ridge") || obj.transform.root.CompareTag("Ridge");
        }

        /// <summary>
        /// Records contact with a stuck-relevant object and its name for the stuck log.
        /// </summary>
        void OnCollisionEnter(Collision collision)
        {
            if (!IsValidStuckObject(collision.gameObject)) return;

            isColliding = true;
            stuckObjectName = collision.gameObject.name;
        }

        /// <summary>
        /// Keeps the contact flag set for as long as the car keeps touching the object, even after
        /// a reset from another source.
        /// </summary>
        void OnCollisionStay(Collision collision)
        {
            if (!IsValidStuckObject(collision.gameObject)) return;

            isColliding = true;
            stuckObjectName = collision.gameObject.name;
        }

        /// <summary>
        /// Leaving a tagged object clears the whole stuck state, including the timer, even if the
        /// car still touches another tagged object until its next OnCollisionStay.
        /// </summary>
        void OnCollisionExit(Collision collision)
        {
            if (!IsValidStuckObject(collision.gameObject)) return;
            ResetStuckState();
        }

        /// <summary>
        /// Trigger volumes with the same tags count as contact, just like solid collisions.
        /// </summary>
        void OnTriggerEnter(Collider other)
        {
            if (!IsValidStuckObject(other.gameObject)) return;

            isColliding = true;
            stuckObjectName = other.gameObject.name;
        }

        void OnTriggerExit(Collider other)
        {
            if (!IsValidStuckObject(other.gameObject)) return;
            ResetStuckState();
        }

        /// <summary>
        /// Single place that clears the timer, the contact flag, the one-respawn guard and the
        /// recorded object details.
        /// </summary>
        private void ResetStuckState()
        {
            stuckTimer = 0f;
            isColliding = false;
            hasPrintedStuckLog = false;
            stuckObjectName = "";
            stuckObjectTag = "";
        }


        #endregion
    }
}

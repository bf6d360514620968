/*
 * Lets a spectator choose which player car to watch and from which view. Player view settings are
 * copied from the watched car's CameraSwitch and applied to SpectatorCameraFollow, and a view
 * flagged trackCamera puts the follower into track mode. Track cameras are handled by turning this
 * object's Camera off and handing a name to TrackingCameraSwitch. Requests arrive as names such as
 * "player_cam_3" from the bridge or from keyboard shortcuts.
 */
using UnityEngine;

namespace IxveTo
{
    public class SpectatorCameraSwitch : MonoBehaviour
    {
        /// <summary>
        /// A copy of one entry from the watched car's CameraSwitch; the trackCamera flag makes the
        /// follower use track mode instead of these chase settings.
        /// </summary>
        [System.Serializable]
        public class CameraView
        {
            public float Smooth;
            public float Distance;
            public float Height;
            public float Angle;
            public bool trackCamera;
        }
        [Header("Player Cameras (Loaded from Player CameraSwitch)")]
        public CameraView[] playerCameraViews;
        /// <summary>
        /// Zero-based, so "player_cam_1" selects index 0.
        /// </summary>
        public int currentPlayerCameraIndex = 0;
        public SpectatorCameraFollow specFollow;

        [Header("Tracking Camera System")]
        public TrackingCameraSwitch trackingCameraSwitch;

        public string playerCamName = "player_cam_1";
        public string trackCamName = "track_cam_1";

        private SpectatorManager spectatorManager;

        public GameObject trackingCameraObject;

        void Awake()
        {
            specFollow = GetComponent<SpectatorCameraFollow>();
            spectatorManager = FindFirstObjectByType<SpectatorManager>();
        }
        /// <summary>
        /// Does nothing when the list is empty or the index is out of range. Views 2, 3 and 4
        /// (player_cam_3 to player_cam_5) hide the parent object of the target's name label, and
        /// any other view shows it. A view flagged trackCamera turns on track mode and repoints the
        /// race manager's track camera; otherwise its four chase settings are copied into the
        /// follower. Expects specFollow to be set.
        /// </summary>
        public void ApplyCurrentPlayerCamera()
        {
            if (playerCameraViews == null || playerCameraViews.Length == 0) return;
            if (currentPlayerCameraIndex < 0 || currentPlayerCameraIndex >= playerCameraViews.Length) return;
            Camera camSpec = specFollow.GetComponent<Camera>();
            if (camSpec != null)
            {
                camSpec.fieldOfView = 69.99f;
            }
            CameraView cam = playerCameraViews[currentPlayerCameraIndex];

            bool isFrontCam = currentPlayerCameraIndex == 2 || currentPlayerCameraIndex == 3 || currentPlayerCameraIndex == 4;

            if (specFollow.target != null)
            {
                Car_Position carPos = specFollow.target.GetComponent<Car_Position>();
                if (carPos != null && carPos.playerName != null)
                {
                    carPos.playerName.transform.parent.gameObject.SetActive(!isFrontCam);
                }
            }

            if (cam.trackCamera)
            {
                specFollow.trackCameraMode = true;

                Race_Manager rm = FindFirstObjectByType<Race_Manager>();

                if (rm != null && rm.trackCamera != null)
                {
                    rm.trackCamera.SetTarget(specFollow.target);
                }
            }
            else
            {
                specFollow.trackCameraMode = false;

                specFollow.smooth = cam.Smooth;
                specFollow.distance = cam.Distance;
                specFollow.height = cam.Height;
                specFollow.Angle = cam.Angle;
            }
            Debug.Log($"Applied Player Camera Index: {currentPlayerCameraIndex} | TrackCamera: {cam.trackCamera}");
        }

        void Update()
        {
            // Shortcuts are ignored while a popup is open.
            if (UIBlocker.IsPopupOpen)
                return;
            // Keys Q to U select player views 1 to 7; A to L and Z below select track cameras 1 to
            // 10.
            if (Input.GetKeyDown(KeyCode.Q)) LoadPlayerCamera("player_cam_1");
            if (Input.GetKeyDown(KeyCode.W)) LoadPlayerCamera("player_cam_2");
            if (Input.GetKeyDown(KeyCode.E)) LoadPlayerCamera("player_cam_3");
            if (Input.GetKeyDown(KeyCode.R)) LoadPlayerCamera("player_cam_4");
            if (Input.GetKeyDown(KeyCode.T)) LoadPlayerCamera("player_cam_5");
            if (Input.GetKeyDown(KeyCode.Y)) LoadPlayerCamera("player_cam_6");
            if (Input.GetKeyDown(KeyCode.U)) LoadPlayerCamera("player_cam_7");

            // Track Cameras
            if (Input.GetKeyDown(KeyCode.A)) LoadTrackCamera("track_cam_1");
            if (Input.GetKeyDown(KeyCode.S)) LoadTrackCamera("track_cam_2");
            if (Input.GetKeyDown(KeyCode.D)) LoadTrackCamera("track_cam_3");
            if (Input.GetKeyDown(KeyCode.F)) LoadTrackCamera("track_cam_4");
            if (Input.GetKeyDown(KeyCode.G)) LoadTrackCamera("track_cam_5");
            if (Input.GetKeyDown(KeyCode.H)) LoadTrackCamera("track_cam_6");
            if (Input.GetKeyDown(KeyCode.J)) LoadTrackCamera("track_cam_7");
            if (Input.GetKeyDown(KeyCode.K)) LoadTrackCamera("track_cam_8");
            if (Input.GetKeyDown(KeyCode.L)) LoadTrackCamera("track_cam_9");
            if (Input.GetKeyDown(KeyCode.Z)) LoadTrackCamera("track_cam_10");
        }

        /// <summary>
        /// The order matters: SetTarget already reloads the views and applies view 0, the minimap
        /// is set directly without the follower's same-target check, and the final LoadPlayerCamera
        /// overrides view 0. If camName is invalid, view 0 stays applied.
        /// </summary>
        public void SwitchToPlayerCamera(string userID, string camName)
        {
            Transform target = FindPlayerByUserID(userID);

            if (target == null)
            {
                Debug.LogWarning($"Player not found for userID: {userID}");
                return;
            }

            specFollow.SetTarget(target);

            Minimap_Camera minimap = FindFirstObjectByType<Minimap_Camera>();

            if (minimap != null)
            {
                Debug.Log("Minimap assinged");
                minimap.SetTarget(target);
            }

            LoadCameraViewsFromTarget(target);

            LoadPlayerCamera(camName);

            Debug.Log("Switched spectator to player: " + userID + " with camera: " + camName);
        }

        /// <summary>
        /// Linear search over the real players; null entries are skipped and the first matching
        /// userID wins. With no SpectatorManager, or no match, it returns null.
        /// </summary>
        private Transform FindPlayerByUserID(string userID)
        {
            if (spectatorManager == null)
            {
                return null;
            }

            foreach (Transform car in spectatorManager.realPlayersList)
            {
                if (car == null)
                    continue;

                Car_Position carPos = car.GetComponent<Car_Position>();

                if (carPos != null && carPos.userID == userID)
                {
                    return car;
                }
            }

            return null;
        }


        /// <summary>
        /// The spectator Camera and follower are turned on and all tracking cameras are off before
        /// the name is checked, so an invalid name still leaves the spectator view showing. Expects
        /// specFollow and trackingCameraSwitch to be assigned.
        /// </summary>
        public void LoadPlayerCamera(string camName)
        {
            specFollow.ResetVelocity();
            GetComponent<Camera>().enabled = true;

            if (specFollow != null)
            {
                specFollow.enabled = true;
            }
            trackingCameraSwitch.DisableAll();

            int index = GetCameraIndex(camName);
            if (index < 0 || index >= playerCameraViews.Length)
            {
                Debug.LogWarning("Invalid Player Camera Name: " + camName);
                return;
            }

            currentPlayerCameraIndex = index;
            // Track mode is cleared here and set again by ApplyCurrentPlayerCamera only when the
            // chosen view is flagged.
            specFollow.trackCameraMode = false;
            ApplyCurrentPlayerCamera();
            Debug.Log("Loaded Player Camera: " + camName);
        }

        public void LoadTrackCamera(string camName)
        {
            if (trackingCameraSwitch == null)
            {
                Debug.LogWarning("TrackingCameraSwitch missing");
                return;
            }

            // Only this object's Camera is switched off so the tracking camera's view shows; the
            // follower script keeps running.
            GetComponent<Camera>().enabled = false;

            trackingCameraSwitch.SetTarget(camName);
            Debug.Log("Loaded Track Camera: " + camName);
        }

        /// <summary>
        /// Copies the same four chase settings as the non-track branch of ApplyCurrentPlayerCamera.
        /// </summary>
        private void ApplyCameraSettings(CameraView cam)
        {
            if (specFollow == null) return;

            specFollow.smooth = cam.Smooth;
            specFollow.distance = cam.Distance;
            specFollow.height = cam.Height;
            specFollow.Angle = cam.Angle;
        }

        /// <summary>
        /// Reads the third underscore-separated part as a one-based number: "player_cam_3" gives 2
        /// and "track_cam_4_x" gives 3. "cam3" and "player_cam_x" give -1, and "player_cam_0" gives
        /// -1, which the caller's range check rejects.
        /// </summary>
        private int GetCameraIndex(string camName)
        {
            string[] parts = camName.Split('_');

            if (parts.Length < 3)
                return -1;

            if (int.TryParse(parts[2], out int camNumber))
            {
                return camNumber - 1;
            }

            return -1;
        }

        /// <summary>
        /// Copies into a new array, so later edits here leave the car's CameraSwitch untouched. It
        /// then resets to view 0 and applies it; a car with no views leaves an empty list, and
        /// applying it does nothing.
        /// </summary>
        public void LoadCameraViewsFromTarget(Transform target)
        {
            if (target == null) return;

            CameraSwitch camSwitch = target.GetComponent<CameraSwitch>();

            if (camSwitch == null)
            {
                Debug.LogWarning("CameraSwitch not found on target");
                return;
            }

            int count = camSwitch.cameraView.Length;

            playerCameraViews = new CameraView[count];

            for (int i = 0; i < count; i++)
            {
                playerCameraViews[i] = new CameraView();

                playerCameraViews[i].Smooth = camSwitch.cameraView[i].Smooth;
                playerCameraViews[i].Distance = camSwitch.cameraView[i].Distance;
                playerCameraViews[i].Height = camSwitch.cameraView[i].Height;
                playerCameraViews[i].Angle = camSwitch.cameraView[i].Angle;
                playerCameraViews[i].trackCamera = camSwitch.cameraView[i].trackCamera;
            }

            Debug.Log("Player camera list loaded from player.");
            currentPlayerCameraIndex = 0;
            ApplyCurrentPlayerCamera();
        }

        /// <summary>
        /// Only logs; it loads nothing.
        /// </summary>
        public void LoadTrackCameraList()
        {
            if (trackingCameraSwitch == null)
                return;

            Debug.Log("Track camera list loaded from TrackingCameraSwitch");
        }
    }
}

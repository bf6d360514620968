using UnityEngine;

namespace IxveTo
{
    /// <summary>
    /// The camera views of a car. Selecting a view hands its Smooth, Distance, Height and Angle to
    /// the chase camera (SpectatorCameraFollow) and points that camera at this car; a trackCamera
    /// view puts the chase camera in track mode at Race_Manager's trackside cameras instead. On the
    /// local car the C key steps to the next view, and the chosen view is kept in PlayerPrefs
    /// ("CameraView") for the next race. SpectatorCameraSwitch copies the same views for spectators.
    /// </summary>
    public class CameraSwitch : MonoBehaviour
    {
        [System.Serializable]
        public class CameraView
        {
            public float Smooth;
            public float Distance;
            public float Height;
            public float Angle;
            public bool trackCamera;
        }

        public CameraView[] cameraView =
        {
            new CameraView { Smooth = 0.33f, Distance = 4.56f, Height = 0.5f, Angle = 6.39f },
            new CameraView { Smooth = 0.3f, Distance = 6.5f, Height = 1.2f, Angle = 8f },
            new CameraView { Smooth = 0.05f, Distance = -0.2f, Height = 0.9f, Angle = 2f },
            new CameraView { Smooth = 0.05f, Distance = -1.2f, Height = 0.7f, Angle = 1f },
            new CameraView { Smooth = 0.05f, Distance = -2.2f, Height = 0.35f, Angle = 0f },
            new CameraView { Smooth = 0.4f, Distance = 9f, Height = 2.5f, Angle = 10f },
            new CameraView { trackCamera = true },
        };

        public int currentCamera;
        public KeyCode switchKey = KeyCode.C;

        void Start()
        {
            if (IsLocalCar())
                SelectCamera(PlayerPrefs.GetInt("CameraView", currentCamera));
        }

        void Update()
        {
            if (cameraView == null || cameraView.Length == 0 || !IsLocalCar()) return;
            if (Input.GetKeyDown(switchKey))
            {
                SelectCamera((currentCamera + 1) % cameraView.Length);
                PlayerPrefs.SetInt("CameraView", currentCamera);
            }
        }

        bool IsLocalCar()
        {
            return CarFinder.GetMyCar() == gameObject;
        }

        public void SelectCamera(int index)
        {
            if (cameraView == null || index < 0 || index >= cameraView.Length) return;
            currentCamera = index;

            SpectatorCameraFollow follow = FindFirstObjectByType<SpectatorCameraFollow>();
            if (follow == null) return;
            if (follow.target != transform) follow.SetTarget(transform);

            CameraView view = cameraView[index];
            if (view.trackCamera)
            {
                Race_Manager raceManager = FindFirstObjectByType<Race_Manager>();
                if (raceManager != null && raceManager.trackCamera != null)
                {
                    raceManager.trackCamera.enabled = true;
                    raceManager.trackCamera.SetTarget(transform);
                    follow.trackCameraMode = true;
                }
                return;
            }

            follow.trackCameraMode = false;
            follow.smooth = view.Smooth;
            follow.distance = view.Distance;
            follow.height = view.Height;
            follow.Angle = view.Angle;
            follow.ResetVelocity();
        }
    }
}

using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace IxveTo
{
    /// <summary>
    /// The pre-race camera, on the cutscene camera's object. StartPreMatchTransitionCamera fades
    /// in from black and keeps the cutscene camera gliding from one of cameraPoints to the next,
    /// looking at the local car (or the first grid slot), until the race starts; the chase camera
    /// is off meanwhile. The starting-grid panel hides the cutscene camera while it is open.
    /// Start_Race ends the cutscene: the cutscene camera goes off, the chase camera comes back on
    /// and the local car's CameraSwitch points it at the car.
    /// </summary>
    public class Start_Cutscene : MonoBehaviour
    {
        public Image fadeImage;
        public Transform[] cameraPoints;
        public float pointSeconds = 4f;
        public float fadeSeconds = 1f;

        Camera cutsceneCamera;
        bool running;
        bool gridOpen;

        void Awake()
        {
            cutsceneCamera = GetComponent<Camera>();
        }

        /// <summary>The chase camera (SpectatorCameraFollow) that takes over when the race starts.</summary>
        static Camera ChaseCamera()
        {
            SpectatorCameraFollow follow = FindFirstObjectByType<SpectatorCameraFollow>();
            return follow != null ? follow.GetComponent<Camera>() : null;
        }

        public IEnumerator StartPreMatchTransitionCamera()
        {
            running = true;
            Camera chase = ChaseCamera();
            if (chase != null && chase != cutsceneCamera) chase.enabled = false;
            if (cutsceneCamera != null) cutsceneCamera.enabled = !gridOpen;

            if (fadeImage != null)
            {
                fadeImage.gameObject.SetActive(true);
                float time = 0f;
                while (time < fadeSeconds && running)
                {
                    time += Time.unscaledDeltaTime;
                    SetFade(1f - time / fadeSeconds);
                    yield return null;
                }
                SetFade(0f);
            }

            int point = 0;
            float t = 0f;
            while (running)
            {
                if (!gridOpen && cameraPoints != null && cameraPoints.Length > 0)
                {
                    Transform from = cameraPoints[point % cameraPoints.Length];
                    Transform to = cameraPoints[(point + 1) % cameraPoints.Length];
                    t += Time.unscaledDeltaTime / Mathf.Max(0.1f, pointSeconds);
                    if (from != null && to != null)
                        transform.position = Vector3.Lerp(from.position, to.position, Mathf.Clamp01(t));
                    if (t >= 1f)
                    {
                        t = 0f;
                        point++;
                    }

                    Vector3? focus = Focus();
                    if (focus.HasValue) transform.LookAt(focus.Value);
                }
                yield return null;
            }
        }

        Vector3? Focus()
        {
            GameObject myCar = CarFinder.GetMyCar();
            if (myCar != null) return myCar.transform.position;
            Race_Manager raceManager = FindFirstObjectByType<Race_Manager>();
            if (raceManager != null && raceManager.spawnPositions != null && raceManager.spawnPositions.Length > 0 && raceManager.spawnPositions[0] != null)
                return raceManager.spawnPositions[0].position;
            return null;
        }

        void SetFade(float alpha)
        {
            Color color = fadeImage.color;
            color.a = Mathf.Clamp01(alpha);
            fadeImage.color = color;
        }

        public void OnStartingGridOpened()
        {
            gridOpen = true;
            if (cutsceneCamera != null) cutsceneCamera.enabled = false;
        }

        public void OnStartingGridClosed()
        {
            gridOpen = false;
            if (cutsceneCamera != null && running) cutsceneCamera.enabled = true;
        }

        public void Start_Race()
        {
            running = false;
            StopAllCoroutines();

            if (fadeImage != null)
            {
                SetFade(0f);
                fadeImage.gameObject.SetActive(false);
            }
            if (cutsceneCamera != null) cutsceneCamera.enabled = false;
            Camera chase = ChaseCamera();
            if (chase != null) chase.enabled = true;

            GameObject myCar = CarFinder.GetMyCar();
            CameraSwitch cameraSwitch = myCar != null ? myCar.GetComponent<CameraSwitch>() : null;
            if (cameraSwitch != null && cameraSwitch.enabled)
                cameraSwitch.SelectCamera(cameraSwitch.currentCamera);
        }
    }
}

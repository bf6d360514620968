using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace IxveTo
{
    /// <summary>
    /// The pre-race camera. StartPreMatchTransitionCamera fades in from black and keeps the
    /// cutscene camera gliding from one of cameraPoints to the next, looking at the local car (or
    /// the first grid slot), until the race starts. The starting-grid panel hides the cutscene
    /// camera while it is open. Start_Race ends the cutscene: the cutscene camera goes off, the
    /// race camera comes on and the local car's CameraSwitch puts the chase camera on it.
    /// </summary>
    public class Start_Cutscene : MonoBehaviour
    {
        public Image fadeImage;
        public Camera cutsceneCamera;
        public GameObject raceCamera;
        public Transform[] cameraPoints;
        public float pointSeconds = 4f;
        public float fadeSeconds = 1f;

        bool running;
        bool gridOpen;

        public IEnumerator StartPreMatchTransitionCamera()
        {
            running = true;
            if (raceCamera != null) raceCamera.SetActive(false);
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
                if (cutsceneCamera != null && !gridOpen && cameraPoints != null && cameraPoints.Length > 0)
                {
                    Transform from = cameraPoints[point % cameraPoints.Length];
                    Transform to = cameraPoints[(point + 1) % cameraPoints.Length];
                    t += Time.unscaledDeltaTime / Mathf.Max(0.1f, pointSeconds);
                    if (from != null && to != null)
                        cutsceneCamera.transform.position = Vector3.Lerp(from.position, to.position, Mathf.Clamp01(t));
                    if (t >= 1f)
                    {
                        t = 0f;
                        point++;
                    }

                    Vector3? focus = Focus();
                    if (focus.HasValue) cutsceneCamera.transform.LookAt(focus.Value);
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
            if (raceCamera != null) raceCamera.SetActive(true);

            GameObject myCar = CarFinder.GetMyCar();
            CameraSwitch cameraSwitch = myCar != null ? myCar.GetComponent<CameraSwitch>() : null;
            if (cameraSwitch != null && cameraSwitch.enabled)
                cameraSwitch.SelectCamera(cameraSwitch.currentCamera);
        }
    }
}

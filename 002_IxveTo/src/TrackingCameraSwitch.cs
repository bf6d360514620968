/*
 * Holds two Inspector lists of named cameras and activates one at a time by name, with a scripted
 * lens move. Start records each camera's starting FOV, and rotation for the second list, then
 * hides them. SetTarget hides them all, stops running coroutines, restores the chosen camera to
 * its recorded values and starts its sequence. FOV-only cameras ease from their original FOV to
 * maxFOV. Rotation cameras first ease to minFOV, then sweep their heading toward targetRotation.y.
 * Start must run before SetTarget, because the values it restores are captured there.
 */
using System.Collections.Generic;
using UnityEngine;

public class TrackingCameraSwitch : MonoBehaviour
{
    //  Zoom only (Following cameras)
    [System.Serializable]
    public class FOVOnlyCamera
    {
        public string cameraName;
        public GameObject cameraObject;

        /// <summary>
        /// Filled in Start from the live Camera and reused by SetTarget as the zoom's starting
        /// value.
        /// </summary>
        [HideInInspector] public float originalFOV;
        public float minFOV = 40f;
        /// <summary>
        /// The end value of this camera's zoom in FOVOnlySequence.
        /// </summary>
        public float maxFOV = 70f;
        public float duration = 2f;
    }

    //  Zoom + Rotate cameras
    [System.Serializable]
    public class FOVRotationCamera
    {
        public string cameraName;
        public GameObject cameraObject;

        [Header("Rotation")]
        public Vector3 targetRotation; // e.g., (14.2, -13.7, 0)
        /// <summary>
        /// Captured in Start; SetTarget resets to it so every activation sweeps from the same pose.
        /// </summary>
        [HideInInspector] public Quaternion originalRotation;

        [HideInInspector] public float originalFOV;
        [Header("FOV")]
        public float minFOV = 40f;
        public float maxFOV = 70f;
        public float fovDuration = 2f;
        /// <summary>
        /// The rotation starts only after the zoom finishes, so the defaults give a total of 2 + 2
        /// = 4 seconds.
        /// </summary>
        public float rotateDuration = 2f;
    }

    public List<FOVOnlyCamera> fovOnlyCameras = new List<FOVOnlyCamera>();
    public List<FOVRotationCamera> fovRotationCameras = new List<FOVRotationCamera>();

    void Start()
    {
        // Hides all cameras at the start of the game
        foreach (var cam in fovOnlyCameras)
        {
            if (cam.cameraObject == null) continue;

            var camera = cam.cameraObject.GetComponent<Camera>();
            if (camera != null) cam.originalFOV = camera.fieldOfView;

            cam.cameraObject.SetActive(false);
        }

        foreach (var cam in fovRotationCameras)
        {
            if (cam.cameraObject == null) continue;

            var camera = cam.cameraObject.GetComponent<Camera>();
            if (camera != null) cam.originalFOV = camera.fieldOfView;

            cam.originalRotation = cam.cameraObject.transform.rotation;
            cam.cameraObject.SetActive(false);
        }
    }

    public void SetTarget(string camName)
    {
        DisableAll();
        // Halts any sequence from the previous camera, which would otherwise keep writing FOV or
        // rotation alongside the new one.
        StopAllCoroutines();

        //  Checks the rotation list first
        var rotationCam = fovRotationCameras.Find(c => c.cameraName == camName);

        // The rotation list is searched first, so a name present in both lists always selects the
        // rotation camera; within a list, Find returns the first match.
        if (rotationCam != null)
        {
            var camera = rotationCam.cameraObject.GetComponent<Camera>();
            if (camera != null) camera.fieldOfView = rotationCam.originalFOV;

            // Undoes the previous sweep so the heading animation restarts from the recorded pose.
            rotationCam.cameraObject.transform.rotation = rotationCam.originalRotation;
            rotationCam.cameraObject.SetActive(true);
            StartCoroutine(FOVRotationSequence(rotationCam));
            return;
        }

        // If it wasn't in the rotation list, it checks the FOV-only list
        var fovOnly = fovOnlyCameras.Find(c => c.cameraName == camName);

        if (fovOnly != null)
        {
            var camera = fovOnly.cameraObject.GetComponent<Camera>();
            if (camera != null) camera.fieldOfView = fovOnly.originalFOV;

            fovOnly.cameraObject.SetActive(true);
            StartCoroutine(FOVOnlySequence(fovOnly));
            return;
        }

        Debug.LogWarning("Camera not found: " + camName);
    }

    private System.Collections.IEnumerator FOVOnlySequence(FOVOnlyCamera cam)
    {
        Camera camera = cam.cameraObject.GetComponent<Camera>();
        // Yielding a nested coroutine makes this sequence wait until the zoom completes.
        yield return StartCoroutine(FOVZoom(camera, cam.originalFOV, cam.maxFOV, cam.duration));
    }

    private System.Collections.IEnumerator FOVRotationSequence(FOVRotationCamera cam)
    {
        Camera camera = cam.cameraObject.GetComponent<Camera>();
        Transform t = cam.cameraObject.transform;

        //  Zoom in while staying completely still
        yield return StartCoroutine(FOVZoom(camera, cam.originalFOV, cam.minFOV, cam.fovDuration));

        //  Once zoomed, sweep to the new rotation
        yield return StartCoroutine(RotateCamera(t, cam.targetRotation, cam.rotateDuration));
    }

    private System.Collections.IEnumerator FOVZoom(Camera cam, float start, float end, float duration)
    {
        if (cam == null) yield break;

        float time = 0f;
        // With a duration of zero or less the loop never runs and the FOV jumps straight to end.
        while (time < duration)
        {
            time += Time.deltaTime;
            // On the last frame t can exceed 1, but SmoothStep clamps it. Example with duration 2,
            // start 60 and end 70: at time 1, t = 0.5, t² = 0.25, and SmoothStep gives 0.15625, so
            // the FOV is about 61.6.
            float t = time / duration;
            // Quadratic ease-in curve
            float curvedT = Mathf.SmoothStep(0f, 1f, t * t);
            cam.fieldOfView = Mathf.Lerp(start, end, curvedT);
            yield return null;
        }

        // Snaps to the exact end value, since the last interpolated frame can stop short of it.
        cam.fieldOfView = end;
    }

    private System.Collections.IEnumerator RotateCamera(Transform cam, Vector3 targetRot, float duration)
    {
        if (cam == null) yield break;

        Vector3 startEuler = cam.rotation.eulerAngles;

        //  Keep the original X and Z, only the Y (heading) is swept
        Vector3 safeTarget = new Vector3(startEuler.x, targetRot.y, startEuler.z);

        Quaternion startRot = Quaternion.Euler(startEuler);
        Quaternion endRot = Quaternion.Euler(safeTarget);

        float time = 0f;
        while (time < duration)
        {
            time += Time.deltaTime;
            float t = time / duration;
            // Smooth sweeping motion
            float curvedT = Mathf.SmoothStep(0f, 1f, t);
            // Slerp takes the shortest arc, so going from heading 350 to 10 turns 20 degrees, not
            // 340.
            cam.rotation = Quaternion.Slerp(startRot, endRot, curvedT);
            yield return null;
        }

        // Sets the exact target once the loop ends, matching FOVZoom's final snap.
        cam.rotation = endRot;
    }

    /// <summary>
    /// Only hides the objects. Coroutines run on this component rather than on the cameras, so they
    /// keep running unless SetTarget's StopAllCoroutines is also called.
    /// </summary>
    public void DisableAll()
    {
        foreach (var cam in fovOnlyCameras)
        {
            if (cam.cameraObject != null) cam.cameraObject.SetActive(false);
        }

        foreach (var cam in fovRotationCameras)
        {
            if (cam.cameraObject != null) cam.cameraObject.SetActive(false);
        }
    }
}

/*
 * Drives a camera tour of showroom slots. BuildSpline turns each slot's camera anchor, plus an
 * optional wheel close-up anchor right after it, into a list of knots and a matching open spline.
 * TourCoroutine then moves a Cinemachine spline dolly from knot to knot and pauses at each one.
 * Starting from knot 0 with an intro transform, it first flies the camera down from that point
 * while smoke plays. After the last knot it plays the tyre transition, fades to black, shows the
 * garage and invokes onTourComplete. StartTour must run before SkipToSlot, which does nothing
 * until the knots exist.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Splines;
using Unity.Cinemachine;

public class ShowroomCameraController : MonoBehaviour
{
    [Header("Cinemachine Setup")]
    public CinemachineCamera dollyCamera;
    public SplineContainer splineContainer;
    public Transform cameraParent;

    /// <summary>
    /// Cached in Awake. The intro turns it off so the camera transform can be moved by hand, and
    /// the tour turns it back on.
    /// </summary>
    CinemachineSplineDolly splineDolly;

    [Header("Tour Settings")]
    [Tooltip("Seconds spent looking at each main slot stop")]
    public float dwellTime = 3f;

    [Tooltip("Seconds to travel between stops")]
    public float travelTime = 1.5f;

    [Tooltip("Seconds to travel to/from the wheel close-up point")]
    public float wheelTravelTime = 1.5f;

    [Header("Wheel Spin")]
    [Tooltip("Seconds the wheel spins at close-up")]
    public float wheelSpinDuration = 1.2f;

    [Tooltip("Degrees per second the wheel rotates")]
    public float wheelSpinSpeed = 720f;

    [Header("Intro Animation")]
    [Tooltip("World-space transform where the camera starts before the tour (the 'top' position)")]
    public Transform introStartTransform;

    [Tooltip("Seconds to travel from intro start down to the first slot")]
    public float introMoveTime = 2f;

    [Tooltip("Smoke particle prefab to spawn during the intro")]
    public GameObject introSmokePrefab;

    [Tooltip("World positions where smoke spawns (leave empty to spawn at introStartTransform)")]
    public Transform[] introSmokeSpawnPoints;

    [Header("Tour Fade")]
    public ScreenFader screenFader;
    public float completeFadeDuration = 1f;

    [Header("Callbacks")]
    public Action onTourComplete;

    /// <summary>
    /// Only tested for null before StopAllCoroutines. That call also halts every nested intro,
    /// dwell, move and fade, since all were started on this component.
    /// </summary>
    private Coroutine tourCoroutine;

    public GameObject garageShowRoom;
    public GameObject tyreTransition;

    // Maps a spline knot index to the slot it represents.
    // Wheel entries point to the slot whose wheel belongs to that slot.
    struct KnotInfo
    {
        public Transform transform;
        public ShowroomSlot slot;
        public bool isWheelKnot;
    }

    /// <summary>
    /// Entry i matches spline knot i because both are built in the same order, so every index-based
    /// lookup relies on this list.
    /// </summary>
    List<KnotInfo> knots;

    readonly List<GameObject> _spawnedSmoke = new List<GameObject>();

    void Awake()
    {
        if (dollyCamera != null)
            splineDolly = dollyCamera.GetComponent<CinemachineSplineDolly>();
    }

    /// <summary>
    /// Rebuilds the spline from the provided slots and starts the tour from the first stop.
    /// </summary>
    public void StartTour(List<ShowroomSlot> slots, float dwell, float travel)
    {
        dwellTime = dwell;
        travelTime = travel;
        BuildSpline(slots);
        // Also stops a fade or intro left running by an earlier tour.
        if (tourCoroutine != null) StopAllCoroutines();
        StopIntroSmoke();
        // Re-enables the dolly in case an interrupted intro left it disabled.
        if (splineDolly != null) splineDolly.enabled = true;
        tourCoroutine = StartCoroutine(TourCoroutine(0)); // always start at the top
    }

    /// <summary>
    /// Immediately jumps the camera to the dwell point for the given slot without visiting intermediate stops.
    /// </summary>
    public void SkipToSlot(int index)
    {
        // The index counts knots, not slots, so wheel knots shift it. Slots A (with wheel) and B
        // give knots A, A-wheel, B, and SkipToSlot(2) lands on B.
        if (knots == null || index < 0 || index >= knots.Count) return;
        if (tourCoroutine != null) StopAllCoroutines();
        StopIntroSmoke();
        if (splineDolly != null) splineDolly.enabled = true;
        SnapToKnot(index);
        // At index 0 with an intro transform, the tour replays the intro and overrides this snap.
        tourCoroutine = StartCoroutine(TourCoroutine(index));
    }

    void BuildSpline(List<ShowroomSlot> slots)
    {
        if (splineContainer == null) return;

        knots = new List<KnotInfo>();

        for (int i = 0; i < slots.Count; i++)
        {
            var slot = slots[i];
            // Child i of cameraParent, when present, replaces the slot's own anchor, pairing
            // children with slots by position.
            Transform camT = cameraParent != null && i < cameraParent.childCount
                ? cameraParent.GetChild(i)
                : slot.cameraAnchor;

            // Slots without any anchor are skipped, which is another reason knot indices can
            // differ from slot indices.
            if (camT == null) continue;

            knots.Add(new KnotInfo { transform = camT, slot = slot, isWheelKnot = false });

            if (slot.doWheelSequence && slot.wheelCameraAnchor != null)
                knots.Add(new KnotInfo { transform = slot.wheelCameraAnchor, slot = slot, isWheelKnot = true });
        }

        // With no usable anchors the existing spline is left untouched, and the tour exits because
        // knots is empty.
        if (knots.Count == 0) return;

        var bezierKnots = new BezierKnot[knots.Count];
        for (int i = 0; i < knots.Count; i++)
        {
            var t = knots[i].transform;
            // The knot position is converted into the container's local space. Its tangents are a
            // fixed 0.5 units back and forward along its own z axis, and it takes the anchor's
            // rotation in local form.
            bezierKnots[i] = new BezierKnot(
                splineContainer.transform.InverseTransformPoint(t.position),
                Vector3.back * 0.5f,
                Vector3.forward * 0.5f,
                WorldToLocalQuaternion(splineContainer.transform, t.rotation)
            );
        }

        // The spline is open, so the tour runs from the first anchor to the last without looping
        // back.
        splineContainer.Spline = new Spline(bezierKnots, false);
    }

    IEnumerator TourCoroutine(int startIndex)
    {
        if (knots == null || knots.Count == 0) yield break;

        // The intro only plays when the tour starts at the first knot; a skip mid-tour jumps
        // straight to its knot instead.
        if (startIndex == 0 && introStartTransform != null)
            yield return StartCoroutine(IntroCoroutine());
        else
            SnapToKnot(startIndex);

        yield return StartCoroutine(DwellAtKnot(startIndex));

        // The tour always moves forward, each leg running from knot i - 1 to knot i, so skipping
        // never revisits earlier stops.
        for (int i = startIndex + 1; i < knots.Count; i++)
        {
            float moveTime = knots[i].isWheelKnot ? wheelTravelTime : travelTime;

            // If arriving at a wheel knot, rotate to look AT the wheel's position.
            Quaternion? toRotOverride = null;
            // For wheel knots the arrival rotation faces wheelLookTarget, or else the resolved
            // wheel itself, instead of the anchor's own rotation.
            if (knots[i].isWheelKnot && knots[i].slot != null)
            {
                var slot = knots[i].slot;
                var lookTarget = slot.wheelLookTarget != null
                    ? slot.wheelLookTarget
                    : slot.resolvedWheelTransform;

                if (lookTarget != null)
                {
                    Vector3 dir = lookTarget.position - knots[i].transform.position;
                    // LookRotation needs a non-zero direction. A target within 0.01 units of the
                    // anchor keeps the anchor rotation.
                    if (dir.sqrMagnitude > 0.0001f)
                    {
                        Quaternion lookRot = Quaternion.LookRotation(dir);
                        toRotOverride = lookRot;
                    }
                }
            }

            yield return StartCoroutine(AnimateToKnot(i - 1, i, moveTime, toRotOverride));
            yield return StartCoroutine(DwellAtKnot(i));
        }
        Debug.Log("Show Room Tour complete");

        if (CutsceneAudioManager.Instance != null)
            CutsceneAudioManager.Instance.PlayWheelSpin();

        if (tyreTransition != null)
        {
            tyreTransition.SetActive(true);

            // Looks for an Animator on the first child. Only if none is found does it fall back to
            // a legacy Animation on the root.
            var tyreAnimator = tyreTransition.transform.childCount > 0
                ? tyreTransition.transform.GetChild(0).GetComponent<Animator>()
                : null;
            if (tyreAnimator != null)
            {
                tyreAnimator.enabled = true;
                tyreAnimator.cullingMode = AnimatorCullingMode.AlwaysAnimate;

                var tyreController = tyreAnimator.runtimeAnimatorController;
                if (tyreController != null && tyreController.animationClips != null && tyreController.animationClips.Length > 0)
                {
                    // Rebind and Update(0) reset the Animator to its start pose. The state named
                    // after the first clip then plays from time 0 on layer 0.
                    tyreAnimator.Rebind();
                    tyreAnimator.Update(0f);
                    tyreAnimator.Play(tyreController.animationClips[0].name, 0, 0f);
                }
                else
                {
                    tyreAnimator.Rebind();
                    tyreAnimator.Update(0f);
                    Debug.LogWarning("ShowroomCameraController: tyreTransition Animator has no clips; check controller setup.");
                }

                Debug.Log("ShowroomCameraController: tyreTransition activated and play attempted.");
            }
            else
            {
                var legacyAnim = tyreTransition.GetComponent<Animation>();
                if (legacyAnim != null)
                    legacyAnim.Play();
            }
        }

        // Waiting for the fade means the garage appears and its music starts only once the screen
        // is fully covered.
        if (screenFader != null)
            yield return StartCoroutine(screenFader.FadeOut(completeFadeDuration));
        else
            Debug.LogWarning("ScreenFader is not assigned, skipping tour complete fade out.");

        if (garageShowRoom != null)
            garageShowRoom.SetActive(true);

        if (CutsceneAudioManager.Instance != null)
            CutsceneAudioManager.Instance.PlayGarageMusic();
            
        onTourComplete?.Invoke();
    }

    IEnumerator IntroCoroutine()
    {
        if (introStartTransform == null || knots == null || knots.Count == 0) yield break;

        // The spline dolly is turned off here so it does not override the position set by hand
        // during the flight.
        splineDolly.enabled = false;

        // Snap camera to the intro start position
        dollyCamera.transform.SetPositionAndRotation(introStartTransform.position, introStartTransform.rotation);

        Vector3 targetPos = knots[0].transform.position;
        Quaternion targetRot = knots[0].transform.rotation;

        SpawnIntroSmoke();

        float elapsed = 0f;
        while (elapsed < introMoveTime)
        {
            elapsed += Time.deltaTime;
            // SmoothStep eases the flight in and out. With introMoveTime 2, at 0.5 s the ratio
            // 0.25 becomes 0.156, and at 1 s it becomes 0.5.
            float t = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(elapsed / introMoveTime));
            dollyCamera.transform.SetPositionAndRotation(
                Vector3.Lerp(introStartTransform.position, targetPos, t),
                Quaternion.Slerp(introStartTransform.rotation, targetRot, t)
            );
            yield return null;
        }

        // Snap exactly to first stop, then hand off to spline
        dollyCamera.transform.SetPositionAndRotation(targetPos, targetRot);

        StopIntroSmoke();

        splineDolly.enabled = true;
        // Normalized position 0 is the first knot, matching the pose just snapped to, so the
        // hand-off does not jump.
        splineDolly.CameraPosition = 0f;
    }

    void SpawnIntroSmoke()
    {
        if (introSmokePrefab == null) return;

        // Only forgets earlier references; any instances still in the scene are left as they are.
        _spawnedSmoke.Clear();

        if (introSmokeSpawnPoints != null && introSmokeSpawnPoints.Length > 0)
        {
            foreach (var pt in introSmokeSpawnPoints)
            {
                if (pt == null)
                    continue;
                _spawnedSmoke.Add(Instantiate(introSmokePrefab, pt.position, pt.rotation));
            }
        }
        else if (introStartTransform != null)
        {
            // The fallback spawn takes only the intro position and uses no rotation.
            _spawnedSmoke.Add(Instantiate(introSmokePrefab, introStartTransform.position, Quaternion.identity));
        }
    }

    void StopIntroSmoke()
    {
        foreach (var go in _spawnedSmoke)
        {
            // Unity's null check also skips smoke objects destroyed elsewhere.
            if (go == null) continue;

            if (go.TryGetComponent<ParticleSystem>(out var ps))
            {
                ps.Stop(true, ParticleSystemStopBehavior.StopEmitting);
                // Emission stops but live particles are kept until the system's main duration has
                // passed, then the object is removed.
                Destroy(go, ps.main.duration);
            }
            else
            {
                Destroy(go);
            }
        }
        _spawnedSmoke.Clear();
    }

    /// <summary>
    /// Wheel knots spin the wheel instead of waiting. With 720 degrees per second for 1.2 s that is
    /// 864 degrees, or 2.4 turns. A wheel knot without a resolved wheel waits dwellTime like any
    /// other stop.
    /// </summary>
    IEnumerator DwellAtKnot(int index)
    {
        var info = knots[index];

        if (info.isWheelKnot && info.slot != null && info.slot.resolvedWheelTransform != null)
        {
            float elapsed = 0f;
            while (elapsed < wheelSpinDuration)
            {
                elapsed += Time.deltaTime;
                info.slot.resolvedWheelTransform.Rotate(Vector3.right, wheelSpinSpeed * Time.deltaTime, Space.Self);
                yield return null;
            }
        }
        else
        {
            yield return new WaitForSeconds(dwellTime);
        }
    }

    IEnumerator AnimateToKnot(int fromIndex, int toIndex, float duration,
        Quaternion? toRotOverride = null)
    {
        // Without a dolly the move is skipped at once and the camera stays where it was.
        if (splineDolly == null) yield break;

        // Each knot's dolly position is its normalized distance along the spline.
        float fromT = KnotToPosition(fromIndex);
        float toT = KnotToPosition(toIndex);

        Quaternion fromRot = knots[fromIndex].transform.rotation;
        Quaternion toRot = toRotOverride ?? knots[toIndex].transform.rotation;

        float elapsed = 0f;
        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            // Dolly position and rotation share one eased ratio, so the camera turns in step with
            // its travel along the path.
            float t = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(elapsed / duration));

            splineDolly.CameraPosition = Mathf.Lerp(fromT, toT, t);
            dollyCamera.transform.rotation = Quaternion.Slerp(fromRot, toRot, t);

            yield return null;
        }

        // The final snap removes any leftover gap from the last frame's step size.
        splineDolly.CameraPosition = toT;
        dollyCamera.transform.rotation = toRot;
    }

    void SnapToKnot(int index)
    {
        // Returns quietly when no spline has been built or the index is past the end.
        if (knots == null || index >= knots.Count) return;

        if (splineDolly != null)
            splineDolly.CameraPosition = KnotToPosition(index);

        if (dollyCamera != null)
            dollyCamera.transform.rotation = knots[index].transform.rotation;
    }

    private float KnotToPosition(int index)
    {
        // With zero or one knot there is no length to divide, so every knot maps to 0.
        if (splineContainer == null || knots == null || knots.Count <= 1) return 0f;
        // Turns a knot index into its fraction of the spline's length. With segments of 4 and 6
        // units, knot 1 maps to 0.4 and knot 2 maps to 1.
        return splineContainer.Spline.ConvertIndexUnit(index, PathIndexUnit.Knot, PathIndexUnit.Normalized);
    }

    static Unity.Mathematics.quaternion WorldToLocalQuaternion(Transform container, Quaternion worldRot)
    {
        // Removes the container's rotation so the knot stores the anchor's rotation relative to
        // the spline's parent. Unity.Mathematics.quaternion is the type BezierKnot takes.
        Quaternion local = Quaternion.Inverse(container.rotation) * worldRot;
        return new Unity.Mathematics.quaternion(local.x, local.y, local.z, local.w);
    }
}

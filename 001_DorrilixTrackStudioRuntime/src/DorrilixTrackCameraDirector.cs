using UnityEngine;
using UnityEngine.InputSystem;

namespace Dorrilix.TrackStudio.Runtime
{
  /// <summary>
  /// Cinematic camera controller that drives the gameplay chase camera
  /// (<see cref="DorrilixFollowCamera"/>) and a hard top-down "map view" of the
  /// whole circuit.
  ///
  /// Behaviour:
  /// - Intro: on start the camera holds a top-down view of the track, then
  ///   smoothly descends into the normal chase view behind the car.
  /// - Toggle: press V to flip between the gameplay chase camera and the
  ///   top-down view.
  /// - Top view sits above the track centre, pulled back by the track radius
  ///   so the circuit fits the frame.
  /// - While overhead, the detail streamer is told to show everything, and
  ///   shadow distance and track particles can be reduced.
  ///
  /// Only ONE camera drives the scene at a time: the chase camera (when it is
  /// enabled) or this controller (when blending / in top view). This avoids two
  /// cameras fighting for the same transform.
  /// </summary>
  public class DorrilixTrackCameraDirector : MonoBehaviour
  {
    [Header("References")]
    [Tooltip("The chase camera that drives the normal gameplay view. Disabled while the director is in control.")]
    public DorrilixFollowCamera follow;
    [Tooltip("Optional detail streamer told to reveal everything while overhead.")]
    public DorrilixDetailStreamer streamer;
    [Tooltip("The car (or focus) the gameplay view frames. Falls back to follow.target.")]
    public Transform target;
    [Tooltip("Root of the generated track (used to compute bounds and to trim particles overhead).")]
    public Transform trackRoot;

    [Header("Overview framing")]
    public Vector3 trackCentre;
    /// <summary>
    /// Also sets the horizontal pull-back of the top pose, scaled by topViewPullback; e.g. 200 ×
    /// 0.9 puts the camera 180 units south of the centre.
    /// </summary>
    public float trackRadius = 200f;
    [Tooltip("Extra height above the track for the top view. Auto-derived from the radius when 0.")]
    public float topViewHeight = 0f;
    [Tooltip("How far back the overview camera pulls so the whole circuit is in frame.")]
    public float topViewPullback = 0.9f;

    [Header("Timing")]
    public bool playIntro = true;
    [Tooltip("Seconds to hold on the top view before the intro descends.")]
    public float introHold = 1.4f;
    [Tooltip("Seconds for the intro glide from top view down to the car.")]
    public float introDuration = 5.5f;
    [Tooltip("Seconds for the manual top-view toggle transition.")]
    public float toggleDuration = 1.6f;

    [Header("Controls")]
    public KeyCode toggleKey = KeyCode.V;

    [Header("Performance")]
    [Tooltip("While overhead, lower shadow distance and pause particles to keep the overview cheap.")]
    public bool optimizeInTopView = true;
    public float topViewShadowDistance = 40f;

    // Blend state: 0 = gameplay chase, 1 = full top-down overview.
    private float _blend;
    private float _targetBlend;
    /// <summary>
    /// Shared by the intro and the toggle; whichever started last decides the speed. Durations at
    /// or below 0.01 s map to 100, a near-instant cut.
    /// </summary>
    private float _rate;          // 1 / duration of the current transition
    private bool _introActive;
    private float _holdTimer;
    /// <summary>
    /// Stays true after the intro so a requested overview persists until toggled off; the intro
    /// itself never sets it.
    /// </summary>
    private bool _topViewRequested;

    // Cached gameplay camera pose used if no follow target is assigned.
    private Vector3 _fallbackPos;
    private Quaternion _fallbackRot;

    // Optimization bookkeeping.
    private bool _optimizing;
    private float _savedShadowDistance;
    private ParticleSystem[] _allParticles;
    private readonly System.Collections.Generic.List<ParticleSystem> _pausedParticles =
      new System.Collections.Generic.List<ParticleSystem>();

    /// <summary>True while the top-down overview is the active view.</summary>
    public bool IsTopView => _topViewRequested || _introActive;

    private void Awake()
    {
      if (follow == null)
      {
        follow = GetComponent<DorrilixFollowCamera>();
      }

      if (target == null && follow != null)
      {
        target = follow.target;
      }
    }

    private void Start()
    {
      // Captured before the intro moves the camera, so a missing target falls back to the pose the
      // camera had in the scene.
      _fallbackPos = transform.position;
      _fallbackRot = transform.rotation;

      if (topViewHeight <= 0f)
      {
        // Derived only when unset, e.g. radius 200 gives 200 × 0.9 + 60 = 240 units of height.
        topViewHeight = trackRadius * 0.9f + 60f;
      }

      if (playIntro)
      {
        _blend = 1f;
        _targetBlend = 1f;
        _holdTimer = introHold;
        _introActive = true;
        SetFollowEnabled(false);
        // Posed immediately so the first rendered frame already shows the overview rather than the
        // scene's starting camera pose.
        ApplyPose(1f);
      }
      else
      {
        _blend = 0f;
        _targetBlend = 0f;
        SetFollowEnabled(true);
      }
    }

    private void Update()
    {
      if (TogglePressed())
      {
        ToggleTopView();
      }

      if (streamer != null)
      {
        // A lower threshold than the 0.5 used for optimization, so details are revealed slightly
        // earlier on the way up and hidden later on the way down.
        streamer.SetShowAll(_blend > 0.35f);
      }
    }

    private void LateUpdate()
    {
      if (_introActive)
      {
        // Holding on the overview, then descending into the chase view.
        if (_holdTimer > 0f)
        {
          // Blend is pinned to 1 during the hold so a toggle pressed earlier cannot start the
          // descent before the hold ends.
          _holdTimer -= Time.deltaTime;
          _blend = 1f;
          ApplyPose(1f);
          UpdateOptimization();
          return;
        }

        _targetBlend = 0f;
        // Recomputed every intro frame so an edited introDuration applies immediately; a
        // ShowTopView call clears the intro and stops this override.
        _rate = introDuration > 0.01f ? 1f / introDuration : 100f;
      }

      // Advances linearly; Smooth below only eases the pose, while thresholds elsewhere test this
      // raw value.
      _blend = Mathf.MoveTowards(_blend, _targetBlend,
        _rate * Time.deltaTime);

      // Intro complete: hand control back to the chase camera.
      if (_introActive && _blend <= 0.001f)
      {
        _introActive = false;
      }

      // Control returns to the chase camera only once fully at 0, so the chase camera resumes from
      // the exact gameplay pose the blend ended on.
      if (!_introActive && !_topViewRequested && _blend <= 0.001f)
      {
        SetFollowEnabled(true);
        UpdateOptimization();
        return;
      }

      // We are driving the camera: keep the chase camera out of the way so the
      // two never fight for the transform.
      SetFollowEnabled(false);

      // Smoothstep eases both ends: a raw blend of 0.25 places the camera at 0.156 of the way to
      // the top pose.
      ApplyPose(Smooth(_blend));
      UpdateOptimization();
    }

    /// <summary>Flip between the gameplay chase camera and the top-down view.</summary>
    public void ToggleTopView()
    {
      ShowTopView(!_topViewRequested);
    }

    /// <summary>Force the overview on or off with the standard toggle blend.</summary>
    public void ShowTopView(bool show)
    {
      _topViewRequested = show;
      _introActive = false;
      _holdTimer = 0f;
      _targetBlend = show ? 1f : 0f;
      _rate = toggleDuration > 0.01f ? 1f / toggleDuration : 100f;
    }

    // Place the camera between the gameplay chase pose (t=0) and the top-down
    // overview pose (t=1).
    private void ApplyPose(float t)
    {
      GetGameplayPose(out Vector3 gamePos, out Quaternion gameRot);
      GetTopPose(out Vector3 topPos, out Quaternion topRot);

      transform.position = Vector3.Lerp(gamePos, topPos, t);
      transform.rotation = Quaternion.Slerp(gameRot, topRot, t);
    }

    private void GetGameplayPose(out Vector3 pos, out Quaternion rot)
    {
      if (target != null)
      {
        // These defaults mirror a typical chase offset and are used only when no follow camera
        // exists but a target does.
        Vector3 offset = follow != null ? follow.offset : new Vector3(0f, 4.5f, -9f);
        float lookAhead = follow != null ? follow.lookAheadHeight : 1.5f;

        pos = target.TransformPoint(offset);
        Vector3 focus = target.position + Vector3.up * lookAhead;
        rot = Quaternion.LookRotation(focus - pos, Vector3.up);
      }
      else
      {
        pos = _fallbackPos;
        rot = _fallbackRot;
      }
    }

    // The top-down overview: it sits above the track centre, pulled back by a
    // fraction of the track radius, and looks at the centre.
    private void GetTopPose(out Vector3 pos, out Quaternion rot)
    {
      // Measured from trackCentre, so the overview only frames the circuit when trackCentre and
      // trackRadius match the generated track.
      pos = trackCentre + new Vector3(0f, topViewHeight, -trackRadius * topViewPullback);
      rot = Quaternion.LookRotation((trackCentre - pos).normalized, Vector3.up);
    }

    private static float Smooth(float t)
    {
      t = Mathf.Clamp01(t);
      // Smoothstep 3t² − 2t³: zero slope at 0 and 1, e.g. 0.5 stays 0.5.
      return t * t * (3f - 2f * t);
    }

    // The chase camera (DorrilixFollowCamera) moves its own transform; turning it off
    // while we drive the camera lets a single camera serve both views.
    private void SetFollowEnabled(bool enabled)
    {
      if (follow != null && follow.enabled != enabled)
      {
        follow.enabled = enabled;
      }
    }

    private void UpdateOptimization()
    {
      if (!optimizeInTopView)
      {
        if (_optimizing)
        {
          ExitOptimization();
        }
        return;
      }

      bool overhead = _blend > 0.5f;
      if (overhead && !_optimizing)
      {
        EnterOptimization();
      }
      else if (!overhead && _optimizing)
      {
        ExitOptimization();
      }
    }

    private void EnterOptimization()
    {
      _optimizing = true;

      // Saved on entry and restored on exit, so a shadow distance changed elsewhere while overhead
      // is overwritten on return.
      _savedShadowDistance = QualitySettings.shadowDistance;
      // Min keeps an already shorter shadow distance from being raised.
      QualitySettings.shadowDistance = Mathf.Min(_savedShadowDistance, topViewShadowDistance);

      if (_allParticles == null && trackRoot != null)
      {
        // Collected once, including inactive children; particle systems added to the track later
        // are not paused.
        _allParticles = trackRoot.GetComponentsInChildren<ParticleSystem>(true);
      }

      _pausedParticles.Clear();
      if (_allParticles != null)
      {
        foreach (ParticleSystem ps in _allParticles)
        {
          // Only systems that were playing are recorded, so exit does not start ones that were
          // deliberately stopped.
          if (ps != null && ps.isPlaying)
          {
            ps.Pause();
            _pausedParticles.Add(ps);
          }
        }
      }
    }

    private void ExitOptimization()
    {
      _optimizing = false;
      QualitySettings.shadowDistance = _savedShadowDistance;

      foreach (ParticleSystem ps in _pausedParticles)
      {
        if (ps != null)
        {
          ps.Play();
        }
      }
      _pausedParticles.Clear();
    }

    private void OnDisable()
    {
      // Restores shadow distance and particles if the component is disabled mid-overview,
      // otherwise the reduced settings would stay in effect.
      if (_optimizing)
      {
        ExitOptimization();
      }
    }

    private bool TogglePressed()
    {
      // V one-shot through the new Input System (the project uses Input System
      // only — no legacy UnityEngine.Input dependency).
      return Keyboard.current != null && Keyboard.current.vKey.wasPressedThisFrame;
    }
  }
}

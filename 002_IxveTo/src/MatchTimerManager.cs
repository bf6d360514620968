/*
 * Tracks a multiplayer match through its phases using server timestamps: a countdown window before
 * the scheduled start, a buffer period after it, and then match start. Initialize turns the start
 * and server times into a seconds offset, marks the phase already reached and fires that phase's
 * event. Update then lowers the offset each frame, raises each later phase event once, and sends
 * the remaining time to OnTimerTick listeners. The single instance persists across scenes, and all
 * subscribers are cleared whenever a scene unloads, so screens must subscribe again when they are
 * enabled.
 */
using System;
using System.Globalization;
using UnityEngine;
using IxveTo;
using UnityEngine.SceneManagement;

public class MatchTimerManager : MonoBehaviour
{
    public static MatchTimerManager Instance;

    [Header("⏱ Timers")]
    public double secondsToMatchStart;
    public float bufferDurationSeconds;
    public float countdownDurationSeconds;

    public bool IsCountdownStarted { get; private set; }
    public bool IsBufferRunning { get; private set; }
    public bool IsMatchStarted { get; private set; }
    public string ActiveTournamentId { get; private set; }

    /// <summary>
    /// Gates Update. It is false until Initialize succeeds, and becomes false again after StopTimer
    /// or a non-multiplayer Initialize.
    /// </summary>
    private bool isInitialized = false;

    public Action OnCountdownStarted;
    public Action OnBufferStarted;
    public Action<TimeSpan, bool> OnTimerTick;
    public Action OnMatchStarted;

    private Race_Manager cachedRaceManager;

    void Awake()
    {
        // A duplicate destroys itself, so the first instance and its subscribers are kept.
        if (Instance != null)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
        DontDestroyOnLoad(gameObject);
        
        SceneManager.sceneUnloaded += HandleSceneUnloaded;
    }

    private void OnDestroy()
    {
        SceneManager.sceneUnloaded -= HandleSceneUnloaded;
        ClearAllSubscriptions();
    }

    /// <summary>
    /// Drops delegates that may belong to objects in the unloaded scene, and forgets the cached
    /// Race_Manager for the same reason.
    /// </summary>
    private void HandleSceneUnloaded(Scene scene)
    {
        ClearAllSubscriptions();
        cachedRaceManager = null;
    }

    public void ClearAllSubscriptions()
    {
        OnCountdownStarted = null;
        OnBufferStarted = null;
        OnTimerTick = null;
        OnMatchStarted = null;
    }

    public void Initialize(string matchStartAt, string currentServerTime, int countdownMinutes, int bufferMinutes)
    {
        Initialize(string.Empty, matchStartAt, currentServerTime, countdownMinutes, bufferMinutes);
    }

    /// <summary>
    /// Example: a match at 12:10:00 with a server time of 12:00:00, countdownMinutes 15 and
    /// bufferMinutes 2 gives 600 seconds to start and a 900-second countdown window, so the
    /// countdown is already marked as started.
    /// </summary>
    public void Initialize(string tournamentId, string matchStartAt, string currentServerTime, int countdownMinutes, int bufferMinutes)
    {
        if (GameSessionManager.Instance.currentGameMode != GameMode.multiPlayer)
        {
            Debug.Log("🚫 [Timer] MatchTimerManager disabled for Single Player/Time Trial.");
            isInitialized = false;
            return;
        }

        // Flags are reset before parsing, so a failed parse leaves the timer stopped with every
        // phase cleared.
        isInitialized = false;
        IsCountdownStarted = false;
        IsBufferRunning = false;
        IsMatchStarted = false;
        ActiveTournamentId = tournamentId;

        DateTime matchTime, serverTime;

        if (!TryParseTime(matchStartAt, out matchTime) ||
            !TryParseTime(currentServerTime, out serverTime))
        {
            Debug.LogError("❌ Failed to parse dates! Timer disabled.");
            return;
        }

        TimeSpan diff = matchTime - serverTime;
        secondsToMatchStart = diff.TotalSeconds;

        bufferDurationSeconds = bufferMinutes * 60f;
        countdownDurationSeconds = countdownMinutes * 60f;

        Debug.Log($"✅ Timer Initialized for Tournament {ActiveTournamentId}! Seconds to Start: {secondsToMatchStart:F2}");

        // Runs before isInitialized is set, so only the phase already reached fires here, and
        // Update handles the later transitions.
        EvaluateMatchState();

        isInitialized = true;
    }

    public void StopTimer()
    {
        isInitialized = false;
    }

    void Update()
    {
        if (!isInitialized) return;

        if (!IsMatchStarted)
        {
            // Unscaled time keeps the countdown running even when Time.timeScale is changed or set
            // to zero.
            secondsToMatchStart -= Time.unscaledDeltaTime;
        }

        // Each phase block checks its own flag, so each event fires at most once per Initialize.
        if (!IsCountdownStarted &&
            secondsToMatchStart <= countdownDurationSeconds &&
            secondsToMatchStart > 0)
        {
            IsCountdownStarted = true;
            OnCountdownStarted?.Invoke();
        }

        if (!IsBufferRunning &&
            !IsMatchStarted &&
            secondsToMatchStart <= 0 &&
            secondsToMatchStart > -bufferDurationSeconds)
        {
            IsBufferRunning = true;
            OnBufferStarted?.Invoke();
        }

        if (!IsMatchStarted &&
            secondsToMatchStart <= -bufferDurationSeconds)
        {
            // If a Race_Manager already reports that the race has started, the match is flagged as
            // started without raising OnMatchStarted.
            if (cachedRaceManager == null)
            {
                cachedRaceManager = FindFirstObjectByType<Race_Manager>();
            }

            if (cachedRaceManager != null && cachedRaceManager.raceStarted)
            {
                IsMatchStarted = true;
                IsBufferRunning = false; 
                return;
            }

            IsMatchStarted = true;
            IsBufferRunning = false;
            OnMatchStarted?.Invoke();
        }

        if (OnTimerTick != null)
        {
            TimeSpan remaining = TimeSpan.Zero;

            // During the buffer the displayed time counts down to the buffer's end. For example, a
            // 120-second buffer with secondsToMatchStart at -30 leaves 90 seconds. After the match
            // starts, listeners receive TimeSpan.Zero.
            if (IsBufferRunning)
            {
                double bufferTimeRemaining = bufferDurationSeconds + secondsToMatchStart;
                if (bufferTimeRemaining < 0) bufferTimeRemaining = 0;
                remaining = TimeSpan.FromSeconds(bufferTimeRemaining);
            }
            else if (!IsMatchStarted)
            {
                double timeRemaining = secondsToMatchStart;
                if (timeRemaining < 0) timeRemaining = 0;
                remaining = TimeSpan.FromSeconds(timeRemaining);
            }

            OnTimerTick.Invoke(remaining, IsBufferRunning);
        }
    }

    private void EvaluateMatchState()
    {
        if (secondsToMatchStart <= -bufferDurationSeconds)
        {
            IsMatchStarted = true;
            OnMatchStarted?.Invoke();
        }
        else if (secondsToMatchStart <= 0)
        {
            IsBufferRunning = true;
            OnBufferStarted?.Invoke();
        }
        else if (secondsToMatchStart <= countdownDurationSeconds)
        {
            IsCountdownStarted = true;
            OnCountdownStarted?.Invoke();
        }
    }

    /// <summary>
    /// Times without a zone are read as UTC and zoned times are converted to UTC, so both values
    /// subtract on the same basis.
    /// </summary>
    private bool TryParseTime(string value, out DateTime result)
    {
        return DateTime.TryParse(value,
            CultureInfo.InvariantCulture,
            DateTimeStyles.AdjustToUniversal |
            DateTimeStyles.AssumeUniversal,
            out result);
    }
}

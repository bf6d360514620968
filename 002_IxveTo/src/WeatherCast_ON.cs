/*
 * Plays a pre-race intro of two cards and then hands off to Race_Manager according to the game
 * mode. InitialFunctionality starts everything: it hides both canvases, sets the tournament label
 * and runs PlaySequence. Before each card the sequence tells Race_Manager the current pre-race
 * state. The tournament card fades in, holds and fades out; after a pause the weather card is
 * filled from session data, fades in and holds, and it stays visible afterwards. ForceStopSequence
 * cancels the coroutines and hides both cards. The serializable icon arrays map enum values to
 * sprites set in the Inspector.
 */
using System.Collections;
using IxveTo;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// AssignWeatherIcon uses the first entry in the array whose weatherType matches.
/// </summary>
[System.Serializable]
public class WeatherIconData
{
    public TournamentAndWeatherCastUI.WeatherType weatherType;
    public Sprite icon;
}

[System.Serializable]
public class TimeOfDayIconData
{
    public TournamentAndWeatherCastUI.TimeOfDayType timeOfDay;
    public Sprite icon;
}

public class TournamentAndWeatherCastUI : MonoBehaviour
{
    [Header("Tournament UI")]
    public RectTransform tournamentPopup;   // parent panel
    public CanvasGroup tournamentCanvas;    // fade controller
    public TextMeshProUGUI tournamentName;

    [Header("Weather UI")]
    public RectTransform weatherPopup;
    public CanvasGroup weatherCanvas;
    public TextMeshProUGUI weatherText;
    public TextMeshProUGUI timeofDayText;
    public Image timeofDayIcon;
    public TextMeshProUGUI weatherCastDegree;
    public Image weatherIcon;

    [Header("Weather Icons")]
    public WeatherIconData[] weatherIcons;

    [Header("Time Of Day Icons")]
    public TimeOfDayIconData[] timeOfDayIcons;

    [Header("Animation")]
    public float slideTime = 1.2f;
    public float fadeTime = 1.2f;
    public float slideDistance = 600f; // off-screen offset

    [Header("Timings")]
    float tournamentHoldTime = 5f;
    float weatherHoldTime = 5f;
    float waitTime = 10f;
    Vector2 tournamentFinalPos;

    public Race_Manager race_Manager;
    public void InitialFunctionality()
    {
        Debug.Log("InitialFunctionality");
        tournamentFinalPos = tournamentPopup.anchoredPosition;

        // Both cards start transparent so the fades begin from 0, and the weather card stays
        // inactive until ShowWeatherPopup.
        tournamentCanvas.alpha = 0;
        weatherCanvas.alpha = 0;

        tournamentPopup.gameObject.SetActive(true);
        weatherPopup.gameObject.SetActive(false);
        SetTournamentName();
        StartCoroutine(PlaySequence());
    }
    void SetTournamentName()
    {
        Debug.Log( "SetTournamentName");
        // Practice mode gets a fixed label and ignores the session tournament name.
        if (GameSessionManager.Instance.currentGameMode == GameMode.Practice)
        {
            Debug.Log("SetTournamentNamePractice");
            tournamentName.text = "Practice Mode";
            return;
        }
        Debug.Log("SetTournamentName");
        string currentTournament =
            GameSessionManager.Instance != null
            ? GameSessionManager.Instance.currentTournamentName
            : null;

        // A missing or empty name leaves the label's existing text.
        if (!string.IsNullOrEmpty(currentTournament))
        {
            tournamentName.text = currentTournament + " 2026";
        }
    }
    IEnumerator PlaySequence()
    {
        Debug.Log( "PlaySequence");
        // Unity's bool check on objects also treats a destroyed Race_Manager as null.
        if (race_Manager)
        {
            race_Manager.SetPreRaceState(
                Race_Manager.PreRaceState.TournamentCard);
        }

        // Yielding a nested StartCoroutine waits for it to finish, so the cards run strictly in
        // order.
        yield return StartCoroutine(ShowTournamentPopup());
        // The realtime pause ignores Time.timeScale, unlike the scaled holds and the
        // deltaTime-based fades.
        yield return new WaitForSecondsRealtime(2f);
        if (race_Manager)
        {
            race_Manager.SetPreRaceState(
                Race_Manager.PreRaceState.WeatherCard);
        }

        // ShowWeatherPopup does not fade out; the card is hidden again only by ForceStopSequence
        // or by a new InitialFunctionality call.
        yield return StartCoroutine(ShowWeatherPopup());
        yield return new WaitForSecondsRealtime(2f);
        // Training starts StartUI_Delay on this component, so StopAllCoroutines here would cancel
        // it. The listed modes run StartingGridFlow on race_Manager itself, which
        // ForceStopSequence does not stop. Any other mode gets no handoff.
        if (GameSessionManager.Instance.currentGameMode == GameMode.Training)
        {
            StartCoroutine(race_Manager.StartUI_Delay());
        }
        if (GameSessionManager.Instance.currentGameMode == GameMode.Training_TimeTrial
            || GameSessionManager.Instance.currentGameMode == GameMode.Training_HotLap
            || GameSessionManager.Instance.currentGameMode == GameMode.QuickRace_HotLap
            || GameSessionManager.Instance.currentGameMode == GameMode.QuickRace_TimeTrial
            || GameSessionManager.Instance.currentGameMode == GameMode.Practice)
        {
            Debug.Log( "StartingGridFlow");
            race_Manager.StartCoroutine(race_Manager.StartingGridFlow());
        }
    }

    IEnumerator ShowTournamentPopup()
    {
        Debug.Log( "ShowTournamentPopup");
        yield return StartCoroutine(FadeCanvas(tournamentCanvas, true));

        yield return new WaitForSeconds(tournamentHoldTime);

        yield return StartCoroutine(FadeCanvas(tournamentCanvas, false));
        tournamentPopup.gameObject.SetActive(false);
    }

    public IEnumerator ShowWeatherPopup()
    {
        Debug.Log( "ShowWeatherPopup");
        weatherPopup.gameObject.SetActive(true);
        weatherCanvas.alpha = 0;

        // ✅ SET DATA HERE
        SetWeather();

        yield return StartCoroutine(FadeCanvas(weatherCanvas, true));

        yield return new WaitForSeconds(weatherHoldTime);
    }
    void SetWeather()
    {
        if (GameSessionManager.Instance != null)
        {
            string selectedWeather = GameSessionManager.Instance.selectedWeather;
            string selectedTimeOfDay = GameSessionManager.Instance.selectedTimeOfDay;

            // A currentDegree of 0 counts as unset: 0 displays "110° C" and 25 displays "25° C".
            int degree = GameSessionManager.Instance.currentDegree != 0
                ? GameSessionManager.Instance.currentDegree
                : 110;

            /* ===============================
               ✅ WEATHER ICON
            =============================== */

            WeatherType weatherType = GetWeatherType(selectedWeather);

            AssignWeatherIcon(weatherType);

            /* ===============================
               ✅ TIME OF DAY ICON
            =============================== */

            TimeOfDayType timeOfDay = GetTimeOfDay(selectedTimeOfDay);

            AssignTimeOfDayIcon(timeOfDay);

            /* ===============================
               ✅ DISPLAY TEXT
            =============================== */

            timeofDayText.text = selectedTimeOfDay;
            weatherText.text = selectedWeather;

            weatherCastDegree.text = degree + "° C";
        }
        else
        {
            // Without a session only the degree text changes; the icons and labels keep their
            // previous content.
            weatherCastDegree.text = "110° C";
        }
    }
    TimeOfDayType GetTimeOfDay(string value)
    {
        if (string.IsNullOrEmpty(value))
            return TimeOfDayType.Morning;

        // For example, "  Sunset " becomes "sunset", which maps to Sunset; an unknown value falls
        // back to Morning.
        value = value.Trim().ToLower();

        switch (value)
        {
            case "morning":
                return TimeOfDayType.Morning;

            case "noon":
                return TimeOfDayType.Noon;

            case "evening":
                return TimeOfDayType.Evening;

            case "sunset":
                return TimeOfDayType.Sunset;

            case "night":
                return TimeOfDayType.Night;

            default:
                return TimeOfDayType.Morning;
        }
    }
    WeatherType GetWeatherType(string weather)
    {
        if (string.IsNullOrEmpty(weather))
            return WeatherType.sunny;

        // For example, "Clear / Sunny" becomes "clear / sunny", which maps to sunny; an unlisted
        // value such as "drizzle" also gives sunny.
        weather = weather.Trim().ToLower();

        switch (weather)
        {
            case "clear / sunny":
            case "clear":
            case "sunny":
                return WeatherType.sunny;

            case "cloudy":
                return WeatherType.cloudy;

            case "light rain":
                return WeatherType.lightRain;

            case "heavy rain":
                return WeatherType.heavyRain;
                
            case "fog":
                return WeatherType.fog;

            case "thunderstorm":
                return WeatherType.thunderStrom;

            case "night rain":
                return WeatherType.nightRain;

            default:
                return WeatherType.sunny;
        }
    }
    void AssignWeatherIcon(WeatherType type)
    {
        // This is a linear scan; if no entry matches, the icon keeps its current sprite.
        foreach (var data in weatherIcons)
        {
            if (data.weatherType == type)
            {
                weatherIcon.sprite = data.icon;
                return;
            }
        }
    }
    void AssignTimeOfDayIcon(TimeOfDayType type)
    {
        foreach (var data in timeOfDayIcons)
        {
            if (data.timeOfDay == type)
            {
                timeofDayIcon.sprite = data.icon;
                return;
            }
        }
    }
    /// <summary>
    /// The fade first snaps alpha to its start value, so fading out a partly visible card jumps it
    /// to 1. If fadeTime is 0 or less the loop is skipped and alpha goes straight to its end value.
    /// With fadeTime 1.2 at 60 fps the fade takes about 72 frames.
    /// </summary>
    IEnumerator FadeCanvas(CanvasGroup canvas, bool fadeIn)
    {
        float start = fadeIn ? 0 : 1;
        float end = fadeIn ? 1 : 0;

        float t = 0;
        canvas.alpha = start;

        while (t < fadeTime)
        {
            t += Time.deltaTime;
            canvas.alpha = Mathf.Lerp(start, end, t / fadeTime);
            yield return null;
        }

        canvas.alpha = end;
    }
    /// <summary>
    /// This stops only coroutines started through this component, including StartUI_Delay, but not
    /// StartingGridFlow, which runs on race_Manager.
    /// </summary>
    public void ForceStopSequence()
    {
        // 1. Stop all animations/loops immediately
        StopAllCoroutines();

        // 2. Make UI elements invisible directly
        if (tournamentCanvas != null)
            tournamentCanvas.alpha = 0;

        if (weatherCanvas != null)
            weatherCanvas.alpha = 0;

        // 3. Disable Game Objects immediately
        if (tournamentPopup != null)
            tournamentPopup.gameObject.SetActive(false);

        if (weatherPopup != null)
            weatherPopup.gameObject.SetActive(false);

        // Disabling the component stops its Unity callbacks, but its public methods can still be
        // called.
        this.enabled = false;
    }
    /// <summary>
    /// Unity serializes enums by their underlying int, so reordering these members would remap
    /// existing Inspector entries in weatherIcons.
    /// </summary>
    public enum WeatherType
    {
        sunny,
        cloudy,
        fog,
        nightRain,
        heavyRain,
        lightRain,
        thunderStrom
    }
    public enum TimeOfDayType
    {
        Morning,
        Noon,
        Evening,
        Sunset,
        Night
    }
}

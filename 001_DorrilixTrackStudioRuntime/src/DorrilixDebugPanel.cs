/*
 * Draws an immediate-mode GUI box in the top-left corner listing track, lap, car speed, controls
 * and device tier from the assigned references; each section is skipped when its reference is
 * null, and nothing is drawn while show is false.
 */
using UnityEngine;

namespace Dorrilix.TrackStudio.Runtime
{
    /// <summary>
    /// On-screen development HUD showing track, lap, weather and car state.
    /// Reads the generated managers' public state each frame; never writes to them.
    /// </summary>
    public class DorrilixDebugPanel : MonoBehaviour
    {
        public bool show = true;
        public DorrilixTrackInfo trackInfo;
        public DorrilixCheckpointManager checkpointManager;
        public DorrilixWeatherManager weatherManager;
        public DorrilixKeyboardCarController car;
        public DorrilixAdaptiveQuality adaptiveQuality;

        GUIStyle _style;

        void OnGUI()
        {
            if (!show) return;
            // The style is built on the first OnGUI call, since GUI.skin can only be read during
            // GUI calls, and is reused afterwards.
            if (_style == null)
                _style = new GUIStyle(GUI.skin.label)
                {
                    fontSize = 13,
                    richText = true,
                    normal = { textColor = Color.white },
                };

            // The box has a fixed 270×252 size, and labels past that height are clipped, so resize
            // it when adding rows.
            GUILayout.BeginArea(new Rect(12f, 12f, 270f, 252f), GUI.skin.box);
            GUILayout.Label("<b>VelleVel</b>", _style);

            if (trackInfo != null)
            {
                GUILayout.Label($"Track: {trackInfo.trackName}", _style);
                GUILayout.Label($"Length: {trackInfo.lengthMeters:0} m  |  {trackInfo.environment}", _style);
                GUILayout.Label($"Weather: {trackInfo.weather}", _style);
            }

            if (checkpointManager != null)
            {
                GUILayout.Label($"Lap: {checkpointManager.currentLap}", _style);
                // The last lap stays hidden while lastLapTime is zero or negative.
                if (checkpointManager.lastLapTime > 0f)
                    GUILayout.Label($"Last lap: {checkpointManager.lastLapTime:0.00}s", _style);
            }

            if (car != null)
            {
                // The color tag only renders because the style enables richText; otherwise the
                // markup would appear literally.
                string demo = car.DemoDrive ? "  <color=#7CFC7C>[Demo Drive]</color>" : "";
                GUILayout.Label($"Speed: {car.SpeedKmh:0} km/h  ({car.CurrentSurface}){demo}", _style);
                GUILayout.Label("<b>Drive:</b> W/S accelerate/brake  •  A/D steer", _style);
                GUILayout.Label("Space handbrake  •  R respawn  •  T demo drive", _style);
            }

            // Surface the overview shortcut so the top view is discoverable.
            GUILayout.Label("V top view (overview)", _style);

            if (adaptiveQuality != null)
                GUILayout.Label($"<b>Device:</b> {adaptiveQuality.AppliedTier}", _style);

            GUILayout.EndArea();
        }
    }
}

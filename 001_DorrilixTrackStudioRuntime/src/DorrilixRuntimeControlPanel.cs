/*
 * Shows an on-screen panel of buttons in the top-right corner, each forwarding a preset weather or
 * time of day to an assigned switcher. A section is drawn only when its switcher is set. `show`
 * hides the whole panel. Update flips `show` when toggleKey is pressed, after mapping the
 * KeyCode's name to an Input System Key.
 */
using System;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Dorrilix.TrackStudio.Runtime
{
    public class DorrilixRuntimeControlPanel : MonoBehaviour
    {
        public bool show = true;
        public KeyCode toggleKey = KeyCode.F2;
        public DorrilixRuntimeWeatherSwitcher weatherSwitcher;
        public DorrilixRuntimeTimeOfDaySwitcher timeSwitcher;

        GUIStyle _header;

        void OnGUI()
        {
            if (!show) return;

            // The style is created once, inside OnGUI, because GUI.skin is only available there.
            if (_header == null)
                _header = new GUIStyle(GUI.skin.label) { fontStyle = FontStyle.Bold, normal = { textColor = Color.white } };

            // A 200×420 area placed 12 px in from the right and top edges. Buttons past its height
            // are clipped.
            GUILayout.BeginArea(new Rect(Screen.width - 200 - 12, 12, 200, 420), GUI.skin.box);

            if (weatherSwitcher != null)
            {
                GUILayout.Label("Weather", _header);
                if (GUILayout.Button("Clear / Sunny")) weatherSwitcher.SetWeather(DorrilixWeatherType.Sunny);
                if (GUILayout.Button("Cloudy")) weatherSwitcher.SetWeather(DorrilixWeatherType.Cloudy);
                if (GUILayout.Button("Light Rain")) weatherSwitcher.SetWeather(DorrilixWeatherType.LightRain);
                if (GUILayout.Button("Heavy Rain")) weatherSwitcher.SetWeather(DorrilixWeatherType.HeavyRain);
                if (GUILayout.Button("Fog")) weatherSwitcher.SetWeather(DorrilixWeatherType.Fog);
                if (GUILayout.Button("Thunderstorm")) weatherSwitcher.SetWeather(DorrilixWeatherType.Thunderstorm);
                if (GUILayout.Button("Night Rain")) weatherSwitcher.SetWeather(DorrilixWeatherType.NightRain);
            }

            if (timeSwitcher != null)
            {
                GUILayout.Space(6);
                GUILayout.Label("Time of Day", _header);
                if (GUILayout.Button("Morning")) timeSwitcher.SetTimeOfDay(DorrilixTimeOfDay.Morning);
                if (GUILayout.Button("Noon")) timeSwitcher.SetTimeOfDay(DorrilixTimeOfDay.Noon);
                if (GUILayout.Button("Evening")) timeSwitcher.SetTimeOfDay(DorrilixTimeOfDay.Evening);
                if (GUILayout.Button("Sunset")) timeSwitcher.SetTimeOfDay(DorrilixTimeOfDay.Sunset);
                if (GUILayout.Button("Night")) timeSwitcher.SetTimeOfDay(DorrilixTimeOfDay.Night);
            }

            GUILayout.EndArea();
        }

        void Update()
        {
            var keyboard = Keyboard.current;
            if (keyboard == null) return;
            // A KeyCode whose name has no matching Key never toggles the panel.
            if (Enum.TryParse<Key>(toggleKey.ToString(), out var k) && k != Key.None && keyboard[k].wasPressedThisFrame)
                show = !show;
        }
    }
}

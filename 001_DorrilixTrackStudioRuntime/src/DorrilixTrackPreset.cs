using UnityEngine;

namespace Dorrilix.TrackStudio.Runtime
{
    /// <summary>
    /// A named snapshot of <see cref="DorrilixFormulaTrackSettings"/> saved as a .asset, so a layout
    /// recipe can be stored and restored later.
    /// </summary>
    [CreateAssetMenu(fileName = "DorrilixTrackPreset", menuName = "VelleVel/Track Preset")]
    public class DorrilixTrackPreset : ScriptableObject
    {
        public string presetName = "New Preset";

        [TextArea]
        public string description = "";

        [Tooltip("The full generator settings captured by this preset.")]
        public DorrilixFormulaTrackSettings settings = new DorrilixFormulaTrackSettings();

        /// <summary>A fresh copy of the stored settings, safe to edit without touching the asset.</summary>
        public DorrilixFormulaTrackSettings GetSettingsCopy()
        {
            // A null stored settings object yields the defaults rather than null.
            return settings != null ? settings.Clone() : new DorrilixFormulaTrackSettings();
        }

        /// <summary>Replaces the stored settings with a copy of the given ones.</summary>
        public void CaptureFrom(DorrilixFormulaTrackSettings s)
        {
            // Storing a clone means later edits to s do not change the asset.
            settings = s != null ? s.Clone() : new DorrilixFormulaTrackSettings();
        }
    }
}

// Stands in for the Universal Render Pipeline's per-camera data (UnityEngine.Rendering.Universal): values kept, nothing rendered.
namespace UnityEngine.Rendering.Universal
{
    public enum AntialiasingMode
    {
        None,
        FastApproximateAntialiasing,
        SubpixelMorphologicalAntiAliasing,
        TemporalAntiAliasing,
    }

    public class UniversalAdditionalCameraData : MonoBehaviour
    {
        public AntialiasingMode antialiasing { get; set; } = AntialiasingMode.None;

        public bool renderPostProcessing { get; set; }
    }
}

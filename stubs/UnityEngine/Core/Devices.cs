// Stands in for Unity's device-facing classes: WebCamTexture/WebCamDevice (no devices), TouchScreenKeyboard, ScreenCapture, Gizmos (no-op), Handheld, Microphone.
using System;
using System.IO;

namespace UnityEngine
{
    public enum WebCamKind { WideAngle = 1, Telephoto = 2, ColorAndDepth = 3, UltraWideAngle = 4 }

    public struct WebCamDevice
    {
        public string name { get; internal set; }
        public bool isFrontFacing { get; internal set; }
        public WebCamKind kind { get; internal set; }
        public string depthCameraName { get; internal set; }
        public bool isAutoFocusPointSupported { get; internal set; }
        public Resolution[] availableResolutions { get; internal set; }
    }

    public sealed class WebCamTexture : Texture
    {
        /// <summary>
        /// Always empty in this stub; Unity lists the cameras attached to the machine.
        /// </summary>
        public static WebCamDevice[] devices => Array.Empty<WebCamDevice>();

        public WebCamTexture() : this("", 640, 480, 30) { }
        public WebCamTexture(string deviceName) : this(deviceName, 640, 480, 30) { }
        public WebCamTexture(int requestedWidth, int requestedHeight) : this("", requestedWidth, requestedHeight, 30) { }
        public WebCamTexture(int requestedWidth, int requestedHeight, int requestedFPS) : this("", requestedWidth, requestedHeight, requestedFPS) { }
        public WebCamTexture(string deviceName, int requestedWidth, int requestedHeight) : this(deviceName, requestedWidth, requestedHeight, 30) { }
        public WebCamTexture(string deviceName, int requestedWidth, int requestedHeight, int requestedFPS)
        {
            this.deviceName = deviceName;
            this.requestedWidth = requestedWidth; this.requestedHeight = requestedHeight; this.requestedFPS = requestedFPS;
            m_Width = 16; m_Height = 16;
        }

        public string deviceName { get; set; }
        public float requestedFPS { get; set; }
        public int requestedWidth { get; set; }
        public int requestedHeight { get; set; }
        public bool isPlaying { get; private set; }
        public int videoRotationAngle => 0;
        public bool videoVerticallyMirrored => false;
        public bool didUpdateThisFrame => false;
        public Vector2? autoFocusPoint { get; set; }
        public bool isDepth => false;

        // there is no camera: Play logs as Unity does without a device and nothing plays
        public void Play()
        {
            Debug.LogError("Cannot start WebCamTexture: no camera device is available.");
            isPlaying = false;
        }
        public void Pause() { isPlaying = false; }
        public void Stop() { isPlaying = false; }
        public Color GetPixel(int x, int y) => Color.black;
        public Color[] GetPixels() => new Color[width * height];
        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight) => new Color[blockWidth * blockHeight];
        public Color32[] GetPixels32() => new Color32[width * height];
        public Color32[] GetPixels32(Color32[] colors) => colors ?? new Color32[width * height];
    }


    public class TouchScreenKeyboard
    {
        public enum Status { Visible, Done, Canceled, LostFocus }

        TouchScreenKeyboard(string text, TouchScreenKeyboardType type) { this.text = text ?? ""; this.type = type; }

        public static bool isSupported => false;
        public static bool isInPlaceEditingAllowed => false;
        public static bool hideInput { get; set; }
        public static bool visible => false;
        public static Rect area => new Rect(0, 0, 0, 0);
        public static bool isRequiredToForceOpen => false;

        public string text { get; set; }
        public bool active { get; set; }
        public Status status { get; private set; } = Status.Done;
        public int characterLimit { get; set; }
        public bool canGetSelection => false;
        public bool canSetSelection => false;
        public RangeInt selection { get; set; }
        public TouchScreenKeyboardType type { get; }
        public int targetDisplay { get; set; }

        public static TouchScreenKeyboard Open(string text) => Open(text, TouchScreenKeyboardType.Default);
        public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType, bool autocorrection = true, bool multiline = false, bool secure = false, bool alert = false, string textPlaceholder = "", int characterLimit = 0)
            => new TouchScreenKeyboard(text, keyboardType) { characterLimit = characterLimit };
    }

    public struct RangeInt
    {
        public int start, length;
        public RangeInt(int start, int length) { this.start = start; this.length = length; }
        public int end => start + length;
    }

    public static class ScreenCapture
    {
        public enum StereoScreenCaptureMode { LeftEye = 1, RightEye = 2, BothEyes = 3 }

        // nothing is drawn: a capture is a black image of the screen's size
        public static void CaptureScreenshot(string filename) => CaptureScreenshot(filename, 1);
        public static void CaptureScreenshot(string filename, int superSize)
        {
            try
            {
                var tex = CaptureScreenshotAsTexture(superSize);
                // A relative name is always placed under persistentDataPath here; Unity does that
                // on mobile platforms but elsewhere resolves it against the working directory.
                string path = Path.IsPathRooted(filename) ? filename : Path.Combine(Application.persistentDataPath, filename);
                File.WriteAllBytes(path, tex.EncodeToPNG());
            }
            catch (Exception e) { Debug.LogError("ScreenCapture: " + e.Message); }
        }
        /// <summary>
        /// The stereo mode is ignored and a single image is written, unlike Unity, which captures
        /// the chosen eye.
        /// </summary>
        public static void CaptureScreenshot(string filename, StereoScreenCaptureMode stereoCaptureMode) => CaptureScreenshot(filename, 1);
        public static Texture2D CaptureScreenshotAsTexture() => CaptureScreenshotAsTexture(1);
        public static Texture2D CaptureScreenshotAsTexture(int superSize)
        {
            int s = Math.Max(1, superSize);
            var tex = new Texture2D(Screen.width * s, Screen.height * s, TextureFormat.RGBA32, false) { name = "Screenshot" };
            var black = new Color32(0, 0, 0, 255);
            var px = new Color32[tex.width * tex.height];
            for (int i = 0; i < px.Length; i++) px[i] = black;
            tex.SetPixels32(px);
            tex.Apply();
            return tex;
        }
        public static Texture2D CaptureScreenshotAsTexture(StereoScreenCaptureMode stereoCaptureMode) => CaptureScreenshotAsTexture(1);
        /// <summary>
        /// Empty in this stub, so the render texture keeps its contents; Unity copies the screen
        /// into it.
        /// </summary>
        public static void CaptureScreenshotIntoRenderTexture(RenderTexture renderTexture) { }
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
        public static Texture exposure { get; set; }
        public static float probeSize => 0.5f;
        /// <summary>
        /// Every draw call in Gizmos is empty here, so setting color or matrix has no visible
        /// effect; in Unity these draw into the Scene view.
        /// </summary>
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawLineList(ReadOnlySpan<Vector3> points) { }
        public static void DrawLineStrip(ReadOnlySpan<Vector3> points, bool looped) { }
        public static void DrawRay(Ray r) { }
        public static void DrawRay(Vector3 from, Vector3 direction) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawCube(Vector3 center, Vector3 size) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
        public static void DrawMesh(Mesh mesh, Vector3 position = default, Quaternion rotation = default, Vector3 scale = default) { }
        public static void DrawMesh(Mesh mesh, int submeshIndex, Vector3 position = default, Quaternion rotation = default, Vector3 scale = default) { }
        public static void DrawWireMesh(Mesh mesh, Vector3 position = default, Quaternion rotation = default, Vector3 scale = default) { }
        public static void DrawIcon(Vector3 center, string name) { }
        public static void DrawIcon(Vector3 center, string name, bool allowScaling) { }
        public static void DrawIcon(Vector3 center, string name, bool allowScaling, Color tint) { }
        public static void DrawGUITexture(Rect screenRect, Texture texture) { }
        public static void DrawFrustum(Vector3 center, float fov, float maxRange, float minRange, float aspect) { }
    }

    public static class Handheld
    {
        /// <summary>
        /// Empty in this stub; on a handheld device Unity vibrates it and shows or hides the
        /// activity indicator.
        /// </summary>
        public static void Vibrate() { }
        public static void StartActivityIndicator() { }
        public static void StopActivityIndicator() { }
    }

    public static class Microphone
    {
        public static string[] devices => Array.Empty<string>();
        /// <summary>
        /// Returns null and records nothing in this stub, while Unity returns an AudioClip being
        /// filled from the named device.
        /// </summary>
        public static AudioClip Start(string deviceName, bool loop, int lengthSec, int frequency) => null;
        public static void End(string deviceName) { }
        public static bool IsRecording(string deviceName) => false;
        public static int GetPosition(string deviceName) => 0;
    }
}

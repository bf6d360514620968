/*
 * Draws a small map of the track with a live car arrow. On the first frame the map is visible, the
 * racing line's points are fitted into a square world extent and drawn into a 256×256 bitmap. Each
 * OnGUI call then shows that bitmap in a screen-corner panel, with a title and a close button. The
 * car arrow is placed by the same extent (_minX, _minZ, _span) that BuildMap stored. Start fills
 * in a missing racing line and car once, Update flips `show` from the keyboard, and OnDestroy
 * frees both runtime textures.
 */
using UnityEngine;
using UnityEngine.InputSystem;

namespace Dorrilix.TrackStudio.Runtime
{
    /// <summary>
    /// In-game track mini-map for end users. Draws the track centerline (from the
    /// track's DorrilixAIRacingLine) into a bitmap once, then shows it as an IMGUI
    /// overlay with a live arrow that turns with the car.
    /// Auto-finds the racing line and the player car.
    /// </summary>
    public class DorrilixMiniMap : MonoBehaviour
    {
        /// <summary>
        /// PanelRect and ButtonRect read this. TopLeft and BottomLeft anchor to the left edge,
        /// TopLeft and TopRight to the top edge.
        /// </summary>
        public enum Corner
        {
            TopLeft = 0,
            TopRight = 1,
            BottomLeft = 2,
            BottomRight = 3,
        }

        [Header("Sources")]
        [Tooltip("Track shape source. Auto-found in the scene if left empty.")]
        public DorrilixAIRacingLine racingLine;
        [Tooltip("Car to show as the live marker. Auto-found if left empty.")]
        public Transform car;
        [Tooltip("Optional track info (used for the map title).")]
        public DorrilixTrackInfo trackInfo;

        [Header("Layout")]
        public Corner corner = Corner.BottomRight;
        /// <summary>
        /// This is the panel width. The panel is mapSize + 22 tall, and the square map inside it is
        /// mapSize − 12 on each side.
        /// </summary>
        [Range(120, 360)] public float mapSize = 210f;
        public bool show = true;
        /// <summary>
        /// Update turns this KeyCode's name into an Input System Key by name, so a KeyCode whose
        /// name has no matching Key does nothing.
        /// </summary>
        [Tooltip("Legacy-input key that toggles the map (M by default).")]
        public KeyCode toggleKey = KeyCode.M;

        [Header("Style")]
        public Color backgroundColor = new Color(0.04f, 0.06f, 0.10f, 0.85f);
        public Color trackColor = new Color(0.25f, 0.85f, 1.00f, 1f);
        public Color gridColor = new Color(0.25f, 0.85f, 1.00f, 0.12f);
        public Color startColor = new Color(0.40f, 1f, 0.50f, 1f);
        public Color carColor = new Color(1f, 0.85f, 0.15f, 1f);

        /// <summary>
        /// Side length of the map bitmap in pixels, and the bounds that Set and Blend clip against.
        /// </summary>
        const int Resolution = 256;
        /// <summary>
        /// Pixels left empty around each bitmap edge, so the usable span is 256 − 24 = 232. It is
        /// also reused as the font size of both GUI styles.
        /// </summary>
        const int Margin = 12;

        Texture2D _mapTex;
        Texture2D _arrowTex;
        GUIStyle _title;
        GUIStyle _button;
        /// <summary>
        /// Origin and side length of the square world extent, set by BuildMap. _span stays 0 when
        /// the build finds no track, and that makes DrawCarMarker bail out.
        /// </summary>
        float _minX, _minZ, _span;
        /// <summary>
        /// BuildMap sets this first, even when it returns early, so the map is built at most once.
        /// A racing line assigned later is not drawn.
        /// </summary>
        bool _built;

        void Start()
        {
            // The search runs only here, once, so objects spawned after Start are not found.
            if (racingLine == null) racingLine = FindAnyObjectByType<DorrilixAIRacingLine>();
            if (car == null)
            {
                var c = FindAnyObjectByType<DorrilixKeyboardCarController>();
                if (c != null) car = c.transform;
            }
        }

        public void Toggle() { show = !show; }

        public void SetVisible(bool visible) { show = visible; }

        void Update()
        {
            var kb = Keyboard.current;
            if (kb == null) return;
            if (System.Enum.TryParse(toggleKey.ToString(), out Key key) && key != Key.None
                && kb[key].wasPressedThisFrame)
                show = !show;
        }

        void OnGUI()
        {
            EnsureStyles();

            float pad = 12f, titleBar = 22f;
            float inner = mapSize;
            float panelH = mapSize + titleBar;

            // When collapsed, only a 96×26 "Map" button is shown in the same corner, and it
            // reopens the panel.
            if (!show)
            {
                if (GUI.Button(ButtonRect(pad, 96f, 26f), "Map ▸", _button)) show = true;
                return;
            }

            // The bitmap is built lazily, on the first frame the panel is visible.
            if (!_built) BuildMap();

            Rect panel = PanelRect(pad, inner, panelH);
            GUI.color = Color.white;
            GUI.Box(panel, GUIContent.none);

            Rect titleRect = new Rect(panel.x + 6, panel.y + 3, panel.width - 12, titleBar - 4);
            string name = trackInfo != null && !string.IsNullOrEmpty(trackInfo.trackName) ? trackInfo.trackName : "Track Map";
            GUI.Label(titleRect, name, _title);
            if (GUI.Button(new Rect(panel.xMax - 30, panel.y + 3, 24, titleBar - 6), "✕", _button))
                show = false;

            // Subtracting 12 leaves 6 px on each side. The rect is square, so StretchToFill keeps
            // the track's proportions.
            float drawn = panel.width - 12;
            Rect mapRect = new Rect(panel.x + 6, panel.y + titleBar, drawn, drawn);
            if (_mapTex != null) GUI.DrawTexture(mapRect, _mapTex, ScaleMode.StretchToFill);

            DrawCarMarker(mapRect);
        }

        void DrawCarMarker(Rect mapRect)
        {
            // _span at or below 0.001 means BuildMap found no usable points.
            if (car == null || !_built || _span <= 0.001f) return;
            Vector2 px = WorldToPixel(car.position);
            // Pixel (texture) coords -> GUI coords: GUI y runs downward, so v is flipped.
            float u = px.x / Resolution;
            // Example: pixel (128,128) gives u = v = 0.5, which is the centre of mapRect.
            float v = px.y / Resolution;
            float gx = mapRect.x + u * mapRect.width;
            float gy = mapRect.y + (1f - v) * mapRect.height;

            // Map is drawn north-up, so heading = map angle of the car's forward.
            Vector3 f = car.forward;
            // Facing +z gives 0°, so the arrow points up. Facing +x gives 90°, which rotates the
            // upward arrow toward the right of the map.
            float angle = Mathf.Atan2(f.x, f.z) * Mathf.Rad2Deg;

            Vector2 pivot = new Vector2(gx, gy);
            // The matrix is saved and restored so the rotation does not leak into later GUI
            // drawing.
            var mat = GUI.matrix;
            GUIUtility.RotateAroundPivot(angle, pivot);
            GUI.color = carColor;
            GUI.DrawTexture(new Rect(gx - 9, gy - 9, 18, 18), _arrowTex);
            GUI.matrix = mat;
            GUI.color = Color.white;
        }

        void BuildMap()
        {
            _built = true;
            // With fewer than two points, _mapTex stays null and the panel shows only its box and
            // title.
            if (racingLine == null || racingLine.points == null || racingLine.points.Count < 2) return;

            // Fit the centerline into a square world extent (uniform scale so the
            // track isn't distorted), centred.
            var pts = racingLine.points;
            float minX = float.MaxValue, maxX = float.MinValue, minZ = float.MaxValue, maxZ = float.MinValue;
            foreach (var p in pts)
            {
                if (p.x < minX) minX = p.x;
                if (p.x > maxX) maxX = p.x;
                if (p.z < minZ) minZ = p.z;
                if (p.z > maxZ) maxZ = p.z;
            }
            // The floor of 1 keeps the extent non-zero when every point shares an x or a z.
            float w = Mathf.Max(1f, maxX - minX), h = Mathf.Max(1f, maxZ - minZ);
            _span = Mathf.Max(w, h) * 1.06f; // small breathing room
            // Centres the shorter axis. Example: w = 400, h = 200 gives _span = 424, _minX = minX
            // − 12 and _minZ = minZ − 112.
            _minX = minX - (_span - w) * 0.5f;
            _minZ = minZ - (_span - h) * 0.5f;

            // Bitmap.
            var buf = new Color32[Resolution * Resolution];
            Color32 bg = backgroundColor;
            for (int i = 0; i < buf.Length; i++) buf[i] = bg;

            // Faint grid.
            Color32 grid = gridColor;
            for (int g = 1; g < 6; g++)
            {
                // For g = 1 to 5, t is 43, 85, 128, 171 and 213, giving five lines on each axis.
                int t = Mathf.RoundToInt(Resolution * (g / 6f));
                for (int k = 0; k < Resolution; k++)
                {
                    // Blend composites by gridColor's alpha (0.12), which keeps the grid faint
                    // over the background.
                    Blend(buf, t, k, grid);
                    Blend(buf, k, t, grid);
                }
            }

            // Track polyline.
            Color32 trackPx = trackColor;
            for (int i = 0; i < pts.Count; i++)
            {
                var a = WorldToPixel(pts[i]);
                // The modulo joins the last point back to the first, closing the loop.
                var b = WorldToPixel(pts[(i + 1) % pts.Count]);
                // Thickness 2 stamps a 5×5 square at every step of the line.
                DrawLine(buf, a, b, trackPx, 2);
            }

            // Start/finish (first waypoint) marker.
            var sf = WorldToPixel(pts[0]);
            // The 7×7 square is drawn after the track, so it sits on top of it.
            FillSquare(buf, (int)sf.x, (int)sf.y, 3, startColor);

            _mapTex = new Texture2D(Resolution, Resolution, TextureFormat.RGBA32, false)
            { wrapMode = TextureWrapMode.Clamp, filterMode = FilterMode.Bilinear };
            // Unity reads this buffer bottom row first, so larger z appears higher on screen.
            // DrawCarMarker's v flip matches this.
            _mapTex.SetPixels32(buf);
            _mapTex.Apply();
        }

        // World (x,z) -> normalised map coords about the square extent.
        Vector2 WorldToNorm(Vector3 world)
        {
            float u = (world.x - _minX) / _span;
            float v = (world.z - _minZ) / _span;
            // Clamping pins a car outside the extent to the map's edge.
            return new Vector2(Mathf.Clamp01(u), Mathf.Clamp01(v));
        }

        Vector2 WorldToPixel(Vector3 world)
        {
            Vector2 n = WorldToNorm(world);
            // This maps normalised 0 to pixel 12 and 1 to pixel 244.
            float usable = Resolution - Margin * 2f;
            return new Vector2(Margin + n.x * usable, Margin + n.y * usable);
        }

        /// <summary>
        /// Bresenham stepping from a to b, endpoint included, with each step stamped by FillSquare.
        /// The guard caps the loop at 1024 steps.
        /// </summary>
        static void DrawLine(Color32[] buf, Vector2 a, Vector2 b, Color32 col, int thickness)
        {
            int x0 = Mathf.RoundToInt(a.x), y0 = Mathf.RoundToInt(a.y);
            int x1 = Mathf.RoundToInt(b.x), y1 = Mathf.RoundToInt(b.y);
            int dx = Mathf.Abs(x1 - x0), dy = Mathf.Abs(y1 - y0);
            int sx = x0 < x1 ? 1 : -1, sy = y0 < y1 ? 1 : -1;
            int err = dx - dy, guard = 0;
            while (guard++ < 1024)
            {
                FillSquare(buf, x0, y0, thickness, col);
                if (x0 == x1 && y0 == y1) break;
                int e2 = 2 * err;
                if (e2 > -dy) { err -= dy; x0 += sx; }
                if (e2 < dx) { err += dx; y0 += sy; }
            }
        }

        /// <summary>
        /// Fills a (2r+1)×(2r+1) square. Pixels off the bitmap are dropped by Set.
        /// </summary>
        static void FillSquare(Color32[] buf, int cx, int cy, int r, Color32 col)
        {
            for (int y = cy - r; y <= cy + r; y++)
                for (int x = cx - r; x <= cx + r; x++)
                    Set(buf, x, y, col);
        }

        static void Set(Color32[] buf, int x, int y, Color32 col)
        {
            if (x < 0 || y < 0 || x >= Resolution || y >= Resolution) return;
            buf[y * Resolution + x] = col;
        }

        static void Blend(Color32[] buf, int x, int y, Color32 col)
        {
            if (x < 0 || y < 0 || x >= Resolution || y >= Resolution) return;
            int idx = y * Resolution + x;
            var d = buf[idx];
            float a = col.a / 255f;
            // Moves each channel from the existing pixel toward col by col's alpha and forces the
            // result opaque. Example: 10 toward 64 at 0.12 gives 16.
            buf[idx] = new Color32((byte)(d.r + (col.r - d.r) * a), (byte)(d.g + (col.g - d.g) * a), (byte)(d.b + (col.b - d.b) * a), 255);
        }

        /// <summary>
        /// Called from OnGUI because GUI.skin can only be read there. The null checks make each
        /// style and the arrow texture be created once.
        /// </summary>
        void EnsureStyles()
        {
            if (_title == null)
                _title = new GUIStyle(GUI.skin.label)
                {
                    fontStyle = FontStyle.Bold,
                    fontSize = Margin,
                    alignment = TextAnchor.MiddleLeft,
                    normal = { textColor = new Color(0.7f, 0.95f, 1f) },
                };
            if (_button == null)
                _button = new GUIStyle(GUI.skin.button) { fontSize = Margin };

            if (_arrowTex == null) _arrowTex = BuildArrowTexture();
        }

        // Upward-pointing triangle arrow; the control rotates it to the car heading.
        static Texture2D BuildArrowTexture()
        {
            const int s = 24;
            var tex = new Texture2D(s, s, TextureFormat.RGBA32, false) { filterMode = FilterMode.Bilinear };
            var buf = new Color32[s * s];
            // Transparent white lets GUI.color tint the arrow to carColor.
            Color32 clear = new Color32(255, 255, 255, 0);
            for (int i = 0; i < buf.Length; i++) buf[i] = clear;
            Color32 white = new Color32(255, 255, 255, 255);
            for (int y = 0; y < s; y++)
            {
                float t = y / (float)(s - 1);
                // Rows 0–2 stay transparent. From row 3 the half-width shrinks from about 12 px to
                // 0 at row 23. Row 0 is drawn at the bottom, so the tip points up.
                if (t < 0.12f) continue;
                float halfW = Mathf.Lerp(0.5f, 0f, (t - 0.12f) / 0.88f) * s;
                int cx = s / 2;
                for (int x = Mathf.RoundToInt(cx - halfW); x <= Mathf.RoundToInt(cx + halfW); x++)
                    if (x >= 0 && x < s) buf[y * s + x] = white;
            }
            tex.SetPixels32(buf);
            tex.Apply();
            return tex;
        }

        Rect PanelRect(float pad, float w, float h)
        {
            // On the right or bottom, the rect is placed so its far edge sits pad pixels in from
            // the screen edge.
            float x = corner == Corner.TopLeft || corner == Corner.BottomLeft ? pad : Screen.width - w - pad;
            float y = corner == Corner.TopLeft || corner == Corner.TopRight ? pad : Screen.height - h - pad;
            return new Rect(x, y, w, h);
        }

        Rect ButtonRect(float pad, float w, float h)
        {
            float x = corner == Corner.TopLeft || corner == Corner.BottomLeft ? pad : Screen.width - w - pad;
            float y = corner == Corner.TopLeft || corner == Corner.TopRight ? pad : Screen.height - h - pad;
            return new Rect(x, y, w, h);
        }

        void OnDestroy()
        {
            // The map and arrow textures are created in code, so they are destroyed here
            // explicitly.
            if (_mapTex != null) Destroy(_mapTex);
            if (_arrowTex != null) Destroy(_arrowTex);
        }
    }
}

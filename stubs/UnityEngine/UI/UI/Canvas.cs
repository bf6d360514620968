// Stands in for Unity's Canvas and CanvasGroup (UnityEngine UI module); nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum RenderMode
    {
        ScreenSpaceOverlay = 0,
        ScreenSpaceCamera = 1,
        WorldSpace = 2,
    }

    public sealed class Canvas : Behaviour
    {
        [SerializeField] RenderMode m_RenderMode = RenderMode.ScreenSpaceOverlay;
        [SerializeField] int m_SortingOrder;
        [SerializeField] Camera m_Camera;
        [SerializeField] float m_ScaleFactor = 1f;

        public RenderMode renderMode { get => m_RenderMode; set => m_RenderMode = value; }

        public int sortingOrder { get => m_SortingOrder; set => m_SortingOrder = value; }

        public Camera worldCamera { get => m_Camera; set => m_Camera = value; }

        /// <summary>Set by a CanvasScaler on the same object; 1 otherwise.</summary>
        public float scaleFactor { get => m_ScaleFactor; set => m_ScaleFactor = value > 0f ? value : 1f; }

        static readonly List<WeakReference<Canvas>> s_Canvases = new List<WeakReference<Canvas>>();

        public Canvas()
        {
            lock (s_Canvases) s_Canvases.Add(new WeakReference<Canvas>(this));
        }

        /// <summary>Runs the canvas update now: root canvases take the screen's size, texts report their changes.</summary>
        public static void ForceUpdateCanvases() => UpdateCanvases();

        internal static event Action willRenderCanvases;

        /// <summary>The end-of-frame canvas update: a root overlay canvas covers the screen (pixels divided by the scale factor), then willRenderCanvases.</summary>
        internal static void UpdateCanvases()
        {
            var live = new List<Canvas>();
            lock (s_Canvases)
            {
                s_Canvases.RemoveAll(w => !w.TryGetTarget(out var c) || c == null);
                foreach (var w in s_Canvases) if (w.TryGetTarget(out var c)) live.Add(c);
            }
            foreach (var canvas in live)
            {
                if (canvas == null || canvas.gameObject == null || !canvas.gameObject.scene.IsValid() || !canvas.isActiveAndEnabled) continue;
                if (canvas.renderMode == RenderMode.WorldSpace || (canvas.renderMode == RenderMode.ScreenSpaceCamera && canvas.worldCamera != null)) continue;
                if (canvas.transform.parent != null && canvas.transform.parent.GetComponentInParent<Canvas>() != null) continue;
                if (!(canvas.transform is RectTransform rt)) continue;
                float scale = canvas.scaleFactor;
                rt.anchorMin = rt.anchorMax = rt.pivot = new Vector2(0.5f, 0.5f);
                rt.sizeDelta = new Vector2(Screen.width / scale, Screen.height / scale);
                rt.localScale = new Vector3(scale, scale, scale);
                rt.position = new Vector3(Screen.width / 2f, Screen.height / 2f, rt.position.z);
            }
            willRenderCanvases?.Invoke();
        }
    }

    public sealed class CanvasGroup : Behaviour
    {
        [SerializeField] float m_Alpha = 1f;
        [SerializeField] bool m_Interactable = true;
        [SerializeField] bool m_BlocksRaycasts = true;
        [SerializeField] bool m_IgnoreParentGroups;

        public float alpha { get => m_Alpha; set => m_Alpha = Mathf.Clamp01(value); }

        /// <summary>False makes every Selectable below it ignore input.</summary>
        public bool interactable { get => m_Interactable; set => m_Interactable = value; }

        /// <summary>False keeps the UI below it out of raycasts and console taps.</summary>
        public bool blocksRaycasts { get => m_BlocksRaycasts; set => m_BlocksRaycasts = value; }

        /// <summary>Stops the walk up to parent groups, as in Unity.</summary>
        public bool ignoreParentGroups { get => m_IgnoreParentGroups; set => m_IgnoreParentGroups = value; }
    }
}

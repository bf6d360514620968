// Stands in for the children that Unity's UI menu gives a new control (a scroll view's Content, an input field's Text and Placeholder, a dropdown's Label).
namespace UnityEngine.UI
{
    /// <summary>
    /// A control whose part was never assigned gets, on first use, the child that Unity's default control has,
    /// as the serialized-field fill gives a game object a child named after an empty field.
    /// </summary>
    internal static class DefaultChildren
    {
        public static RectTransform Create(Component owner, string name, Vector2 anchorMin, Vector2 anchorMax, Vector2 pivot, Vector2 sizeDelta)
        {
            var go = new GameObject(name, typeof(RectTransform));
            var rt = (RectTransform)go.transform;
            rt.SetParent(owner.transform, false);
            rt.anchorMin = anchorMin;
            rt.anchorMax = anchorMax;
            rt.pivot = pivot;
            rt.sizeDelta = sizeDelta;
            rt.anchoredPosition = Vector2.zero;
            return rt;
        }

        /// <summary>A text filling its owner.</summary>
        public static T Text<T>(Component owner, string name) where T : Component =>
            Create(owner, name, Vector2.zero, Vector2.one, new Vector2(0.5f, 0.5f), Vector2.zero).gameObject.AddComponent<T>();
    }
}

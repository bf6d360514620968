using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace IxveToPlayer
{
    /// <summary>
    /// UiManager and the pop-ups it finds by name in the active scene (no internet, connection timeout, storage,
    /// memory, loading, notification and account pop-ups), all inactive until shown. Every scene whose scripts
    /// call UiManager holds them.
    /// </summary>
    internal static class Overlay
    {
        static readonly string[] Named = { "NoInternetPopup", "ConnectionTimeoutPopup", "InsufficientStoragePopup", "LowMemoryPopup", "LoadingScreen", "RejoinLoadingBar" };

        public static Transform Add()
        {
            var overlay = Kit.Go("CanvasOverlay", null, true);
            overlay.AddComponent<UiManager>();
            foreach (string name in Named) Kit.Go(name, overlay.transform, true, false);
            Kit.Go("DeleteNotificationPopup", overlay.transform, true, typeof(DeleteNotificationPopup)).SetActive(false);
            Kit.Go("DeleteAccountPopup", overlay.transform, true, typeof(DeleteAccountPopup)).SetActive(false);
            Kit.Go("ViewNotificationDetailsPopup", overlay.transform, true, typeof(ViewNotificationDetailsPopup)).SetActive(false);
            return overlay.transform;
        }

        /// <summary>The controls UiManager reads inside its pop-ups by name and position.</summary>
        public static void AfterFill(Transform overlay)
        {
            Transform noInternet = overlay.Find("NoInternetPopup");
            Kit.Go("CloseButton", noInternet, true, typeof(Button));
            Kit.Go("AttemptText", noInternet, true, typeof(TextMeshProUGUI));
            Kit.Go("RetryTimerText", noInternet, true, typeof(TextMeshProUGUI));
            // ConnectionTimeoutPopup: its error text is the fourth child of its first child.
            Transform timeout = overlay.Find("ConnectionTimeoutPopup");
            var panel = Kit.Go("Panel", timeout, true);
            Kit.Go("Title", panel.transform, true, typeof(TextMeshProUGUI));
            Kit.Go("Message", panel.transform, true, typeof(TextMeshProUGUI));
            Kit.Go("RetryButton", panel.transform, true, typeof(Button));
            Kit.Go("ErrorText", panel.transform, true, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>().enabled = false;
            Kit.Go("AttemptText", timeout, true, typeof(TextMeshProUGUI));
            Kit.Go("RetryTimerText", timeout, true, typeof(TextMeshProUGUI));
        }
    }
}

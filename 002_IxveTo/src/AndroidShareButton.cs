using UnityEngine;

/// <summary>
/// Attach this to the Share button on Android builds; it opens the system share sheet through
/// NativeShare.
/// </summary>
public class AndroidShareButton : MonoBehaviour
{
    public string shareSubject = "DORRILIX RACE";
    [TextArea] public string shareText;

    public void Share()
    {
        new NativeShare()
            .SetSubject(shareSubject)
            .SetText(shareText)
            .Share();
    }
}

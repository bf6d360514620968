// Stands in for the NativeShare plugin (the device's share sheet): Share prints what would be shared.
using UnityEngine;

public class NativeShare
{
    private string subject = string.Empty;
    private string text = string.Empty;

    public NativeShare SetSubject(string subject)
    {
        this.subject = subject ?? string.Empty;
        return this;
    }

    public NativeShare SetText(string text)
    {
        this.text = text ?? string.Empty;
        return this;
    }

    public void Share()
    {
        Debug.Log($"[NativeShare] would share: subject \"{subject}\", text \"{text}\"");
    }
}

/*
 * Unity component with a public Share method taking subject, text and url.
 */
using UnityEngine;

public class MacShareButton : MonoBehaviour
{
    public void Share(string subject, string text, string url)
    {
    }
}

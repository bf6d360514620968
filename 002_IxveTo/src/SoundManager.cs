using UnityEngine;

/// <summary>
/// The app-wide sounds: the button click and the background music. One instance lives across
/// scene loads, so menus and races share it. Music follows the player's music setting
/// (GameSessionManager.gameMusic); the sound setting mutes through AudioListener.volume, which
/// the settings screens set.
/// </summary>
public class SoundManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance to wake; any later instance destroys its own GameObject.
    /// </summary>
    public static SoundManager Instance { get; private set; }

    [Header("Audio Sources")]
    [Tooltip("Looping AudioSource for the background music.")]
    public AudioSource bgmSource;

    [Tooltip("AudioSource for one-shot UI sounds.")]
    public AudioSource sfxSource;

    [Header("Clips")]
    public AudioClip bgmClip;
    public AudioClip clickClip;

    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Starts the background music when the music setting is on and stops it when it is off, so
    /// callers can call it after every settings change. Music already playing is not restarted.
    /// </summary>
    public void PlayBGM()
    {
        if (bgmSource == null) return;

        bool musicOn = GameSessionManager.Instance == null || GameSessionManager.Instance.gameMusic == 1;
        if (!musicOn)
        {
            bgmSource.Stop();
            return;
        }

        if (bgmClip != null && bgmSource.clip != bgmClip)
        {
            bgmSource.clip = bgmClip;
        }
        bgmSource.loop = true;
        if (!bgmSource.isPlaying)
        {
            bgmSource.Play();
        }
    }

    /// <summary>Plays the UI click once.</summary>
    public void PlayClick()
    {
        if (sfxSource == null || clickClip == null) return;
        sfxSource.PlayOneShot(clickClip);
    }
}

using UnityEngine;
using System.Collections;

/// <summary>
/// Manages all audio for the cutscene scene.
/// Music, sound effects, and ambient sounds.
/// </summary>
public class CutsceneAudioManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance to wake; any later instance destroys its own GameObject, so one
    /// manager survives scene loads.
    /// </summary>
    public static CutsceneAudioManager Instance { get; private set; }

    [Header("Audio Sources")]
    [Tooltip("AudioSource for background music tracks.")]
    public AudioSource musicSource;

    [Tooltip("AudioSource for one-shot sound effects.")]
    public AudioSource sfxSource;

    [Tooltip("AudioSource for looping ambient sounds.")]
    public AudioSource ambientSource;

    [Header("Music Clips")]
    public AudioClip showroomMusic;
    public AudioClip garageMusic;
    public AudioClip trackIntroMusic;
    public AudioClip loadingScreenMusic;
    public AudioClip mechanicCutsceneMusic;
    
    [Header("Fading")]
    [Tooltip("How long it takes for music to fade in/out.")]
    public float musicFadeDuration = 1.5f;
    private Coroutine _musicFadeCoroutine;
    private Coroutine _ambientFadeCoroutine;

    [Header("Sound Effect Clips")]
    public AudioClip carRevealSound;
    public AudioClip wheelSpinSound;
    public AudioClip carDriveOffSound;
    public AudioClip cameraSwooshSound;
    public AudioClip uiTransitionSound;

    [Header("Ambient Sound Clips")]
    public AudioClip garageAmbience;
    public AudioClip preRaceCrowdAmbience;
    public AudioClip welcomeSound;
    public AudioClip cameraMoveSound;
    public AudioClip startRaceSound;

      // --- Lifecycle ---

    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            // Keeps the manager and its audio sources alive across scene loads so music is not cut
            // off by a load.
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Destroy(gameObject);
        }
    }

    // --- Public API: Music ---

    public void PlayShowroomMusic()
    {
        // Restarts even when the showroom track is already playing, so the scene always opens on a
        // fresh fade-in.
        PlayMusicWithFade(showroomMusic, restartIfSame: true);
    }

    public void PlayGarageMusic()
    {
        PlayMusicWithFade(garageMusic);
    }

    public void PlayWelcomeMusic()
    {
        PlayMusicWithFade(welcomeSound);
    }
    public void PlayStartRaceMusic()
    {
        PlayMusicWithFade(startRaceSound);
    }
    public void PlayCameraMusic()
    {
        PlayMusicWithFade(cameraMoveSound);
    }

    public void PlayTrackIntroMusic()
    {
        PlayMusicWithFade(trackIntroMusic);
    }
    public void PlayLoadingScreenMusic()
    {
        PlayMusicWithFade(loadingScreenMusic);
    }
    public void PlayMechanicCutsceneMusic()
    {
        PlayMusicWithFade(mechanicCutsceneMusic);
    }

    // --- Public API: One-shots ---
    
    public void PlayCarReveal() { PlaySfx(carRevealSound);}
    /// <summary>
    /// Wheel spin and swoosh play at 0.8 and 0.5 of the SFX source volume, scaled as PlayOneShot
    /// volume.
    /// </summary>
    public void PlayWheelSpin() { PlaySfx(wheelSpinSound, 0.8f); }
    public void PlayCarDriveOff() { PlaySfx(carDriveOffSound); }
    public void PlayCameraSwoosh() { PlaySfx(cameraSwooshSound, 0.5f); }

    public void StopMusic()
    {
        StopMusicWithFade();
    }
    
    // --- Public API: Ambient ---

    public void PlayGarageAmbience() { PlayAmbience(garageAmbience); }
    public void PlayPreRaceCrowd() { PlayAmbience(preRaceCrowdAmbience); }
    /// <summary>
    /// Fades the ambient source to silence over musicFadeDuration, then stops it and puts the
    /// volume back.
    /// </summary>
    public void StopAmbience() { FadeOutAmbience(); }

    public void RestartMusic()
    {
        // Replays whatever clip the music source holds, forcing a fade-out and fade-in even if it
        // is the same clip.
        if (musicSource != null && musicSource.clip != null)
        {
            PlayMusicWithFade(musicSource.clip, restartIfSame: true);
        }
    }

    /// <summary>
    /// Stops all three sources at once with no fade and ends any music fade; an ambient fade
    /// coroutine still running keeps changing volume afterwards.
    /// </summary>
    public void StopAllSounds()
    {
        if (_musicFadeCoroutine != null)
        {
            StopCoroutine(_musicFadeCoroutine);
            _musicFadeCoroutine = null;
        }
        if (musicSource != null && musicSource.isPlaying) musicSource.Stop();
        if (sfxSource != null && sfxSource.isPlaying) sfxSource.Stop();
        if (ambientSource != null && ambientSource.isPlaying) ambientSource.Stop();
    }

    // --- Private Helpers ---

    /// <summary>
    /// Smoothly crossfades from the current music to a new track.
    /// </summary>
    /// <param name="restartIfSame">When true, always restarts playback even if the new clip
    /// is identical to the currently playing one.</param>
    private void PlayMusicWithFade(AudioClip clip, bool restartIfSame = false)
    {
        // Clip and flag are logged before the null check, so a missing clip still shows up in the
        // log.
        Debug.Log($"PlayMusicWithFade called with clip: {clip?.name}, restartIfSame: {restartIfSame}");
        if (musicSource == null || clip == null) return;

        // Only skip when not requesting a forced restart
        if (!restartIfSame && _musicFadeCoroutine != null && musicSource.clip == clip && musicSource.isPlaying) return;

        if (_musicFadeCoroutine != null)
        {
            // Stopping the running fade first stops two coroutines from writing the volume on the
            // same source at once.
            StopCoroutine(_musicFadeCoroutine);
        }

        musicSource.loop = false;
        _musicFadeCoroutine = StartCoroutine(CrossfadeMusic(clip, musicFadeDuration));
    }
    
    public void StopMusicWithFade()
    {
        if (musicSource == null || !musicSource.isPlaying) return;

        if (_musicFadeCoroutine != null)
        {
            StopCoroutine(_musicFadeCoroutine);
        }
        _musicFadeCoroutine = StartCoroutine(FadeOutMusic(musicFadeDuration));
    }

    private IEnumerator CrossfadeMusic(AudioClip newClip, float duration)
    {
        // The fade-out starts from the current volume, so a crossfade that cuts into an earlier
        // fade continues from wherever that fade left off.
        float startVolume = musicSource.volume;
        float timer = 0f;
    
        // Fade out the old track if something is playing
        if (musicSource.isPlaying)
        {
            while (timer < duration)
            {
                // With duration 1.5 and timer 0.75 the volume is half of startVolume; the last
                // step may stop just short of zero before Stop.
                musicSource.volume = Mathf.Lerp(startVolume, 0, timer / duration);
                timer += Time.deltaTime;
                yield return null;
            }
            musicSource.Stop();
        }

        // Setup and fade in the new track
        musicSource.clip = newClip;
        // Set to true here, after Play the new track loops until it is replaced or stopped.
        musicSource.loop = true;
        musicSource.Play();
    
        timer = 0f;
        while (timer < duration)
        {
            musicSource.volume = Mathf.Lerp(0, 1, timer / duration);
            timer += Time.deltaTime;
            yield return null;
        }
        // Fade-in always ends at full volume 1, whatever volume the source had before.
        musicSource.volume = 1;
        // Clearing the handle ends the "same clip" skip window in PlayMusicWithFade.
        _musicFadeCoroutine = null;
    }
    
    private IEnumerator FadeOutMusic(float duration)
    {
        float startVolume = musicSource.volume;
        float timer = 0f;

        while (timer < duration)
        {
            musicSource.volume = Mathf.Lerp(startVolume, 0, timer / duration);
            timer += Time.deltaTime;
            yield return null;
        }

        musicSource.Stop();
        // Volume is restored after Stop so the next fade-in does not begin from near zero.
        musicSource.volume = startVolume; // Restore volume for the next track
        _musicFadeCoroutine = null;
    }

    /// <summary>
    /// Fades in an ambient sound, looping, over a short duration.
    /// </summary>
    private void PlayAmbience(AudioClip clip)
    {
        if (ambientSource != null && clip != null)
        {
            // Don't restart if it's already playing the same ambience
            if (ambientSource.isPlaying && ambientSource.clip == clip) return;

            // Any running ambient fade is stopped first, so only one fade writes to the ambient
            // source at a time.
            if (_ambientFadeCoroutine != null) StopCoroutine(_ambientFadeCoroutine);
            _ambientFadeCoroutine = StartCoroutine(FadeInAmbience(clip, musicFadeDuration));
        }
    }

    /// <summary>
    /// Fades out the currently playing ambient sound.
    /// </summary>
    private void FadeOutAmbience()
    {
        if (ambientSource != null && ambientSource.isPlaying)
        {
            if (_ambientFadeCoroutine != null) StopCoroutine(_ambientFadeCoroutine);
            _ambientFadeCoroutine = StartCoroutine(FadeOutAudio(ambientSource, musicFadeDuration));
        }
    }

    private IEnumerator FadeInAmbience(AudioClip clip, float duration)
    {
        ambientSource.clip = clip;
        ambientSource.loop = true;
        // Starts from silence, so an ambience already playing cuts straight to volume 0 before
        // fading back in.
        ambientSource.volume = 0f;
        ambientSource.Play();

        float timer = 0f;
        while (timer < duration)
        {
            ambientSource.volume = Mathf.Lerp(0f, 1f, timer / duration);
            timer += Time.deltaTime;
            yield return null;
        }

        ambientSource.volume = 1f;
    }

    private IEnumerator FadeOutAudio(AudioSource source, float duration)
    {
        float startVolume = source.volume;
        float timer = 0f;

        while (timer < duration)
        {
            source.volume = Mathf.Lerp(startVolume, 0f, timer / duration);
            timer += Time.deltaTime;
            yield return null;
        }

        source.Stop();
        source.volume = startVolume; // Restore volume
    }

    private void PlaySfx(AudioClip clip, float volume = 1.0f)
    {
        if (sfxSource != null && clip != null)
        {
            // PlayOneShot lets overlapping effects layer on one source without cutting each other
            // off.
            sfxSource.PlayOneShot(clip, volume);
        }
    }
}

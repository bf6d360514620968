// Stands in for Unity's audio components (AudioSource, AudioListener, AudioMixer types): play state kept, no sound.
using System;

namespace UnityEngine
{
    public enum AudioRolloffMode { Logarithmic, Linear, Custom }
    public enum AudioVelocityUpdateMode { Auto, Fixed, Dynamic }
    public enum AudioSourceCurveType { CustomRolloff, SpatialBlend, ReverbZoneMix, Spread }

    public sealed class AudioSource : Behaviour
    {
        AudioClip m_Clip;
        bool m_Playing, m_Paused;
        double m_StartTime;
        float m_Offset;

        public AudioClip clip { get => m_Clip; set => m_Clip = value; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool mute { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float spatialBlend { get; set; }
        public float spatialize { get; set; }
        public float panStereo { get; set; }
        public float reverbZoneMix { get; set; } = 1f;
        public float dopplerLevel { get; set; } = 1f;
        public float spread { get; set; }
        public int priority { get; set; } = 128;
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public AudioRolloffMode rolloffMode { get; set; }
        public bool bypassEffects { get; set; }
        public bool bypassListenerEffects { get; set; }
        public bool bypassReverbZones { get; set; }
        public bool ignoreListenerPause { get; set; }
        public bool ignoreListenerVolume { get; set; }
        public AudioVelocityUpdateMode velocityUpdateMode { get; set; }
        public Audio.AudioMixerGroup outputAudioMixerGroup { get; set; }

        double Elapsed => (Time.s_Time - m_StartTime) * Math.Abs(pitch) + m_Offset;
        public bool isPlaying
        {
            get
            {
                if (!m_Playing || m_Paused) return false;
                if (!loop && (m_Clip == null || Elapsed >= m_Clip.length)) { m_Playing = false; return false; }
                return true;
            }
        }
        public bool isVirtual => false;
        public float time
        {
            get
            {
                if (!m_Playing || m_Clip == null || m_Clip.length <= 0f) return m_Offset;
                double t = Elapsed;
                return (float)(loop ? t % m_Clip.length : Math.Min(t, m_Clip.length));
            }
            set { m_Offset = value; m_StartTime = Time.s_Time; }
        }
        public int timeSamples { get => m_Clip == null ? 0 : (int)(time * m_Clip.frequency); set => time = m_Clip == null ? 0f : (float)value / m_Clip.frequency; }

        public void Play() { m_Playing = m_Clip != null; m_Paused = false; m_StartTime = Time.s_Time; m_Offset = 0f; }
        /// <summary>
        /// The delay is ignored here, as in PlayDelayed and PlayScheduled below: playback starts at
        /// once, whereas Unity waits for the delay or the scheduled time.
        /// </summary>
        public void Play(ulong delay) => Play();
        public void PlayDelayed(float delay) => Play();
        public void PlayScheduled(double time) => Play();
        public void SetScheduledStartTime(double time) { }
        public void SetScheduledEndTime(double time) { }
        public void Stop() { m_Playing = false; m_Paused = false; m_Offset = 0f; }
        public void Pause() { m_Paused = true; }
        public void UnPause() { m_Paused = false; }
        public void PlayOneShot(AudioClip clip) => PlayOneShot(clip, 1f);
        /// <summary>
        /// Plays nothing in this stub, unlike Unity, which plays the clip once on this source,
        /// scaled by volumeScale.
        /// </summary>
        public void PlayOneShot(AudioClip clip, float volumeScale) { }
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position) => PlayClipAtPoint(clip, position, 1f);
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume) { }
        /// <summary>
        /// Always zeroes the buffer here, unlike Unity, which fills it with the source's current
        /// output samples.
        /// </summary>
        public void GetOutputData(float[] samples, int channel) { if (samples != null) Array.Clear(samples, 0, samples.Length); }
        public void GetSpectrumData(float[] samples, int channel, FFTWindow window) { if (samples != null) Array.Clear(samples, 0, samples.Length); }
        public void SetCustomCurve(AudioSourceCurveType type, AnimationCurve curve) { }
        public AnimationCurve GetCustomCurve(AudioSourceCurveType type) => AnimationCurve.Constant(0f, 1f, 1f);
    }

    public enum FFTWindow { Rectangular, Triangle, Hamming, Hanning, Blackman, BlackmanHarris }

    public sealed class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
        public static bool pause { get; set; }
        public AudioVelocityUpdateMode velocityUpdateMode { get; set; }
        public static void GetOutputData(float[] samples, int channel) { if (samples != null) Array.Clear(samples, 0, samples.Length); }
        public static void GetSpectrumData(float[] samples, int channel, FFTWindow window) { if (samples != null) Array.Clear(samples, 0, samples.Length); }
    }

    public class AudioReverbZone : Behaviour { }
    public sealed class AudioLowPassFilter : Behaviour { public float cutoffFrequency { get; set; } = 5000f; public float lowpassResonanceQ { get; set; } = 1f; }
    public sealed class AudioHighPassFilter : Behaviour { public float cutoffFrequency { get; set; } = 5000f; }

    public static class AudioSettings
    {
        public static double dspTime => Time.s_Time;
        /// <summary>
        /// A fixed 48000 here, unlike Unity, which reports the output device's rate.
        /// </summary>
        public static int outputSampleRate => 48000;
        public static AudioSpeakerMode speakerMode { get; set; } = AudioSpeakerMode.Stereo;
        public static AudioSpeakerMode driverCapabilities => AudioSpeakerMode.Stereo;
        public delegate void AudioConfigurationChangeHandler(bool deviceWasChanged);
        public static event AudioConfigurationChangeHandler OnAudioConfigurationChanged;
    }
    public enum AudioSpeakerMode { Mono = 1, Stereo = 2, Quad = 3, Surround = 4, Mode5point1 = 5, Mode7point1 = 6, Prologic = 7 }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        readonly System.Collections.Generic.Dictionary<string, float> m_Params = new System.Collections.Generic.Dictionary<string, float>();
        public AudioMixerGroup outputAudioMixerGroup { get; set; }
        /// <summary>
        /// Always returns true and stores any name here, unlike Unity, which returns false for a
        /// parameter the mixer does not expose.
        /// </summary>
        public bool SetFloat(string name, float value) { m_Params[name] = value; return true; }
        public bool GetFloat(string name, out float value) => m_Params.TryGetValue(name, out value);
        public bool ClearFloat(string name) => m_Params.Remove(name);
        public AudioMixerGroup[] FindMatchingGroups(string subPath) => Array.Empty<AudioMixerGroup>();
        public AudioMixerSnapshot FindSnapshot(string name) => new AudioMixerSnapshot { name = name };
    }
    public class AudioMixerGroup : Object { public AudioMixer audioMixer { get; set; } }
    public class AudioMixerSnapshot : Object
    {
        public AudioMixer audioMixer { get; set; }
        public void TransitionTo(float timeToReach) { }
    }
}

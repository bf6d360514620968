using UnityEngine;

namespace Dorrilix.TrackStudio.Runtime
{
    // Plays the thunder clip at a delay after a lightning flash. Generated next to DorrilixWeatherManager.
    [RequireComponent(typeof(AudioSource))]
    public class DorrilixThunderController : MonoBehaviour
    {
        public AudioClip thunderClip;
        [Range(0f, 1f)] public float volume = 0.7f;

        AudioSource _source;

        void Awake()
        {
            _source = GetComponent<AudioSource>();
            // The volume captured here is refreshed on each PlayThunder, so inspector changes
            // after Awake still take effect.
            _source.playOnAwake = false;
            _source.spatialBlend = 0f;
            _source.volume = volume;
            _source.clip = thunderClip;
        }


        public void PlayThunder(float delay = 0f)
        {
            if (_source == null) _source = GetComponent<AudioSource>();
            _source.clip = thunderClip;
            _source.volume = volume;

            // Nothing to play without a clip.
            if (thunderClip == null) return;

            // A new call restarts the single source, so overlapping thunder cuts off the previous
            // clip.
            if (delay > 0f)
                _source.PlayDelayed(delay);
            else
                _source.Play();
        }
    }
}

using UnityEngine;

namespace IxveTo
{
    /// <summary>
    /// The car's sounds, driven by its EasyCarController: the engine loop gets louder with the
    /// revs (scaled by engineVolume), the brake and asphalt skid loops play while braking hard or
    /// on the handbrake, the start skid plays once on a launch, and a hit plays the collision
    /// sound. Before the start the waiting engines blip at random until stopRandom is set. Missing
    /// sources are created on the car, so each source is always there to stop or mute. Nothing
    /// plays while the session's game sound is off.
    /// </summary>
    public class EasyCarAudio : MonoBehaviour
    {
        [Header("Sources")]
        public AudioSource engineSource;
        public AudioSource brakeSource;
        public AudioSource asphaltSkidSource;
        public AudioSource startSkidSource;
        public AudioSource collisionSource;

        [Header("Clips")]
        public AudioClip engineClip;
        public AudioClip brakeClip;
        public AudioClip asphaltSkidClip;
        public AudioClip startSkidClip;
        public AudioClip collisionClip;

        [Header("Levels")]
        public float engineVolume = 0.7f;
        public float brakeVolume = 0.5f;
        public float skidVolume = 0.6f;
        public float collisionVolume = 0.8f;
        /// <summary>Speed (km/h) above which braking hard makes the tyres skid.</summary>
        public float skidSpeed = 40f;

        [Header("Pre-race")]
        public bool stopRandom;
        public float randomBlipInterval = 1.5f;

        EasyCarController controller;
        float blipTimer;
        float blipLevel;

        void Awake()
        {
            controller = GetComponent<EasyCarController>();
            engineSource = Prepare(engineSource, "Engine_Sound_Source", engineClip, true);
            brakeSource = Prepare(brakeSource, "Brake_Sound_Source", brakeClip, true);
            asphaltSkidSource = Prepare(asphaltSkidSource, "Skid_Sound_Source", asphaltSkidClip, true);
            startSkidSource = Prepare(startSkidSource, "StartSkid_Sound_Source", startSkidClip, false);
            collisionSource = Prepare(collisionSource, "Collision_Sound_Source", collisionClip, false);
        }

        AudioSource Prepare(AudioSource source, string name, AudioClip clip, bool loop)
        {
            if (source == null)
            {
                GameObject holder = new GameObject(name);
                holder.transform.SetParent(transform, false);
                source = holder.AddComponent<AudioSource>();
            }
            if (clip != null) source.clip = clip;
            source.loop = loop;
            source.playOnAwake = false;
            source.spatialBlend = 1f;
            return source;
        }

        void Start()
        {
            EnableRaceAudio();
        }

        static bool SoundOn()
        {
            return GameSessionManager.Instance == null || GameSessionManager.Instance.gameSound == 1;
        }

        /// <summary>Starts the engine loop again (after the sound was switched back on).</summary>
        public void EnableRaceAudio()
        {
            if (!SoundOn() || engineSource == null) return;
            engineSource.volume = engineVolume * 0.3f;
            if (!engineSource.isPlaying) engineSource.Play();
        }

        public void Play_StartSkid_Sound()
        {
            if (!SoundOn() || startSkidSource == null) return;
            startSkidSource.volume = skidVolume;
            startSkidSource.Play();
        }

        void Update()
        {
            if (controller == null || !SoundOn()) return;

            float revShare = Mathf.InverseLerp(controller.idleRevs, controller.maxRevs, controller.Revs);

            // Waiting on the grid, the engines blip now and then until the race starts.
            if (!stopRandom && controller.Clutch)
            {
                blipTimer -= Time.deltaTime;
                if (blipTimer <= 0f)
                {
                    blipTimer = Random.Range(0.5f, randomBlipInterval * 2f);
                    blipLevel = Random.Range(0.2f, 0.8f);
                }
                blipLevel = Mathf.MoveTowards(blipLevel, 0f, Time.deltaTime);
                revShare = Mathf.Max(revShare, blipLevel);
            }

            if (engineSource != null)
                engineSource.volume = engineVolume * Mathf.Lerp(0.3f, 1f, revShare);

            bool braking = controller.brakeInput > 0.5f && controller.currentSpeed > 5f && !controller.reversing;
            bool skidding = controller.currentSpeed > skidSpeed && (controller.handBrake || controller.brakeInput > 0.8f);
            SetLoop(brakeSource, braking, brakeVolume);
            SetLoop(asphaltSkidSource, skidding, skidVolume);
        }

        static void SetLoop(AudioSource source, bool on, float volume)
        {
            if (source == null) return;
            if (on)
            {
                source.volume = volume;
                if (!source.isPlaying) source.Play();
            }
            else if (source.isPlaying)
            {
                source.Stop();
            }
        }

        void OnCollisionEnter(Collision collision)
        {
            if (!SoundOn() || collisionSource == null) return;
            collisionSource.volume = collisionVolume;
            collisionSource.Play();
        }
    }
}

// Stands in for Unity's VideoPlayer (UnityEngine.Video): no media is decoded; a prepared clip plays for a fixed short length on the frame clock, and a url that is no absolute URL fails to prepare.
using UnityEngine.StandIn;

namespace UnityEngine.Video
{
    public sealed class VideoPlayer : Behaviour
    {
        /// <summary>Length in seconds that every clip reports once prepared.</summary>
        const double ClipLength = 2.0;

        public delegate void EventHandler(VideoPlayer source);

        public delegate void ErrorEventHandler(VideoPlayer source, string message);

        public event EventHandler prepareCompleted;

        /// <summary>Raised on a later frame instead of prepareCompleted when url is no absolute URL.</summary>
        public event ErrorEventHandler errorReceived;

        [SerializeField] string m_Url = "";
        [System.NonSerialized] bool m_Preparing;
        [System.NonSerialized] bool m_Prepared;
        [System.NonSerialized] bool m_Playing;
        [System.NonSerialized] double m_Time;
        [System.NonSerialized] float m_PlayedAt;

        public string url
        {
            get => m_Url;
            set
            {
                if (m_Url == value) return;
                m_Url = value ?? "";
                Stop();
                m_Prepared = false;
            }
        }

        public bool isPrepared => m_Prepared;

        public double length => m_Prepared ? ClipLength : 0.0;

        /// <summary>Seconds played, following the unscaled frame clock while playing.</summary>
        public double time => m_Playing ? System.Math.Min(m_Time + (Time.unscaledTime - m_PlayedAt), ClipLength) : m_Time;

        /// <summary>True from Play until the clip's end or Stop.</summary>
        public bool isPlaying => m_Playing && time < ClipLength;

        /// <summary>Prepares the clip of url; prepareCompleted follows on a later frame.</summary>
        public void Prepare()
        {
            if (m_Prepared || m_Preparing || string.IsNullOrEmpty(m_Url)) return;
            m_Preparing = true;
            string preparing = m_Url;
            Host.Post(() =>
            {
                m_Preparing = false;
                if (this == null || preparing != m_Url) return;
                if (!System.Uri.IsWellFormedUriString(preparing, System.UriKind.Absolute))
                {
                    errorReceived?.Invoke(this, "Cannot read file: " + preparing);
                    return;
                }
                m_Prepared = true;
                prepareCompleted?.Invoke(this);
            });
        }

        /// <summary>Plays from the current time; an unprepared clip is prepared first and starts once ready.</summary>
        public void Play()
        {
            if (string.IsNullOrEmpty(m_Url)) return;
            if (!m_Prepared)
            {
                Prepare();
                EventHandler start = null;
                start = source => { prepareCompleted -= start; Play(); };
                prepareCompleted += start;
                return;
            }
            if (m_Playing) return;
            if (m_Time >= ClipLength) m_Time = 0.0;
            m_Playing = true;
            m_PlayedAt = Time.unscaledTime;
        }

        public void Stop()
        {
            m_Playing = false;
            m_Time = 0.0;
        }
    }
}

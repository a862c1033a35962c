// Stand-in for the Unity engine: audio sources, clips and mixers that play no sound.
using System;
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        /// <summary>Seconds; a placeholder clip lasts 1 second.</summary>
        public float length { get; set; } = 1f;
        public int frequency { get; set; } = 44100;
    }

    public enum AudioRolloffMode { Logarithmic, Linear, Custom }

    /// <summary>Plays no sound. isPlaying is true from Play until Stop or the end of its clip at its
    /// pitch (never ending when looping), counted in unscaled time; time follows the playback.</summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        float m_Volume = 1f;
        /// <summary>Clamped to 0..1, as the engine does.</summary>
        public float volume { get { return m_Volume; } set { m_Volume = Math.Clamp(value, 0f, 1f); } }
        public bool loop { get; set; }
        public bool mute { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float spatialBlend { get; set; }
        public float dopplerLevel { get; set; } = 1f;
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public AudioRolloffMode rolloffMode { get; set; }
        public AudioMixerGroup outputAudioMixerGroup { get; set; }

        float m_Pitch = 1f;
        bool m_Playing;
        float m_StartedAt;   // Time.unscaledTime at which m_StartPosition was the position
        float m_StartPosition;

        float Now { get { return Time.unscaledTime; } }
        float ClipLength { get { return clip != null ? clip.length : 0f; } }
        float RawPosition { get { return m_StartPosition + Math.Max(0f, Now - m_StartedAt) * Math.Abs(m_Pitch); } }

        /// <summary>A source whose clip has played to its end (not looping) counts as stopped.</summary>
        void Settle()
        {
            if (m_Playing && clip != null && !loop && RawPosition >= ClipLength)
            {
                m_Playing = false;
                m_StartPosition = 0f;
            }
        }

        public bool isPlaying { get { Settle(); return m_Playing && clip != null; } }

        public float pitch
        {
            get { return m_Pitch; }
            set
            {
                Settle();
                if (m_Playing) { m_StartPosition = RawPosition; m_StartedAt = Math.Max(Now, m_StartedAt); }
                m_Pitch = value;
            }
        }

        /// <summary>The playback position in seconds.</summary>
        public float time
        {
            get
            {
                Settle();
                if (!m_Playing) return m_StartPosition;
                float length = ClipLength;
                return length > 0f ? RawPosition % length : 0f;
            }
            set
            {
                Settle();
                m_StartPosition = Math.Max(0f, value);
                if (m_Playing) m_StartedAt = Now;
            }
        }

        public int timeSamples
        {
            get { return (int)(time * (clip != null ? clip.frequency : 44100)); }
            set { time = value / (float)(clip != null ? clip.frequency : 44100); }
        }

        /// <summary>Starts from the position set while stopped (0 after Stop or the clip's end),
        /// or restarts a source that is playing.</summary>
        public void Play()
        {
            Settle();
            if (m_Playing) m_StartPosition = 0f;
            m_Playing = true;
            m_StartedAt = Now;
        }

        /// <summary>Starts at the given AudioSettings.dspTime.</summary>
        public void PlayScheduled(double time)
        {
            Settle();
            if (m_Playing) m_StartPosition = 0f;
            m_Playing = true;
            m_StartedAt = (float)time;
        }

        public void Stop()
        {
            m_Playing = false;
            m_StartPosition = 0f;
        }
    }

    public static class AudioListener
    {
        public static float volume { get; set; } = 1f;
    }

    public static class AudioSettings
    {
        /// <summary>The audio clock in seconds: the unscaled game time.</summary>
        public static double dspTime { get { return Time.unscaledTime; } }
    }
}

namespace UnityEngine.Audio
{
    /// <summary>Keeps the exposed parameters set on it.</summary>
    public class AudioMixer : Object
    {
        List<string> m_Names = new List<string>();
        List<float> m_Values = new List<float>();

        public bool SetFloat(string name, float value)
        {
            int i = m_Names.IndexOf(name);
            if (i < 0) { m_Names.Add(name); m_Values.Add(value); }
            else m_Values[i] = value;
            return true;
        }
        /// <summary>False, with 0, for a parameter never set.</summary>
        public bool GetFloat(string name, out float value)
        {
            int i = m_Names.IndexOf(name);
            value = i < 0 ? 0f : m_Values[i];
            return i >= 0;
        }
    }

    public class AudioMixerGroup : Object
    {
        public AudioMixer audioMixer { get; set; }
    }
}

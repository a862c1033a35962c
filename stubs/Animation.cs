// Stand-in for the Unity engine: an Animator that remembers the state played and its parameters.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class AnimationClip : Object
    {
        /// <summary>Seconds; a placeholder clip lasts 1 second.</summary>
        public float length { get; set; } = 1f;
    }

    /// <summary>The state an Animator is in: IsName is true for the last state played.</summary>
    public struct AnimatorStateInfo
    {
        readonly string m_Name;
        readonly float m_NormalizedTime;
        readonly float m_Length;

        public AnimatorStateInfo(string name, float normalizedTime, float length)
        {
            m_Name = name;
            m_NormalizedTime = normalizedTime;
            m_Length = length;
        }

        public bool IsName(string name) { return m_Name != null && m_Name == name; }
        /// <summary>The time since the state started, in clip lengths (1 = played once).</summary>
        public float normalizedTime { get { return m_NormalizedTime; } }
        public float length { get { return m_Length; } }
    }

    /// <summary>Plays no animation: remembers the state played, when it started, and the parameters set.
    /// Every state lasts 1 second at speed 1; time is the scaled game time.</summary>
    public class Animator : Behaviour
    {
        [Serializable]
        class Parameter
        {
            public string name;
            public float floatValue;
            public bool boolValue;
        }

        const float StateLength = 1f;

        string m_State;
        float m_StateStartTime;
        float m_StateStartNormalized;
        float m_Speed = 1f;
        List<Parameter> m_Parameters = new List<Parameter>();

        float CurrentNormalizedTime { get { return m_StateStartNormalized + (Time.time - m_StateStartTime) * m_Speed / StateLength; } }

        public float speed
        {
            get { return m_Speed; }
            set
            {
                m_StateStartNormalized = CurrentNormalizedTime;
                m_StateStartTime = Time.time;
                m_Speed = value;
            }
        }

        /// <summary>Plays a state. Without a start time, the state already playing carries on
        /// and another state starts from its beginning.</summary>
        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            if (float.IsNegativeInfinity(normalizedTime))
            {
                if (stateName == m_State) return;
                normalizedTime = 0f;
            }
            m_State = stateName;
            m_StateStartTime = Time.time;
            m_StateStartNormalized = normalizedTime;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return new AnimatorStateInfo(m_State, CurrentNormalizedTime, StateLength);
        }

        Parameter Find(string name, bool create)
        {
            foreach (Parameter p in m_Parameters) if (p.name == name) return p;
            if (!create) return null;
            Parameter added = new Parameter { name = name };
            m_Parameters.Add(added);
            return added;
        }

        public void SetFloat(string name, float value) { Find(name, true).floatValue = value; }
        public float GetFloat(string name) { Parameter p = Find(name, false); return p == null ? 0f : p.floatValue; }
        public void SetBool(string name, bool value) { Find(name, true).boolValue = value; }
    }
}

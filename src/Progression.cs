/*
 * Serializable holder for an ordered array of audio clips.
 */
using UnityEngine;

[System.Serializable]
public class Progression{
    public AudioClip[] Clips;
}

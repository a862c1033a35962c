using UnityEngine;

/// <summary>
/// store start time for each intensityLevel
/// </summary>

[CreateAssetMenu(fileName = "MusicTrack", menuName = "Music Track", order = 1)]
public class MusicClip : ScriptableObject
{
    public AudioClip clip;
    public float[] startTimes;

    /// <summary>
    /// Stored separately from the clip, so renaming the audio file leaves this unchanged.
    /// </summary>
    public string trackName;
}

using UnityEngine;

/// <summary>
/// One-shot sounds. Each call makes its own object with an AudioSource that plays the clip once
/// through the game's mixer, so slow motion and the other mixer effects reach it, and that object
/// removes itself when the clip has ended.
/// </summary>
public static class Sound
{
    /// <summary>
    /// spatial: the sound belongs to the listener's own space, not to a place in the level. UI
    /// clicks, hit markers and the player's own steps, shots and kicks pass true, most of them at
    /// Vector2.zero, so they play flat (spatialBlend 0) and are heard the same wherever the camera
    /// is. Every other sound is placed at pos and fades with its distance to the listener.
    /// fromPlayer: the callers that pass true are physical, often repeated sounds (steps, casings,
    /// drops, splashes, impacts), whoever makes them; they get a slight random pitch spread so
    /// repeats do not sound identical. Voices, shots and UI pass false and keep the exact pitch.
    /// transform: the sound follows it. Returns the clip's length in seconds, or 0 when there is
    /// no clip (an unset inspector field): then nothing plays.
    /// </summary>
    public static float Play(AudioClip clip, Vector2 pos, bool spatial = false, bool fromPlayer = false, Transform transform = null, float volume = 1, float pitch = 1)
    {
        if (clip == null)
        {
            return 0f;
        }
        GameObject soundObj = new GameObject("Sound " + clip.name);
        soundObj.transform.position = pos;
        if (transform != null)
        {
            soundObj.transform.SetParent(transform, true);
        }
        AudioSource source = soundObj.AddComponent<AudioSource>();
        source.playOnAwake = false;
        source.clip = clip;
        source.volume = volume;
        if (fromPlayer)
        {
            pitch *= Random.Range(0.95f, 1.05f);
        }
        source.pitch = pitch;
        source.spatialBlend = spatial ? 0f : 1f;
        if (ResourceManager.main)
        {
            source.outputAudioMixerGroup = ResourceManager.main.mixer;
        }
        source.Play();
        // At a pitch of 0.5 the clip takes twice as long; the object goes when it has finished.
        Object.Destroy(soundObj, clip.length / Mathf.Max(Mathf.Abs(pitch), 0.01f));
        return clip.length;
    }
}

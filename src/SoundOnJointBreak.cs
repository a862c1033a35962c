using UnityEngine;

/// <summary>
/// On breakable parts such as fence panels: plays its sound where the joint holding it snaps.
/// PlayerScript also looks for it to tell fences from other ground.
/// </summary>
public class SoundOnJointBreak : MonoBehaviour
{
    public AudioClip sound;

    private void OnJointBreak2D(Joint2D joint)
    {
        Sound.Play(sound, transform.position);
    }
}

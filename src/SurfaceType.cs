using UnityEngine;

/// <summary>
/// Marks a collider's material. A body standing on or climbing onto it takes the type for its
/// footsteps; limbs get Body, or Metal on robots.
/// </summary>
public class SurfaceType : MonoBehaviour
{
    public SType type;
}

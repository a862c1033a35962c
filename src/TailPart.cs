using UnityEngine;

/// <summary>
/// Marks a collider as a segment of a creature's tail. BodyScript adds it to every tail collider
/// when the body wakes up; it carries no data of its own.
/// </summary>
public class TailPart : MonoBehaviour
{
}

using UnityEngine;

/// <summary>
/// A corner of a ground shape placed in the editor. LevelLoader groups the points by id, chains
/// each group into one SpriteShape outline, then removes the points; used marks a point the chain
/// has already taken.
/// </summary>
public class GroundPoint : MonoBehaviour
{
    public int id;
    public bool used;
}

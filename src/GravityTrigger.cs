using UnityEngine;

/// <summary>
/// Changes the world's gravity when activated with its id, for both physics worlds as
/// ResourceManager sets them at the start of a level (to 0, -25), which also undoes this.
/// </summary>
public class GravityTrigger : MonoBehaviour
{
    public int id;
    public Vector2 gravity;

    public void Activate(int idd)
    {
        if (idd != id)
        {
            return;
        }
        Physics2D.gravity = gravity;
        Physics.gravity = gravity;
    }
}

using UnityEngine;

/// <summary>
/// Sends whatever enters it to teleportPoint: a body moves whole with its attached limbs, any
/// other rigidbody (a crate, a dropped weapon, a severed limb) on its own. Like a door, it is
/// switched off and on again by Activate with its id.
/// </summary>
public class TeleportZone : MonoBehaviour
{
    public int id;
    public Transform teleportPoint;

    private bool switchedOff;

    public void Activate(int idd)
    {
        if (idd != id)
        {
            return;
        }
        switchedOff = !switchedOff;
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (switchedOff)
        {
            return;
        }
        BodyScript body = collision.GetComponent<BodyScript>();
        LimbScript limb = collision.GetComponent<LimbScript>();
        if (!body && limb && !limb.dismembered)
        {
            body = limb.body;
        }
        // The limbs are children of the body's transform, so moving it carries them along.
        if (body)
        {
            body.transform.position = teleportPoint.position;
        }
        else if (collision.attachedRigidbody)
        {
            collision.attachedRigidbody.transform.position = teleportPoint.position;
        }
    }
}

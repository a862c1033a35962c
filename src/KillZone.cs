using UnityEngine;

/// <summary>
/// Kills any body that touches it, by the body itself or by an attached limb. With gibHead it also
/// tears the head off through the head's DismemberManager (the one with doDeHead), so the usual
/// gore, sounds and deHeaded state follow.
/// </summary>
public class KillZone : MonoBehaviour
{
    public bool gibHead;

    private void OnTriggerEnter2D(Collider2D collision)
    {
        BodyScript body = collision.GetComponent<BodyScript>();
        LimbScript limb = collision.GetComponent<LimbScript>();
        if (!body && limb && !limb.dismembered)
        {
            body = limb.body;
        }
        if (!body)
        {
            return;
        }
        if (gibHead)
        {
            // The manager severs on its next Update and then removes itself, so a second touch
            // finds nothing left to gib.
            foreach (DismemberManager dismember in body.GetComponentsInChildren<DismemberManager>())
            {
                if (dismember.doDeHead)
                {
                    dismember.currentDamage = Mathf.Infinity;
                }
            }
        }
        // Death does nothing to a body that is already dead.
        body.Death();
    }
}

/*
 * Trigger zone that sends Activate(id) to every object tagged "Activateable". It fires when a body
 * of the zone's team enters, or of any team if team is empty. Limbs count only for one-shot zones
 * and only while attached.
 */
using UnityEngine;

public class ActivateZoneScript : MonoBehaviour
{
    public int id;
    public bool activateOnce;
    public string team;
    bool activated;
    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (!activated && collision.GetComponent<BodyScript>())
        {
            if (collision.GetComponent<BodyScript>().team == team || string.IsNullOrEmpty(team))
            {
                foreach (GameObject g in GameObject.FindGameObjectsWithTag("Activateable"))
                {
                    g.SendMessage("Activate", id, SendMessageOptions.DontRequireReceiver);
                }
                if (activateOnce)
                {
                    // Destroy removes only this component, and only at the end of the frame, so
                    // setting activated blocks further triggers until then.
                    Destroy(this);
                    activated = true;
                }
            }
        }
        else
        {
            if (!activated && collision.TryGetComponent(out LimbScript l) && activateOnce && !l.dismembered)
            {
                if (l.body.team == team || string.IsNullOrEmpty(team))
                {
                    foreach (GameObject g in GameObject.FindGameObjectsWithTag("Activateable"))
                    {
                        g.SendMessage("Activate", id, SendMessageOptions.DontRequireReceiver);
                    }
                    if (activateOnce)
                    {
                        Destroy(this);
                        activated = true;
                    }
                }
            }
        }
    }
}

/*
 * Sends Activate with this button's id to every object tagged Activateable, then plays a sound.
 * One-shot buttons also remove this component and switch child 0 to an inactive sprite and a red
 * light.
 */
using UnityEngine;

public class ButtonScript : MonoBehaviour
{
    public int id;
    public bool activateOnce;
    public AudioClip activateSound;

    public void Activated()
    {
        foreach(GameObject activateable in GameObject.FindGameObjectsWithTag("Activateable"))
        {
            activateable.SendMessage("Activate", id, SendMessageOptions.DontRequireReceiver);
        }
        Sound.Play(activateSound, transform.position, false, false);
        if(activateOnce)
        {
            // Destroy takes effect at the end of the frame, so the lines below still run.
            Destroy(this);
            transform.GetChild(0).GetComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>("Spawnables/buttonInactive");
            transform.GetChild(0).GetComponent<UnityEngine.Experimental.Rendering.Universal.Light2D>().color = Color.red;
        }
    }
}

/*
 * Relays an activation after a delay. An Activate call with this object's id starts a countdown of
 * desiredDelay, and once it goes below zero, Activate(targetId) is sent to every object tagged
 * Activateable.
 */
using UnityEngine;

public class DelayedTrigger : MonoBehaviour
{
  public float desiredDelay;
  private float curDelay;
  public int id;
  public int targetId;
  private bool counting;

  private void Update()
  {
    if (!this.counting)
      return;
    this.curDelay -= Time.deltaTime;
    if (this.curDelay >= 0.0f)
      return;
    this.counting = false;
    foreach (GameObject gameObject in GameObject.FindGameObjectsWithTag("Activateable"))
      gameObject.SendMessage("Activate", this.targetId, SendMessageOptions.DontRequireReceiver);
  }

  public void Activate(int idd)
  {
    if (idd != this.id)
      return;
    // A second matching Activate during the countdown restarts it from the full delay.
    this.counting = true;
    this.curDelay = this.desiredDelay;
  }
}

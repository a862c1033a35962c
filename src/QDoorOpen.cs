/*
 * When Q is pressed with the player's body under 28 units away, removes this script and activates
 * the door on the same object.
 */
using UnityEngine;
public class QDoorOpen : MonoBehaviour
{
	private void Update()
	{
		if (Input.GetKeyDown(KeyCode.Q) && Vector2.Distance((Vector2)PlayerScript.player.bodyScript.transform.position, (Vector2)this.transform.position) < 28f)
		{
			// Destroy takes effect at the end of the frame, so the next line still runs.
			Object.Destroy(this);
			this.GetComponent<DoorScript>().Activate(69);
		}
	}
}

using UnityEngine;
public class QDoorOpen : MonoBehaviour
{
	private void Update()
	{
		// Only fires within 28 units of the player body when Q is pressed.
		if (Input.GetKeyDown(KeyCode.Q) && Vector2.Distance((Vector2)((Component)PlayerScript.player.bodyScript).transform.position, (Vector2)((Component)this).transform.position) < 28f)
		{
			// Destroying this component takes effect at frame end, so the door call below still
			// runs, and the key can open it only once.
			Object.Destroy((Object)this);
			((Component)this).GetComponent<DoorScript>().Activate(69);
		}
	}
}

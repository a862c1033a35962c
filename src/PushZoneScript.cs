/*
 * While a collider stays in the trigger, pushes its rigidbody by force each physics step, fifteen
 * times harder when it carries a BodyScript.
 */
using UnityEngine;
public class PushZoneScript : MonoBehaviour
{
	public int id;

	public Vector2 force;

	private void OnTriggerStay2D(Collider2D collision)
	{
		if (collision.GetComponent<BodyScript>())
		{
			collision.attachedRigidbody.AddForce(force * 15f);
		}
		else
		{
			collision.attachedRigidbody.AddForce(force);
		}
	}
}

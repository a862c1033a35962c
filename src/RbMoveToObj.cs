/*
 * Moves a kinematic rigidbody toward a target with a velocity equal to the remaining offset times
 * movetoSpeed, so it slows as it closes in.
 */
using UnityEngine;
public class RbMoveToObj : MonoBehaviour
{
	public Transform TransformToMoveTo;

	public float movetoSpeed = 1f;

	private Rigidbody2D rb;

	private void Awake()
	{
		rb = this.GetComponent<Rigidbody2D>();
		rb.isKinematic = true;
	}

	private void FixedUpdate()
	{
		// For example, an offset of 4 units with speed 1 gives 4 units per second.
		rb.velocity = (Vector2)((TransformToMoveTo.position - this.transform.position) * movetoSpeed);
	}
}

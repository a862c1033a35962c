/*
 * Gives a body air jumps that get weaker each time, faster aiming while airborne, and a limit on
 * falling speed while it is ragdolled.
 */
using UnityEngine;

public class AvyScript : MonoBehaviour
{
	private BodyScript body;

	private float jumpsMade;

	private float cooldown;

	private float origAimSpeed;

	private void Start()
	{
		body = GetComponent<BodyScript>();
		body.OnTryJump.AddListener(Jump);
		origAimSpeed = body.aimSpeedMult;
	}

	private void Update()
	{
		if (body.grounded)
		{
			jumpsMade = 0f;
			body.aimSpeedMult = origAimSpeed;
		}
		else
		{
			body.aimSpeedMult = origAimSpeed * 1.5f;
		}
		cooldown -= Time.deltaTime;
	}

	private void FixedUpdate()
	{
		// With minFallSpeedDamage 20 the limit is -15; a fall at -25 moves 30% toward it, to -22,
		// on each physics step.
		if (body.controlState == BodyScript.RagdollState.NoControl && body.rb.velocity.y < -body.minFallSpeedDamage + 5)
		{
			body.rb.velocity = new Vector2(body.rb.velocity.x, Mathf.Lerp(body.rb.velocity.y, -body.minFallSpeedDamage + 5, 0.3f));
		}
	}

	public void Jump()
	{
		if (!body.grounded && !body.isClimbing && body.CanMove() && !(cooldown >= 0f))
		{
			cooldown = 0.25f;
			// The force is divided by 1, 1.75, 2.5… for successive air jumps, and landing resets
			// the count in Update.
			body.rb.AddForce(Vector2.up * body.jumpForce / (jumpsMade * 0.75f + 1f), ForceMode2D.Impulse);
			Sound.Play(Resources.Load<AudioClip>("Sounds/wingFlap"), base.transform.position, spatial: false, fromPlayer: true, base.transform, 1f / (jumpsMade + 1f));
			jumpsMade += 1f;
		}
	}
}

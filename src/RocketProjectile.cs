/*
 * Flies along its local right axis, speeding up each frame, and checks a 0.25 radius for a solid
 * collider that is neither the shooter's body collider nor one of its limbs. On a hit it stops its
 * particles and sound, creates an explosion, removes this script at once and the object after half
 * a second, and leaves a spawned object that is removed after 60 seconds.
 */
using UnityEngine;
public class RocketProjectile : MonoBehaviour
{
	public float moveSpeed;

	public float range;

	public float force;

	public float damage;

	public AudioClip sound;

	private BodyScript origBody;

	public GameObject objOnDestroy;

	public float moveSpeedSpeedUp;

	public int fireAmount;

	/// <summary>
	/// Until this is called, origBody is null and any non-trigger collider sets off the explosion.
	/// </summary>
	public void SetBody(BodyScript body)
	{
		origBody = body;
	}

	private void Update()
	{
		this.transform.position += this.transform.right * moveSpeed * Time.deltaTime;
		moveSpeed += moveSpeedSpeedUp * Time.deltaTime;
		Collider2D hit = Physics2D.OverlapCircle((Vector2)this.transform.position, 0.25f);
		if (hit != null && !hit.isTrigger && (origBody == null || hit != origBody.coll))
		{
			bool hitOwnLimb = false;
			if (origBody != null)
			{
				LimbScript[] limbs = origBody.limbs.ToArray();
				foreach (LimbScript limb in limbs)
				{
					if (limb.GetComponent<Collider2D>() == hit)
					{
						hitOwnLimb = true;
						break;
					}
				}
			}
			if (!hitOwnLimb)
			{
				this.GetComponent<ParticleSystem>().Stop();
				this.GetComponent<AudioSource>().Stop();
				// The centre is moved back by one frame of travel, so the blast starts just before
				// the collider that was entered.
				ExplosionHandler.CreateExplosion(null, (Vector2)(this.transform.position - this.transform.right * moveSpeed * Time.deltaTime), range, force, damage, fireAmount, sound);
				Object.Destroy(this);
				Object.Destroy(this.gameObject, 0.5f);
				Object.Destroy(Object.Instantiate<GameObject>(objOnDestroy, this.transform.position, Quaternion.identity), 60f);
			}
		}
	}
}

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

	public void SetBody(BodyScript body)
	{
		origBody = body;
	}

	private void Update()
	{
		Transform transform = ((Component)this).transform;
		transform.position += ((Component)this).transform.right * moveSpeed * Time.deltaTime;
		moveSpeed += moveSpeedSpeedUp * Time.deltaTime;
		// Hits are found by overlap each frame, not by physics contacts, so a fast rocket can pass
		// a thin collider between frames.
		Collider2D hit = Physics2D.OverlapCircle((Vector2)((Component)this).transform.position, 0.25f);
		// Ignores triggers and the firing body's own collider.
		if ((Object)(object)hit != (Object)null && !hit.isTrigger && ((Object)(object)origBody == (Object)null || (Object)(object)hit != (Object)(object)origBody.coll))
		{
			bool hitOwnLimb = false;
			if ((Object)(object)origBody != (Object)null)
			{
				LimbScript[] limbs = origBody.limbs.ToArray();
				foreach (LimbScript limb in limbs)
				{
					if ((Object)(object)((Component)limb).GetComponent<Collider2D>() == (Object)(object)hit)
					{
						hitOwnLimb = true;
						break;
					}
				}
			}
			if (!hitOwnLimb)
			{
				((Component)this).GetComponent<ParticleSystem>().Stop();
				((Component)this).GetComponent<AudioSource>().Stop();
				// The blast is placed one frame's movement back along the path, so it lands
				// outside the surface it just entered.
				ExplosionHandler.CreateExplosion(null, (Vector2)(((Component)this).transform.position - ((Component)this).transform.right * moveSpeed * Time.deltaTime), range, force, damage, fireAmount, sound);
				// This component is removed at once so the explosion runs only once, while the
				// object stays half a second for the trail and sound to finish.
				Object.Destroy((Object)(object)this);
				Object.Destroy((Object)(object)((Component)this).gameObject, 0.5f);
				Object.Destroy((Object)(object)Object.Instantiate<GameObject>(objOnDestroy, ((Component)this).transform.position, Quaternion.identity), 60f);
			}
		}
	}
}

/*
 * Forwards calls made on an animated object to the BodyScript found on it or its parents, which is
 * looked up once in Start. Every method here uses that body, so it must exist before any of them
 * is called. Most calls pass reload steps on to the body's weapon: the magazine sprite in the
 * hand, a dropped magazine, a casing, and an early finish to the reload.
 */
using UnityEngine;

public class AnimatedBodyScript : MonoBehaviour
{
	private BodyScript body;

	private void Start()
	{
		body = base.transform.GetComponentInParent<BodyScript>();
	}

	public void DoStepSound()
	{
		body.DoStepSound();
	}

	public void DoSound(string name)
	{
		// Only the spatial flag differs: the player's sounds play spatially, other bodies' sounds
		// do not.
		if (body.isPlayer)
		{
			Sound.Play(Resources.Load<AudioClip>("Sounds/" + name), base.transform.position, spatial: true, fromPlayer: true);
		}
		else
		{
			Sound.Play(Resources.Load<AudioClip>("Sounds/" + name), base.transform.position, spatial: false, fromPlayer: true);
		}
	}

	public void ChangeWeaponSprite(string name)
	{
		// Skips the sprite swap when the weapon is empty and not reloading.
		if (body.weapon.ammo != 0 || body.weapon.isReloading)
		{
			body.gunTransform.GetComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>("Spawnables/Weapons/" + name);
		}
	}

	public void HandMag()
	{
		body.ammoHand.sprite = body.weapon.stats.magSprite;
	}

	public void RemoveHandMag()
	{
		body.ammoHand.sprite = null;
	}

	public void DoCasing()
	{
		body.weapon.DoCasing();
	}

	public void DropMag()
	{
		if (body.weapon.stats.magSprite)
		{
			GameObject mag = Object.Instantiate(Resources.Load<GameObject>("Spawnables/DropMag"), body.weapon.transform.TransformPoint(body.weapon.stats.magPosition), body.weapon.transform.rotation);
			if (!body.isRight)
			{
				// Mirrors the dropped magazine when the body faces left.
				mag.transform.localScale = new Vector2(-1f, 1f);
			}
			mag.GetComponent<Rigidbody2D>().velocity = body.lastMoveDir;
			mag.GetComponent<Rigidbody2D>().angularVelocity = Random.Range(-25f, 25f);
			mag.GetComponent<SpriteRenderer>().sprite = body.weapon.stats.magSprite;
			// The collider matches the sprite's texture in world units: a 32×16 texture at 100
			// pixels per unit gives 0.32×0.16.
			mag.GetComponent<BoxCollider2D>().size = new Vector2(mag.GetComponent<SpriteRenderer>().sprite.texture.width / mag.GetComponent<SpriteRenderer>().sprite.pixelsPerUnit, mag.GetComponent<SpriteRenderer>().sprite.texture.height / mag.GetComponent<SpriteRenderer>().sprite.pixelsPerUnit);
			Object.Destroy(mag, 30f);
		}
	}

	public void MagInserted()
	{
		body.weapon.EarlyReloadFinish(false);
	}

	public void WeaponRacked()
	{
		body.weapon.EarlyReloadFinish(isRack: true);
	}

	public void AddOneBullet()
	{
		body.weapon.AddOneBullet();
	}

	public void Ragdoll()
	{
		body.shockTime = 0.5f;
		body.EnterHalfControl();
	}
}

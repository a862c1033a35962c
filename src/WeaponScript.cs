/*
 * Runs one held gun: firing, reloading and the effects of each hit, all through the owning
 * BodyScript, its arms animator and its reserve ammo for each ammo type. Shoot checks the
 * cooldown, the body's state and the magazine. It then handles each pellet either with a raycast
 * that damages every target along its path until penetration runs out, or by spawning a
 * projectile. Reload runs as a coroutine started by name so that CancelReload and
 * EarlyReloadFinish can stop it, and RefillAmmo and AddOneBullet move rounds between the reserve
 * and the magazine. Update counts the cooldown down and, when the body is unarmed, copies body
 * animation state onto the arms.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class WeaponScript : MonoBehaviour
{
    //STATS
    public WeaponPreset stats;

    //HIDDEN STATE INFO
	public BodyScript body;
	[Tooltip("Put all colliders that you want the gun to ignore here. Things like limbs, the body collider, etc.")]
	public List<Collider2D> ignoredCols = new List<Collider2D>();

	/// <summary>
	/// Rounds in the magazine. Start sets it to a full magazine, and it is copied into
	/// body.weaponAmmos after each change.
	/// </summary>
	public int ammo;
	/// <summary>
	/// Seconds until the next shot. Update lowers it every frame with no floor, so any negative
	/// value means ready, and Shoot resets it to the fire delay.
	/// </summary>
	public float cooldown;
	public bool isReloading;
	[HideInInspector]
	public ParticleSystem casing;
	public float lastAnimLength = 0;
	/// <summary>
	/// Update raises this by 1.5 per second up to 1, so after IdleAnimDelay sets it to 0 it is back
	/// at 1 after about 0.67 seconds. Shoot sets it straight to 1.
	/// </summary>
	public float animFollowMult;
	public bool isRoza; //if this is roza...
	public bool dismembered;
	private void Start()
	{
		// Only the magazine is filled; the body's reserve is not touched.
		ammo = stats.magSize;

		body.ArmsAnimator.Play(stats.IdleAnim.name);
		GetComponent<SpriteRenderer>().sprite = stats.sprite;
		animFollowMult = 1f;
	}
	private void Update()
	{
		cooldown -= Time.deltaTime;
		animFollowMult += Time.deltaTime * 1.5f;
		animFollowMult = Mathf.Clamp01(animFollowMult);
		// Shoot and ReloadWeapon do nothing while the body is unarmed, so each frame the arms
		// animator's parameters are copied from the body animator and body state instead.
		if (body.unarmed)
		{
			body.ArmsAnimator.SetFloat("speed", body.BodyAnimator.GetFloat("speed"));
			body.ArmsAnimator.SetFloat("air", body.BodyAnimator.GetFloat("air"));
			body.ArmsAnimator.SetBool("grounded", body.grounded);
			body.ArmsAnimator.SetBool("climbing", body.isClimbing);
			body.ArmsAnimator.SetBool("inVehicle", body.inVehicle);
			body.ArmsAnimator.SetBool("crouching", body.crouchAmount > 0.5f);
			// Any control state other than full control counts as ragdoll for the arms.
			body.ArmsAnimator.SetBool("ragdoll", body.controlState != BodyScript.RagdollState.FullControl);
		}
	}
	public bool CanShoot()
	{
		// Unlike Shoot, this does not check ammo, the unarmed flag or dismemberment.
		return cooldown < 0 && body.IsConsc();
	}
	public void Dismember()
	{
		// Shoot checks this flag before anything else, so a dismembered weapon does not fire even
		// if its object becomes active again.
		dismembered = true;
		gameObject.SetActive(false);
	}
	public void OnEnable()
	{
		body.ArmsAnimator.Play(stats.IdleAnim.name);
	}
	public IEnumerator Reload()
	{
		// Index into specialAnims for a special reload. With magSize 6: ammo 2 and reserve 10 pick
		// clip 2, while ammo 0 and reserve 4 fail both tests and pick clip 6 - 4 = 2.
		int reloadType = 0;
		if (stats.hasSpecialReload) //this is for shells and stuff
		{
			if (body.ammoAmount[stats.ammoType] >= stats.magSize || body.ammoAmount[stats.ammoType] >= stats.magSize - ammo) //if enough ammo for full mag. also if eglin revolver and ammo needed is maxed out.
			{
				reloadType = ammo;
			}
			else
			{
				reloadType = (stats.magSize - body.ammoAmount[stats.ammoType]);
			}
		}
		body.ArmsAnimator.Play(stats.IdleAnim.name);
		if (!stats.hasSpecialReload)
		{
			body.ArmsAnimator.Play(stats.ReloadAnim.name, 0, 0); //reload anim
		} else
        {
			body.ArmsAnimator.Play(stats.specialAnims[reloadType].name, 0, 0);
			lastAnimLength = stats.specialAnims[reloadType].length;
		}
		// The animator speed and the wait below both use the body's reload multiplier, so the wait
		// matches the faster clip: a 2 second clip at 1.25 waits 1.6 seconds.
		body.ArmsAnimator.speed = (body.reloadSpeedMult);
		isReloading = true;
		if (!stats.hasSpecialReload)
		{
			yield return new WaitForSeconds(stats.ReloadAnim.length / body.reloadSpeedMult);
		} else
        {
			yield return new WaitForSeconds(stats.specialAnims[reloadType].length / body.reloadSpeedMult);
		}
		// Ammo moves only after the full wait. EarlyReloadFinish and CancelReload stop this
		// coroutine before this point, and EarlyReloadFinish does the same refill itself.
		RefillAmmo();
		body.OnAmmoChanged.Invoke();
		body.weaponAmmos[body.currentWeapon] = ammo;
		isReloading = false;
		// Speed is also reset in EarlyReloadFinish and CancelReload, so clips played later run at
		// normal speed.
		body.ArmsAnimator.speed = 1f;
		yield break;
	}
	public void ReloadWeapon()
	{
		// A reload starts only when the object is active (Unity cannot start coroutines on
		// inactive objects), no reload is running, the magazine is not full, the body has reserve
		// rounds of this type and the body is armed.
		if (gameObject.activeInHierarchy && !isReloading && ammo != stats.magSize && body.ammoAmount[stats.ammoType] > 0 && !body.unarmed)
        {
			// Started by name so that the StopCoroutine("Reload") calls in this class can stop it.
			StartCoroutine("Reload");
		}
	}
	public void DoCasing()
	{
		casing.Play();
		// The casing sound comes 0.4 to 0.7 seconds after the particles.
		Invoke("CasingSound", Random.Range(0.4f, 0.7f));
	}
	public void CasingSound()
	{
		// Integer Random.Range leaves out its upper bound, so the clip name is a number from 1 to
		// 20.
		Sound.Play(Resources.Load<AudioClip>("Sounds/Casing/" + Random.Range(1, 21).ToString()), transform.position + Vector3.down, false, true, null, 0.25f, 1f);
	}
	/// <summary>
	/// Tops up the magazine from the body's reserve for this ammo type; the total number of rounds
	/// stays the same. With magSize 8 and ammo 3: a reserve of 20 becomes 15 with ammo 8; a reserve
	/// of 4 goes in whole, giving ammo 7 and reserve 0; a reserve of 6 gives ammo 8 and leaves 1.
	/// </summary>
	public void RefillAmmo()
	{
		if (body.ammoAmount[stats.ammoType] >= stats.magSize)
		{
			body.ammoAmount[stats.ammoType] += ammo - stats.magSize;
			ammo = stats.magSize;
			return;
		} //if you have enough to fill magazine,
		if(ammo + body.ammoAmount[stats.ammoType] <= stats.magSize)
        {
			ammo += body.ammoAmount[stats.ammoType];
			body.ammoAmount[stats.ammoType] = 0;
		} else
        {
			body.ammoAmount[stats.ammoType] += ammo - stats.magSize;
			ammo = stats.magSize;
		}
	}
    /// <summary>
    /// Acts only once the fire cooldown has run out. It returns the arms to idle, sets
    /// animFollowMult to 0 so it ramps back up, and puts back the loaded sprite.
    /// </summary>
    public void IdleAnimDelay() { if (cooldown <= 0) { body.ArmsAnimator.Play(stats.IdleAnim.name); animFollowMult = 0; GetComponent<SpriteRenderer>().sprite = stats.sprite; } }
    /// <summary>
    /// Ends a running reload before its clip finishes, with the same bookkeeping as the end of
    /// Reload. With an empty magazine it acts only when isRack is true; otherwise one loaded round
    /// is enough. A non-rack finish goes back to idle 0.1 seconds later through IdleAnimDelay,
    /// which does nothing if a shot has restarted the cooldown by then.
    /// </summary>
    public void EarlyReloadFinish(bool isRack)
    {
		if (isReloading && (ammo > 0 || (ammo == 0 && isRack == true)))
		{
			RefillAmmo();
			body.OnAmmoChanged.Invoke();
			body.weaponAmmos[body.currentWeapon] = ammo;
			isReloading = false;
			body.ArmsAnimator.speed = 1f;
			StopCoroutine("Reload");
			if (!isRack)
			{
				Invoke("IdleAnimDelay", 0.1f);
			}
		}
	}
	/// <summary>
	/// Moves a single round from the reserve into the magazine while the reload keeps running. It
	/// does nothing when the magazine is full, the reserve is empty or no reload is running.
	/// </summary>
	public void AddOneBullet()
	{
		if (isReloading && ammo != stats.magSize && body.ammoAmount[stats.ammoType] > 0)
		{
			body.ammoAmount[stats.ammoType]--;
			ammo++;
			body.OnAmmoChanged.Invoke();
			body.weaponAmmos[body.currentWeapon] = ammo;
		}
	}
	public void CancelReload()
    {
		if (isReloading)
		{
			// Stopping the coroutine before it refills means no ammo moves. The loaded sprite is
			// put back in case the empty sprite was showing.
			StopCoroutine("Reload");
			body.ArmsAnimator.speed = 1f;
			GetComponent<SpriteRenderer>().sprite = stats.sprite;
			isReloading = false;
			body.ArmsAnimator.Play(stats.IdleAnim.name);
		}
    }
	public void Shoot()
	{
		if (!dismembered)
		{
			// A shot needs a conscious, armed body, an expired cooldown and at least one round. A
			// running reload is cancelled instead of blocking the shot.
			if (body.IsConsc() && cooldown < 0 && ammo > 0 && !body.unarmed)
			{
				animFollowMult = 1f;
				if (isReloading)
				{
					CancelReload();
				}
				cooldown = stats.fireDelay; //restart shoot cooldown
				// Flips the ray, knockback and wound-splash directions when the body faces left.
				float direction = 1f;
				if (!body.isRight)
				{
					direction = -1f;
				}

				body.ArmsAnimator.Play(stats.FireAnim.name, 0, 0); //play fire anim
				if (body.isPlayer)
				{
					Sound.Play(stats.fireSound, transform.position, true, false, null, 0.7f); //fire sound
				}
				else
				{
					Sound.Play(stats.fireSound, transform.position, false, false, null, 1f);
				}
				// This is checked before the decrement, so the empty sound plays on the shot that
				// fires the last round.
				if (ammo == 1 && stats.emptySound)
				{
					Sound.Play(stats.emptySound, transform.position, false, false, null, 1f);
				}
				ammo -= 1; //remove bullets from mag
				body.weaponAmmos[body.currentWeapon] = ammo;
				if (ammo == 0 && stats.emptySprite != null)
				{
					GetComponent<SpriteRenderer>().sprite = stats.emptySprite;
				}
				// Crouching applies 70% of the weapon's recoil.
				if (body.isCrouching)
				{
					body.currentRecoil += stats.recoil * 0.7f;
				} else
                {
					body.currentRecoil += stats.recoil;
				}
				if (stats.muzzleFlash)
				{
					Destroy(Instantiate(stats.muzzleFlash, transform.TransformPoint(stats.barrelPosition), Quaternion.identity), 0.4f); //muzzle flash
				}
				// Self-knockback scales with the pellet count. In full control it pushes the
				// body's rigidbody with factor 80; otherwise it pushes the rigidbody on the arms'
				// parent with factor 60. Knockback 2 with 8 pellets and a multiplier of 1 gives
				// 1280 under full control.
				if (body.controlState == BodyScript.RagdollState.FullControl) //knockback
				{
					body.rb.AddForce(-(Vector2)transform.right * direction * stats.knockback * 80f * stats.selfKnockbackMult * (float)stats.bulletAmount);
				}
                else
                {
					body.Arms.transform.parent.GetComponent<Rigidbody2D>().AddForce(-(Vector2)transform.right * direction * stats.knockback * 60f * stats.selfKnockbackMult * (float)stats.bulletAmount);
				}
				if (body.isPlayer)
				{
					// Player gunfire alerts every BodyScript on the Default layer within 40 units
					// whose parent has an AIScript and whose team differs. Each one also looks
					// toward the gun. Its last-seen point updates only if it already targets this
					// body, and its target x moves to the gun only when it is within maxAlertDist.
					foreach (Collider2D col in Physics2D.OverlapCircleAll((Vector2)body.transform.position, 40f, LayerMask.GetMask("Default"))) //gunshot alert AI in area!!
					{
						if (col.TryGetComponent<BodyScript>(out BodyScript tempbody) && tempbody.isPlayer == false && tempbody.transform.parent.TryGetComponent<AIScript>(out AIScript ai) && tempbody.team != body.team)
						{
							ai.alerted = true;
							if(ai.targetBody == body)
	                        {
								ai.lastSeen = body.transform.position;
							}
							if (Vector2.Distance(tempbody.transform.position, transform.position) < GameManager.main.maxAlertDist)
							{
								ai.targetX = transform.position.x;
							}
							ai.CustomLook(transform.position, 5f);
						}
					}
					// Camera kick scales with recoil: recoil 10 gives offsets of up to ±0.4 and
					// rotation of up to ±0.3.
					CameraFollow.cam.AddOffset(new Vector2(Random.Range(-stats.recoil, stats.recoil) * 0.04f, Random.Range(-stats.recoil, stats.recoil) * 0.04f));
					CameraFollow.cam.AddRot(Random.Range(-stats.recoil, stats.recoil) * 0.03f);
					PlayerPrefs.SetInt("shotsFired", PlayerPrefs.GetInt("shotsFired") + 1);
				}
				// Each pellet is handled on its own, so spread and damage rolls differ between
				// pellets.
				for (int i = 0; i < stats.bulletAmount; i++)
				{
					switch(stats.shootType) //if this gun is hitscan...
					{
						case 0:
							// Penetration budget for one pellet. A body hit costs 2, a limb hit
							// costs 1, a lamp or other object ends it, and water costs nothing;
							// the ray stops once the budget reaches -1. With penetration 1, a limb
							// hit leaves 0 and the ray goes on, while a second limb or any body
							// hit stops it.
							int penetrationLeft = stats.penetration;
							// Reduced after each target passed through: multiplied by 0.33 after a
							// body and by 0.5 after a limb.
							float penetrationDamageMult = 1f;
							if(stats.name == "Garand" && body.isPlayer == false) //garand gets less damage to make the jerry crusher more viable
                            {
								penetrationDamageMult = 0.82f;
                            }
							// Checks for ground between the gun's pivot height and the barrel tip.
							// The ray then starts at that ground point, so a barrel poking through
							// a wall fires into the wall.
							RaycastHit2D wallHit = Physics2D.Linecast(transform.TransformPoint(0f, stats.barrelPosition.y, 0f), transform.TransformPoint(stats.barrelPosition), LayerMask.GetMask("Ground"));
							Vector2 rayStart = transform.TransformPoint(stats.barrelPosition);
							if (wallHit) //prevents shooting thru wall with gun barrel.
							{
								rayStart = wallHit.point;
							}
							RaycastHit2D[] hits = Physics2D.RaycastAll(rayStart, (transform.right * direction + transform.up * (stats.bulletSpread * Random.Range(-1f, 1f))).normalized, stats.range, LayerMask.GetMask("Entity", "EntityStand", "Ground", "Default","Water"));
							// hitEnemy records a hit on a living target for the hit/miss tally.
							// doMissCheck is cleared when a limb hit leaves its body dead, which
							// skips the tally for this pellet.
							bool hitEnemy = false;
							bool doMissCheck = true;
							foreach (RaycastHit2D rc in hits)
							{
								if (!ignoredCols.Contains(rc.collider))
								{
									if (rc.transform.CompareTag("Water"))
									{
										// Only hits within half a unit below the water surface, or
										// above it, make a splash.
										if(rc.point.y > rc.transform.position.y + rc.transform.GetComponent<BuoyancyEffector2D>().surfaceLevel - 0.5f)
										{
											GameObject tempsplash = Instantiate(rc.transform.GetComponent<WaterScript>().SplashObject, rc.point + Vector2.up, Quaternion.identity);
											ParticleSystem tempsys = tempsplash.GetComponent<ParticleSystem>();
											var main = tempsys.main;
											// The splash is reset to one burst of 25 particles
											// with start speed 4 to 8 and a lifetime of 0.5.
											main.startSpeed = new ParticleSystem.MinMaxCurve(4f, 8f);
											main.startLifetime = 0.5f;
											var emission = tempsys.emission;
											var burst = new ParticleSystem.Burst();
											burst.time = 0f;
											burst.count = 25;
											burst.cycleCount = 1;
											burst.probability = 1f;
											emission.SetBurst(0, burst);
											Destroy(tempsplash, 1.2f);
										}
										
										continue;
									}
									// Base damage plus or minus a random roll of up to
									// damageRange, minus distance times falloff, clamped to at
									// least 1, then scaled by the penetration multiplier. Base 30,
									// roll 0, distance 10 and falloff 0.5 give 25; behind one body
									// the 0.33 multiplier makes it 8.25.
									float damage = Mathf.Clamp(stats.damage + (Random.Range(-stats.damageRange, stats.damageRange)) - rc.distance * stats.falloff, 1f, 999999f) * penetrationDamageMult;
									if (rc.rigidbody)
									{
										rc.rigidbody.AddForceAtPosition(transform.right * stats.knockback * 1.6f * direction * penetrationDamageMult, rc.point, ForceMode2D.Impulse);
									}
									BodyScript b;
									float critDamage = 0f;
									if (rc.collider.TryGetComponent(out b))
									{
										penetrationLeft -= 2;
										if (b.team == body.team)
										{

											// For team goodguys, same-team hits pass through with
											// no effect. For other teams a same-team hit returns
											// from Shoot, and with a 5% chance the victim joins
											// team rebel and, if it has an AIScript, targets the
											// shooter.
											if (body.team == "goodguys")
											{
												continue;
											}
											if (Random.Range(0f, 1f) < 0.05f)
											{
												b.team = "rebel";
												if (b.GetComponentInParent<AIScript>())
												{
													b.GetComponentInParent<AIScript>().targetBody = body;
												}
											}
											return;
											
										}
										// The hit point is moved 0.1 units along the gun's right
										// axis before the nearest limb is picked.
										LimbScript limb = b.GetClosestLimb(rc.point + (Vector2)transform.right * 0.1f);
										limb.BloodDrop();
										limb.DoWallDrop(transform.right);
										// A body crouched less than 0.4 gets 0.15 more crouch, so
										// 0.3 becomes 0.45.
										if (b.crouchAmount < 0.4f) //short shot dif
										{
											b.crouchAmount += 0.15f;
										}
										b.health -= damage; //damage
										// Non-players lose 1.5 times the damage in stamina;
										// players lose 1.38 times.
										if (!b.isPlayer)
										{
											b.stamina -= damage * 1.5f;
										} else
                                        {
											b.stamina -= (damage * 1.38f);
										}
										if (damage > 25 && !b.isRobot) //create gore if enough damage
										{
											GameObject temp = Instantiate(Resources.Load<GameObject>("Spawnables/BloodSplashGoreBleed"), limb.transform.position, Quaternion.identity, limb.transform);
											b.DropFur();
											Destroy(temp, 10);
										}
										// Critical limbs take damage times critDamage on top, from
										// both health and stamina: 25 damage with critDamage 2
										// removes 75 health in total.
										if (limb.isCritical) //headshot
										{
											critDamage = damage * stats.critDamage;
											Sound.Play(b.headshotSound, limb.transform.position, false, false, null, 1f);
											b.health -= critDamage;
											b.stamina -= critDamage; //critical damage
											if (!b.isPlayer && MissionManager.main)
											{
												MissionManager.main.headShots += 1;
											}
										}
										// Player hits on living targets outside slow motion add
										// 7.5% of the total damage to the slow-motion bar, so 40
										// damage adds 3.
										if(body.isPlayer && !PlayerScript.player.inSlowmo && b.isAlive)
                                        {
											PlayerScript.player.slowmoBar += ((damage + critDamage) * 0.075f);
                                        }
										// hitEnemy and the mission damage totals count only
										// targets that are still alive after this hit.
										if (b.isAlive)
										{
											hitEnemy = true;
											if (MissionManager.main)
											{
												if (b.isPlayer)
												{
													MissionManager.main.damageReceived += damage + critDamage;
												}
												else
												{
													MissionManager.main.damageDealt += damage + critDamage;
												}
											}
										}
										b.Damaged(limb.isCritical);
										b.DoGrunt();
										DoWound(limb, rc.point + (Vector2)transform.right * 0.3f * direction, transform.right * direction, stats.bloodSplash);
										GameManager.main.DamageNumber(limb.transform.position, damage + critDamage, b);
										if (limb.passer)
										{
											limb.passer.relevantDismember.currentDamage += damage; //for dismembering body parts the normal way
										}
										if (limb.limbType == 1)
										{
											// Limb type 1 knocks the target's aim only while its
											// recoil is under 250. The player's jolt changes sign
											// with each hit because aimPunchAmount is negated, and
											// crouching halves it.
											if(Mathf.Abs(limb.body.currentRecoil) < 250f)
                                            {
												float ironsightsReduction = 1f;
												if (limb.body.crouchAmount > 0.5f) //less punch when crouching/aiming
												{
													ironsightsReduction = 0.5f;
												}
												if (limb.body.isPlayer)
                                                {
													limb.body.currentRecoil += PlayerScript.player.aimPunchAmount * ironsightsReduction;
													PlayerScript.player.aimPunchAmount *= -1f;
												}
                                                else
                                                {
													limb.body.currentRecoil += Random.Range(-140f, 140f) * ironsightsReduction;
                                                }
                                            }
										} else if (limb.limbType == 2) //leg
										{
											// Leg hits add 6.5% of the damage to the slowdown, so
											// 20 damage adds 1.3.
											limb.body.temporarySlowdown += damage * 0.065f;
										}

										// The impulse on the limb itself applies only to bodies
										// that are not in full control.
										if (b.controlState != BodyScript.RagdollState.FullControl) //if target is dead/knocked down
										{
											limb.rb.AddForceAtPosition(transform.right * direction * stats.knockback * 1.65f, rc.point, ForceMode2D.Impulse);
										}
										// Hits on the player shake the camera in proportion to
										// total damage; more than 20 damage or a critical hit also
										// cracks the screen.
										if (b.isPlayer) //if target is the player (me)
										{
											CameraFollow.cam.AddOffset(new Vector2(Random.Range(-damage - critDamage, damage + critDamage) * 0.3f, Random.Range(-damage - critDamage, damage + critDamage) * 0.3f));
											CameraFollow.cam.AddRot(Random.Range(-damage - critDamage, damage + critDamage) * 0.2f);
											if (damage > 20f || limb.isCritical)
                                            {
												CameraFollow.cam.CreateScreenCrack();
                                            }
										}
										// isRoza raises the temporary slowdown of any body it hits
										// to at least 0.5.
										if (isRoza && b.temporarySlowdown < 0.5f)
										{
											b.temporarySlowdown = 0.5f;
										}
										penetrationDamageMult *= 0.33f;
									}
									else
									{
										LimbScript limb;
										// Bare limb colliders: each hit costs one point of
										// penetration and halves the multiplier afterwards. On a
										// dismembered limb the damage block is skipped, but blood,
										// the wound and the damage number still appear.
										if (rc.collider.TryGetComponent(out limb))
										{
											penetrationLeft--;
											if (limb.body.team == body.team)
											{
												return;
											}
											else if (!limb.dismembered) //if limb is still there...
											{
												limb.body.health -= damage;
												if (limb.body.isAlive)
												{
													hitEnemy = true;
												}
												else
                                                {
													doMissCheck = false;
                                                }
												if (!limb.body.isPlayer)
												{
													limb.body.stamina -= damage * 1.5f;
												}
												else
												{
													limb.body.stamina -= (damage * 1.38f);
												}
												if (damage > 25 && !limb.body.isRobot) //create gore if enough damage
												{
													GameObject temp = Instantiate(Resources.Load<GameObject>("Spawnables/BloodSplashGoreBleed"), limb.transform.position, Quaternion.identity, limb.transform);
													limb.body.DropFur();
													Destroy(temp, 10);
												}
												if (limb.isCritical) //headshot
												{
													critDamage = damage * stats.critDamage;
													Sound.Play(limb.body.headshotSound, limb.transform.position, false, false, null, 1f);
													limb.body.health -= critDamage;
													limb.body.stamina -= critDamage;
													if (limb.body.isAlive && !limb.body.isPlayer && MissionManager.main)
													{
														MissionManager.main.headShots += 1;
													}
												} //crit damage

												if (body.isPlayer) //if playing and hit
												{
													Sound.Play(Resources.Load<AudioClip>("Sounds/Hitmark"), Vector2.zero, true, false, null, 1f);
													if(!PlayerScript.player.inSlowmo && limb.body.isAlive)
                                                    {
														PlayerScript.player.slowmoBar += ((damage + critDamage) * 0.075f);
													}
												}
												if (limb.body.isAlive)
												{
													hitEnemy = true;
													if (MissionManager.main)
													{
														if (limb.body.isPlayer)
														{
															MissionManager.main.damageReceived += damage + critDamage;
														}
														else
														{
															MissionManager.main.damageDealt += damage + critDamage;
														}
													}
												}
												limb.body.Damaged(limb.isCritical);
												limb.body.DoGrunt();
											}
											limb.BloodDrop();
											limb.DoWallDrop(transform.right);
											// Wounds on a body in water use the water splash
											// instead of the weapon's blood splash.
											DoWound(limb, rc.point, transform.right * direction, limb.body.isInWater ? Resources.Load<GameObject>("Spawnables/BloodSplashWater") : stats.bloodSplash);
											GameManager.main.DamageNumber(limb.transform.position, damage + critDamage, limb.body);
											if (limb.passer)
											{
												limb.passer.relevantDismember.currentDamage += damage; //for dismembering body parts the normal way
											}
											// Unlike the body branch, this aim jolt has no 250
											// limit and no crouch reduction.
											if (limb.limbType == 1)
											{
												if (limb.body.isPlayer) //punch from recoil
												{
													limb.body.currentRecoil += PlayerScript.player.aimPunchAmount;
													PlayerScript.player.aimPunchAmount *= -1f;
												}
												else
												{
													limb.body.currentRecoil += Random.Range(-140f, 140f);
												}
											}
											else if (limb.limbType == 2)
											{
												limb.body.temporarySlowdown += damage * 0.065f;
											}
											if (limb.body.isPlayer)
											{
												CameraFollow.cam.AddOffset(new Vector2(Random.Range(-damage - critDamage, damage + critDamage) * 0.3f, Random.Range(-damage - critDamage, damage + critDamage) * 0.3f));
												CameraFollow.cam.AddRot(Random.Range(-damage - critDamage, damage + critDamage) * 0.2f);
												if (damage > 20f || limb.isCritical)
												{
													CameraFollow.cam.CreateScreenCrack();
												}
											}
											if (isRoza && limb.body.temporarySlowdown < 0.5f)
											{
												limb.body.temporarySlowdown = 0.5f;
											}
											penetrationDamageMult *= 0.5f;
										}
                                        else if (rc.transform.gameObject.CompareTag("Lamp")) //breaking lamp
                                        {
											Destroy(rc.transform.gameObject);
											Sound.Play(Resources.Load<AudioClip>("Sounds/LightBreak"), rc.point, false, true, null, 1f);
											Instantiate(Resources.Load("Spawnables/LampShards"), rc.point, Quaternion.identity);
											Destroy(Instantiate(Resources.Load("Spawnables/Shock"), rc.transform.position, Quaternion.identity), 15f);
											penetrationLeft = -1;
                                        }
										else //something else...
										{
											// Other objects get the unscaled base damage through a
											// Damage message, with no falloff or penetration
											// scaling, and the ray stops there.
											rc.collider.gameObject.SendMessage("Damage", stats.damage, SendMessageOptions.DontRequireReceiver); //damage gameobject!!!!!
											Sound.Play(stats.HitSounds[Random.Range(0, stats.HitSounds.Count)], rc.point, false, true, null, 1f);
											if (rc.collider.TryGetComponent(out SpriteRenderer r)) //create bullet hole
											{
												GameObject temp = new GameObject("BulletHole", typeof(SpriteRenderer));
												temp.GetComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>("Bhole/" + Random.Range(1, 7).ToString());
												temp.GetComponent<SpriteRenderer>().sortingOrder = r.sortingOrder + 1;
												temp.GetComponent<SpriteRenderer>().sortingLayerName = r.sortingLayerName;
												temp.GetComponent<SpriteRenderer>().material = Resources.Load<Material>("BaseSpriteMaterial");
												// The hole sits 0.03 to 0.25 units behind the
												// surface along the normal, one sorting order above
												// the object, and is parented to the object so it
												// moves with it.
												temp.transform.position = rc.point + (rc.normal * Random.Range(-0.03f, -0.25f));
												temp.transform.rotation = Quaternion.FromToRotation(Vector3.right, rc.normal);
												temp.transform.SetParent(rc.transform);
											} //bullet hole creation
											if (stats.hitSpark)
											{
												Destroy(Instantiate(stats.hitSpark, rc.point, Quaternion.identity), 5);
											} //muzzle spark
											penetrationLeft = -1;
										} //target didn't have a component
									}
									// Any hit that reaches this point on a Flammable object starts
									// fire particles, and that includes body and limb hits.
									if (rc.collider.GetComponent<Flammable>()) //set on fire idk
									{
										Instantiate(Resources.Load<GameObject>("Spawnables/FireParticle"), rc.point, Quaternion.identity).transform.SetParent(rc.transform);
									}
									//penetration stuff
									if (penetrationLeft <= -1)
									{
										// A tracer is drawn only when the ray stops on a hit. It
										// runs from the barrel to that point and lasts 0.05
										// seconds.
										if (stats.tracerLine)
										{
											GameObject tracerline = Instantiate(stats.tracerLine, Vector2.zero, Quaternion.identity);
											Destroy(tracerline, 0.05f);
											LineRenderer renderer = tracerline.GetComponent<LineRenderer>();
											renderer.SetPosition(0, transform.TransformPoint(stats.barrelPosition)); //line renderer set up
											renderer.SetPosition(1, rc.point);
										}
										break;
									}
								}
							}
							// Only player shots are tallied as hit or missed, and only when a
							// MissionManager exists. This break leaves the switch, not the pellet
							// loop.
							if (!body.isPlayer || MissionManager.main == null || !doMissCheck)
                            {
								break;
                            }
							if (hitEnemy)
                            {
								MissionManager.main.hitShots += 1;
                            }
                            else
                            {
								MissionManager.main.missedShots += 1;
							}
							break;
						case 1: //projectile
							// Projectile weapons spawn the tracerLine prefab as the projectile,
							// aim it with the same spread formula and pass it the owning body
							// through SetBody.
							GameObject projectile = Instantiate(stats.tracerLine, transform.TransformPoint(stats.barrelPosition), Quaternion.identity);
							projectile.transform.right = (transform.right * direction + transform.up * (stats.bulletSpread * Random.Range(-1f, 1f))).normalized;
							projectile.SendMessage("SetBody", body, SendMessageOptions.DontRequireReceiver);
							break;

					}
				}
				// After all pellets, a fully controlled shooter drops into half control with
				// shockTime 1.
				if(stats.knockDownShot)
                {
					if (body.controlState == BodyScript.RagdollState.FullControl)
					{
						body.EnterHalfControl();
						body.shockTime = 1f;
					}
				}
				
			}
		}
	}
	/// <summary>
	/// Adds a random wound sprite tinted with the body's blood colour at 0.9 alpha, one sorting
	/// order above the limb and parented to it. It is placed at a random point from the hit point
	/// toward the limb centre, 10 to 90% of the way for critical limbs and 40 to 90% for others.
	/// The optional splash faces dir, lasts 20 seconds and is skipped for robots.
	/// </summary>
	public void DoWound(LimbScript limb, Vector2 hitpoint, Vector2 dir, GameObject splash = null)
	{
		//this is the bullet wound
		GameObject wound = new GameObject("gunshotwound", typeof(SpriteRenderer));
		wound.GetComponent<SpriteRenderer>().sprite = stats.woundSprites[Random.Range(0, stats.woundSprites.Count)];
		wound.GetComponent<SpriteRenderer>().sortingLayerName = limb.GetComponent<SpriteRenderer>().sortingLayerName;
		wound.GetComponent<SpriteRenderer>().sortingOrder = limb.GetComponent<SpriteRenderer>().sortingOrder + 1;
		wound.GetComponent<SpriteRenderer>().color = new Color(limb.body.bloodColor.r, limb.body.bloodColor.g, limb.body.bloodColor.b, 0.9f);
		wound.GetComponent<SpriteRenderer>().material = Resources.Load<Material>("BaseSpriteMaterial");
		wound.transform.eulerAngles = new Vector3(0f, 0f, Random.Range(0f, 360f));
		if (limb.isCritical)
		{
			wound.transform.position = Vector2.Lerp(hitpoint, limb.transform.position, Random.Range(0.1f, 0.9f));
		}
		else
		{
			wound.transform.position = Vector2.Lerp(hitpoint, limb.transform.position, Random.Range(0.4f, 0.9f));
		}
		wound.transform.SetParent(limb.transform);
		//splash that comes out of the wound without a bloodpool (like from the AR or sholder)
		if (splash && !limb.body.isRobot)
		{
			Destroy(Instantiate(splash, wound.transform.position, Quaternion.FromToRotation(Vector2.right, dir)), 20f);
		}
	}
}

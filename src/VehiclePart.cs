/*
 * Turns impacts on one vehicle piece into damage. Each physics step it records whether its
 * collider has any contact, and VehicleBase reads this on wheels for air control and the brake
 * sound. Non-wheel parts score a hit by closing speed along the contact normal. Behind a 0.3
 * second cooldown, they then damage themselves and the vehicle, hurt or eject the occupant, and
 * damage whatever they struck, including bodies and limbs when moving fast.
 */
using UnityEngine;

public class VehiclePart : MonoBehaviour
{
    [HideInInspector]
    public VehicleBase vehicle;
    [HideInInspector]
    public Rigidbody2D rb;

    public float health = 300;

    public bool isWheel;

    public bool doBodyDamage = true;

    float dmgcooldown;

    public bool touchingGround;
    Collider2D col;

    private void FixedUpdate()
    {
        // One slot is enough because only whether any contact exists matters.
        Collider2D[] c = new Collider2D[1];

        touchingGround = col.GetContacts(c) > 0;
    }

    void Awake()
    {
        rb = GetComponent<Rigidbody2D>();
        col = GetComponent<Collider2D>();
    }

    void Start()
    {
        // Looked up in Start, after every Awake has run, from the nearest parent VehicleBase.
        vehicle = GetComponentInParent<VehicleBase>();
    }

    private void Update()
    {
        dmgcooldown -= Time.deltaTime;
    }
    void OnCollisionEnter2D(Collision2D col)
    {
        if (!isWheel && dmgcooldown <= 0)
        {
            dmgcooldown = .3f;

            // Strength is relative speed times the absolute cosine to the contact normal: 20 units
            // per second at 60 degrees gives 20 * 0.5 = 10, and glancing hits score near zero.
            float dmg = Mathf.Abs(col.relativeVelocity.magnitude * Mathf.Abs(Vector3.Dot(col.relativeVelocity.normalized, col.GetContact(0).normal)));

            // Only strengths over 6 count. Above 20 the occupant is hurt, and above 28 they are
            // pushed along the hull's up axis and thrown out.
            if (dmg > 6)
            {
                if (!isWheel && col.gameObject.layer == LayerMask.NameToLayer("Ground"))
                {
                    Destroy(Instantiate(Resources.Load("Spawnables/SparkBig"), col.GetContact(0).point, Quaternion.identity), 3);
                }

                Damage(dmg * vehicle.impactDamageMult);

                if (!isWheel && vehicle.occupant && dmg > 20)
                {
                    vehicle.occupant.health -= dmg * .4f;
                    vehicle.occupant.stamina -= dmg * .5f;
                }

                Sound.Play(vehicle.crashSound, transform.position, false, true, null, dmg * .04f);

                if (!isWheel && dmg > 28 && vehicle.occupant)
                {
                    vehicle.occupant.lastMoveDir += (Vector2)vehicle.mainPart.transform.up * 10;
                    vehicle.occupant.EnterHalfControl();
                    vehicle.occupant.ExitVehicle();
                }

                if (!isWheel && vehicle.occupant)
                {
                    vehicle.occupant.Damaged(false);
                }

                // Any Damage method on the hit object receives the raw strength; objects without
                // one are skipped.
                col.gameObject.SendMessage("Damage", dmg, SendMessageOptions.DontRequireReceiver);

                // Needs this part alive and moving faster than 6. The body takes 2.5 times the
                // strength as health (10 removes 25), 3 times as stamina and a tenth as slowdown.
                // A body hit directly is skipped when it is the occupant.
                if (doBodyDamage && health > 0)
                {
                    if (rb.velocity.magnitude > 6)
                    {
                        if (col.gameObject.TryGetComponent(out BodyScript body))
                        {
                            if(!vehicle.occupant || (vehicle.occupant && vehicle.occupant != body))
                            {
                                if (dmg > 6)
                                {
                                    body.shockTime += 3;

                                    if(body.controlState == BodyScript.RagdollState.FullControl)
                                    {
                                        body.EnterHalfControl();
                                    }

                                    body.health -= dmg * 2.5f;

                                    body.stamina -= dmg * 3f;

                                    body.temporarySlowdown += dmg * .1f;

                                    GameManager.main.DamageNumber(transform.position, dmg * 2.5f, body);
                                }
                            }
                        }
                        else if(col.gameObject.TryGetComponent(out LimbScript limb))
                        {
                            if (dmg > 6)
                            {
                                limb.body.shockTime += 3;

                                limb.body.health -= dmg * 2.5f;

                                limb.body.stamina -= dmg * 3f;

                                limb.body.temporarySlowdown += dmg * .1f;

                                GameManager.main.DamageNumber(transform.position, dmg * 2.5f, limb.body);
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// The vehicle loses the same amount only while this part still has health, or always when this
    /// part is the hull. A wheel at 50 taking 80 drops to -30 and the vehicle loses nothing. A part
    /// at zero or below loses its Joint2D and comes loose.
    /// </summary>
    public void Damage(float dmg)
    {
        health -= dmg;

        if(health > 0 || this == vehicle.mainPart)
        {
            vehicle.health -= dmg;
        }

        if (health <= 0 && GetComponent<Joint2D>())
        {
            Destroy(GetComponent<Joint2D>());
        }
    }
}

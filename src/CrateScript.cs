/*
 * A breakable physics crate. Damage lowers health, and the first call that takes health to zero or
 * below breaks the crate as breakType selects: it drops a random weapon and cracks the wall behind
 * it, or explodes, or splits into pieces that keep its motion. Physics callbacks share state:
 * FixedUpdate stores the velocity from before each step for OnCollisionEnter2D, which hurts the
 * crate and any body or limb it strikes hard enough. OnCollisionStay2D sums contact speeds, which
 * FixedUpdate turns into scraping volume. While the crate is rendered, it also alerts nearby AI to
 * its motion and breaks itself when stuck inside ground.
 */
using System.Collections.Generic;
using UnityEngine;

public class CrateScript : MonoBehaviour
{
    public float health = 30f;
    public int dropWeaponMin;
    public int dropWeaponMax;
    /// <summary>
    /// Upper bound of the uniform ammo roll, as a fraction of the chosen weapon's magazine size;
    /// see the weapon drop in Damage.
    /// </summary>
    public float avgAmmoAmount = 0.25f;
    [Range(0f, 1f)]
    public float weaponChance = 0.35f;
    public AudioClip crateHit;
    public AudioClip crateDestroy;
    public GameObject objOnDestroy;
    /// <summary>
    /// Set by the first lethal Damage call. Later calls in the same frame, before Destroy takes
    /// effect, therefore cannot break the crate a second time.
    /// </summary>
    bool destroyed;
    Rigidbody2D rb;
    /// <summary>
    /// Velocity sampled in FixedUpdate before the physics step, so collision callbacks see the
    /// speed from before the impact changed it.
    /// </summary>
    Vector2 prevFrameSpeed;
    public float impactDamageMult = 1f;

    public enum BreakType
    {
        Crate,
        Explode,
        None
    }

    public BreakType breakType;

    /// <summary>
    /// Seconds until the next AI alert scan. It starts at 2, so no scan runs in the first two
    /// rendered seconds, and then repeats every 0.45 seconds.
    /// </summary>
    float checkTime = 2f;
    /// <summary>
    /// Seconds until the next stuck-in-ground check, which repeats every 0.15 seconds.
    /// </summary>
    float colCheckTime;

    AudioSource scrapeSource;
    public AudioClip scrapeSound;

    /// <summary>
    /// Sum of relative contact speeds that OnCollisionStay2D reports during the current physics
    /// step; FixedUpdate reads it and clears it.
    /// </summary>
    float lastRelVel;

    /// <summary>
    /// Compared against the squared speed before impact, so the default of 6 lets impacts faster
    /// than about 2.45 units per second do damage.
    /// </summary>
    public float minDamageSpeed = 6f;
    public float bodyDamageMult = 1f;

    /// <summary>
    /// Shared cooldown for hurting bodies and limbs. It counts down in OnWillRenderObject, so it
    /// only runs while the crate is rendered.
    /// </summary>
    float hitCooldown;

    void Start()
    {
        rb = GetComponent<Rigidbody2D>();

        //scrape setup
        scrapeSource = gameObject.AddComponent(typeof(AudioSource)) as AudioSource;
        // The source is added at runtime as a silent looping 3D source, and FixedUpdate sets its
        // volume every step.
        scrapeSource.loop = true;
        scrapeSource.clip = scrapeSound;
        scrapeSource.volume = 0;
        scrapeSource.outputAudioMixerGroup = ResourceManager.main.mixer;
        scrapeSource.spatialBlend = 1f;

        if (ResourceManager.main.interpolation)
        {
            rb.interpolation = RigidbodyInterpolation2D.Interpolate;
        }
    }

    /// <summary>
    /// Health can go below zero. Once destroyed is set, further calls only subtract health and
    /// break nothing.
    /// </summary>
    public void Damage(float dmg)
    {
        health -= dmg;
        if (health <= 0 && !destroyed)
        {
            destroyed = true;
            bool onWall = false;

            switch (breakType)
            {
                case BreakType.Crate:

                    Sound.Play(crateDestroy, transform.position);

                    // A weapon can drop when there is no MissionManager, or when its killAmount is
                    // above zero.
                    if (!MissionManager.main || MissionManager.main.killAmount > 0)
                    {
                        //drop weapon
                        if (Random.Range(0f, 1f) < weaponChance)
                        {
                            GameObject newWeapon = Instantiate(Resources.Load("Spawnables/PickupWeapon"), transform.position, transform.rotation) as GameObject;
                            List<WeaponPreset> eligibleWeapons = new List<WeaponPreset>();
                            foreach (WeaponPreset preset in GameManager.main.allWeapons)
                            {
                                // Eligible presets are those whose powerLevel lies in the
                                // inclusive range from dropWeaponMin to dropWeaponMax; one is then
                                // picked uniformly.
                                if (preset.powerLevel >= dropWeaponMin && preset.powerLevel <= dropWeaponMax)
                                {
                                    eligibleWeapons.Add(preset);
                                }
                            }
                            WeaponPreset chosenWeapon = eligibleWeapons[Random.Range(0, eligibleWeapons.Count)];
                            // Ammo is a uniform roll from 0 to avgAmmoAmount times magSize, then
                            // rounded; with 0.25 and a magazine of 30, it lands between 0 and 8.
                            newWeapon.GetComponent<DroppedWeapon>().ChangeWeapon(chosenWeapon, Mathf.RoundToInt(Random.Range(0f, avgAmmoAmount * chosenWeapon.magSize)));
                        }
                    }

                    //crack spawning on wall
                    foreach (BoxCollider2D wall in GameManager.wallColls)
                    {
                        // The crack is placed when the crate's center lies inside any live wall
                        // collider; null entries are skipped.
                        if (wall && wall.OverlapPoint(transform.position))
                        {
                            onWall = true;
                        }
                    }

                    if (onWall)
                    {
                        // The crack is offset up to half a unit on each axis and given a random
                        // rotation and random flips, so repeated cracks do not line up.
                        GameObject crack = Instantiate(Resources.Load("Spawnables/MiniCrack"), (Vector2)transform.position + Vector2.up * Random.Range(-0.5f, 0.5f) + Vector2.right * Random.Range(-0.5f, 0.5f), Quaternion.Euler(0, 0, Random.Range(0f, 360f))) as GameObject;
                        crack.GetComponent<SpriteRenderer>().flipX = Random.Range(0f, 1f) > 0.5f;
                        crack.GetComponent<SpriteRenderer>().flipY = Random.Range(0f, 1f) > 0.5f;
                    }

                    //spawn broken pieces
                    GameObject piecesObj = Instantiate(objOnDestroy, transform.position, transform.rotation);
                    // Debris is removed after 60 seconds.
                    Destroy(piecesObj, 60f);
                    Destroy(gameObject);

                    break;
                case BreakType.Explode:
                    //explosion from explosive crate
                    ExplosionHandler.CreateExplosion(gameObject, transform.position, 5f, 30f, 50f, 25, Resources.Load<AudioClip>("Sounds/ExplosionBad"));

                    //spawn broken pieces
                    GameObject piecesObj2 = Instantiate(objOnDestroy, transform.position, Quaternion.identity);
                    Destroy(piecesObj2, 60f);
                    Destroy(gameObject);

                    if (MissionManager.main)
                    {
                        MissionManager.main.Explosion();
                    }
                    break;
                case BreakType.None:

                    Sound.Play(crateDestroy, transform.position);

                    //spawn pieces that keep velocity
                    GameObject pObj = Instantiate(objOnDestroy, transform.position, transform.rotation);
                    // Each piece takes the crate's linear and angular velocity, so the debris
                    // carries on the crate's motion instead of starting at rest.
                    Rigidbody2D[] pieces = pObj.GetComponentsInChildren<Rigidbody2D>();
                    foreach (Rigidbody2D piece in pieces)
                    {
                        piece.velocity = rb.velocity;
                        piece.angularVelocity = rb.angularVelocity;
                    }

                    // Destroy takes effect at the end of the frame, so the wall check below can
                    // still read this transform.
                    Destroy(gameObject);

                    //crack spawning on wall
                    foreach (BoxCollider2D wall in GameManager.wallColls)
                    {
                        if (wall && wall.OverlapPoint(transform.position))
                        {
                            onWall = true;
                        }
                    }

                    if (onWall)
                    {
                        GameObject crack = Instantiate(Resources.Load("Spawnables/MiniCrack"), (Vector2)transform.position + Vector2.up * Random.Range(-0.5f, 0.5f) + Vector2.right * Random.Range(-0.5f, 0.5f), Quaternion.Euler(0, 0, Random.Range(0f, 360f))) as GameObject;
                        crack.GetComponent<SpriteRenderer>().flipX = Random.Range(0f, 1f) > 0.5f;
                        crack.GetComponent<SpriteRenderer>().flipY = Random.Range(0f, 1f) > 0.5f;
                    }
                    break;
            }


            //snow particles
            if (GetComponentInChildren<SnowyObject>())
            {
                // Applies to every break type when the crate or any child carries SnowyObject; the
                // puff is removed after 4 seconds.
                GameObject snowObj = Instantiate(Resources.Load("Spawnables/SnowPuff"), transform.position, Quaternion.identity) as GameObject;
                Destroy(snowObj, 4f);
            }
        }
    }

    void FixedUpdate()
    {
        // This runs before the physics step, so it holds the speed the crate had going into any
        // collision reported in this step.
        prevFrameSpeed = rb.velocity;

        //volume based on the sum of every relative velocity this physics step
        scrapeSource.volume = (lastRelVel * 0.3f);
        // Contacts that sum to 2 units per second give a volume of 0.6. Playback only starts while
        // the crate is on screen, and the loop keeps running at zero volume once contacts stop.
        if (lastRelVel > 0 && !scrapeSource.isPlaying && GameManager.main.IsOnscreen(transform.position))
        {
            scrapeSource.Play();
        }
        // Cleared so that the OnCollisionStay2D calls of the next step start a fresh sum.
        lastRelVel = 0f;
    }

    /// <summary>
    /// Runs only while a camera renders the crate, so both scans and the hitCooldown countdown
    /// pause while it is off screen.
    /// </summary>
    private void OnWillRenderObject()
    {
        //Basic AI detection, onscreen and movement-based. 
        checkTime -= UnityEngine.Time.deltaTime;
        colCheckTime -= UnityEngine.Time.deltaTime;
        if (checkTime < 0f)
        {
            checkTime = 0.45f;
            Vector2 speed = rb.velocity;
            // A squared speed above 5 means faster than about 2.24 units per second; slower crates
            // alert no one.
            if (speed.sqrMagnitude > 5f)
            {
                Collider2D[] nearbyBodies = Physics2D.OverlapCircleAll(transform.position, 15f, LayerMask.GetMask(new string[]{ "Default" }));

                //for each one, find the nearby isolated AI
                foreach(Collider2D col in nearbyBodies)
                {
                    BodyScript body;
                    AIScript ai;
                    // Only non-player bodies whose parent carries AIScript are alerted, and only
                    // when they are more than 2.5 units away.
                    if (col.TryGetComponent<BodyScript>(out body) && !body.isPlayer && body.transform.parent.TryGetComponent<AIScript>(out ai))
                    {
                        //spot it!
                        if(Vector2.Distance(transform.position, col.transform.position) > 2.5f)
                        {
                            // Line of sight starts as clear, and any Ground collider along the
                            // line other than the crate itself blocks it.
                            bool seen = true;
                            foreach (RaycastHit2D hit in Physics2D.LinecastAll(transform.position, col.transform.position, LayerMask.GetMask(new string[] { "Ground" })))
                            {
                                // A Ground hit that is not the crate itself hides it from this
                                // body.
                                if (hit.transform != transform)
                                {
                                    seen = false;
                                }
                            }
                            if (seen)
                            {
                                // Points the AI at the crate's x position and makes it look at the
                                // crate.
                                ai.targetX = transform.position.x;
                                ai.CustomLook(Vector2.zero, 4, transform);
                            }
                        }
                    }
                }
            }
        }

        if(colCheckTime < 0f)
        {
            colCheckTime = 0.15f;
            // Any Ground collider under the crate's center that is not its own and is not tagged
            // Platform counts as being stuck in geometry.
            Collider2D[] overlaps = Physics2D.OverlapPointAll(transform.position, LayerMask.GetMask(new string[] { "Ground" }));
            foreach (Collider2D col in overlaps)
            {
                if (col.gameObject != gameObject && !col.CompareTag("Platform"))
                {
                    // The huge value makes the crate break whatever its remaining health.
                    Damage(9999999f);
                }
            }
        }

        hitCooldown -= Time.deltaTime;
    }

    /// <summary>
    /// Body-tagged contacts are left out, so bodies pressed against the crate do not make it
    /// scrape.
    /// </summary>
    private void OnCollisionStay2D(Collision2D collision)
    {
        //add relative velocity to scraping sound
        if (!collision.gameObject.CompareTag("Body"))
        {
            lastRelVel += collision.relativeVelocity.magnitude;
        }
    }

    private void OnCollisionEnter2D(Collision2D collision)
    {
        // Every effect below needs the squared speed from before impact to be above
        // minDamageSpeed. The crate's own damage also needs a relative speed above 6.
        if(prevFrameSpeed.sqrMagnitude > minDamageSpeed)
        {
            if (collision.relativeVelocity.magnitude > 6f)
            {
                // A relative speed of 10 with an impactDamageMult of 1 takes 10 of the default 30
                // health.
                Damage(collision.relativeVelocity.magnitude * impactDamageMult);
                Sound.Play(crateHit, transform.position);
            }

            // At most one body or limb can be hurt per 0.33 seconds.
            if (hitCooldown < 0)
            {
                if (collision.gameObject.CompareTag("Body"))
                {
                    BodyScript body = collision.gameObject.GetComponent<BodyScript>();
                    if (body.crateDamage)
                    {
                        if (!body.isPlayer)
                        {
                            // Non-player bodies need a speed above about 7.07 before impact (a
                            // squared speed of 50). At a relative speed of 10 and a bodyDamageMult
                            // of 1, they lose 18 health and 22 stamina and gain 4 shock time.
                            if (prevFrameSpeed.sqrMagnitude > 50f)
                            {
                                hitCooldown = 0.33f;
                                body.health -= collision.relativeVelocity.magnitude * 1.8f * bodyDamageMult;
                                body.stamina -= collision.relativeVelocity.magnitude * 2.2f * bodyDamageMult;
                                body.shockTime += collision.relativeVelocity.magnitude * 0.4f * bodyDamageMult;
                                GameManager.main.DamageNumber(collision.GetContact(0).point, collision.relativeVelocity.magnitude * 1.8f * bodyDamageMult, body);
                                body.EnterHalfControl();
                                body.Damaged();
                                Sound.Play(Resources.Load<AudioClip>("Sounds/crateCrush"), body.transform.position);
                                if (body.GetComponentInParent<AIScript>())
                                {
                                    // Makes the struck AI turn toward the crate and look at it.
                                    AIScript script = body.GetComponentInParent<AIScript>();
                                    script.targetX = transform.position.x;
                                    script.CustomLook(Vector2.zero, 4, transform);
                                }
                            }
                        }
                        else
                        {
                            // The player needs a higher speed before impact, above about 8.19 (a
                            // squared speed of 67), and takes less damage. At a relative speed of
                            // 10, the player loses 15 health and 20 stamina and gains 0.45 shock
                            // time, plus a camera kick.
                            if (prevFrameSpeed.sqrMagnitude > 67f)
                            {
                                hitCooldown = 0.33f;
                                body.health -= collision.relativeVelocity.magnitude * 1.5f * bodyDamageMult;
                                body.stamina -= collision.relativeVelocity.magnitude * 2f * bodyDamageMult;
                                body.shockTime += collision.relativeVelocity.magnitude * 0.045f * bodyDamageMult;
                                GameManager.main.DamageNumber(collision.GetContact(0).point, collision.relativeVelocity.magnitude * 1.5f * bodyDamageMult, body);
                                body.EnterHalfControl();
                                body.Damaged();
                                Sound.Play(Resources.Load<AudioClip>("Sounds/crateCrush"), body.transform.position);
                                // The camera offset follows the crate's incoming velocity, and the
                                // rotation takes a random sign, up to 0.2 times the relative speed
                                // either way.
                                CameraFollow.cam.AddOffset(prevFrameSpeed * 0.15f);
                                CameraFollow.cam.AddRot(collision.relativeVelocity.magnitude * Random.Range(-0.2f, 0.2f));
                            }
                        }
                    }
                }
                else if (collision.gameObject.layer == 7 && collision.gameObject.TryGetComponent<LimbScript>(out LimbScript limb) && limb.body.crateDamage)
                {
                    // A limb on layer 7 passes the same thresholds and amounts on to its owning
                    // body, as long as that body allows crate damage.
                    if (!limb.body.isPlayer)
                    {
                        if (prevFrameSpeed.sqrMagnitude > 50f)
                        {
                            hitCooldown = 0.33f;
                            limb.body.health -= collision.relativeVelocity.magnitude * 1.8f * bodyDamageMult;
                            limb.body.stamina -= collision.relativeVelocity.magnitude * 2.2f * bodyDamageMult;
                            limb.body.shockTime += collision.relativeVelocity.magnitude * 0.4f * bodyDamageMult;
                            GameManager.main.DamageNumber(collision.GetContact(0).point, collision.relativeVelocity.magnitude * 1.8f * bodyDamageMult, limb.body);
                            limb.body.EnterHalfControl();
                            limb.body.Damaged();
                            Sound.Play(Resources.Load<AudioClip>("Sounds/crateCrush"), limb.body.transform.position);
                            if (limb.body.GetComponentInParent<AIScript>())
                            {
                                AIScript script = limb.body.GetComponentInParent<AIScript>();
                                script.targetX = transform.position.x;
                                script.CustomLook(Vector2.zero, 4, transform);
                            }
                        }
                    }
                    else
                    {
                        if (prevFrameSpeed.sqrMagnitude > 67f)
                        {
                            hitCooldown = 0.33f;
                            limb.body.health -= collision.relativeVelocity.magnitude * 1.5f * bodyDamageMult;
                            limb.body.stamina -= collision.relativeVelocity.magnitude * 2f * bodyDamageMult;
                            limb.body.shockTime += collision.relativeVelocity.magnitude * 0.045f * bodyDamageMult;
                            GameManager.main.DamageNumber(collision.GetContact(0).point, collision.relativeVelocity.magnitude * 1.5f * bodyDamageMult, limb.body);
                            limb.body.EnterHalfControl();
                            limb.body.Damaged();
                            Sound.Play(Resources.Load<AudioClip>("Sounds/crateCrush"), limb.body.transform.position);
                            CameraFollow.cam.AddOffset(prevFrameSpeed * 0.15f);
                            CameraFollow.cam.AddRot(collision.relativeVelocity.magnitude * Random.Range(-0.2f, 0.2f));
                        }
                    }
                }
            }
        }
    }
}

/*
 * Runs one fire that burns down a random fuel supply while playing a looping 3D fire sound. Every
 * 0.3 s it sends Damage to every collider within 1 unit. It burns each non-robot, non-immune body
 * once per tick, and the body can be reached through its own collider or a limb. A fire that can
 * ignite attaches weaker child fires to burned bodies, and those child fires cannot ignite
 * further. Touching water empties the fuel so the fire ends on the next frame.
 */
using System.Collections.Generic;
using UnityEngine;

public class FireScript : MonoBehaviour
{
    [HideInInspector]
    public float fuel;
    private AudioSource scrapeSource;
    public bool canIgnite = true;
    float updateTime = 0.3f;
    float origUpdateTime = 0.3f;
    public float damageMult = 1;
    public float fuelConsMult = 1;
    void Awake()
    {
        // Fuel counts seconds at fuelConsMult 1, giving 3 to 37 s of burning.
        fuel = Random.Range(3f, 37f);
        scrapeSource = gameObject.AddComponent<AudioSource>();
        scrapeSource.loop = true;
        scrapeSource.clip = Resources.Load<AudioClip>($"Sounds/fireLoop");
        scrapeSource.volume = 0.5f;
        scrapeSource.outputAudioMixerGroup = ResourceManager.main.mixer;
        scrapeSource.spatialBlend = 1;
        scrapeSource.Play();
    }
    void Update()
    {
        fuel -= Time.deltaTime * fuelConsMult;
        if (fuel < 0)
        {
            // Removing this component stops Update. The particles stop emitting, and the object is
            // destroyed a second later.
            Destroy(this);
            GetComponent<ParticleSystem>().Stop();
            scrapeSource.Stop();
            Destroy(gameObject, 1);
        }
        updateTime -= Time.deltaTime;
        if (updateTime < 0)
        {
            updateTime = origUpdateTime;
            var colls = Physics2D.OverlapCircleAll(transform.position, 1f);
            List<BodyScript> hitBodies = new List<BodyScript>();
            foreach (Collider2D coll in colls)
            {
                if (coll.gameObject.CompareTag("Water"))
                {
                    // A negative fuel value trips the fuel check at the start of the next Update.
                    fuel = -1;
                }
                // Each tick sends 0.3 × 4 × damageMult: 1.2 for a normal fire and 0.12 for a child
                // fire.
                coll.gameObject.SendMessage("Damage", origUpdateTime * 4f * damageMult, SendMessageOptions.DontRequireReceiver);
                // hitBodies resets every tick, so a body is burned once per tick however many of
                // its colliders overlap.
                if (coll.TryGetComponent(out BodyScript body) && !body.isRobot && !hitBodies.Contains(body) && !body.fireImmune && body.fireImmunityTime < 0)
                {
                    hitBodies.Add(body);
                    // With healthRegen 1 and damageMult 1, a tick removes 0.3 × 4.5 = 1.35 health,
                    // about 4.5 per second.
                    body.health -= origUpdateTime * (body.healthRegen + 3.5f) * damageMult;
                    body.stamina -= origUpdateTime * (body.healthRegen + 5f) * damageMult;
                    body.burnIntensity += 0.004f;
                    body.Damaged(false);
                    // Only a body in full control is shocked into half control, once its stamina
                    // drops below half its maxHealth.
                    if (body.controlState == BodyScript.RagdollState.FullControl && body.stamina < body.maxHealth * 0.5f)
                    {
                        body.shockTime = 1;
                        body.EnterHalfControl();
                    }
                    if (canIgnite)
                    {
                        var closestLimb = body.GetClosestLimb(transform.position);
                        GameObject thisFire = Instantiate(Resources.Load<GameObject>($"Spawnables/FireParticle"), closestLimb.transform.position, Quaternion.identity);
                        thisFire.transform.SetParent(closestLimb.transform);
                        // Child fires cannot ignite, deal a tenth of the damage and burn their
                        // fuel many times faster.
                        thisFire.GetComponent<FireScript>().canIgnite = false;
                        thisFire.GetComponent<FireScript>().damageMult = 0.1f;
                        thisFire.GetComponent<FireScript>().fuelConsMult = Random.Range(20f, 6f);
                    }
                    body.DoGrunt();
                }
                else if (coll.TryGetComponent(out LimbScript limb) && !limb.body.isRobot && !hitBodies.Contains(limb.body) && !limb.body.fireImmune && limb.body.fireImmunityTime < 0)
                {
                    hitBodies.Add(limb.body);
                    limb.body.health -= origUpdateTime * (limb.body.healthRegen + 3.5f) * damageMult;
                    limb.body.stamina -= origUpdateTime * (limb.body.healthRegen + 5f) * damageMult;
                    limb.body.burnIntensity += 0.004f;
                    limb.body.Damaged(false);
                    if (canIgnite)
                    {
                        // In the limb branch shock needs a live body and ignition enabled, and no
                        // half-control switch happens.
                        if (limb.body.isAlive && limb.body.stamina < limb.body.maxHealth * 0.5f)
                        {
                            limb.body.shockTime = 1;
                        }
                        GameObject thisFire = Instantiate(Resources.Load<GameObject>($"Spawnables/FireParticle"), limb.transform.position, Quaternion.identity);
                        thisFire.transform.SetParent(limb.transform);
                        thisFire.GetComponent<FireScript>().canIgnite = false;
                        thisFire.GetComponent<FireScript>().damageMult = 0.1f;
                        thisFire.GetComponent<FireScript>().fuelConsMult = Random.Range(20f, 6f);
                    }
                    limb.body.DoGrunt();
                }
            }
        }
    }

}

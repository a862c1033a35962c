/*
 * Runs a water volume using a BuoyancyEffector2D. Colliders crossing near the surface play a
 * splash sound scaled by speed, and entries also spawn a particle burst. Limbs staying inside can
 * take damage over time.
 */
using UnityEngine;

public class WaterScript : MonoBehaviour
{
    public GameObject SplashObject;
    public AudioClip SplashSound;
    public float splashCooldown;

    public float damagePerSecond;

    BuoyancyEffector2D effector;

    void Awake()
    {
        effector = GetComponent<BuoyancyEffector2D>();
    }

    void Update()
    {
        splashCooldown -= Time.deltaTime;
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision)
        {
            // Only colliders centred above a point one unit below the surface count, so objects
            // deep inside do not splash.
            if (collision.transform.position.y > transform.position.y + effector.surfaceLevel - 1)
            {
                float vel = collision.attachedRigidbody.velocity.magnitude;

                // The sound shares a 0.4 second cooldown with exits, but particles spawn on every
                // entry.
                if(splashCooldown <= 0)
                {
                    Sound.Play(ResourceManager.main.SplashSound(ResourceManager.main.SpeedToWaterEnterType(vel)), collision.transform.position, false, true, null, .3f + vel * .1f);
                    splashCooldown = .4f;
                }

                GameObject e = Instantiate(SplashObject, collision.transform.position, Quaternion.identity);
                ParticleSystem p = e.GetComponent<ParticleSystem>();

                var main = p.main;
                // Particles scale with speed: at 10 units per second, start speed is 3 to 8,
                // lifetime 1 second and one burst of 100.
                main.startSpeed = new ParticleSystem.MinMaxCurve(vel * .3f, vel * .8f);
                main.startLifetime = vel * .1f;

                var em = p.emission;
                ParticleSystem.Burst b = new ParticleSystem.Burst();
                b.time = 0;
                b.count = vel * 10;
                b.cycleCount = 1;
                b.probability = 1;

                em.SetBurst(0, b);

                Destroy(e, 1.2f);
            }

        }
    }

    private void OnTriggerStay2D(Collider2D collision)
    {
        if(damagePerSecond > 0)
        {
            if(collision.TryGetComponent(out LimbScript limb))
            {
                // Damage is split across the body's limbs, so a fully submerged body loses
                // damagePerSecond each second, and one limb of ten loses a tenth of it.
                limb.body.health -= (damagePerSecond * Time.fixedDeltaTime) / limb.body.limbs.Count;

                limb.body.DoGrunt();
                limb.body.Damaged(false);
            }
        }
    }
    private void OnTriggerExit2D(Collider2D collision)
    {
        if (collision.transform.position.y > transform.position.y + effector.surfaceLevel - 1)
        {
            float vel = collision.attachedRigidbody.velocity.magnitude;

            if (splashCooldown <= 0)
            {
                Sound.Play(ResourceManager.main.SplashSound(ResourceManager.main.SpeedToWaterEnterType(vel)), collision.transform.position, false, true, null, .3f + vel * .1f);
                splashCooldown = .4f;
            }
        }
    }
}

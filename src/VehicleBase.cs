/*
 * Runs a 2D physics vehicle built from child VehiclePart bodies. Start gathers the parts and stops
 * them colliding with one another. EnterVehicle joins a conscious, nearby BodyScript to the seat
 * with a FixedJoint2D. FixedUpdate turns the occupant's move state into wheel and hull torque or
 * braking, and writes gasPressed, which LateUpdate reads to set engine pitch and volume.
 * LateUpdate also shows smoke as health falls and triggers a single explosion. Health is shared:
 * VehiclePart.Damage lowers it, and FixedUpdate ejects the occupant once it reaches zero or they
 * lose full control.
 */
using System.Collections.Generic;
using UnityEngine;

public class VehicleBase : MonoBehaviour
{
    [HideInInspector]
    public List<VehiclePart> parts = new List<VehiclePart>();

    /// <summary>
    /// The hull body. The occupant's joint connects to its rigidbody and it takes the wheels'
    /// reaction torque. Its speed gates entry and the brake sound, and the explosion is centred on
    /// it.
    /// </summary>
    public VehiclePart mainPart;
    public VehiclePart[] wheels;

    /// <summary>
    /// Copied to maxHealth in Start, and the smoke and acceleration thresholds are fractions of
    /// that starting value. It can go below zero, and the explosion fires under -100.
    /// </summary>
    public float health = 500;
    public string vehicleName = "Go-Kart";

    /// <summary>
    /// Wheel torque settings in Rigidbody2D angular velocity units (degrees per second). wheelAccel
    /// applies below wheelHighSpeedTresh and wheelHighSpeedAccel above it, and maxSpeed caps
    /// rightward spin. FixedUpdate scales all of them by the damage multiplier.
    /// </summary>
    public float wheelAccel;
    public float wheelHighSpeedAccel;
    public float wheelHighSpeedTresh;
    public float maxSpeed;

    public float upPush = 1;

    [HideInInspector]
    public BodyScript occupant;
    [HideInInspector]
    public FixedJoint2D occupJoint;

    public AudioSource engineSound;
    public AudioSource brakeSound;
    public Transform seatPos;
    public Transform enginePos;

    public float engineIdlePitch;
    public float enginePitchPerWheelSpeed;
    public float engineVolActive;
    public float engineVolIdle;

    /// <summary>
    /// Written on every FixedUpdate and read in LateUpdate to pick the active or idle engine
    /// volume.
    /// </summary>
    bool gasPressed;

    public float impactDamageMult;

    public AudioClip crashSound;
    public AudioClip explodeSound;

    [HideInInspector]
    public float maxHealth;

    public ParticleSystem miniSmoke;
    public ParticleSystem bigSmoke;
    public ParticleSystem fireSmoke;

    /// <summary>
    /// Latches after the first explosion so LateUpdate does not repeat it while health stays under
    /// -100.
    /// </summary>
    bool exploded;
    public GameObject objOnExplode;

    [HideInInspector]
    public bool engineDisabled;

    /// <summary>
    /// Seats body only when it is conscious, the vehicle is empty, the hull moves slower than 8
    /// units per second, the body is within 2.2 units of the hull and is not climbing; otherwise
    /// nothing changes. It snaps the body to seatPos, matches the hull's rotation, joins it to the
    /// hull and switches its animators to sitting.
    /// </summary>
    public void EnterVehicle(BodyScript body)
    {
        if (body.IsConsc() && !occupant)
        {
            if (mainPart.rb.velocity.magnitude < 8 && Vector2.Distance(mainPart.transform.position, body.transform.position) < 2.2f && !body.isClimbing)
            {
                occupant = body;

                occupant.transform.position = seatPos.position;
                // Rotation is unfrozen so the jointed body can turn with the hull instead of
                // staying upright.
                occupant.rb.freezeRotation = false;
                occupant.transform.rotation = mainPart.transform.rotation;
                // Both the transform and the rigidbody rotation are set, so the physics step
                // starts from the hull's angle rather than the body's old one.
                occupant.rb.rotation = mainPart.rb.rotation;

                if (occupant.unarmed)
                {
                    occupant.ArmsAnimator.Play("UnarmedClimb");
                }

                occupJoint = body.gameObject.AddComponent<FixedJoint2D>();

                occupJoint.connectedBody = mainPart.rb;
                // With auto configuration off, the body's origin is pinned to the seat point
                // expressed in the hull's local space, so the joint keeps the body on seatPos as
                // the hull turns.
                occupJoint.autoConfigureConnectedAnchor = false;
                occupJoint.anchor = Vector2.zero;
                occupJoint.connectedAnchor = mainPart.transform.InverseTransformPoint(seatPos.transform.position);
                // A nonzero frequency with damping 0.5 makes a stiff spring rather than a rigid
                // weld.
                occupJoint.frequency = 10;

                occupJoint.dampingRatio = .5f;

                if (!occupant.isRight)
                {
                    occupant.SwitchDir(true);
                }

                occupant.inVehicle = true;
                occupant.BodyAnimator.SetBool("inVehicle", true);
                occupant.BodyAnimator.Play("PlayerSit");

                occupant.curVehicle = this;

                // Tail colliders are switched off, while the main collider stays on and is only
                // told to ignore the parts below.
                if (occupant.tails.Length > 0)
                {
                    foreach (Transform t in occupant.tails[0].GetComponentsInChildren<Transform>())
                    {
                        if (t.GetComponent<Collider2D>())
                        {
                            t.GetComponent<Collider2D>().enabled = false;
                        }
                    }
                }

                foreach (VehiclePart v in parts)
                {
                    // Each part ignores the rider's collider so the rider does not push against
                    // the hull and wheels it is jointed to.
                    Physics2D.IgnoreCollision(v.GetComponent<Collider2D>(), occupant.coll, true);
                }
            }
        }
    }

    void Start()
    {
        parts.AddRange(GetComponentsInChildren<VehiclePart>());

        maxHealth = health;

        // Every ordered pair of distinct parts is told to ignore collisions, so n parts make
        // n*(n-1) calls; a hull plus two wheels makes 6.
        foreach (VehiclePart v in parts)
        {
            foreach(VehiclePart v2 in parts)
            {
                if(v != v2)
                {
                    Physics2D.IgnoreCollision(v.GetComponent<Collider2D>(), v2.GetComponent<Collider2D>(), true);
                }
            }
        }
    }

    void LateUpdate()
    {

        // Averages absolute wheel spin: wheels at 300 and -500 degrees per second give (300+500)/2
        // = 400.
        float totalWheelSpeed = 0;
        for (int i = 0; i < wheels.Length; i++)
        {
            totalWheelSpeed += Mathf.Abs(wheels[i].rb.angularVelocity);
        }
        totalWheelSpeed /= wheels.Length;

        // Pitch eases at rate 10 per second toward idle pitch plus spin times
        // enginePitchPerWheelSpeed; with idle 1, factor 0.001 and the 400 above, the target is
        // 1.4.
        engineSound.pitch = Mathf.Lerp(engineSound.pitch, engineIdlePitch + totalWheelSpeed * enginePitchPerWheelSpeed, 10 * Time.deltaTime);

        if (gasPressed)
        {
            engineSound.volume = Mathf.Lerp(engineSound.volume, engineVolActive, 7.5f * Time.deltaTime);
        }
        else
        {
            engineSound.volume = Mathf.Lerp(engineSound.volume, engineVolIdle, 7.5f * Time.deltaTime);
        }

        // Runs after the volume lerp, so a dead or disabled engine is forced silent every frame.
        if (health <= 0 || engineDisabled)
        {
            engineSound.volume = 0;
        }

        // Smoke stages by health fraction: from 0.3 to below 0.6 small smoke; from 0.15 to below
        // 0.3 big smoke replaces it; below 0.15 fire is added. With maxHealth 500, health 120
        // gives 0.24 and big smoke. Emitters already playing are not restarted.
        if (health / maxHealth < .6f)
        {
            if (health / maxHealth >= .3f)
            {
                if (!miniSmoke.isPlaying)
                {
                    miniSmoke.Play();
                }
            }
            else if (health / maxHealth < .3f && health / maxHealth >= .15f)
            {
                if (miniSmoke.isPlaying)
                {
                    miniSmoke.Stop();
                }
                if (!bigSmoke.isPlaying)
                {
                    bigSmoke.Play();
                }
            }
            else //less than 0.15
            {
                if (miniSmoke.isPlaying)
                {
                    miniSmoke.Stop();
                }
                if (!bigSmoke.isPlaying)
                {
                    bigSmoke.Play();
                }
                if (!fireSmoke.isPlaying)
                {
                    fireSmoke.Play();
                }
            }
        }

        // Each part takes 9999 damage, which removes its joint if its health drops to zero or
        // below, and is tinted dark grey. Then one explosion and objOnExplode spawn at the hull,
        // and objOnExplode is destroyed after 60 seconds.
        if(health < -100 && !exploded)
        {
            foreach(VehiclePart p in parts)
            {
                p.Damage(9999);

                p.GetComponent<SpriteRenderer>().color = new Color(.25f, .25f, .25f, 1);
            }

            exploded = true;

            ExplosionHandler.CreateExplosion(mainPart.gameObject, mainPart.transform.position, 5, 30, 50, 25, explodeSound);

            Destroy(Instantiate(objOnExplode, mainPart.transform.position, Quaternion.identity), 60);
        }
    }

    private void FixedUpdate()
    {
        bool hasBraked = false;
        bool hasTouch = false;
        foreach(VehiclePart w in wheels)
        {
            float brakePower = .99f;

            // Every wheel brakes when there is no occupant, when the occupant's upVector is below
            // -0.1, or when they steer against a horizontal motion faster than 0.5. Braking
            // multiplies spin by 0.1 per physics step instead of the 0.99 rolling drag, so 1000
            // becomes 100 rather than 990.
            if(!occupant || (occupant && (occupant.upVector < -.1f || (occupant.CurrentState == BodyScript.EntityState.MoveLeft && mainPart.rb.velocity.x > .5f) || (occupant.CurrentState == BodyScript.EntityState.MoveRight && mainPart.rb.velocity.x < -.5f))))
            {
                brakePower = .1f;
                hasBraked = true;
            }

            w.rb.angularVelocity *= brakePower;

            if (w.touchingGround)
            {
                hasTouch = true;
            }
        }

        // Drive needs an occupant, positive health and an enabled engine. accelMult is 0.7 below
        // 30% health and 0.35 (0.7 times 0.5) below 15%, and it scales both torque and speed
        // limits.
        if(occupant && health > 0 && !engineDisabled)
        {
            float accelMult = 1;

            float touchingMult = 1;

            // With no wheel touching ground, the torque applied straight to the hull is doubled
            // for air control.
            if (!hasTouch)
            {
                touchingMult = 2f;
            }

            if(health / maxHealth < .3f)
            {
                accelMult *= .7f;
            }
            if (health / maxHealth < .15f)
            {
                accelMult *= .5f;
            }

            // MoveRight spins wheels negatively. Each living wheel under the cap gets torque, and
            // the hull gets equal and opposite torque; past wheelHighSpeedTresh the high-speed
            // value is used. In the air the hull's extra torque is added once per wheel.
            if (occupant.CurrentState == BodyScript.EntityState.MoveRight)
            {
                foreach(VehiclePart w in wheels)
                {
                    if (w.health > 0 && w.rb.angularVelocity > -maxSpeed * accelMult)
                    {
                        if(w.rb.angularVelocity > -wheelHighSpeedTresh * accelMult)
                        {
                            w.rb.AddTorque(-wheelAccel * accelMult);
                            mainPart.rb.AddTorque(wheelAccel * accelMult);
                        }
                        else
                        {
                            w.rb.AddTorque(-wheelHighSpeedAccel * accelMult);
                            mainPart.rb.AddTorque(wheelHighSpeedAccel * accelMult);
                        }
                    }

                    if (!hasTouch)
                    {
                        mainPart.rb.AddTorque(wheelAccel * accelMult * touchingMult);
                    }
                }

                gasPressed = true;
            }
            else if (occupant.CurrentState == BodyScript.EntityState.MoveLeft)
            {
                // MoveLeft applies positive torque, limited by wheelHighSpeedTresh, and uses only
                // wheelAccel.
                foreach (VehiclePart w in wheels)
                {
                    if (w.health > 0 && w.rb.angularVelocity < wheelHighSpeedTresh * accelMult)
                    {
                        w.rb.AddTorque(wheelAccel * accelMult);
                        mainPart.rb.AddTorque(-wheelAccel * accelMult);                        
                    }

                    if (!hasTouch)
                    {
                        mainPart.rb.AddTorque(-wheelAccel * accelMult * touchingMult);
                    }
                }

                gasPressed = true;
            }
            else
            {
                gasPressed = false;
            }
        }
        else
        {
            gasPressed = false;
        }

        if (occupant)
        {
            if (occupant.isInWater)
            {
                engineDisabled = true;
            }

            // Checked on every physics step while seated; ejection happens as soon as control is
            // lost or health runs out.
            if (occupant.controlState != BodyScript.RagdollState.FullControl || health <= 0)
            {
                occupant.ExitVehicle();
            }
        }

        // Brake sound only while braking with some wheel on the ground. Volume eases toward 5% of
        // hull speed and pitch rises 0.01 per unit, so at 10 units per second the targets are 0.5
        // and 1.05. Otherwise it fades to zero.
        if(hasBraked && hasTouch)
        {
            if (mainPart.rb.velocity.magnitude > .5f)
            {
                brakeSound.volume = Mathf.Lerp(brakeSound.volume, mainPart.rb.velocity.magnitude * .05f, 10 * Time.fixedDeltaTime);
                brakeSound.pitch = .95f + mainPart.rb.velocity.magnitude * .01f;
            }
            else
            {
                brakeSound.volume = Mathf.Lerp(brakeSound.volume, 0, 10 * Time.fixedDeltaTime);
            }
        }
        else
        {
            brakeSound.volume = Mathf.Lerp(brakeSound.volume, 0, 10 * Time.fixedDeltaTime);
        }
    }
}

/*
 * Runs one ragdoll character. In full control it is a single box-collider rigidbody pushed by run,
 * jump, roll and kick forces; in half or no control its child limbs become simulated physics
 * bodies. Update, which skips most of its work while the body is off screen, handles ground
 * checks, crouch resizing, breathing, weather, and the health, stamina and oxygen budgets.
 * FixedUpdate applies movement, swimming, water entry and exit, stand-up attempts, head aim, laser
 * length and tail wagging. WakeUp fills limbs, rb, coll, weapon, materials and particle systems,
 * which most other methods read, so it runs from Start and is also forced by Death and
 * EnterHalfControl. The Enter* methods switch limb simulation, layers, mass and the main collider
 * together; damage, falls, water and exhaustion push the body down those states, and FixedUpdate's
 * stand-up and water-exit paths call EnterFullControl to bring it back.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using UnityEngine.Rendering;
using TMPro;
using System.Linq;
using UnityEngine.UI;
using UnityEngine.Events;


/// <summary>
/// A negative execution order makes Unity run this component's Start, Update and FixedUpdate before
/// components at the default order 0, so WakeUp has filled limbs, coll and weapon before same-frame
/// Start calls of those components.
/// </summary>
[DefaultExecutionOrder(-10)]
public class BodyScript : MonoBehaviour
{
    [Header("Physics & Movement")]
    [Space(10)]

    [Tooltip("Determines what the entity is currently doing. Default is Idle.")]
    [HideInInspector]
    public EntityState CurrentState;
    [Tooltip("Determines how quickly the entity slows down when not moving. 0 means instant slowdown, 1 means no slowdown.")]
    [Range(0f, 1f)]
    public float slowdownMult;
    [Tooltip("Determines how quickly the entity accelerates. Default is 400.")]
    public float runForce;
    [Tooltip("Determines the maximum runspeed of the entity. Default is 10")]
    public float maxSpeed;
    [Tooltip("Determines how high and quick the entity jumps. Default is 100")]
    public float jumpForce;
    [Tooltip("How fast the pounce flip animation plays. Make higher for characters with lower jump height.")]
    public float flipSpeed;

    [Header("Behaviour")]
    [Space(10)]

    public float stamina;
    [Tooltip("Health regained per second.")]
    public float healthRegen;
    [Tooltip("Shown in swap menu")]
    [TextArea]public string enemyDescription;
    public bool swappable;
    public WeaponPreset desiredStartWep;
    public int swapUnlockIndex;
    public float regenOnSwap = 3f;
    public bool fullHealthOnSwap;
    public string speciesName;
    [HideInInspector]
    public string characterName;
    [TextArea]
    public string afterSwapTip;
    [Tooltip("The current amount of health this entity has. Also sets the maximum amount of health.")]
    public float health = 100f;
    [HideInInspector]
    public float maxHealth;
    [Tooltip("Determines if the entity can pick up and use any weapons. Animals should have this turned off.")]
    [HideInInspector]
    public bool canHoldWeapons;
    [Tooltip("If true, the entity will cap its max speed at 0.4x the normal max.")]
    [HideInInspector]
    public bool isWalking;
    [Tooltip("Usually the head of the body. Used in calculating if the entity sees something.")]
    [HideInInspector]
    public Rigidbody2D rb;
    [Tooltip("If the entity's health drops below this point, they will enter the dying state.")]
    public float dyingStateTreshold;
    [Tooltip("The current ragdoll state this entity is in.")]
    [HideInInspector]
    public RagdollState controlState;
    [Tooltip("Determines if the entity is holding onto a ledge. DO NOT CHANGE THIS VALUE!")]
    [HideInInspector]
    public bool isClimbing;
    [Tooltip("Self explanatory. You should use IsConsc() instead of isAlive for most things.")]
    [HideInInspector]
    public bool isAlive;
    /// <summary>
    /// Rigidbody mass recorded in WakeUp. Half and no control set rb.mass to 1, and
    /// EnterFullControl restores this value; UpdateScale scales it along with the mass.
    /// </summary>
    float baseWeight;
    [Tooltip("Entities with the same team will not be able to shoot eachother.")]
    public string team;
    [Tooltip("Determines if the entity can scream in pain.")]
    [HideInInspector]
    public float screamTime;
    /// <summary>
    /// Counts down in Update. A crawl impulse resets it to 1, so an unconscious-but-awake body
    /// crawls at most once per second.
    /// </summary>
    float crawlDelay;
    [Tooltip("Goes from -10 to 30. Determines the amount of oxygen the creature has. When below 0, the creature dies quickly.")]
    [HideInInspector]
    public float oxygen;
    public Color bloodColor;
    public Color furColor;
    /// <summary>
    /// Breathing plays once breathTime, which Update accumulates with multipliers, reaches this
    /// value.
    /// </summary>
    public float baseBreathingCooldown;
    public float oxygenUseMult = 1f;
    public float voicePitch = 1f;
    public float aimSpeedMult = 1f;
    public float reloadSpeedMult = 1f;
    [Tooltip("All the noises the entity makes when shot, etc.")]
    public List<AudioClip> painNoises = new List<AudioClip>();
    [Tooltip("All the noises the entity makes when dying / getting downed.")]
    public List<AudioClip> deathNoises = new List<AudioClip>();
    [Tooltip("If the entity is facing right, it's set to true. If it's facing left, it's set to false.")]
    [HideInInspector]
    public bool isRight = true;
    [Tooltip("These gameObjects will be destroyed when the entity dies.")]
    public List<GameObject> destroyOnDeath = new List<GameObject>();
    [Tooltip("if false, falling crates wont damage the entity")]
    public bool crateDamage = true;
    public float kickForce = 1f;
    public float kickForceKnockback = 1f;
    public float tailBobSpeed;
    public float swimSpeed = 1f;
    public float gaspPitch;
    public float tailBobForce = 1f;
    public float susnessMult = 1f;
    public bool isRobot;
    public bool furDarkenInWater = true;
    public List<Transform> transformYtoReverse = new List<Transform>();
    /// <summary>
    /// WakeUp appends every child LimbScript to whatever the list already holds. The code reads
    /// fixed indices: limbs[0] carries the head joint, limbs[1] takes swim force, limbs[7] holds
    /// the ammo sprite, limbs[8] decides submersion and limbs[9] to limbs[13] get the crouch bend.
    /// The order of the child limbs therefore decides which bone each index means.
    /// </summary>
    public List<LimbScript> limbs = new List<LimbScript>();

    [Header("Animation")]
    [Space(10)]

    [Tooltip("The animator that controls the animation limbs. Should be on the gameobject called \"AnimLimbs\".")]
    public Animator BodyAnimator;
    [Tooltip("The animator that controls the hand animation limbs. Should be on the gameobject called \"Arms\" that is a child of \"AnimLimbs\".")]
    public Animator ArmsAnimator;
    [Tooltip("The transform that the actual arms are in. Should be the gameobject called \"Arms\" that is a child of \"Limbs\".")]
    public Transform Arms;
    [Tooltip("The BodyAnimator ClimbAnimation name. Just go to that animator's animator tab to check the name.")]
    public string ClimbAnim;

    [Header("Debug")]
    [Space(10)]
    public Transform bodyTransform;
    [Tooltip("Shows the rigidbody the entity is standing on. Used in calculations and debugging.")]
    [SerializeField]
    Rigidbody2D standingRb;

    [HideInInspector]
    public BoxCollider2D coll;
    [HideInInspector]
    public bool grounded;
    [HideInInspector]
    public float armRotation;
    [HideInInspector]
    public float fallDamageCooldown;
    [HideInInspector]
    public float shockTime;
    public WeaponScript weapon;
    [Tooltip("Should be set to true on characters currently controlled by the player (not teammates).")]
    public bool isPlayer;
    [Tooltip("Used in calculating things like movement in helicopters/water.")]
    [HideInInspector]
    public float upVector;
    [HideInInspector]
    public bool isInWater;
    [HideInInspector]
    public bool headInWater;
    [Tooltip("The recoil the body currently has. Increases when weapon is fired, and decreases naturally.")]
    [HideInInspector]
    public float currentRecoil;
    [HideInInspector]
    public float kickCooldown;
    /// <summary>
    /// Counts up in Update at 1/characterScale per second, so a scale-2 body needs 0.6 s to reach
    /// 0.3. Jumps need above 0.3 on ground, 0.25 in coyote time and 0.2 for wall jumps; TryClimb
    /// needs 0.25.
    /// </summary>
    float jumpCool;
    [HideInInspector]
    public UnityEvent OnWeaponChanged = new UnityEvent();
    [HideInInspector]
    public int currentWeapon;
    [HideInInspector]
    public bool deHeaded;
    public AudioClip headshotSound;
    public List<WeaponPreset> weapons = new List<WeaponPreset>();
    /// <summary>
    /// Ammo per slot, kept in step with weapons: ChangeWeapon reads weaponAmmos[slot], and the drop
    /// methods zero the entry when they empty the weapon slot.
    /// </summary>
    [HideInInspector]
    public List<int> weaponAmmos = new List<int>();
    public List<int> ammoAmount = new List<int>( new int[5] );

    /// <summary>
    /// Ledge object being held. Update stops climbing once Unity reports it destroyed.
    /// </summary>
    GameObject climbObj;
    GameObject wepLaser;
    LineRenderer wepLaserLine;
    [HideInInspector]
    public float temporarySlowdown;

    [HideInInspector]
    public Vector2 lastMoveDir;
    [HideInInspector]
    public bool canStandUp;

    public bool dropWeapon = true;
    bool AnimatorIsPlaying(Animator anim)
    {
        return anim.GetCurrentAnimatorStateInfo(0).length > anim.GetCurrentAnimatorStateInfo(0).normalizedTime;
    }

    bool AnimatorIsPlaying(Animator anim, string stateName)
    {
        if (AnimatorIsPlaying(BodyAnimator))
        {
            return anim.GetCurrentAnimatorStateInfo(0).IsName(stateName);
        }
        return false;
    }

    /// <summary>
    /// Scales the local box size by characterScale and adds edgeRadius once per axis. For example,
    /// size (0.5, 1.2) at scale 1.5 with edgeRadius 0.05 gives (0.8, 1.85). Ground casts, kick
    /// placement and climbing rays all use this.
    /// </summary>
    public Vector2 GetFullColliderSize()
    {
        return new Vector2(coll.size.x * characterScale + coll.edgeRadius, coll.size.y * characterScale + coll.edgeRadius);
    }

    public bool CanMove()
    {
        return isAlive && controlState == RagdollState.FullControl && !inVehicle;
    }

    public bool IsConsc()
    {
        return isAlive && stamina > 0f && controlState != RagdollState.NoControl;
    }

    /// <summary>
    /// Requires at least one limb, since limbs[0] seeds the search. The strict comparison keeps the
    /// earlier limb when two are equally close.
    /// </summary>
    public LimbScript GetClosestLimb(Vector2 pos)
    {
        LimbScript closest = limbs[0];
        float closestDistance = Vector2.Distance(pos, limbs[0].transform.position);
        foreach (LimbScript limb in limbs)
        {
            float distance = Vector2.Distance(pos, limb.transform.position);
            if (distance < closestDistance)
            {
                closest = limb;
                closestDistance = distance;
            }
        }
        return closest;
    }

    /// <summary>
    /// Physics steps the body's origin has spent inside a non-platform static or kinematic ground
    /// collider. It drops by one per clear step, and FixedUpdate knocks the body down above 1 and
    /// applies lethal dismember damage above 4.
    /// </summary>
    short framesInGround;

    float swimTime;
    [HideInInspector]
    public Vector2 targetLookPos;
    public HingeJoint2D headJoint;

    [HideInInspector]
    public float timeSinceLastDamaged;
    [HideInInspector]
    public bool isCrouching;
    [HideInInspector]
    public float crouchAmount;
    /// <summary>
    /// Standing collider height captured in WakeUp before any crouching. Crouch and full-control
    /// entry subtract up to 0.4 from it.
    /// </summary>
    float origColliderHeight;

    bool didWakeup;
    [HideInInspector]
    public bool wasAlly;

    [HideInInspector]
    public bool unarmed;
    AudioSource scrapeSource;

    public Transform[] tails;
    float waterDripAmount;
    ParticleSystem.EmissionModule dripEmmis;

    [HideInInspector]
    public bool noLegs;

    [HideInInspector]
    public float forcedCrouchTime;

    float rainCheckCooldown;
    float snowCheckCooldown;
    float snowAmount;

    /// <summary>
    /// Tail bone rigidbodies that FixedUpdate rotates for the idle wag. WakeUp rebuilds it from the
    /// first and second child of each tail, plus a deeper bone when present.
    /// </summary>
    List<Rigidbody2D> tailBases = new List<Rigidbody2D>();
    float tailBobTime;
    float tailForceGen;
    float rollTime;
    [HideInInspector]
    public float flipTime;
    float lastBigHitVel;
    float wallJumpTime;
    /// <summary>
    /// Kept between 0 and 1. It rises one per second in the air and falls one per second on the
    /// ground. Air kicks above 0.35 get extra power and their own animation, and jumps set it to 1.
    /// </summary>
    float airCoef;
    float breathTime;
    ParticleSystem breathSystem;
    [HideInInspector]
    public bool onScreen;
    float onscreenCheckTime;
    [HideInInspector]
    public List<BoxCollider2D> waterCols = new List<BoxCollider2D>();
    Vector2 swimDir;
    [HideInInspector]
    public bool inVehicle;
    [HideInInspector]
    public VehicleBase curVehicle;
    ParticleSystem bubbles;

    [HideInInspector]
    public bool deathRaiseHand;
    [HideInInspector]
    public bool deathBreathe;
    [HideInInspector]
    public bool deathTwitch;
    [HideInInspector]
    public bool deathVomit;
    [HideInInspector]
    public float deathActionTimer;
    [HideInInspector]
    public float deathTwitchTimer;
    public bool fireImmune;
    [HideInInspector]
    public float fireImmunityTime = 5f;
    public Transform headTransform;
    bool dropKicking;
    public bool customLook;
    [HideInInspector]
    public Vector2 customLookPos;
    [HideInInspector]
    public SpriteRenderer ammoHand;
    /// <summary>
    /// Countdown of on-screen physics steps between corpse alerts. A dead NPC scans for nearby AIs
    /// when it is 0 and resets it to 25.
    /// </summary>
    byte corpseCheck;
    [HideInInspector]
    public float standAnimForce;
    [SerializeField]
    private List<SpriteRenderer> furSprites = new List<SpriteRenderer>();
    /// <summary>
    /// Filled in step with furSprites during WakeUp so index i holds that sprite's starting color.
    /// Update lerps back toward these colors as the fur dries.
    /// </summary>
    List<Color> origFurColors = new List<Color>();

    SType currentSurface;
    [Tooltip("The minimal Y speed for the entity to take damage.")]
    public float minFallSpeedDamage;
    [Tooltip("The health amount lost per Y speed unit when above the fall damage treshold. that means when set to 5, they entity will lose 5 health points for every speed unity above the treshold.")]
    public float fallDamagePerUnit;
    [Tooltip("Set this to the torso of the entity (not upper torso). Used in physics calculations.")]
    public Rigidbody2D mainTorso;
    [Tooltip("The transform of the gun in the body. Should be a child of Arms.")]
    public Transform gunTransform;
    [Tooltip("The transform of the gun in the animation body.")]
    public Transform gunAnimTransform;
    [HideInInspector]
    public Material limbMat;
    public float burnIntensity;
    [HideInInspector]
    public float legAirRot;
    
    /// <summary>
    /// First child transform, set in WakeUp. Update rotates it for slope and acceleration lean.
    /// </summary>
    Transform limbsTransform;
    public float limbRotation;
    public float characterScale = 1f;

    /// <summary>
    /// Smoothed change of actualVelocity between physics steps. Update tilts the limbs by -20
    /// degrees per unit of it.
    /// </summary>
    float currentAcceleration;
    float lastAccelSpeed;
    /// <summary>
    /// WakeUp multiplies this by 0.9, replaces x with 0.05 and shifts Arms by it. Update subtracts
    /// it when placing the gun on the animated gun transform.
    /// </summary>
    public Vector3 armsOffset = new Vector3(-0.04f, -0.05f);
    public float surfaceAngle;
    public int goreId;

    private void Update()
    {
        // Counts frames, not seconds. While it is above zero, oxygen drains as if the head were
        // underwater.
        if (forcedOxyLoss > 0)
        {
            forcedOxyLoss--;
        }

        //lerp leg rotation to surface angle if grounded
        if (controlState == RagdollState.FullControl)
        {
            // Grounded legs lean toward 1.325 times the slope, and the limb root tilts against
            // acceleration and half the slope. For example, on flat ground an acceleration of 0.5
            // tilts the limbs toward -10 degrees.
            if (!inVehicle)
            {
                if (grounded)
                {
                    legAirRot = Mathf.LerpAngle(legAirRot, surfaceAngle * 1.325f, Time.deltaTime * 5f);
                    limbRotation = Mathf.LerpAngle(limbsTransform.eulerAngles.z, (-currentAcceleration * 20) - surfaceAngle * 0.5f, Time.deltaTime * 7f);
                    limbsTransform.eulerAngles = new Vector3(0f, 0f, limbRotation);
                }
                else
                {
                    if (flipTime <= 0)
                    {
                        // In the air the lean follows horizontal speed times clamped vertical
                        // speed. For example, vx 8 and vy -5 clamp vy to -1 for the legs, giving
                        // target 26.4, and to -0.3 for the limbs, giving 5.28. Both are clamped to
                        // ±75 degrees.
                        legAirRot = Mathf.LerpAngle(legAirRot, Mathf.Clamp(-rb.velocity.x * Mathf.Clamp(rb.velocity.y, -1f, 0.5f) * 3.3f, -75, 75), Time.deltaTime * 5f);
                        limbRotation = Mathf.LerpAngle(limbRotation, Mathf.Clamp(-rb.velocity.x * Mathf.Clamp(rb.velocity.y, -0.3f, 1f) * 2.2f, -75, 75), Time.deltaTime * 5f);
                        limbsTransform.eulerAngles = new Vector3(0f, 0f, limbRotation);
                    }
                    else
                    {
                        // While flipTime is still positive, both angles ease back to zero instead.
                        legAirRot = Mathf.LerpAngle(legAirRot, 0, Time.deltaTime * 5f);
                        limbRotation = Mathf.LerpAngle(limbRotation, 0, Time.deltaTime * 5f);
                        limbsTransform.eulerAngles = new Vector3(0f, 0f, limbRotation);
                    }
                }
            }
            else
            {
                // Seated bodies keep the limb root at its unrotated local pose.
                limbsTransform.localEulerAngles = new Vector3(0f, 0f, 0f);
                legAirRot = 0f;
            }
        }

        fireImmunityTime -= Time.deltaTime;

        onscreenCheckTime -= Time.deltaTime;
        // GameManager.main.IsOnscreen is polled every 0.5 s. Everything inside the onScreen block,
        // including timers and ground checks, pauses off screen; weather, regeneration and oxygen
        // below it still run.
        if (onscreenCheckTime <= 0f)
        {
            onscreenCheckTime = 0.5f;
            onScreen = GameManager.main.IsOnscreen(this);
        }

        if (onScreen)
        {

            flipTime -= Time.deltaTime * flipSpeed;
            wallJumpTime -= Time.deltaTime;
            forcedCrouchTime -= Time.deltaTime;
            if (forcedCrouchTime < 0f)
            {
                forcedCrouchTime = 0f;
            }

            timeSinceLastDamaged += Time.deltaTime;

            swimTime += Time.deltaTime * mainTorso.velocity.magnitude;
            screamTime -= Time.deltaTime;
            crawlDelay -= Time.deltaTime;
            kickCooldown -= Time.deltaTime;
            // Dividing by characterScale makes larger bodies wait longer between jumps.
            jumpCool += Time.deltaTime / characterScale;
            coyoteTime -= Time.deltaTime;

            if (isRobot)
            {
                stamina = health;
            }

            RaycastHit2D hit;
            // In full control the cast includes the Entity layer, so the body can stand on other
            // bodies; ragdolled bodies only detect Ground. The box is 60% of the full size and
            // travels 40% of the height downward.
            if (controlState == RagdollState.FullControl)
            {
                hit = Physics2D.BoxCast(transform.position, GetFullColliderSize() * 0.6f, 0, -Vector2.up, GetFullColliderSize().y * 0.4f, LayerMask.GetMask("Ground", "Entity"));
            }
            else
            {
                hit = Physics2D.BoxCast(transform.position, GetFullColliderSize() * 0.6f, 0, -Vector2.up, GetFullColliderSize().y * 0.4f, LayerMask.GetMask("Ground"));
            }
            if (hit)
            {
                standingRb = hit.rigidbody;
                SurfaceType surf = hit.collider.GetComponent<SurfaceType>();

                if (surf)
                {
                    currentSurface = surf.type;
                }

                // Runs once on the landing frame. It plays a step and drops into half control with
                // shockTime 0.5 after a flip, after a kick with more than 0.6 air time, or during
                // a drop kick.
                if (!grounded)
                {
                    DoStepSound();

                    if (flipTime >= 0 || (kickCooldown > 0.2f && airCoef > 0.6f || dropKicking))
                    {
                        shockTime = 0.5f;
                        EnterHalfControl();
                    }
                }

                grounded = true;
                // Colliders tagged Platform count as flat, so the legs don't lean on their edges.
                if (!hit.collider.CompareTag("Platform"))
                {
                    surfaceAngle = Vector2.SignedAngle(Vector2.up, hit.normal);
                }
                else
                {
                    surfaceAngle = 0f;
                }

                // Refreshed every grounded frame. Jump still accepts a ground jump for 0.15 s
                // after walking off an edge.
                coyoteTime = 0.15f;
            }
            else
            {
                grounded = false;
                standingRb = null;
            }

            if (grounded)
            {
                airCoef -= Time.deltaTime;
            }
            else
            {
                airCoef += Time.deltaTime;
            }

            if (controlState == RagdollState.FullControl)
            {
                // Ramps to 1 over one third of a second in full control and drops to 0 in ragdoll.
                // TryClimb starts it at 0.22.
                standAnimForce += Time.deltaTime * 3;
                if (standAnimForce > 1f)
                {
                    standAnimForce = 1f;
                }
            }
            else
            {
                standAnimForce = 0f;
            }

            airCoef = Mathf.Clamp01(airCoef);

            // Drains about 1/60 per second, so a fully soaked body dries over roughly a minute.
            // Entering or leaving water resets it to 1.
            waterDripAmount -= Time.deltaTime * 0.01666f;
            waterDripAmount = Mathf.Clamp01(waterDripAmount);

            if (furDarkenInWater && waterDripAmount > 0f)
            {
                for (int i = 0; i < furSprites.Count; i++)
                {
                    // At waterDripAmount 1 the fur is dark grey (0.4), and it returns to the
                    // stored color as the value falls.
                    furSprites[i].color = Color.Lerp(new Color(0.4f, 0.4f, 0.4f), origFurColors[i], 1f - waterDripAmount);
                }
            }


            if (!isInWater)
            {
                // Drip particles emit 5 per second at full wetness and stop while the body is
                // submerged.
                dripEmmis.rateOverTime = waterDripAmount * 5f;
            }
            else
            {
                dripEmmis.rateOverTime = 0f;
            }

            BodyAnimator.SetBool("grounded", grounded);
            BodyAnimator.SetBool("inVehicle", inVehicle);
            if (isRight)
            {
                // The speed parameter is relative to facing and normalized by scale, so
                // backpedaling reads negative.
                BodyAnimator.SetFloat("speed", actualVelocity() / characterScale);
            }
            else
            {
                BodyAnimator.SetFloat("speed", -actualVelocity() / characterScale);
            }

            BodyAnimator.SetFloat("air", rb.velocity.y);

            if (IsConsc())
            {
                // animFollowMult sets how far the gun snaps to the animated gun transform this
                // frame: 1 snaps fully and 0 holds it. ChangeWeapon and ChangeToUnarmed set it to
                // 0, and SwitchDir sets it to 1.
                gunTransform.localPosition = Vector3.Lerp(gunTransform.localPosition, gunAnimTransform.localPosition - armsOffset, weapon.animFollowMult);
                gunTransform.localEulerAngles = new Vector3(0f, 0f, Mathf.LerpAngle(gunTransform.localEulerAngles.z, gunAnimTransform.localEulerAngles.z, weapon.animFollowMult));
                currentRecoil = Mathf.Lerp(currentRecoil, 0f, weapon.stats.recoilRevovery * Time.deltaTime);

                float facing = 1f;
                if (!isRight)
                {
                    facing = -1f;
                }

                float timeMod = 1f;
                // In the player's slow motion, aim turns 1.35 times faster per real frame.
                if (isPlayer && PlayerScript.player.inSlowmo)
                {
                    timeMod = 1.35f;
                }
                if (!unarmed)
                {
                    Arms.eulerAngles = new Vector3(0f, 0f, Mathf.LerpAngle(Arms.eulerAngles.z, armRotation + (currentRecoil * facing), aimSpeedMult * weapon.stats.aimSpeed * Time.deltaTime * timeMod));
                }
                else
                {
                    // Unarmed arms follow the head's rotation instead of the aim angle.
                    float rota = 0f;
                    if (controlState != RagdollState.NoControl)
                    {
                        rota = headTransform.eulerAngles.z;
                    }
                    Arms.eulerAngles = new Vector3(0f, 0f, Mathf.LerpAngle(Arms.eulerAngles.z, rota, aimSpeedMult * weapon.stats.aimSpeed * Time.deltaTime * timeMod));
                }
            }

            // The crouch logic writes limbs[9] to limbs[13], so bodies with fewer than 14 limbs
            // skip it.
            if (limbs.Count >= 14 && onScreen)
            {
                // Headroom ray from just above the origin, rising with crouch, up to 56% of the
                // scaled standing height. A non-platform hit means there is no room to stand,
                // which forces crouchAmount to 1 out of water.
                RaycastHit2D tallHit = Physics2D.Raycast(transform.position + (Vector3.up * crouchAmount * 0.3f), Vector2.up, (origColliderHeight + coll.edgeRadius) * 0.56f * characterScale, LayerMask.GetMask("Ground"));
                bool tooTall = false;
                if (tallHit && !tallHit.collider.CompareTag("Platform"))
                {
                    tooTall = true;
                }
                if ((!inVehicle && !tooTall) || isClimbing)
                {
                    if (grounded && !isClimbing)
                    {
                        if (forcedCrouchTime <= 0)
                        {
                            // The crouch target is 1 when crouching in control and not rolling, 0
                            // on slopes under 30 degrees and 0.5 on steeper ground, eased at 7 per
                            // second.
                            if (isCrouching && controlState == RagdollState.FullControl && grounded && rollTime <= 0f)
                            {
                                crouchAmount = Mathf.Lerp(crouchAmount, 1f, Time.deltaTime * 7f);
                            } 
                            else if (Mathf.Abs(surfaceAngle) < 30)
                            {
                                crouchAmount = Mathf.Lerp(crouchAmount, 0f, Time.deltaTime * 7f);
                            }
                            else
                            {
                                crouchAmount = Mathf.Lerp(crouchAmount, 0.5f, Time.deltaTime * 7f);
                            }

                        }
                        else
                        {
                            if (rollTime <= 0f)
                            {
                                //the lerp goes faster at high forcedCrouchTime
                                crouchAmount = Mathf.Lerp(crouchAmount, 1f, Time.deltaTime * 7f * Mathf.Clamp(forcedCrouchTime, 0.3f, 1f));
                            }
                        }
                    }
                    else
                    {
                        crouchAmount = Mathf.Lerp(crouchAmount, 0f, Time.deltaTime * 7f);
                    }


                    //if stamina or oxygen is low, the character will rest and pant
                    if ((CurrentState == EntityState.Idle || temporarySlowdown > 0.1f || oxygen < 10) && (stamina / maxHealth < 0.5f || temporarySlowdown > 0.1f || oxygen < 13))
                    {
                        // A tired, winded or slowed body that is idle or hurt gets a crouch floor
                        // oscillating between 0 and 0.5 at sin(4t), which shows as panting.
                        crouchAmount = Mathf.Clamp(crouchAmount, 0f + ((Mathf.Sin(Time.time * 4) + 1) * 0.25f), 1f);
                    }
                }
                else
                {
                    if (!isInWater)
                    {
                        crouchAmount = 1f;
                    }
                }
                float directionLimbs = 1f;
                if (!isRight)
                {
                    directionLimbs = -1f;
                }
                if (!dropKicking)
                {
                    // Height shrinks by 0.4 at full crouch while the offset rises by 0.2, so the
                    // top edge stays at half the standing height and the bottom rises by 0.4 times
                    // crouch. For example, standing height 1.2 at crouch 1 gives height 0.8 at
                    // offset 0.2.
                    coll.size = new Vector2(coll.size.x, origColliderHeight - crouchAmount * 0.4f);
                }
                else
                {
                    // A drop kick uses a fixed short box regardless of crouch.
                    coll.size = new Vector2(coll.size.x, 0.25f);
                }

                coll.offset = new Vector2(coll.offset.x, crouchAmount * 0.2f);
                if (!inVehicle)
                {
                    // Leg bend angles are mirrored by facing and scale linearly with crouchAmount:
                    // at crouch 0.5, limbs[10] bends -40 degrees when facing right.
                    limbs[9].bonusRot = Mathf.Lerp(0, 18 * directionLimbs, crouchAmount);
                    limbs[10].bonusRot = Mathf.Lerp(0, -80 * directionLimbs, crouchAmount);
                    limbs[11].bonusRot = Mathf.Lerp(0, -70 * directionLimbs, crouchAmount);
                    limbs[12].bonusRot = Mathf.Lerp(0, 80 * directionLimbs, crouchAmount);
                    limbs[13].bonusRot = Mathf.Lerp(0, -30 * directionLimbs, crouchAmount);
                }
                else
                {
                    limbs[9].bonusRot = 0f;
                    limbs[10].bonusRot = 0f;
                    limbs[11].bonusRot = 0f;
                    limbs[12].bonusRot = 0f;
                    limbs[13].bonusRot = 0f;
                }
            }

            // Every 3 s, a body with no ground within 20 units above is soaked up to the current
            // rain intensity; it never lowers existing wetness.
            if (GameManager.main.rainIntensity > 0.01f)
            {
                rainCheckCooldown -= Time.deltaTime;
                if (rainCheckCooldown < 0f)
                {
                    rainCheckCooldown = 3f;
                    if (!Physics2D.Raycast(transform.position, Vector2.up, 20f, LayerMask.GetMask("Ground")))
                    {
                        if (waterDripAmount < GameManager.main.rainIntensity)
                        {
                            waterDripAmount = GameManager.main.rainIntensity;
                        }
                    }
                }
            }

            // Living bodies breathe out of water. Dead bodies with deathBreathe keep breathing
            // until deathActionTimer reaches 60 s.
            if (deathActionTimer < 60 && ((isAlive && !isInWater) || (deathBreathe && !isInWater)))
            {
                float multiplier = 1f;
                if (!IsConsc())
                {
                    multiplier *= 0.5f;
                }
                if (crouchAmount > 0.5f)
                {
                    multiplier *= 0.75f;
                }
                if (stamina / maxHealth < 0.5f)
                {
                    multiplier *= 1.75f;
                }
                if (temporarySlowdown > 0.1f)
                {
                    multiplier *= 1.5f;
                }
                if (oxygen < 20f)
                {
                    multiplier *= 2.5f;
                }
                if (oxygen < 10f)
                {
                    multiplier *= 1.75f;
                }
                // Multipliers stack. For example, stamina under half with oxygen at 15 gives 1.75
                // × 2.5 = 4.375, so breathTime grows by about 3.28 per second.
                breathTime += Time.deltaTime * multiplier * 0.75f;
                if (breathTime >= baseBreathingCooldown)
                {
                    if (!isRight)
                    {
                        breathSystem.transform.localScale = new Vector3(-1f, 1, 1);
                    } else
                    {
                        breathSystem.transform.localScale = new Vector3(1f, 1, 1);
                    }
                    // The random restart jitters the next breath by up to half a second either
                    // way.
                    breathTime = Random.Range(-0.5f, 0.5f);
                    DoBreathNoise();
                    breathSystem.Play();
                }
            }


            // Death animations need more than 8 limbs. A missing head or health below -50 pushes
            // the timer to 999, which disables all of them.
            if (!isAlive && limbs.Count > 8)
            {
                if (deHeaded || health < -50f)
                {
                    deathActionTimer = 999f;
                }
                if (deathRaiseHand)
                {
                    // Between 0.5 and 2 s after death, limbs[1] is pushed down and limbs[7] up,
                    // unless limbs[4] is dismembered, and limbs[7] is dragged toward limbs[1]'s
                    // velocity.
                    if (deathActionTimer < 2 && deathActionTimer > 0.5f)
                    {
                        limbs[1].rb.AddForce(Vector2.down * Time.deltaTime * 2000f);
                        if (!limbs[4].dismembered)
                        {
                            limbs[7].rb.AddForce(Vector2.up * Time.deltaTime * 2000f);
                        }
                        limbs[7].rb.velocity = Vector2.Lerp(limbs[7].rb.velocity, limbs[1].rb.velocity, 3f * Time.deltaTime);
                    }
                }
                if (deathTwitch || deathVomit)
                {
                    // For the first 30 s after death, the effect repeats whenever deathTwitchTimer
                    // passes 3. Because the reset is random between 0 and 2, the gap is 1 to 3 s.
                    if (deathActionTimer < 30f)
                    {
                        deathTwitchTimer += Time.deltaTime;
                        if (deathTwitchTimer > 3f)
                        {
                            deathTwitchTimer = Random.Range(0f, 2f);
                            if (deathTwitch)
                            {
                                foreach (LimbScript limb in limbs)
                                {
                                    if (!limb.dismembered)
                                    {
                                        limb.rb.AddTorque(Random.Range(-0.7f, 0.7f), ForceMode2D.Impulse);
                                    }
                                }
                            }
                            if (deathVomit)
                            {
                                GameObject spl = Instantiate(Resources.Load<GameObject>("Spawnables/BloodSplashVomit"), headTransform);
                                spl.transform.localPosition = Vector3.zero;
                                spl.transform.localEulerAngles = Vector3.zero;

                                if (!isRight)
                                {
                                    spl.transform.localScale = new Vector3(-1f, 1f, 1f);
                                }

                                Destroy(spl, 5f);
                                limbs[0].rb.AddTorque(Random.Range(-1.5f, 1.5f), ForceMode2D.Impulse);
                                Sound.Play(Resources.Load<AudioClip>("Sounds/vomit"), headTransform.position, false, true, headTransform, 0.4f);
                            }
                        }
                    }
                }

            }

            // Every 25 on-screen physics steps, a dead NPC alerts each non-fighting AI within 15
            // units whose head has an unblocked line to the corpse and makes it look at the
            // corpse. Each nearby body is expected to have a parent transform.
            if (!isAlive && !isPlayer && corpseCheck == 0)
            {
                corpseCheck = 25;

                foreach (Collider2D col in Physics2D.OverlapCircleAll(transform.position, 15, LayerMask.GetMask("Default")))
                {
                    if (col.TryGetComponent(out BodyScript nearBody))
                    {
                        if (!nearBody.isPlayer && nearBody.transform.parent.TryGetComponent(out AIScript ai))
                        {
                            if (!ai.isFighting)
                            {
                                if (!Physics2D.Linecast(transform.position, ai.body.headTransform.position, LayerMask.GetMask("Ground")))
                                {
                                    ai.alerted = true;
                                    ai.CustomLook(transform.position, 2f, transform);
                                }
                            }
                        }
                    }
                }
            }

        }

        // Snow runs even off screen. Every 0.33 s, under open sky (no ground within 100 units) and
        // below the current intensity, snowAmount grows by 0.008; otherwise it shrinks by 0.008.
        // Reaching 0.5 from 0 takes 63 steps, about 21 s.
        if (GameManager.main.snowIntensity > 0.01f)
        {
            snowCheckCooldown -= Time.deltaTime;
            if (snowCheckCooldown <= 0f)
            {
                snowCheckCooldown = 0.33f;
                if (!Physics2D.Raycast(transform.position, Vector2.up, 100f, LayerMask.GetMask("Ground")) && snowAmount < GameManager.main.snowIntensity)
                {
                    snowAmount += 0.008f;
                }
                else
                {
                    snowAmount -= 0.008f;
                }
                snowAmount = Mathf.Clamp01(snowAmount);
            }
            limbMat.SetFloat("SnowIntensity", snowAmount);
        }
        if (!isAlive)
        {
            deathActionTimer += Time.deltaTime;
        }

        rollTime -= Time.deltaTime;
        temporarySlowdown -= Time.deltaTime;
        if (temporarySlowdown < 0f)
        {
            temporarySlowdown = 0f;
        }


        //Fall Damage
        fallDamageCooldown -= Time.deltaTime;

        //Shocked when not grounded
        shockTime -= Time.deltaTime;
        // In near-zero gravity, shockTime is held at 0.5 or more, so the body does not stand.
        if (Mathf.Abs(Physics2D.gravity.y) < 4f && shockTime < 0.5f)
        {
            shockTime = 0.5f;
        }
        // Extra regeneration after 2.3 s without damage. For example, healthRegen 2 and 6.3 s
        // since the last hit give 2 × 4 × 0.25 = 2, capped at 10. timeSinceLastDamaged only
        // advances on screen.
        float fallingMultiplier = Mathf.Clamp(healthRegen * (Mathf.Clamp(timeSinceLastDamaged - 2.3f, 0, 20)) * 0.25f, 0f, 10f);
        if (health < dyingStateTreshold)
        {
            shockTime = 1f;
            if (!isPlayer)
            {
                health -= Time.deltaTime;
            } 
            else if(isAlive)
            {
                // The dying player climbs back at 1.225 health per second plus fallingMultiplier ×
                // 0.6125 per second, and calls Damaged each frame, which also keeps the knockdown
                // active.
                health += Time.deltaTime * (0.7f + (fallingMultiplier * 0.35f)) * 1.75f;
            }
            Damaged();
            stamina += Time.deltaTime;
        }
        else
        {
            // Normal regeneration caps health at maxHealth, and stamina regains 4 plus
            // fallingMultiplier per second before Update caps it at health.
            health = Mathf.Clamp(health + (healthRegen + fallingMultiplier) * Time.deltaTime, -1, maxHealth);
            stamina += Time.deltaTime * (4f + (fallingMultiplier));
            if (burnIntensity > 0.35f)
            {
                burnIntensity -= healthRegen * 0.005f * Time.deltaTime;
            }
            else
            {
                burnIntensity -= healthRegen * 0.0018f * Time.deltaTime;
            }
        }
        if (waterDripAmount > 0.1f)
        {
            // Wetness above 0.1 also cools burns, and the result is clamped to 0 to 1.15 before
            // going to the limb material.
            burnIntensity -= Time.deltaTime * waterDripAmount * 0.1f;
        }
        burnIntensity = Mathf.Clamp(burnIntensity, 0f, 1.15f);
        limbMat.SetFloat("BurnIntensity", burnIntensity);

        //Oxygen management
        if (headInWater || forcedOxyLoss > 0)
        {

            // Underwater, oxygen falls 1.5 per second times oxygenUseMult, so a full 30 lasts 20 s
            // at multiplier 1. In air it refills at 1 per second up to 15 and 2.5 per second
            // above, so 0 to 30 takes 15 + 6 = 21 s.
            oxygen -= 1.5f * Time.deltaTime * oxygenUseMult;
            oxygen = Mathf.Clamp(oxygen, -0.5f, 30);
        }
        else
        {
            if (oxygen > 15)
            {
                oxygen += 2.5f * Time.deltaTime;
            }
            else
            {
                oxygen += 1f * Time.deltaTime;
            }
            oxygen = Mathf.Clamp(oxygen, -0.5f, 30);
        }

        // Suffocation first burns stamina; health only drops once stamina is negative.
        if (oxygen < 0f)
        {
            stamina -= Time.deltaTime * 30;
            if (stamina < 0f)
            {
                health -= Time.deltaTime * 15;
            }
            Damaged();
        }

        if (isClimbing && !climbObj)
        {
            StopClimbing();
        }

        // Health is a ceiling on stamina, so wounds lower the most a body can recover to.
        if (stamina > health)
        {
            stamina = health;
        }

        // Exhaustion knocks a controlled body into half control, holds shockTime at 1 and floors
        // stamina at -8. NPCs, and players in hard mode, drop the weapon they hold.
        if (stamina < 0)
        {
            if (controlState == RagdollState.FullControl)
            {
                EnterHalfControl();
            }
            shockTime = 1f;
            if(stamina < -8f)
            {
                stamina = -8;
            }
            if (dropWeapon && isAlive)
            {
                if (!isPlayer || GameManager.main.hardMode && isPlayer)
                {
                    DropWeaponSingle(); //drop weapon if not conc and has drop weapon on
                }
            }
        }
    }

    /// <summary>
    /// Volume depends on state: 0.35 when alive with oxygen under 28; when oxygen is full but
    /// health is under half, a lerp from 0.3 at zero stamina to 0 at half stamina (stamina at a
    /// quarter gives 0.15); 0.1 when dead; silent otherwise.
    /// </summary>
    void DoBreathNoise()
    {
        if (isAlive)
        {
            if (oxygen < 28)
            {
                Sound.Play(ResourceManager.main.breathNoises[Random.Range(0, ResourceManager.main.breathNoises.Count)], transform.position, false, false, transform, 0.35f, gaspPitch);
                return;
            } 
            else if (health / maxHealth < 0.5f)
            {
                Sound.Play(ResourceManager.main.breathNoises[Random.Range(0, ResourceManager.main.breathNoises.Count)], transform.position, false, false, transform, Mathf.Lerp(0.3f, 0f, ((stamina / maxHealth) * 2f)), gaspPitch);
                return;
            }
        } else
        {
            Sound.Play(ResourceManager.main.breathNoises[Random.Range(0, ResourceManager.main.breathNoises.Count)], transform.position, false, false, transform, 0.1f, gaspPitch);
        }
        
    }

    /// <summary>
    /// A toggle: a body in a vehicle leaves it, otherwise it enters the first vehicle part within 2
    /// units whose vehicle has health and an enabled engine.
    /// </summary>
    public void TryEnterVehicle()
    {
        if (IsConsc())
        {
            if (controlState == RagdollState.FullControl)
            {
                if (curVehicle)
                {
                    ExitVehicle();
                }
                else
                {
                    foreach (Collider2D col in Physics2D.OverlapCircleAll(transform.position, 2f, LayerMask.GetMask("Ground")))
                    {
                        if (col.TryGetComponent(out VehiclePart part))
                        {
                            if (part.vehicle.health > 0)
                            {
                                if (!part.vehicle.engineDisabled)
                                {
                                    part.vehicle.EnterVehicle(this);
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Invoked 3 s after ExitVehicle. It re-enables every collider under tails[0]; other tails are
    /// untouched.
    /// </summary>
    public void EnableTailColTimed()
    {
        if (!inVehicle && tails.Length > 0)
        {
            foreach (Transform tr in tails[0].GetComponentsInChildren<Transform>())
            {
                if (tr.GetComponent<Collider2D>())
                {
                    tr.GetComponent<Collider2D>().enabled = true;
                }
            }
        }
    }

    /// <summary>
    /// Requires curVehicle to be set. Each position line adds upPush along the vehicle's up axis,
    /// so the body moves 2 × upPush before collisions with every vehicle part are restored.
    /// </summary>
    public void ExitVehicle()
    {
        Destroy(curVehicle.occupJoint);
        inVehicle = false;
        curVehicle.occupant = null;
        transform.position += curVehicle.mainPart.transform.up * curVehicle.upPush;
        transform.position += curVehicle.mainPart.transform.up * curVehicle.upPush;
        foreach (VehiclePart part in curVehicle.parts)
        {
            Physics2D.IgnoreCollision(part.GetComponent<Collider2D>(), coll, false);
        }
        curVehicle = null;
        // Restores the upright, rotation-locked state that full-control movement expects.
        rb.freezeRotation = true;
        rb.transform.rotation = Quaternion.identity;
        Invoke("EnableTailColTimed", 3f);
    }

    /// <summary>
    /// Only a controlled body outside a vehicle makes footsteps. On snow it also spawns a particle
    /// at the feet for 1 s.
    /// </summary>
    public void DoStepSound()
    {
        if (controlState == RagdollState.FullControl && !inVehicle)
        {
            if (!isPlayer)
            {
                Sound.Play(ResourceManager.main.FootSound(currentSurface), transform.position, false, true, null, 0.6f);
            }
            else
            {
                Sound.Play(ResourceManager.main.FootSound(currentSurface), transform.position, true, true, null, 0.6f);
            }
            if (currentSurface == SType.Snow)
            {
                Destroy(Instantiate(Resources.Load("Spawnables/SnowParticle"), transform.position + Vector3.down * GetFullColliderSize().y * 0.5f, Quaternion.identity), 1f);
            }
        }
    }
    //Detecting water
    private void FixedUpdate()
    {
        // slowdown is this step's speed cap. For example, maxSpeed 10 gives 2.5 at full crouch and
        // 4 when walking, since the crouch and walk cuts don't stack, then 1.2 when walking under
        // temporarySlowdown.
        float slowdown = maxSpeed;

        float currentRunForce = runForce;

        if (isCrouching || crouchAmount > 0.9f)
        {
            slowdown = Mathf.Lerp(slowdown, slowdown * 0.25f, crouchAmount);
        }
        else if (isWalking || oxygen < 10)
        {
            slowdown *= 0.4f;
        }
        if (temporarySlowdown > 0f)
        {
            slowdown *= 0.3f;
            currentRunForce *= 0.5f;
        }
        if (kickCooldown > 0.2f)
        {
            slowdown *= 0.3f;
        }

        if (isInWater)
        {
            slowdown *= swimSpeed;
        }

        // While rollTime is above 0.1, the roll overrides steering.
        if (rollTime <= 0.1f)
        {

            if (!isClimbing)
            {
                switch (CurrentState)
                {
                    case EntityState.Idle:
                        //Stop all movement if idle
                        if (CanMove())
                        {
                            // An idle, controlled body brakes every physics step.
                            DoSlowdown();
                        }
                        //Swim up/down
                        else if (IsConsc() && health > dyingStateTreshold && isInWater)
                        {
                            if (upVector > 0.1f && mainTorso.velocity.y < slowdown)
                            {
                                
                                // An idle swimmer only moves vertically, pushing limbs[1] while
                                // below the speed cap in that direction.
                                limbs[1].rb.AddForce(new Vector2(0, runForce * 0.6f * upVector * characterScale));
                            }
                            else if (upVector < -0.1f && mainTorso.velocity.y > -slowdown)
                            {
                                
                                limbs[1].rb.AddForce(new Vector2(0, runForce * 0.6f * upVector * characterScale));
                            }
                        }
                        break;
                    case EntityState.MoveRight:
                        //Apply right force if not at max speed
                        if (CanMove())
                        {
                            if (!isRight)
                            {
                                // Moving against facing caps speed at 75%.
                                slowdown *= 0.75f;
                            }
                            // Force applies only under the cap. If the body is still sliding the
                            // other way it also brakes, which speeds up turning around.
                            if (actualVelocity() < slowdown)
                            {
                                rb.AddForce(Vector2.right * currentRunForce * characterScale);
                            }
                            if (actualVelocity() < 0)
                            {
                                DoSlowdown();
                            }
                        }
                        //Crawl if not conscious
                        else if (IsConsc())
                        {
                            // A conscious ragdoll on the ground crawls with an impulse of (±30,
                            // 20) times torso mass at most once per second, and only while slower
                            // than 5.
                            if (crawlDelay < 0f && !isInWater && grounded && Mathf.Abs(rb.velocity.x) < 5)
                            {
                                crawlDelay = 1f;

                                mainTorso.AddForce(new Vector2(30, 20) * mainTorso.mass, ForceMode2D.Impulse);
                            }
                            else if (isInWater && health > dyingStateTreshold)
                            {
                                // The swimming ragdoll pushes limbs[1] at 60% of runForce on each
                                // axis while under the cap.
                                if (mainTorso.velocity.x < slowdown)
                                {
                                    limbs[1].rb.AddForce(new Vector2(runForce * 0.6f * characterScale, 0));
                                }
                                if (upVector > 0.1f && mainTorso.velocity.y < slowdown)
                                {
                                    limbs[1].rb.AddForce(new Vector2(0, runForce * 0.6f * upVector * characterScale));
                                }
                                else if (upVector < -0.1f && mainTorso.velocity.y > -slowdown)
                                {
                                    limbs[1].rb.AddForce(new Vector2(0, runForce * 0.6f * upVector * characterScale));
                                }
                            }
                        }


                        break;
                    case EntityState.MoveLeft:
                        //Apply left force if not at max speed
                        if (CanMove())
                        {
                            if (isRight)
                            {
                                slowdown *= 0.75f;
                            }
                            if (actualVelocity() > -slowdown)
                            {
                                rb.AddForce(Vector2.left * currentRunForce * characterScale);
                            }
                            if (actualVelocity() > 0)
                            {
                                DoSlowdown();
                            }
                        }
                        else if (IsConsc())
                        {
                            //Crawl if not conscious
                            if (crawlDelay < 0f && !isInWater && grounded && Mathf.Abs(rb.velocity.x) < 5)
                            {
                                crawlDelay = 1f;

                                mainTorso.AddForce(new Vector2(-30, 20) * mainTorso.mass, ForceMode2D.Impulse);
                            }
                            //Swim if conscious and in water
                            else if (isInWater && health > dyingStateTreshold)
                            {
                                if (mainTorso.velocity.x > -slowdown)
                                {
                                    limbs[1].rb.AddForce(new Vector2(-runForce * 0.6f * characterScale, 0));
                                }
                                if (upVector > 0.1f && mainTorso.velocity.y < slowdown)
                                {
                                    limbs[1].rb.AddForce(new Vector2(0, runForce * 0.6f * upVector * characterScale));
                                }
                                else if (upVector < -0.1f && mainTorso.velocity.y > -slowdown)
                                {
                                    limbs[1].rb.AddForce(new Vector2(0, runForce * 0.6f * upVector * characterScale));
                                }
                            }
                        }
                        break;
                }
            }


            //Slow down if moving too fast
            if ((actualVelocity() > slowdown * 1.1f || actualVelocity() < -slowdown * 1.1f) && grounded && CanMove())
            {
                // Braking starts at 1.1 times the cap, so a cap of 10 brakes above 11 and leaves
                // room for slopes and platforms.
                DoSlowdown();
            }
        }
        else
        {
            if (IsConsc() && CanMove())
            {
                //Move body quickly while rolling
                if (isRight)
                {
                    // Rolling eases horizontal speed toward ±7 × characterScale at rate 5 per
                    // second.
                    rb.velocity = new Vector2(Mathf.Lerp(rb.velocity.x, 7 * characterScale, 5 * Time.fixedDeltaTime), rb.velocity.y);
                }
                else
                {
                    rb.velocity = new Vector2(Mathf.Lerp(rb.velocity.x, -7 * characterScale, 5 * Time.fixedDeltaTime), rb.velocity.y);
                }

                if (Mathf.Abs(rb.velocity.x) < 1)
                {
                    // A roll that stalls below 1 unit per second turns into a tumble into half
                    // control and ends the roll.
                    shockTime = 0.5f;
                    EnterHalfControl();
                    rollTime = 0;
                }
                if (actualVelocity() > 7 * characterScale || actualVelocity() < -7 * characterScale)
                {
                    //Slow down if moving too fast
                    if (grounded && CanMove())
                    {
                        DoSlowdown();
                    }
                }
            }
        }

        if (!inVehicle && grounded && IsConsc())
        {
            // Grounded speed above maxSpeed + 7, such as after a blast, knocks the body down
            // unless it is late in a flip.
            if (actualVelocity() > maxSpeed + 7 && flipTime < 0.8f)
            {
                shockTime = 1f;
                EnterHalfControl();
            }
        }

        bool inWater = false;
        headInWater = false;
        foreach (BoxCollider2D col in waterCols)
        {
            // limbs[8] decides body submersion and the head decides breathing. The loop breaks
            // once both are found.
            if (col.OverlapPoint(limbs[8].transform.position))
            {
                inWater = true;
            }
            if (col.OverlapPoint(headTransform.position))
            {
                headInWater = true;
                if (inWater)
                {
                    break;
                }
            }
        }

        // Entering water resets wetness to 1, drops a controlled body into half control and starts
        // bubbles while alive.
        if (inWater && !isInWater)
        {
            isInWater = true;
            waterDripAmount = 1f;

            if (controlState == RagdollState.FullControl)
            {
                EnterHalfControl();
            }
            if (isAlive)
            {
                bubbles.Play();
            }
        }
        else if (!inWater && isInWater)
        {
            // Leaving water with enough oxygen restores control, adding a hop when swimming up.
            // Under 20 oxygen it plays gasp1, gasp2 or gasp3, because the integer Random.Range
            // excludes 4.
            isInWater = false;
            waterDripAmount = 1f;

            if (IsConsc())
            {
                if (oxygen > 6)
                {
                    EnterFullControl();
                    if (upVector > 0.1f)
                    {
                        rb.AddForce(Vector2.up * jumpForce * 0.65f, ForceMode2D.Impulse);
                    }
                }
                if (oxygen < 20)
                {
                    string noise = "Sounds/gasp";
                    int gaspNumber = Random.Range(1, 4);
                    Sound.Play(Resources.Load<AudioClip>(noise + gaspNumber.ToString()), headTransform.position, false, false, headTransform, 0.5f, gaspPitch);
                }

            }

            bubbles.Stop();
        }

        if (IsConsc() && !isInWater)
        {
            // Recovery on the ground: a slow body stands once shockTime is negative and the
            // previous step found it upright.
            if (grounded && actualVelocity() < 6)
            {
                //If grounded and shockTime <= 0
                if (shockTime < 0 && canStandUp)
                {
                    //Enter Full control automatically
                    EnterFullControl();
                }
            }
            else
            {
                // In the air or moving fast, shockTime is lifted to at least 0 and grows toward
                // 1.3, so the body cannot stand mid-flight.
                if (shockTime < 0)
                {
                    shockTime = 0;
                }

                if (shockTime < 1.3f)
                {
                    shockTime += Time.deltaTime;
                }
            }
        }

        if (IsConsc() && isInWater)
        {

            // swimX and upVector form the desired swim direction, which swimDir eases toward.
            float swimX = 0f;
            if (CurrentState == EntityState.MoveRight)
            {
                swimX = 1f;
            } 
            else if (CurrentState == EntityState.MoveLeft)
            {
                swimX = -1f;
            }


            // Idle swimmers turn at 20% strength; moving swimmers scale with speed × 0.2, up to 1.
            float swimMultiplier = 0.2f;
            if (CurrentState != EntityState.Idle || upVector != 0)
            {
                swimMultiplier = Mathf.Clamp(mainTorso.velocity.magnitude * 0.2f, 0f, 1f);
            }

            //Rotate to swim
            shockTime = 0.5f;



            // Normalizing after the lerp keeps swimDir a unit direction for the angle torques
            // below.
            swimDir = Vector2.Lerp(swimDir, new Vector2(swimX, upVector), 5f * Time.fixedDeltaTime).normalized;

            // Head spin above 500 degrees per second zeroes every limb's angular velocity.
            if (Mathf.Abs(limbs[0].rb.angularVelocity) > 500)
            {
                foreach (LimbScript limb in limbs)
                {
                    limb.rb.angularVelocity = 0;
                }
            }

            mainTorso.AddTorque(Vector2.SignedAngle(mainTorso.transform.up, swimDir) * 0.35f * swimMultiplier);
            limbs[1].rb.AddTorque(Vector2.SignedAngle(limbs[1].transform.up, swimDir) * 0.35f * swimMultiplier);

            // Two legs kick in opposite phase, 3.141 radians apart, swinging ±35 degrees around
            // swimDir with swimTime.
            limbs[9].rb.AddTorque(Vector2.SignedAngle(limbs[9].transform.up, Vector2Extension.Rotate(swimDir, Mathf.Sin(swimTime * 1.1f) * 35)) * 0.33f * swimMultiplier);
            limbs[12].rb.AddTorque(Vector2.SignedAngle(limbs[12].transform.up, Vector2Extension.Rotate(swimDir, Mathf.Sin((swimTime * 1.1f) + 3.141f) * 35)) * 0.33f * swimMultiplier);

        }

        // An airborne body tries to grab a ledge, and falling faster than 1.35 ×
        // minFallSpeedDamage drops it into half control.
        canStandUp = false;
        if (!grounded && !inVehicle)
        {
            TryClimb();
            if (Mathf.Abs(rb.velocity.y) > minFallSpeedDamage * 1.35f)
            {
                EnterHalfControl();
                shockTime = 0.5f;
            }
        } 
        else if (!CanMove() && !isInWater && shockTime < 0.4f && Mathf.Abs(rb.velocity.x) < 3.3f && IsConsc() && oxygen > 6)
        {
            //try to stand up
            
            mainTorso.MoveRotation(Mathf.LerpAngle(mainTorso.rotation, 0f, 60 * Time.fixedDeltaTime));
            // The conscious ragdoll tries to stand: the torso is driven upright, the head follows
            // more strongly as shockTime falls, and an upward force of 0.4 runForce lifts it.
            headTransform.GetComponent<Rigidbody2D>().MoveRotation(Mathf.LerpAngle(headTransform.GetComponent<Rigidbody2D>().rotation, Mathf.LerpAngle(mainTorso.rotation, 0f, shockTime / 0.4f), 30 * Time.fixedDeltaTime));

            mainTorso.AddForce(Vector2.up * runForce * 0.4f);
            // A dot above 0.9 means within about 25.8 degrees of upright, which adds more lift and
            // allows standing below 0.05 shock; otherwise shockTime is held at 0.3 or more.
            if (Vector2.Dot(mainTorso.transform.up, Vector2.up) > 0.9)
            {
                mainTorso.AddForce(Vector2.up * runForce * 0.1f);


                //can stand?
                if (shockTime < 0.05f)
                {
                    canStandUp = true;
                }
            }
            else if (shockTime < 0.3f)
            {
                shockTime = 0.3f;
            }
        }

        // A climber tilted more than about 78 degrees (dot under 0.2) falls off the ledge.
        if (isClimbing && Vector2.Dot(transform.up, Vector2.up) < 0.2f)
        {
            shockTime = 0.3f;
            EnterHalfControl();
        }

        // Velocity snapshot reused for ragdoll limb velocity on entering half or no control, fall
        // damage caps, stomps, scrape volume and camera kick.
        lastMoveDir = rb.velocity;

        if (grounded)
        {
            Collider2D cols;
            // The body's origin inside static or kinematic non-platform ground counts as stuck;
            // dynamic bodies such as trees don't.
            cols = Physics2D.OverlapPoint(transform.position, LayerMask.GetMask("Ground"));
            //New collider handling (stops attachment from wiping out trees and your ability to use this)
            if (cols && cols.gameObject.tag != "Platform")
            {
                if (!cols.attachedRigidbody || cols.attachedRigidbody.isKinematic)
                {
                    framesInGround++;
                }
            }
            else
            {
                framesInGround -= 1;
                if (framesInGround < 0)
                {
                    framesInGround = 0;
                }
            }



            //If colliding with ground/static objects for too long -> regain control if conscious
            if (framesInGround > 1 && CanMove())
            {
                
                // Being embedded for more than one step knocks the body down to free it.
                EnterHalfControl();
                shockTime = 1f;

            }

            if (framesInGround > 4 && isAlive)
            {
                foreach (DismemberManager dis in GetComponentsInChildren<DismemberManager>())
                {
                    // Staying embedded beyond four steps sets every child dismember manager's
                    // damage to 99999.
                    dis.currentDamage = 99999;
                }
            }
        }


        //Limb angles
        if (IsConsc())
        {
            // The aim target is customLookPos when set, the weapon itself while reloading, and
            // targetLookPos otherwise.
            Vector2 targetWepLook = Vector2.zero;
            if (!customLook)
            {
                if (!weapon.isReloading)
                {
                    targetWepLook = targetLookPos;
                }
                else
                {
                    targetWepLook = weapon.transform.position;
                }
            }
            else
            {
                targetWepLook = customLookPos;
            }
            Vector2 dirWep = targetWepLook - limbs[0].rb.position;
            // atan2(x, -y) - 90 turns the direction into a z angle: (1, 0) gives 0 degrees and (0,
            // 1) gives 90.
            float ang = Mathf.Atan2(dirWep.x, -dirWep.y) * Mathf.Rad2Deg - 90;
            if (controlState != RagdollState.NoControl && shockTime > 0.4f)
            {
                float Xflip = 1f;
                if (!isRight)
                {
                    ang -= 180;
                    Xflip = -1f;
                }
                // The head turns faster (0.24 per step) when the target is in front of it (dot
                // above 0.3), and slower (0.1) when behind.
                if (Vector2.Dot(dirWep.normalized, limbs[0].transform.right * Xflip) > 0.3f)
                {
                    limbs[0].rb.MoveRotation(Mathf.LerpAngle(limbs[0].transform.eulerAngles.z, ang, 0.24f));
                }
                else
                {
                    limbs[0].rb.MoveRotation(Mathf.LerpAngle(limbs[0].transform.eulerAngles.z, ang, 0.1f));
                }
            }
            else
            {
                // Otherwise the aim goes through bonusRot, clamped to ±70 degrees, with up to 30
                // degrees of panting bob under half stamina.
                if (!isRight)
                {
                    ang += 180;
                    ang = Mathf.Clamp(ang, -70, 70);
                    if (stamina / maxHealth < 0.5f)
                    {
                        ang += ((Mathf.Sin(Time.time * 4) + 1) * 15);
                    }
                }
                else
                {
                    ang = Mathf.Clamp(ang, -70, 70);
                    if (stamina / maxHealth < 0.5f)
                    {
                        ang -= ((Mathf.Sin(Time.time * 4) + 1) * 15);
                    }
                }
                limbs[0].bonusRot = Mathf.Lerp(limbs[0].bonusRot, ang * 0.6f, 5.5f * Time.fixedDeltaTime);

            }
        }

        //Laser render
        if (wepLaserLine)
        {
            float facing = 1f;
            if (!isRight)
            {
                facing = -1f;
            }
            // The laser ends at the first hit that is neither this body's collider nor a Zone. The
            // distance is divided by 1 + (scale - 1) × 0.45, so scale 2 divides by 1.45 to undo
            // the larger transform; no hits at all gives length 999.
            RaycastHit2D[] hits = Physics2D.RaycastAll(wepLaser.transform.position, wepLaserLine.transform.right * facing, Mathf.Infinity, LayerMask.GetMask("Entity", "EntityStand", "Ground", "Default"));

            foreach (RaycastHit2D hit in hits)
            {
                if (hit.collider != coll && !hit.collider.gameObject.CompareTag("Zone"))
                {
                    wepLaserLine.SetPosition(1, new Vector2(hit.distance / (1 + (characterScale - 1) * 0.45f), 0));
                    break;
                }
            }

            if (hits.Length == 0)
            {
                wepLaserLine.SetPosition(1, new Vector2(999, 0));
            }
        }

        //Body scraping sounds
        if (controlState != RagdollState.NoControl && lastMoveDir.magnitude > 1 && LimbTouchingGround())
        {
            // While moving faster than 1 with a limb on the ground, the scrape volume rises 4 per
            // second, capped at 8% of the larger of the stored speed and the relative speed.
            scrapeSource.volume += Time.deltaTime * 4;
            scrapeSource.volume = Mathf.Clamp(scrapeSource.volume, 0, Mathf.Max(lastMoveDir.magnitude * 0.08f, actualVelocity() * 0.08f));
        }
        else
        {
            scrapeSource.volume -= Time.deltaTime * 4;
            scrapeSource.volume = Mathf.Clamp01(scrapeSource.volume);
        }


        // Tail wag only runs for a calm, grounded, controlled body with stamina over half and
        // oxygen over 20.
        if (IsConsc() && grounded && controlState == RagdollState.FullControl && stamina / maxHealth > 0.5f && oxygen > 20)
        {
            if (grounded)
            {
                // tailForceGen ramps to 1 over a second and resets to 0 when the conditions fail.
                // The wag starts after half a second.
                tailForceGen += Time.deltaTime;
            }
            tailForceGen = Mathf.Clamp01(tailForceGen);

            float rotationVal = 0f;
            if (!isRight)
            {
                rotationVal = 180;
            }

            if (!isCrouching)
            {
                tailBobTime += Time.deltaTime * tailBobSpeed;
            }
            else
            {
                tailBobTime += Time.deltaTime * tailBobSpeed * 0.5f;
            }

            int counter = 1;
            float counterAuto = 0f;
            if (tailForceGen > 0.5f)
            {
                foreach (Rigidbody2D tailBase in tailBases)
                {
                    if (counter > 3)
                    {
                        counterAuto = 2f;
                    }
                    if (counter % 3 == 0)
                    {
                        // PingPong(t, 2) - 1 scaled by 50 swings between -50 and +50 degrees, plus
                        // 180 when facing left. Every third base lags by 1.35, and bases after the
                        // third are offset by 2, half of PingPong's 4-unit cycle.
                        tailBase.MoveRotation(Mathf.LerpAngle(tailBase.transform.eulerAngles.z, ((Mathf.PingPong(tailBobTime - 1.35f + counterAuto, 2f) - 1f) * 50) + rotationVal, 4f * Time.fixedDeltaTime * tailBobForce * tailForceGen));
                    }
                    else if (counter == 0)
                    {
                        tailBase.MoveRotation(Mathf.LerpAngle(tailBase.transform.eulerAngles.z, ((Mathf.PingPong(tailBobTime - 0.5f + counterAuto, 2f) - 1f) * 50) + rotationVal, 4f * Time.fixedDeltaTime * tailBobForce * tailForceGen));
                    }
                    else
                    {
                        tailBase.MoveRotation(Mathf.LerpAngle(tailBase.transform.eulerAngles.z, ((Mathf.PingPong(tailBobTime + counterAuto, 2f) - 1f) * 50) + rotationVal, 4f * Time.fixedDeltaTime * tailBobForce * tailForceGen));
                    }
                    counter += 1;
                }
            }
        } 
        else
        {
            tailForceGen = 0;
        }

        if (onScreen)
        {
            if (!isAlive && !isPlayer && corpseCheck > 0)
            {
                corpseCheck -= 1;
            }
        }



        // Inside FixedUpdate, Time.deltaTime returns the fixed step, so this eases the
        // step-to-step speed change at 15 per second.
        currentAcceleration = Mathf.Lerp(currentAcceleration, actualVelocity() - lastAccelSpeed, Time.deltaTime * 15);

        lastAccelSpeed = actualVelocity();
    }

    /// <summary>
    /// Caps an impact speed at the speed stored on the last physics step.
    /// </summary>
    public float FallDamageVelocity(float vel)
    {
        return Mathf.Min(vel, lastMoveDir.magnitude);
    }

    /// <summary>
    /// Horizontal speed relative to the supporting rigidbody. For example, a body at 5 on a
    /// platform moving 3 reports 2.
    /// </summary>
    public float actualVelocity()
    {
        if (standingRb)
        {
            return rb.velocity.x - standingRb.velocity.x;
        }
        return rb.velocity.x;
    }

    public void DoSlowdown()
    {
        float slow = slowdownMult;

        if (temporarySlowdown > 0.1f)
        {
            slow = 0.99f;
        }

        if (standingRb)
        {
            // On a moving support it brakes toward the support's speed rather than toward zero.
            rb.velocity = new Vector2(Mathf.Lerp(rb.velocity.x, standingRb.velocity.x, 1f - slow), rb.velocity.y);
        }
        else
        {
            rb.velocity = new Vector2(rb.velocity.x * slow, rb.velocity.y);
        }
    }

    public bool LimbTouchingGround()
    {
        for (int i = 0; i < limbs.Count; i++)
        {
            if (limbs[i].touchingGround)
            {
                return true;
            }
        }
        return false;
    }

    public void WakeUp()
    {
        // Guarded by didWakeup, so Start, Death and EnterHalfControl can all call it and only the
        // first call sets up.
        if (!didWakeup)
        {
            didWakeup = true;

            fireImmunityTime = 5f;

            // Allies are excluded from Death's mission kill count and saved kill total.
            if (team == "goodguys")
            {
                wasAlly = true;
            }
            rb = GetComponent<Rigidbody2D>();
            // Health at wake-up becomes maxHealth and starting stamina.
            maxHealth = health;

            stamina = maxHealth;

            //Get componenets
            coll = GetComponent<BoxCollider2D>();

            // Appends to limbs, so limbs added in the inspector come first and keep their indices.
            LimbScript[] childLimbs = GetComponentsInChildren<LimbScript>();

            foreach (LimbScript limb in childLimbs)
            {
                limbs.Add(limb);
            }

            baseWeight = rb.mass;

            if (BodyAnimator.TryGetComponent<SpriteRenderer>(out var animatorSprite))
            {
                animatorSprite.enabled = false;
            }

            weapon = gunTransform.GetComponent<WeaponScript>();
            weapon.body = this;

            // A per-body copy of snowMat, so this body's SnowIntensity and BurnIntensity values
            // don't change other bodies.
            limbMat = new Material(ResourceManager.main.snowMat);

            limbsTransform = transform.GetChild(0);

            foreach (LimbScript limb in limbs)
            {
                weapon.ignoredCols.Add(limb.GetComponent<Collider2D>());

                // Layer 8 is the layer EnterFullControl restores; half and no control move limbs
                // to layer 7.
                limb.gameObject.layer = 8;
                if (limb.TryGetComponent<Collider2D>(out var comp))
                {
                    comp.enabled = true;
                }

                if (furDarkenInWater)
                {
                    furSprites.Add(limb.GetComponent<SpriteRenderer>());
                    origFurColors.Add(limb.GetComponent<SpriteRenderer>().color);
                }
                //Set surface types
                if (!isRobot)
                {
                    limb.gameObject.AddComponent<SurfaceType>().type = SType.Body;
                }
                else
                {
                    limb.gameObject.AddComponent<SurfaceType>().type = SType.Metal;
                }

                limb.GetComponent<SpriteRenderer>().material = limbMat;
            }

            // A sprite holder on limbs[7], rotated -90 degrees, shows ammo during reloads;
            // ChangeWeapon and ChangeToUnarmed clear its sprite.
            GameObject hold = new GameObject("AmmoHold", typeof(SpriteRenderer));
            hold.transform.SetParent(limbs[7].transform);
            hold.transform.localPosition = Vector3.zero;
            hold.transform.localEulerAngles = Vector3.zero - Vector3.forward * 90f;
            ammoHand = hold.GetComponent<SpriteRenderer>();
            ammoHand.sortingOrder = -55;
            ammoHand.sortingLayerName = "Normal";
            ammoHand.material = Resources.Load<Material>("BaseSpriteMaterial");

            weapon.ignoredCols.Add(coll);

            gunAnimTransform.GetComponent<SpriteRenderer>().enabled = false;

            // Builds the water collider list before the first FixedUpdate reads it.
            UpdateWaterCols();
            weapon.casing = (Instantiate((GameObject)Resources.Load("Spawnables/CasingGen"), weapon.transform) as GameObject).GetComponent<ParticleSystem>();

            // Equips slot 0 if it holds a weapon; otherwise ChangeWeapon returns and the weapon
            // keeps its current stats.
            ChangeWeapon(0);

            oxygen = 30;

            headJoint = limbs[0].GetComponent<HingeJoint2D>();

            origColliderHeight = coll.size.y;

            // After these steps armsOffset is (0.05, -0.045) with the default value, and Arms ends
            // up shifted by (-0.035, -0.045).
            armsOffset *= 0.9f;
            armsOffset.x = 0.05f;
            Arms.localPosition += armsOffset;
            Arms.localPosition -= Vector3.right * 0.085f;
            // The body is scaled once by its characterScale, which UpdateScale then keeps as it is.
            if (characterScale != 1)
            {
                // awakeScale keeps characterScale as it is while masses, edge radius and transform
                // scale are multiplied by it.
                UpdateScale(characterScale, true);
            }
            // A looping scrape sound plays at volume 0, and FixedUpdate raises the volume while
            // limbs drag on the ground.
            scrapeSource = gameObject.AddComponent<AudioSource>();
            scrapeSource.loop = true;
            scrapeSource.clip = Resources.Load<AudioClip>("Sounds/ScrapeSound");
            scrapeSource.volume = 0;
            scrapeSource.outputAudioMixerGroup = ResourceManager.main.mixer;
            scrapeSource.spatialBlend = 1f;
            scrapeSource.Play();

            BodyAnimator.SetFloat("flipSpeed", flipSpeed);


            if (furDarkenInWater)
            {

                foreach (SpriteRenderer renn in limbs[0].GetComponentsInChildren<SpriteRenderer>())
                {
                    // Sprites on or directly under a SantaHatScript object keep their color when
                    // wet.
                    if (!renn.GetComponent<SantaHatScript>() && !renn.transform.parent.GetComponent<SantaHatScript>())
                    {
                        furSprites.Add(renn);
                        origFurColors.Add(renn.color);
                    }
                }
                foreach (Transform transf in tails)
                {
                    foreach (SpriteRenderer renn in transf.GetComponentsInChildren<SpriteRenderer>())
                    {
                        furSprites.Add(renn);
                        origFurColors.Add(renn.color);
                    }

                }
            }

            foreach(Transform tailP in tails)
            {
                foreach(SpriteRenderer renn in tailP.GetComponentsInChildren<SpriteRenderer>())
                {
                    renn.material = limbMat;
                }
            }

            foreach (SpriteRenderer renn in limbs[0].GetComponentsInChildren<SpriteRenderer>())
            {
                renn.material = limbMat;
            }


            // Bodies with more than 10 limbs drip from limbs[8], smaller ones from the head.
            if (limbs.Count > 10)
            {
                dripEmmis = Instantiate(Resources.Load<GameObject>("Spawnables/DripParticle"), limbs[8].transform).GetComponent<ParticleSystem>().emission;
                dripEmmis.rateOverTime = 0f;
            } 
            else
            {
                dripEmmis = Instantiate(Resources.Load<GameObject>("Spawnables/DripParticle"), limbs[0].transform).GetComponent<ParticleSystem>().emission;
                dripEmmis.rateOverTime = 0f;
            }

            tailBases = new List<Rigidbody2D>();

            // The tail chain is read by child depth: two bones per tail and a third when the
            // fourth level exists. Each tail collider also gets a TailPart.
            if (tails.Length > 0 && tails[0].childCount > 0 && tails[0].GetChild(0).childCount > 0)
            {
                foreach (Transform tail in tails)
                {
                    tailBases.Add(tail.GetChild(0).GetComponent<Rigidbody2D>());
                    tailBases.Add(tail.GetChild(0).GetChild(0).GetComponent<Rigidbody2D>());
                    if (tail.GetChild(0).GetChild(0).GetChild(0).childCount > 0)
                    {
                        tailBases.Add(tail.GetChild(0).GetChild(0).GetChild(0).GetChild(0).GetComponent<Rigidbody2D>());
                    }
                    foreach (Collider2D col in tail.GetComponentsInChildren<Collider2D>())
                    {
                        col.gameObject.AddComponent<TailPart>();
                    }
                }
            }

            breathSystem = Instantiate(Resources.Load<GameObject>("Spawnables/BreathMist"), headTransform).GetComponent<ParticleSystem>();

            bubbles = Instantiate(Resources.Load<GameObject>("Spawnables/Bubbles"), headTransform).GetComponent<ParticleSystem>();

            // Each non-robot rolls its death behaviors independently: breathing 30%, raising a
            // hand 25%, twitching 33% and vomiting 20%.
            if (!isRobot)
            {
                deathBreathe = Random.Range(0f, 1f) < 0.3f;
                deathRaiseHand = Random.Range(0f, 1f) < 0.25f;
                deathTwitch = Random.Range(0f, 1f) < 0.33f;
                deathVomit = Random.Range(0f, 1f) < 0.2f;
            }

            // One body in four draws from the "base" name list instead of its species list.
            if (Random.Range(0f, 1f) < 0.25f)
            {
                characterName = NameReader.RandomName("base");
            }
            else
            {
                characterName = NameReader.RandomName(speciesName);
            }

        }
    }

    public byte forcedOxyLoss;

    /// <summary>
    /// Used on death. Clearing dropWeapon stops any later drop from this body. NPC and player drops
    /// are topped up to magSize × minAmmoAmount, for example 30 × 0.5 = 15 rounds.
    /// </summary>
    public void DropWeapon()
    {
        if (dropWeapon && !unarmed)
        {
            dropWeapon = false;
            GameObject dropped = (GameObject)(Instantiate(Resources.Load("Spawnables/PickupWeapon"), gunTransform.position, gunTransform.rotation));
            dropped.GetComponent<DroppedWeapon>().ChangeWeapon(weapon.stats, weapon.ammo);

            if (dropped.GetComponent<DroppedWeapon>().ammoAmount < weapon.stats.magSize * PlayerScript.player.minAmmoAmount(weapon.stats.ammoType))
            {
                dropped.GetComponent<DroppedWeapon>().ammoAmount = Mathf.RoundToInt(weapon.stats.magSize * PlayerScript.player.minAmmoAmount(weapon.stats.ammoType));
            }

            dropped.GetComponent<Rigidbody2D>().velocity = rb.velocity;
            dropped.GetComponent<Rigidbody2D>().angularVelocity = Random.Range(-100f, 100f);
        }
    }

    /// <summary>
    /// Unlike DropWeapon, this empties the current slot and switches to unarmed while leaving
    /// dropWeapon set; a dropped player weapon keeps its own ammo count.
    /// </summary>
    public void DropWeaponSingle()
    {
        if (!unarmed && !weapon.dismembered)
        {
            GameObject dropped = (GameObject)(Instantiate(Resources.Load("Spawnables/PickupWeapon"), gunTransform.position, gunTransform.rotation));
            dropped.GetComponent<DroppedWeapon>().ChangeWeapon(weapon.stats, weapon.ammo);

            if (!isPlayer && dropped.GetComponent<DroppedWeapon>().ammoAmount < weapon.stats.magSize * PlayerScript.player.minAmmoAmount(weapon.stats.ammoType))
            {
                dropped.GetComponent<DroppedWeapon>().ammoAmount = Mathf.RoundToInt(weapon.stats.magSize * PlayerScript.player.minAmmoAmount(weapon.stats.ammoType));
            }

            dropped.GetComponent<Rigidbody2D>().velocity = rb.velocity;
            dropped.GetComponent<Rigidbody2D>().angularVelocity = Random.Range(-100f, 100f);

            weapons[currentWeapon] = null;
            weaponAmmos[currentWeapon] = 0;
            ChangeToUnarmed();
        }
    }

    /// <summary>
    /// Drops every filled slot with its stored ammo and empties them, then switches to unarmed.
    /// </summary>
    public void DropAllWeapons()
    {
        for (int i = 0; i < weapons.Count; i++)
        {
            if (weapons[i])
            {
                GameObject dropped = (GameObject)(Instantiate(Resources.Load("Spawnables/PickupWeapon"), gunTransform.position, gunTransform.rotation));
                dropped.GetComponent<DroppedWeapon>().ChangeWeapon(weapons[i], weaponAmmos[i]);
                dropped.GetComponent<Rigidbody2D>().velocity = rb.velocity;
                dropped.GetComponent<Rigidbody2D>().angularVelocity = Random.Range(-100f, 100f);

                weapons[i] = null;
                weaponAmmos[i] = 0;
            }
        }
        ChangeToUnarmed();
    }

    /// <summary>
    /// Swaps the weapon's stats for the game's unarmed preset, so aiming and arm animation keep
    /// running without a gun.
    /// </summary>
    public void ChangeToUnarmed()
    {
        ammoHand.sprite = null;

        if (weapon.isReloading)
        {
            weapon.CancelReload();
        }
        weapon.GetComponent<SpriteRenderer>().sprite = null;
        weapon.stats = GameManager.main.unarmedWep;
        weapon.animFollowMult = 0;
        ArmsAnimator.Play(weapon.stats.IdleAnim.name);

        weapon.ammo = 0;

        if (wepLaser)
        {
            Destroy(wepLaser);
        }

        unarmed = true;

        OnWeaponChanged.Invoke();
    }

    /// <summary>
    /// Ignores a dismembered weapon, an out-of-range slot and an empty slot. Otherwise it loads
    /// that slot's stats and ammo and syncs the laser.
    /// </summary>
    public void ChangeWeapon(int slot)
    {
        if (!weapon.dismembered)
        {
            if (slot < weapons.Count)
            {
                if (weapons[slot] != null)
                {
                    if (weapon.isReloading)
                    {
                        weapon.CancelReload();
                    }

                    ammoHand.sprite = null;

                    currentWeapon = slot;
                    weapon.stats = weapons[slot];
                    weapon.ammo = weaponAmmos[slot];

                    if (!unarmed)
                    {
                        weapon.animFollowMult = 0;
                    }

                    ArmsAnimator.Play(weapon.stats.IdleAnim.name);
                    weapon.GetComponent<SpriteRenderer>().sprite = weapon.stats.sprite;

                    // An existing laser is moved to the new barrel position, a missing one is
                    // created, and weapons without a laser remove it.
                    if (weapons[slot].hasLaser)
                    {
                        if (wepLaser)
                        {
                            wepLaser.transform.localPosition = weapons[slot].barrelPosition;
                        }
                        else
                        {
                            wepLaser = (GameObject)Instantiate(Resources.Load("Spawnables/WeaponLaser"), weapon.transform);
                            wepLaser.transform.localPosition = weapons[slot].barrelPosition;
                            wepLaser.transform.localScale = Vector3.one;
                            wepLaserLine = wepLaser.GetComponent<LineRenderer>();
                        }

                    }
                    else if (wepLaser)
                    {
                        Destroy(wepLaser);
                    }
                    unarmed = false;

                    OnWeaponChanged.Invoke();
                }
            }
        }
    }

    private void OnCollisionEnter2D(Collision2D collision)
    {
        if (!inVehicle)
        {
            if (fallDamageCooldown < 0f)
            {
                // Impacts against limbs don't cause fall damage.
                if (!collision.collider.GetComponent<LimbScript>())
                {
                    if (collision.relativeVelocity.y > 11 && !isCrouching)
                    {
                        // A hard landing (relative vertical speed above 11) when not crouching
                        // forces a crouch. For example, 17 adds 0.25 s of forced crouch and 0.34
                        // crouch depth.
                        forcedCrouchTime += (collision.relativeVelocity.y) / 68;
                        crouchAmount += (collision.relativeVelocity.y) / 50;
                    }
                    // Crouching through an impact above 13 turns it into a roll.
                    if (collision.relativeVelocity.y > 13 && isCrouching)
                    {
                        Roll();
                    }
                    DoFallDamage(collision.relativeVelocity.y, null);

                    if (collision.collider.TryGetComponent(out BodyScript enemy))
                    {
                        if (team != enemy.team)
                        {
                            //free diving lore
                            float colAccel = Mathf.Abs(collision.relativeVelocity.y);

                            // Stomp: landing on another team's body while falling faster than 8
                            // deals 20 health and 30 stamina and stuns it for 3.25 s.
                            if (lastMoveDir.y < -8 && colAccel > 8)
                            {
                                enemy.shockTime = 3.25f;
                                enemy.EnterHalfControl();
                                GameManager.main.DamageNumber(new Vector2(enemy.transform.position.x, enemy.transform.position.y), 20, enemy);
                                enemy.stamina -= 30;
                                enemy.health -= 20;
                                enemy.Damaged();
                                Sound.Play(Resources.Load<AudioClip>("Sounds/droneHit"), enemy.transform.position);
                            }
                        }
                    }
                }
            }
        }

        if (Mathf.Abs(collision.relativeVelocity.x) > maxSpeed - 1)
        {
            // A hard sideways hit (above maxSpeed - 1) on a near-vertical surface (|normal.y|
            // under 0.35) opens a 0.25 s wall-jump window and stores the bounce speed.
            if (Mathf.Abs(collision.GetContact(0).normal.y) < 0.35f)
            {
                wallJumpTime = 0.25f;
                lastBigHitVel = -collision.relativeVelocity.x;
            }
        }
    }

    /// <summary>
    /// Ignored while a roll is running. A roll lasts 0.63 s, clears crouch and sets horizontal
    /// speed to ±7, which FixedUpdate then holds at ±7 × characterScale.
    /// </summary>
    public void Roll()
    {
        if (rollTime <= 0)
        {
            BodyAnimator.Play("PlayerRoll");
            rollTime = 0.63f;
            crouchAmount = 0;
            if (isRight)
            {
                rb.velocity = new Vector2(7, rb.velocity.y);
            }
            else
            {
                rb.velocity = new Vector2(-7, rb.velocity.y);
            }
            Sound.Play(Resources.Load<AudioClip>("Sounds/Slide"), transform.position);
        }
    }
    [HideInInspector]
    public UnityEvent OnDeath = new UnityEvent();
    /// <summary>
    /// Guarded by isAlive so repeated lethal hits run it once. Ragdolling comes before isAlive
    /// turns false, and hard mode makes the player drop every weapon.
    /// </summary>
    public void Death()
    {
        if (isAlive)
        {
            if (!didWakeup)
            {
                WakeUp();
            }

            EnterNoControl();
            isAlive = false;
            foreach (GameObject gam in destroyOnDeath)
            {
                gam.SetActive(false);
            }
            if (dropWeapon)
            {
                if (!isPlayer || !GameManager.main.hardMode)
                {
                    DropWeapon();
                }
                else
                {
                    DropAllWeapons();
                }
            }
            DoScream();
            OnDeath.Invoke();
            weapon.CancelReload();
            if (!isPlayer)
            {
                if (ScreenFXManager.main)
                {
                    ScreenFXManager.main.OnKill(GameManager.main.IsOnscreen(transform.position));
                }
                if (MissionManager.main && !wasAlly)
                {
                    MissionManager.main.EnemyKilled();
                    PlayerPrefs.SetInt("kills", PlayerPrefs.GetInt("kills") + 1);
                }
                // Kills in the first second after a level load don't raise music intensity.
                if (Time.timeSinceLevelLoad > 1f)
                {
                    NewMusicManager.main.intensity += 0.12f;
                }
            }
            if (!isRobot)
            {
                mainTorso.gameObject.AddComponent<BloodPoolCreator>();
            }

            bubbles.Stop();
        }
    }
    [HideInInspector]
    public UnityEvent OnAmmoChanged = new UnityEvent();
    /// <summary>
    /// Every damage source calls this after changing health. It resets the regeneration delay,
    /// knocks a conscious body below the dying threshold into half control and kills at 0 or less.
    /// </summary>
    public void Damaged(bool isCrit = false)
    {
        timeSinceLastDamaged = 0f;
        if (health < dyingStateTreshold && IsConsc())
        {
            shockTime = 1;
            if (controlState == RagdollState.FullControl)
            {
                EnterHalfControl();
            }
        }
        if (health <= 0)
        {
            Death();
        }
    }

    public void Shoot()
    {
        weapon.Shoot();
    }

    /// <summary>
    /// Invoked 0.35 s after an air kick, and only hits if the body is still airborne and in
    /// control.
    /// </summary>
    public void KickDelayed()
    {
        if (!grounded && controlState == RagdollState.FullControl)
        {
            
            float kickPower = 1.7f;
            if (temporarySlowdown > 0.1f)
            {
                kickPower = 0.35f;
            }
            
            if (unarmed)
            {
                ArmsAnimator.Play("UnarmedKick");
            }

            float facing = 1f;
            if (!isRight)
            {
                facing = -1f;
            }
            if (isPlayer)
            {
                Sound.Play(Resources.Load<AudioClip>("Sounds/Kick"), transform.position, true);
            } 
            else
            {
                Sound.Play(Resources.Load<AudioClip>("Sounds/Kick"), transform.position);
            }

            // The hit box sits one collider width ahead at the body's height, led by velocity ×
            // 0.12.
            Vector2 place = transform.position + transform.right * GetFullColliderSize().x * facing + (Vector3)((Vector2)transform.right * rb.velocity * 0.12f);
            Vector2 directionKick = Vector2.Lerp(transform.right, targetLookPos + Vector2.down - (Vector2)transform.position, 0.5f);
            directionKick.y = 0;
            place.y = transform.position.y;

            // Only the first solid collider that isn't this body, a Cosmetic or a DropWeapon
            // object is hit; the loop breaks after it.
            foreach (Collider2D col in Physics2D.OverlapBoxAll(place, new Vector2(1.25f, 0.95f), transform.eulerAngles.z))
            {
                //Changes in physics detection to not hit the collider itself
                if (!col.isTrigger && col.transform.gameObject.layer != LayerMask.NameToLayer("Cosmetic") && col.transform.gameObject.layer != LayerMask.NameToLayer("DropWeapon"))
                {
                    if (!col.GetComponent<BodyScript>() || col.GetComponent<BodyScript>() != this)
                    {
                        Sound.Play(Resources.Load<AudioClip>("Sounds/Hit"), transform.position);
                        if (col.GetComponent<Rigidbody2D>())
                        {
                            col.GetComponent<Rigidbody2D>().AddForce(((transform.right * rb.mass * 4f * facing) + (transform.up * rb.mass * 2f)) * kickPower * kickForceKnockback, ForceMode2D.Impulse);
                        }
                        if (col.TryGetComponent<BodyScript>(out var enemyBody))
                        {
                            if (enemyBody == this)
                            {
                                break;
                            }
                            enemyBody.shockTime = 1f;
                            enemyBody.EnterHalfControl();
                            // Damage is mass × 1.85 × kickForce × power. For example, mass 10 at
                            // kick power 1.7 deals 31.45 health and 39.95 stamina.
                            enemyBody.health -= (rb.mass * 1.85f) * kickForce * kickPower;
                            enemyBody.stamina -= (rb.mass * 2.35f) * kickForce * kickPower;
                            enemyBody.DoGrunt();
                            enemyBody.Damaged();
                            Sound.Play(Resources.Load<AudioClip>("Sounds/boneCrunch"), transform.position);
                            GameManager.main.DamageNumber(col.transform.position, (rb.mass * 1.85f) * kickForce * kickPower, enemyBody);
                        }
                        else if (col.TryGetComponent<LimbScript>(out var enemyLimb))
                        {
                            enemyLimb.body.shockTime = 1f;
                            enemyLimb.body.health -= (rb.mass * 1.85f) * kickForce * kickPower;
                            enemyLimb.body.stamina -= (rb.mass * 2.35f) * kickForce * kickPower;
                            enemyLimb.body.DoGrunt();
                            enemyLimb.body.Damaged();
                            Sound.Play(Resources.Load<AudioClip>("Sounds/boneCrunch"), transform.position);
                            GameManager.main.DamageNumber(col.transform.position, (rb.mass * 1.85f) * kickForce * kickPower, enemyLimb.body);

                        }
                        else if (col.TryGetComponent<CrateScript>(out var crt))
                        {
                            crt.Damage(rb.mass * 1.85f * kickForce * kickPower);
                            Sound.Play(crt.crateHit, crt.transform.position);
                        }
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Requires control, no climbing, an expired cooldown and no flip in progress. Power is 1 on
    /// the ground, 1.4 after more than 0.35 air time and 0.35 when slowed.
    /// </summary>
    public void Kick()
    {
        if (!isClimbing && CanMove() && kickCooldown < 0 && flipTime < 0.1f)
        {
            float kickPower = 1f;
            if (!grounded && airCoef > 0.35f)
            {
                kickPower = 1.4f;
            }

            if (temporarySlowdown > 0.1f)
            {
                kickPower = 0.35f;
            }

            kickCooldown = 0.6f;

            float facing = 1f;
            if (!isRight)
            {
                facing = -1f;
            }

            if (unarmed)
            {
                ArmsAnimator.Play("UnarmedKick");
            }

            // The ground kick starts low in front (0.4 heights down, 0.8 widths forward) and aims
            // halfway between facing and the look target.
            Vector2 place = transform.position - Vector3.up * (GetFullColliderSize().y * 0.4f) + transform.right * GetFullColliderSize().x * 0.8f * facing + (Vector3)((Vector2)transform.right * rb.velocity * 0.12f);
            Vector2 directionKick = Vector2.Lerp(transform.right, targetLookPos + Vector2.down - (Vector2)transform.position, 0.5f);

            if (!grounded)
            {
                directionKick.y = 0;
                place.y = transform.position.y; 
            }

            //Kick anim
            if (!grounded && airCoef > 0.35f)
            {
                BodyAnimator.Play("PlayerKickAir");
            }
            else
            {
                // Aim direction y picks the animation: above 0.33 kicks up, above -0.475 kicks
                // straight, lower kicks down.
                Vector2 targDir = (targetLookPos + Vector2.down - (Vector2)transform.position).normalized;
                if (targDir.y > 0.33f)
                {
                    BodyAnimator.Play("PlayerKickUp");
                }
                else if (targDir.y > -0.475f)
                {
                    BodyAnimator.Play("PlayerKickNormal");
                }
                else
                {
                    BodyAnimator.Play("PlayerKickDown");
                }
                if (isPlayer)
                {
                    Sound.Play(Resources.Load<AudioClip>("Sounds/Kick"), transform.position, true);
                } 
                else
                {
                    Sound.Play(Resources.Load<AudioClip>("Sounds/Kick"), transform.position);
                }
            }

            //Wait for animation if in air
            if (grounded)
            {
                // Ground kicks resolve now with a 0.6-unit raycast; only the first valid hit is
                // affected.
                foreach (RaycastHit2D col in Physics2D.RaycastAll(place, directionKick, 0.6f))
                {
                    //Changes in physics detection to not hit the collider itself
                    if (!col.collider.isTrigger && col.transform.gameObject.layer != LayerMask.NameToLayer("Cosmetic") && col.transform.gameObject.layer != LayerMask.NameToLayer("DropWeapon"))
                    {
                        if (!col.collider.GetComponent<BodyScript>() || col.collider.GetComponent<BodyScript>() != this)
                        {
                            Sound.Play(Resources.Load<AudioClip>("Sounds/Hit"), transform.position);
                            if (col.rigidbody)
                            {
                                col.rigidbody.AddForce(((transform.right * rb.mass * 4f * facing) + (transform.up * rb.mass * 2f)) * kickPower * kickForceKnockback, ForceMode2D.Impulse);
                            }
                            if (col.collider.TryGetComponent<BodyScript>(out var enemyBody))
                            {
                                if (enemyBody == this)
                                {
                                    break;
                                }
                                enemyBody.shockTime = 1f;
                                enemyBody.EnterHalfControl();
                                enemyBody.health -= rb.mass * 1.85f * kickForce * kickPower;
                                enemyBody.stamina -= rb.mass * 2.35f * kickForce * kickPower;
                                enemyBody.DoGrunt();
                                enemyBody.Damaged();
                                GameManager.main.DamageNumber(col.point, (rb.mass * 1.85f) * kickForce * kickPower, enemyBody);
                            }
                            else if (col.collider.TryGetComponent<LimbScript>(out var enemyLimb))
                            {
                                enemyLimb.body.shockTime = 1f;
                                enemyLimb.body.health -= rb.mass * 1.85f * kickForce * kickPower;
                                enemyLimb.body.stamina -= rb.mass * 2.35f * kickForce * kickPower;
                                enemyLimb.body.DoGrunt();
                                enemyLimb.body.Damaged();
                                GameManager.main.DamageNumber(col.point, (rb.mass * 1.85f) * kickForce * kickPower, enemyLimb.body);
                            }
                            else if (col.collider.TryGetComponent<CrateScript>(out var crt))
                            {
                                crt.Damage(rb.mass * 1.85f * kickForce * kickPower);
                                Sound.Play(crt.crateHit, crt.transform.position);
                            }
                            break;
                        }
                    }
                }
            }
            else
            {
                // Air kicks resolve in KickDelayed. The drop kick flag shrinks the collider and
                // makes the landing knock the body down.
                Invoke("KickDelayed", 0.35f);
                dropKicking = true;
                airCoef = 1f; //stop bending to floor
            }
        }
    }

    /// <summary>
    /// Spawns a tuft in furColor, and only for bodies whose fur darkens in water.
    /// </summary>
    public void DropFur()
    {
        if (furDarkenInWater)
        {
            GameObject splash = Instantiate(Resources.Load<GameObject>("Spawnables/FurTuft"), transform.position, Quaternion.identity);

            Destroy(splash, 15f);
            ParticleSystem.MainModule mainspl = splash.GetComponent<ParticleSystem>().main;
            mainspl.startColor = furColor;
        }
    }
    /// <summary>
    /// Damage is (force - minFallSpeedDamage) × fallDamagePerUnit × 1.5. For example, force 20 with
    /// threshold 12 and 2 per unit gives 24, taken from both health and stamina.
    /// </summary>
    public void DoFallDamage(float force, LimbScript limb = null)
    {
        if (fallDamageCooldown < 0)
        {
            if (force > minFallSpeedDamage)
            {
                fallDamageCooldown = 0.3f;

                float fallDamageToTake = ((force - minFallSpeedDamage) * fallDamagePerUnit) * 1.5f;
                health -= fallDamageToTake;
                stamina -= fallDamageToTake;
                // Each point of damage adds 0.1 s of slowdown, or 0.16 s in hard mode.
                temporarySlowdown += fallDamageToTake * 0.1f;
                if (GameManager.main.hardMode)
                {
                    temporarySlowdown += fallDamageToTake * 0.06f;
                }
                Damaged();

                DoGrunt();

                // Heavy impacts above 15 on a known limb bleed or spark; above 40 they add a
                // second effect and a crush sound, and 46% of the damage goes to the limb's
                // dismember manager while a mission is running or none exists.
                if (controlState != RagdollState.NoControl && fallDamageToTake > 15 && limb)
                {
                    DropFur();
                    if (!isRobot)
                    {
                        GameObject gam = Instantiate(Resources.Load("Spawnables/BloodSplashBleed"), limb.transform) as GameObject;
                        Destroy(gam, 60);
                    }
                    else
                    {
                        GameObject gam = Instantiate(Resources.Load("Spawnables/SparkBig"), limb.transform) as GameObject;
                        Destroy(gam, 60);
                    }
                    if (fallDamageToTake > 40)
                    {
                        if (!isRobot)
                        {
                            GameObject gam = Instantiate(Resources.Load("Spawnables/BloodSplashBleed"), limb.transform) as GameObject;
                            Destroy(gam, 60);
                        }
                        else
                        {
                            GameObject gam = Instantiate(Resources.Load("Spawnables/SparkBig"), limb.transform) as GameObject; 
                            Destroy(gam, 60);
                        }
                        Sound.Play(Resources.Load<AudioClip>("Sounds/crateCrush"), limb.transform.position);
                    }
                    if (limb.passer && limb.passer.relevantDismember)
                    {
                        if (!MissionManager.main || !MissionManager.main.finished)
                        {
                            limb.passer.relevantDismember.currentDamage += fallDamageToTake * 0.46f;
                        }
                    }
                }
                // Uncrouched falls over 10 damage knock the body down with shockTime 1 plus 0.05
                // per damage point.
                if (!isCrouching && fallDamageToTake > 10 && IsConsc())
                {
                    EnterHalfControl();
                    shockTime = 1f;
                    shockTime += fallDamageToTake * 0.05f;
                }
                if (fallDamageToTake < 12f)
                {
                    Sound.Play(Resources.Load<AudioClip>("Sounds/MinorFall"), transform.position);
                }
                else if (fallDamageToTake < 40f)
                {
                    Sound.Play(Resources.Load<AudioClip>("Sounds/MediumFall"), transform.position);
                }
                else
                {
                    Sound.Play(Resources.Load<AudioClip>("Sounds/MajorFall"), transform.position);
                }
                if (limb != null)
                {
                    limb.BloodDrop();
                }
                else
                {
                    // Without a limb, blood comes from the torso, which is expected to carry a
                    // LimbScript.
                    mainTorso.GetComponent<LimbScript>().BloodDrop();
                }
                GameManager.main.DamageNumber(transform.position, fallDamageToTake, this);
                if (isPlayer)
                {
                    CameraFollow.cam.AddOffset(lastMoveDir * 0.2f);
                    CameraFollow.cam.AddRot(fallDamageToTake * Random.Range(-1f, 1f) * 0.45f);
                }
            }
            else if (force > 6)
            {
                Sound.Play(Resources.Load<AudioClip>("Sounds/SmallHit"), transform.position);
            }
        }
    }

    /// <summary>
    /// Acts only from full control. Limbs flagged stopOnHalfControl or dismembered start simulating
    /// with the body's last velocity; mass drops to 1 and the main collider turns off.
    /// </summary>
    public void EnterHalfControl()
    {
        if (controlState == RagdollState.FullControl)
        {
            if (!didWakeup)
            {
                WakeUp();
            }

            dropKicking = false;
            controlState = RagdollState.HalfControl;

            foreach (LimbScript limb in limbs)
            {
                if (limb.stopOnHalfControl || limb.dismembered)
                {
                    if (limb.GetComponent<Rigidbody2D>())
                    {
                        limb.GetComponent<Rigidbody2D>().simulated = true;
                        limb.gameObject.layer = 7;
                        limb.GetComponent<Rigidbody2D>().velocity = lastMoveDir;
                    }

                    if (limb.TryGetComponent<Collider2D>(out var collg))
                    {
                        collg.enabled = true;
                    }

                }
            }
            gunTransform.GetComponent<Rigidbody2D>().simulated = false;
            rb.mass = 1;
            coll.enabled = false;

            if (isClimbing)
            {
                StopClimbing();
            }
        }
    }

    /// <summary>
    /// Bodies with noLegs can't regain control. Intact limbs stop simulating and return to layer 8
    /// while mass and collider are restored.
    /// </summary>
    public void EnterFullControl()
    {
        if (!noLegs)
        {

            if (controlState != RagdollState.FullControl)
            {
                controlState = RagdollState.FullControl;

                foreach (LimbScript limb in limbs)
                {
                    if (!limb.dismembered)
                    {
                        if (limb.GetComponent<Rigidbody2D>())
                        {
                            limb.GetComponent<Rigidbody2D>().simulated = false;
                        }
                        limb.gameObject.layer = 8;
                    }
                }
                gunTransform.GetComponent<Rigidbody2D>().simulated = false;
                rb.mass = baseWeight;
                coll.enabled = true;

                // Small bodies near the ground start partly crouched. For example, ground 0.2
                // below a height of 1.0 gives crouch 0.8, and the collider is resized right away.
                if (characterScale < 1.5f)
                {
                    RaycastHit2D tooClose = Physics2D.Raycast(transform.position, Vector2.down, GetFullColliderSize().y * 0.5f, LayerMask.GetMask("Ground"));
                    if (tooClose)
                    {
                        crouchAmount = 1f - tooClose.distance * GetFullColliderSize().y;
                        coll.size = new Vector2(coll.size.x, origColliderHeight - crouchAmount * 0.4f);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Doesn't check the current state: every limb with a rigidbody simulates, the gun object is
    /// hidden and the main collider turns off.
    /// </summary>
    public void EnterNoControl()
    {
        controlState = RagdollState.NoControl;
        foreach (LimbScript limb in limbs)
        {
            if (limb.GetComponent<Rigidbody2D>())
            {
                limb.GetComponent<Rigidbody2D>().simulated = true;
                limb.GetComponent<Rigidbody2D>().velocity = lastMoveDir;
                limb.gameObject.layer = 7;
            }
        }
        gunTransform.gameObject.SetActive(false);
        rb.mass = 1;
        coll.enabled = false;

        if (isClimbing)
        {
            StopClimbing();
        }
    }

    //Entity states
    public enum EntityState
    {
        Idle,
        MoveRight,
        MoveLeft
    }

    public enum RagdollState
    {
        FullControl,
        HalfControl,
        NoControl
    }

    private void Start()
    {
        WakeUp();
    }

    /// <summary>
    /// Example: scale 2 applied twice gives four times the mass and a characterScale of 4.
    /// </summary>
    public void UpdateScale(float scale, bool awakeScale = false)
    {
        // Scaling multiplies the current values, so repeated calls compound. At wake-up the scale
        // is characterScale itself, which is kept.
        rb.mass *= scale;
        coll.edgeRadius *= scale;
        baseWeight *= scale;
        foreach (LimbScript limb in limbs)
        {
            limb.rb.mass *= scale;
        }
        transform.localScale *= scale;
        if (!awakeScale)
        {
            characterScale *= scale;
        }
    }

    /// <summary>
    /// Rebuilt from every object tagged Water, each expected to carry a BoxCollider2D.
    /// FixedUpdate's submersion test reads this list.
    /// </summary>
    public void UpdateWaterCols()
    {
        waterCols.Clear();
        foreach (GameObject gam in GameObject.FindGameObjectsWithTag("Water"))
        {
            waterCols.Add(gam.GetComponent<BoxCollider2D>());
        }
    }

    /// <summary>
    /// Needs whines enabled, pain clips, a conscious body and an expired screamTime, so grunts
    /// don't overlap.
    /// </summary>
    public void DoGrunt()
    {
        if (GameManager.main.whinesEnabled && painNoises.Count > 0 && screamTime < 0f && IsConsc())
        {
            screamTime = Sound.Play(painNoises[Random.Range(0, painNoises.Count)], headTransform.position, false, false, headTransform, 1f, voicePitch);
        }
    }

    /// <summary>
    /// Death noises ignore screamTime and consciousness.
    /// </summary>
    public void DoScream()
    {
        if (GameManager.main.whinesEnabled && deathNoises.Count > 0)
        {
            screamTime = Sound.Play(deathNoises[Random.Range(0, deathNoises.Count)], headTransform.position, false, false, headTransform, 1f, voicePitch);
        }
    }

    /// <summary>
    /// Allowed in water, in control, or in near-zero gravity; force skips the climbing,
    /// consciousness and roll checks.
    /// </summary>
    public void SwitchDir(bool force = false)
    {
        if (isInWater || CanMove() || Physics2D.gravity.y > -1f)
        {
            if (!isClimbing && IsConsc() && rollTime < 0.1f || force)
            {
                List<Vector3> posRot = new List<Vector3>();
                // With limbs ragdoll-simulated in water or low gravity, world poses are saved so
                // flipping the scale doesn't move them.
                if (isInWater || Physics2D.gravity.y > -1f)
                {
                    foreach (LimbScript limb in limbs)
                    {
                        posRot.Add(new Vector3(limb.transform.position.x, limb.transform.position.y, limb.transform.eulerAngles.z));
                    }
                }

                //AnimationFollow
                weapon.animFollowMult = 1; //Update animations

                limbs[0].bonusRot = -limbs[0].bonusRot; //Mirror head rotation
                isRight = !isRight; //Switch dir

                foreach (LimbScript limb in limbs)
                {
                    if (limb.GetComponent<HingeJoint2D>())
                    {
                        HingeJoint2D joint = limb.GetComponent<HingeJoint2D>();
                        if (joint.useLimits)
                        {
                            JointAngleLimits2D limit = joint.limits;
                            // Mirroring swaps and negates limits. For example, [-30, 60] becomes
                            // [-60, 30].
                            float min = joint.limits.min; //Using temp min to swap limits
                            limit.min = -joint.limits.max; //Swap max and min limts
                            limit.max = -min;
                            joint.limits = limit; //Update joint limits
                        }
                    }
                }

                Vector2 current = transform.localScale; //Switch scale
                current.x = -current.x;
                transform.localScale = current;

                if (isInWater || Physics2D.gravity.y > -1f)
                {
                    for (int i = 0; i < limbs.Count; i++)
                    {
                        limbs[i].transform.position = new Vector2(posRot[i].x, posRot[i].y);
                        limbs[i].transform.eulerAngles = new Vector3(0, 0, posRot[i].z);
                    }
                }
            }
        }
    }

    float coyoteTime;

    /// <summary>
    /// Ledge grab: hitHigh is cast forward from the origin and hit from 0.4 collider heights above
    /// it, so a wall at the origin with free space above counts as a ledge.
    /// </summary>
    public void TryClimb()
    {
        if (flipTime < 0.2f)
        {
            if (!isClimbing && CanMove() && jumpCool > 0.25f && kickCooldown <= 0)
            {
                float facing = 1f;
                if (!isRight)
                {
                    facing = -1;
                }
                RaycastHit2D hitHigh = Physics2D.Raycast(transform.position, Vector2.right * facing, GetFullColliderSize().x, LayerMask.GetMask("Ground"));
                RaycastHit2D hit = Physics2D.Raycast((Vector2)transform.position + Vector2.up * coll.size.y * 0.4f, Vector2.right * facing, GetFullColliderSize().x, LayerMask.GetMask("Ground"));
                if (!hit && hitHigh && !hitHigh.transform.CompareTag("NoGrab"))
                {
                    standAnimForce = 0.22f;
                    // The joint breaks above force 20000, which triggers OnJointBreak2D and drops
                    // the ledge.
                    FixedJoint2D fix = gameObject.AddComponent<FixedJoint2D>();
                    fix.connectedBody = hitHigh.rigidbody;
                    fix.breakForce = 20000;
                    isClimbing = true;
                    //Get floor surface (hefty optimalization)
                    SurfaceType floor = hitHigh.collider.GetComponent<SurfaceType>();
                    if (floor)
                    {
                        currentSurface = floor.type;
                    }
                    DoStepSound();
                    //Get up
                    BodyAnimator.Play(ClimbAnim);

                    BodyAnimator.SetBool("climbing", isClimbing);

                    rb.freezeRotation = false;
                    climbObj = hitHigh.collider.gameObject;
                    if (unarmed)
                    {
                        ArmsAnimator.Play("UnarmedClimb");
                    }
                }
            }
        }
    }

    /// <summary>
    /// Resetting jumpCool blocks an immediate regrab or jump for 0.25 s.
    /// </summary>
    public void StopClimbing()
    {
        if (isClimbing)
        {
            Destroy(GetComponent<FixedJoint2D>());
            isClimbing = false;
            BodyAnimator.SetBool("climbing", isClimbing);
            rb.rotation = 0f;
            jumpCool = 0f;
            rb.freezeRotation = true;
            climbObj = null;
        }
    }

    private void OnJointBreak2D(Joint2D joint)
    {
        DropLedge();
    }
    [HideInInspector]
    public UnityEvent OnTryJump = new UnityEvent();
    /// <summary>
    /// Controlled bodies only. Temporary slowdown halves the impulse, and OnTryJump fires before
    /// any checks below.
    /// </summary>
    public void Jump()
    {
        if (CanMove())
        {
            OnTryJump.Invoke();
            //Jump
            float jumpPower = 1f;
            //Halve jump if temporary slowdown is active

            if (temporarySlowdown > 0f)
            {
                jumpPower = 0.5f;
            }
            if (!isClimbing)
            {
                if (grounded)
                {
                    if (rollTime > 0.1f && jumpCool > 0.3f)
                    {
                        //Frontflip
                        float facing = 1;
                        if (!isRight)
                        {
                            facing = -1;
                        }

                        // The roll starts at 0.63, so a flip needs the jump between 0.416 s and
                        // 0.53 s into the roll; earlier presses tumble.
                        if (rollTime < 0.214f)
                        {
                            rb.AddForce(Vector2.up * jumpForce * 1.1f * characterScale + Vector2.right * facing * jumpForce * characterScale, ForceMode2D.Impulse);
                            DoStepSound();
                            jumpCool = 0;
                            rollTime = 0;
                            Sound.Play(Resources.Load<AudioClip>("Sounds/Pounce"), transform.position);
                            BodyAnimator.Play("PlayerFrontflip");
                            airCoef = 1f;
                            flipTime = 1f;

                            if (isPlayer)
                            {
                                PlayerScript.player.ChangeStamina(-20, 2.2f);
                            }
                        }
                        else
                        {
                            // roll cancelled too early: tumble forward
                            shockTime = 0.5f;
                            EnterHalfControl();
                            rb.AddForce(Vector2.right * facing * jumpForce * 0.1f * characterScale, ForceMode2D.Impulse);
                            rollTime = 0;

                            if (isPlayer)
                            {
                                PlayerScript.player.ChangeStamina(-10, 1.65f);
                            }
                        }
                    }
                    else if (jumpCool > 0.3f)
                    {
                        rb.AddForce(Vector2.up * jumpForce * jumpPower * characterScale, ForceMode2D.Impulse);
                        // Mathf.Lerp clamps t, so relative speed of 1 or more subtracts 15 degrees
                        // of leg angle and speed of 0 or less adds 15.
                        legAirRot -= 15 * Mathf.Lerp(-1, 1, actualVelocity());
                        DoStepSound();
                        jumpCool = 0;
                        airCoef = 1f;
                        if (isPlayer)
                        {
                            PlayerScript.player.ChangeStamina(-10, 2);
                        }
                    }
                }
                else
                {
                    // Coyote jump during the 0.15 s after leaving the ground.
                    if (jumpCool > 0.25f && coyoteTime >= 0)
                    {
                        rb.AddForce(Vector2.up * jumpForce * jumpPower * characterScale, ForceMode2D.Impulse);
                        legAirRot -= 15 * Mathf.Lerp(-1, 1, actualVelocity());
                        DoStepSound();
                        jumpCool = 0;
                        airCoef = 1f;
                        if (isPlayer)
                        {
                            PlayerScript.player.ChangeStamina(-10, 2);
                        }
                    }
                    //if wall jump timer still active, You are able to jump up walls
                    else if (wallJumpTime >= 0 && rb.velocity.y > -7 && jumpCool > 0.2f)
                    {
                        // The wall jump reflects the stored hit speed, raised to at least
                        // maxSpeed, times 1.035, and sets vertical speed to 1.3 × maxSpeed. For
                        // example, maxSpeed 10 and a stored -6 give (10.35, 13).
                        DoStepSound();

                        wallJumpTime = -1f;

                        if (Mathf.Abs(lastBigHitVel) < maxSpeed)
                        {
                            if (lastBigHitVel > 0)
                            {
                                lastBigHitVel = maxSpeed;
                            }
                            else
                            {
                                lastBigHitVel = -maxSpeed;
                            }
                        }

                        rb.velocity = new Vector2(-lastBigHitVel * 1.035f, maxSpeed * 1.3f);
                        if (isPlayer)
                        {
                            PlayerScript.player.ChangeStamina(-8, 1);
                        }
                    }
                }
            }
            else
            {
                //Jump off of edge
                rb.AddForce(Vector2.up * jumpForce * jumpPower * characterScale, ForceMode2D.Impulse);
                // Jumping from a ledge releases the grip after applying the upward impulse.
                StopClimbing();
                DoStepSound();
                if (isPlayer)
                {
                    PlayerScript.player.ChangeStamina(-10, 1.5f);
                }
            }
        }
    }

    /// <summary>
    /// Ignored when not climbing. It also runs when the grip joint breaks.
    /// </summary>
    public void DropLedge()
    {
        if (isClimbing)
        {
            StopClimbing();
            DoStepSound();
            jumpCool = 0f;
        }
    }
}

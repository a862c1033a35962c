/*
 * Drives one non-player body, either as a hostile that notices, hunts and fights an opposing body,
 * or, with followPlayer set, as an ally that shadows the player. FixedUpdate runs a scan on its
 * first tick and then about every 0.25 s: it finds nearby no-go zones, rolls crouching, picks a
 * target within 40 units and caches the closeToPlayer and lineOfSight flags. Update reads those
 * cached flags each frame to raise or decay susness; reaching 1 sets alerted. While fighting,
 * Update aims, paces, jumps, shoots and kicks. Otherwise it wanders around its spawn x or looks
 * where CustomLook points it. Start sets per-enemy randomness, loadout, hard-mode and follower
 * changes before any of this runs.
 */
using System.Collections.Generic;
using UnityEngine;

public class AIScript : MonoBehaviour
{
    [HideInInspector]
    public BodyScript targetBody;

    [Tooltip("Set this to the body transform of this enemy.")]
    public BodyScript body;
    [Tooltip("Set this to the weapon transform of this enemy.")]
    public WeaponScript weapon;

    [Tooltip("The distance that the enemy tried to keep from the player.")]
    public float wantedDistance;
    [Tooltip("Deviation is the amount the enemy will move left & right, Speed is how quick the enemy will move left & right, RandomOffset is a range the overall wanted distance will change on start, so every enemy is slightly different.")]
    public float wantedDistanceDeviation;
    [Tooltip("Deviation is the amount the enemy will move left & right, Speed is how quick the enemy will move left & right, RandomOffset is a range the overall wanted distance will change on start, so every enemy is slightly different.")]
    public float wantedDistanceSpeed;
    [Tooltip("Deviation is the amount the enemy will move left & right, Speed is how quick the enemy will move left & right, RandomOffset is a range the overall wanted distance will change on start, so every enemy is slightly different.")]
    public float randomDistanceOffset;
    [Tooltip("If true, the enemy will randomly move left and right when idle. Disable on enemies that are in specific spots.")]
    public bool moveIdle = true;

    [Tooltip("The min and max values for the jumping rng.")]
    public float timeBetweenJumpMin;
    [Tooltip("The min and max values for the jumping rng.")]
    public float timeBetweenJumpMax;
    [Tooltip("Used in debugging.")]
    public float jumpTimeLeft;

    [Tooltip("How much the gun will bob up and down, in degrees. Set this closer to 0 for more trained enemies.")]
    public float aimDeviation;

    /// <summary>
    /// Random phase in [-300, 300] added inside the sway sine, so enemies with identical settings
    /// do not sway in step.
    /// </summary>
    float randomOffset;
    /// <summary>
    /// Fixed per-enemy shift of the wanted distance, rolled once in [-randomDistanceOffset,
    /// randomDistanceOffset].
    /// </summary>
    float distanceOffset;
    [Tooltip("True if the enemy is seeing the player right now.")]
    public bool seesPlayer;
    /// <summary>
    /// Needs a live target seen less than 30 s ago. timeSinceLastSeen starts at 50, so a new enemy
    /// is not fighting until susness reaches 1 while it actually sees the target.
    /// </summary>
    public bool isFighting { get { return targetBody && targetBody.isAlive && timeSinceLastSeen < 30f; } }
    [HideInInspector]
    public float susness;
    /// <summary>
    /// Per-enemy rate that multiplies every susness increase, together with the target's own
    /// susnessMult.
    /// </summary>
    public float susnessMult;


    [Tooltip("We do a little trolling. If on, the enemy's weapon will be replaced by a random one from the list below.")]
    public bool randomizeWeaponOnStart;

    [Tooltip("Randomly selects weapons only between these power levels")]
    public int minPower;
    [Tooltip("Randomly selects weapons only between these power levels")]
    public int maxPower;

    /// <summary>
    /// Filled once in Start from every preset whose power lies in [minPower, maxPower]; at least
    /// one must match, because slot 0 is taken from this list by random index.
    /// </summary>
    List<WeaponPreset> randomWeapons = new List<WeaponPreset>();
    /// <summary>
    /// Spawn x, the centre of the ±3 unit idle wander.
    /// </summary>
    float startX;
    [HideInInspector]
    public float targetX;
    /// <summary>
    /// Countdown that picks a new wander goal every 4 s.
    /// </summary>
    float timeBetweenChangeX;

    [Tooltip("Enemies below this health will start moving away from any targets.")]
    public float retreatHealth;
    /// <summary>
    /// Reset to the weapon's desiredFireDelay after every shooting opportunity, whether or not the
    /// shootChance roll fired.
    /// </summary>
    float currentShootTime;
    [Tooltip("The chance that the enemy will shoot, every time it can shoot. A value of 0 will make it never shoot, 0.5 shoot half the time, 1 will make it shoot constantly. Also affects reloading.")]
    [Range(0, 1)]
    public float shootChance;
    [HideInInspector]
    public bool alerted;
    /// <summary>
    /// Countdown between FixedUpdate scans. It starts at 0, so the first FixedUpdate scans at once.
    /// </summary>
    float timeUntilCheck;
    [Tooltip("Time before the enemy can start shooting after noticing the player.")]
    public float firstShotTime;
    [HideInInspector]
    public float timeSinceFirstSaw;

    /// <summary>
    /// Cached by the FixedUpdate scan: true when the target is within 3.5 units.
    /// </summary>
    bool closeToPlayer;
    /// <summary>
    /// Cached by the FixedUpdate scan: no Ground collider lies between the two heads.
    /// </summary>
    bool lineOfSight;
    /// <summary>
    /// Turned on by the first line of sight to a target and never turned off in this class; until
    /// then Update skips all suspicion logic.
    /// </summary>
    bool computeStealth;
    /// <summary>
    /// Seconds spent nearly still (speed under 0.6) while able to move; more than 0.5 s of this
    /// triggers jumps so a stuck body hops.
    /// </summary>
    float timeWasStill;
    [Tooltip("Used in debugging.")]
    public float timeSinceLastSeen = 50;

    [HideInInspector]
    public Transform customLookTrans;
    [HideInInspector]
    public Vector2 customLookPos;
    [HideInInspector]
    public float customLookTime;

    /// <summary>
    /// A NoNoZone collider within 2 units, refreshed by each scan; while one is set, movement
    /// pushes the body away from its centre and overrides every other move choice.
    /// </summary>
    Collider2D curAiBox;
    [Range(0, 1)]
    public float crouchChance;
    public bool startUnarmed;
    /// <summary>
    /// Set together with zeroing retreatHealth, so that reloading never triggers the low-health
    /// retreat.
    /// </summary>
    bool dontRetreatReload;
    /// <summary>
    /// Pause after heavy recoil. It runs negative between pauses, and shots need it below 0.
    /// </summary>
    float waitBeforeShoot;

    [HideInInspector]
    public Vector2 lastSeen;
    public bool followPlayer;
    /// <summary>
    /// Decreases by the frame time every Update and can go far negative. While it is 0 or more, the
    /// target search and the whole fight branch are skipped.
    /// </summary>
    public float confuseTime;

    [Tooltip("How much intensity this enemy adds when active.")]
    public float threatMusicAmount;
    public void Confuse()
    {
        // Three seconds without targeting or fighting; because the value is overwritten rather
        // than added to, repeated calls do not stack.
        confuseTime = 3f;
    }
    /// <summary>
    /// Enemies compare against the last known target position, so they keep a side after losing
    /// sight. Followers compare against the live player body.
    /// </summary>
    public bool IsOnRightSideOfPlayer()
    {
        if (!followPlayer)
        {
            return body.transform.position.x > lastSeen.x;
        }
        else
        {
            return body.transform.position.x > PlayerScript.player.bodyScript.transform.position.x;
        }
    }
    public bool IsPosOnRightSide(float x)
    {
        return x > body.transform.position.x;
    }
    /// <summary>
    /// True when x lies on the side the body faces. An x equal to the body's own x counts as the
    /// left side.
    /// </summary>
    public bool SeesX(float x)
    {
        return (body.isRight && IsPosOnRightSide(x)) || (!body.isRight && !IsPosOnRightSide(x));
    }
    public bool IsOnRightSideOfTarget()
    {
        return body.transform.position.x > targetX;
    }
    /// <summary>
    /// With a transform, the look point is re-read from it every frame in Update; without one, the
    /// given position stays fixed.
    /// </summary>
    public void CustomLook(Vector2 pos, float lookTime, Transform tr = null)
    {
        customLookTime = lookTime;
        customLookTrans = tr;
        if (!tr)
        {
            customLookPos = pos;
        }
        else
        {
            customLookPos = tr.transform.position;
        }
    }
    void Start()
    {
        // Order matters: the retreat roll below comes first, so hard mode can still zero
        // retreatHealth afterwards, and follower changes are applied last on top of all of it.
        randomOffset = Random.Range(-300f, 300f);
        distanceOffset = Random.Range(-randomDistanceOffset, randomDistanceOffset);
        startX = body.transform.position.x;
        // About 70% of enemies never retreat at low health or while reloading.
        if (Random.Range(0f,1f) < 0.7f)
        {
            retreatHealth = 0f;
            dontRetreatReload = true;
        }
        if (!startUnarmed)
        {
            if (randomizeWeaponOnStart)
            {
                // Every slot is cleared so that only the random pick in slot 0 remains; the rolled
                // weapon starts with a full magazine.
                for (int i = 0; i < body.weapons.Count; i++)
                {
                    body.weapons[i] = null;
                    body.weaponAmmos[i] = 0;
                }
                foreach (WeaponPreset w in GameManager.main.allWeapons)
                {
                    if (w.powerLevel >= minPower && w.powerLevel <= maxPower)
                    {
                        randomWeapons.Add(w);
                    }
                }
                body.weapons[0] = randomWeapons[Random.Range(0, randomWeapons.Count)];
                body.weaponAmmos[0] = body.weapons[0].magSize;
                body.ChangeWeapon(0);
            }
        }
        else
        {
            // An unarmed start clears every slot and ammo count before switching to bare hands,
            // regardless of randomizeWeaponOnStart.
            for (int i = 0; i < body.weapons.Count; i++)
            {
                body.weapons[i] = null;
                body.weaponAmmos[i] = 0;
            }
            body.ChangeToUnarmed();
        }
        if (GameManager.main.hardMode)
        {
            firstShotTime = 0;
            // Example: a wantedDistance of 10 becomes 7. shootChance can rise past 1, after which
            // every shooting opportunity fires.
            wantedDistance *= 0.7f;
            retreatHealth = 0f;
            shootChance += 0.1f;
            aimDeviation *= 0.7f;
        }
        if (followPlayer)
        {
            body.team = "goodguys";
            // Indexes 0 to 4 must exist in ammoAmount. Doubling maxHealth and health together
            // keeps the health fraction unchanged.
            body.ammoAmount[0] = 9999;
            body.ammoAmount[1] = 9999;
            body.ammoAmount[2] = 9999;
            body.ammoAmount[3] = 9999;
            body.ammoAmount[4] = 9999;
            body.maxHealth *= 2f;
            body.health *= 2f;
            body.stamina *= 2f;
            body.healthRegen = 3f;
            foreach (DismemberManager d in body.GetComponentsInChildren<DismemberManager>())
            {
                // Makes the follower's limbs harder to sever and to damage through falls.
                d.damageFall += 4f;
                d.damageReq *= 1.8f;
            }
        }
    }
    /// <summary>
    /// True when not reloading or when reload retreats are disabled. Together with the health test
    /// in Update, it means a low-health enemy still holds its spacing unless it is reloading.
    /// </summary>
    bool DoReloadRetreat()
    {
        return !weapon.isReloading || dontRetreatReload;
    }
    private void FixedUpdate()
    {
        timeUntilCheck -= Time.fixedDeltaTime;
        if (timeUntilCheck < 0)
        {
            // Runs for followers too, but a follower's movement never reads it.
            curAiBox = Physics2D.OverlapCircle(body.transform.position, 2f, LayerMask.GetMask("NoNoZone"));
            timeUntilCheck = 0.25f;
            if (!followPlayer)
            {
                if (isFighting)
                {
                    // A standing body crouches with crouchChance, and a crouching one stays down
                    // with 70% chance, so crouches tend to last several checks.
                    if (!body.isCrouching)
                    {
                        body.isCrouching = Random.Range(0f, 1f) < crouchChance;
                    }
                    else
                    {
                        body.isCrouching = Random.Range(0f, 1f) < 0.7f;
                    }
                    // About a 10% chance per scan to reload while the target is out of sight.
                    if (!lineOfSight && Random.Range(0f, 1f) < 0.1f)
                    {
                        body.weapon.ReloadWeapon();
                    }
                    if (!body.inVehicle)
                    {
                        body.TryEnterVehicle();
                    }
                }
                else if (alerted)
                {
                    // Alerted but not fighting: an idle body sometimes crouches (5% per scan), and
                    // any moving body stands up.
                    if (body.CurrentState == BodyScript.EntityState.Idle)
                    {
                        if (!body.isCrouching)
                        {
                            body.isCrouching = Random.Range(0f, 1f) < 0.05f;
                        }
                    }
                    else
                    {
                        body.isCrouching = false;
                    }
                }
                if (!targetBody)
                {
                    if (confuseTime < 0)
                    {
                        // Scans around this object's transform, not the body's. The loop never
                        // breaks, so the last visible match in the result wins. Limb colliders
                        // resolve to their owning body.
                        foreach (Collider2D c in Physics2D.OverlapCircleAll(transform.position, 40f, LayerMask.GetMask("Default", "Entity")))
                        {
                            if (c.TryGetComponent(out BodyScript b))
                            {
                                if (b.team != body.team && b.isAlive)
                                {
                                    // A target counts when no Ground lies between the heads, or
                                    // when it is within 3.5 units even through walls.
                                    if (!Physics2D.Linecast(body.headTransform.position, b.headTransform.position, LayerMask.GetMask("Ground")) || Vector2.Distance(body.transform.position, b.transform.position) < 3.5f)
                                    {
                                        targetBody = b;
                                    }
                                }
                            }
                            else if (c.TryGetComponent(out LimbScript l) && l.body.team != body.team && l.body.isAlive)
                            {
                                if (!Physics2D.Linecast(body.headTransform.position, l.body.headTransform.position, LayerMask.GetMask("Ground")) || Vector2.Distance(body.transform.position, l.body.transform.position) < 3.5f)
                                {
                                    targetBody = l.body;
                                }
                            }
                        }
                        // Each scan without a target (and not confused) drains 0.2 suspicion.
                        susness -= 0.2f;
                    }
                }
                else
                {
                    // Example: a live target unseen for 31 s with susness 0.5 is dropped. With
                    // susness exactly 0 it is kept, although isFighting is already false.
                    if (!targetBody.isAlive || (timeSinceLastSeen > 30f && susness > 0f))
                    {
                        targetBody = null;
                    }
                }
                if (targetBody)
                {
                    closeToPlayer = Vector2.Distance(body.transform.position, targetBody.transform.position) < 3.5f;

                    lineOfSight = !Physics2D.Linecast(body.headTransform.position, targetBody.headTransform.position, LayerMask.GetMask("Ground"));
                    if (lineOfSight)
                    {
                        computeStealth = true;
                    }
                }
            }
            // The clamp applies only on scan ticks, and for followers as well.
            susness = Mathf.Clamp01(susness);
        }
        // Runs every physics step, outside the scan timer, so the stillness time is accurate to
        // fixedDeltaTime.
        if (Mathf.Abs(body.actualVelocity()) < 0.6f && body.CanMove())
        {
            timeWasStill += Time.fixedDeltaTime;
        }
        else
        {
            timeWasStill = 0;
        }
    }
    void Update()
    {
        confuseTime -= Time.deltaTime;
        // Forcing onScreen keeps an alerted living enemy acting while the camera is away.
        if (alerted && body.isAlive)
        {
            body.onScreen = true;
        }
        if (!followPlayer)
        {
            if (body.onScreen)
            {
                waitBeforeShoot -= Time.deltaTime;
                customLookTime -= Time.deltaTime;
                // Suspicion only changes after the first line of sight (computeStealth) and while
                // a target exists.
                if (computeStealth && targetBody)
                {
                    float targetMult = targetBody.susnessMult;
                    if (!closeToPlayer)
                    {
                        if (targetBody && lineOfSight)
                        {
                            // Rates are per second, times susnessMult and targetMult. For an
                            // unalerted enemy facing a far visible target at 0.8, susness goes
                            // from 0 to 1 in 1.25 s with both multipliers at 1, since no decay
                            // applies in that case.
                            if (!isFighting)
                            {
                                seesPlayer = alerted || SeesX(targetBody.transform.position.x);
                                if (alerted)
                                {
                                    if (SeesX(targetBody.transform.position.x))
                                    {
                                        susness += Time.deltaTime * susnessMult * 1.7f * targetMult;
                                    }
                                    else
                                    {
                                        susness += Time.deltaTime * susnessMult * 0.65f * targetMult;
                                        // Past 0.7 suspicion from behind, it sets targetX just
                                        // behind itself, drops any ledge and turns to face the
                                        // target.
                                        if (susness > 0.7f)
                                        {
                                            if (body.isRight)
                                            {
                                                targetX = body.transform.position.x - 0.1f;
                                            }
                                            else
                                            {
                                                targetX = body.transform.position.x + 0.1f;
                                            }
                                            if (body.isClimbing)
                                            {
                                                body.DropLedge();
                                            }
                                            body.SwitchDir(false);
                                        }
                                    }
                                }
                                else
                                {
                                    if (SeesX(targetBody.transform.position.x))
                                    {
                                        susness += Time.deltaTime * susnessMult * 0.8f * targetMult;
                                    }
                                }
                            }
                            else
                            {
                                // Already fighting: seeing simply equals line of sight, and
                                // suspicion is pinned at full.
                                seesPlayer = lineOfSight;
                                susness = 1f;
                            }
                        }
                        else
                        {
                            seesPlayer = false;
                        }
                    }
                    else
                    {
                        // Within 3.5 units, line of sight alone counts as seeing, whatever the
                        // facing, and the rates are higher: 3 alerted and 2 unalerted when facing.
                        if (lineOfSight)
                        {
                            seesPlayer = true;
                            if (alerted)
                            {
                                if (SeesX(targetBody.transform.position.x))
                                {
                                    susness += Time.deltaTime * susnessMult * 3 * targetMult;
                                }
                                else
                                {
                                    susness += Time.deltaTime * susnessMult;
                                    if (susness > 0.5f)
                                    {
                                        // Shifts targetX slightly left of the body regardless of
                                        // facing, scaled by the target's multiplier.
                                        targetX = body.transform.position.x - (0.1f * targetMult);
                                    }
                                }
                            }
                            else
                            {
                                if (SeesX(targetBody.transform.position.x))
                                {
                                    susness += Time.deltaTime * susnessMult * 2 * targetMult;
                                }
                                else
                                {
                                    susness += Time.deltaTime * susnessMult * 0.7f * targetMult;
                                    if (susness > 0.7f)
                                    {
                                        // An unalerted enemy that is close, sensing the target
                                        // from behind and past 0.7 suspicion, resets susness to 0
                                        // and then turns around.
                                        susness = 0;
                                        if (body.isRight)
                                        {
                                            targetX = body.transform.position.x - 0.1f;
                                        }
                                        else
                                        {
                                            targetX = body.transform.position.x + 0.1f;
                                        }
                                        if (body.isClimbing)
                                        {
                                            body.DropLedge();
                                        }
                                        body.SwitchDir(false);
                                    }
                                }
                            }

                        }
                    }
                    if (susness >= 1)
                    {
                        // The sighting clock resets only when the target is actually seen, so
                        // alerting from behind does not start a fight by itself.
                        if (seesPlayer)
                        {
                            timeSinceLastSeen = 0;
                        }
                        alerted = true;
                    }
                    // Decays at 1 per second when line of sight is lost, or when an unalerted
                    // enemy neither faces nor is near the target.
                    if ((!alerted && !SeesX(targetBody.transform.position.x) && !closeToPlayer) || !lineOfSight)
                    {
                        susness -= Time.deltaTime;
                    }
                    if (isFighting)
                    {
                        // Pinning susness at 1 keeps the fight condition below true until
                        // isFighting itself lapses.
                        susness = 1;
                    }
                }
            }
            // Grows every frame, on screen or off, even without a target.
            timeSinceLastSeen += Time.deltaTime;
            if (isFighting && susness >= 1 && confuseTime < 0)
            {
                if (seesPlayer)
                {
                    lastSeen = targetBody.transform.position;
                }
                else
                {
                    // Once the trail is 29 s old but the body is still more than 1 unit from
                    // lastSeen, the clock is held at 29. It stays below the 30 s cutoff, so the
                    // search continues until the body reaches the spot, and the fight ends about a
                    // second later.
                    if (timeSinceLastSeen > 29 && Mathf.Abs(body.transform.position.x - lastSeen.x) > 1f)
                    {
                        timeSinceLastSeen = 29f;
                    }
                }
                if (body.isRobot && body.deHeaded)
                {
                    aimDeviation = 45;
                }
                // limbs[0] is used as the look point; the arm aim below uses the target's root
                // position instead.
                body.targetLookPos = targetBody.limbs[0].transform.position;
                body.isWalking = false;
                timeSinceFirstSaw += Time.deltaTime;
                Vector2 difVec = (Vector2)targetBody.transform.position - (Vector2)body.Arms.position;
                // Atan2(x, -y) measures from straight down. Target directly right: (1,0) gives 90,
                // minus 90 is 0. Facing left with the target at (-1,0): -90 - 90 + 180 = 0.
                float rotZ = Mathf.Atan2(difVec.x, -difVec.y) * Mathf.Rad2Deg;
                float facingOffset = 0;
                if (!body.isRight)
                {
                    facingOffset = 180f;
                }
                // It aims, with wobble, only after the first-shot delay and only while the target
                // was seen within 2 s; otherwise the weapon is held lowered.
                if (firstShotTime < 0 && timeSinceLastSeen < 2)
                {
                    body.armRotation = rotZ - 90 + Mathf.Sin(Time.time * 5f) * aimDeviation + facingOffset;
                }
                else
                {
                    if (body.isRight)
                    {
                        body.armRotation = -45;
                    }
                    else
                    {
                        body.armRotation = 45;
                    }
                }
                firstShotTime -= Time.deltaTime * 2.2f;
                // Turns to face the last known target position (or the player for followers).
                if (!IsOnRightSideOfPlayer() && !body.isRight)
                {
                    body.SwitchDir(false);
                }
                else if (IsOnRightSideOfPlayer() && body.isRight)
                {
                    body.SwitchDir(false);
                }
                jumpTimeLeft -= Time.deltaTime;
                if (body.isClimbing)
                {
                    jumpTimeLeft -= Time.deltaTime * 3f;
                }
                if (jumpTimeLeft < 0 || timeWasStill > 0.5f)
                {
                    // Jumps when standing and seeing the target, or when crouching, not seeing it
                    // and more than 1 unit from lastSeen. The timer re-rolls even when no jump
                    // happens.
                    if ((!body.isCrouching && seesPlayer) || (body.isCrouching && !seesPlayer && Mathf.Abs(body.transform.position.x - lastSeen.x) > 1f))
                        body.Jump();
                    jumpTimeLeft = Mathf.Lerp(timeBetweenJumpMin, timeBetweenJumpMax, Random.Range(0f, 1f));
                }
                // A sign of +1 when right of the target, so the spacing goal is placed on the
                // enemy's own side.
                float addX = 1;
                if (!IsOnRightSideOfPlayer())
                {
                    addX = -1;
                }
                if (!body.isCrouching)
                {
                    if (!curAiBox)
                    {
                        // Reduces to: the weapon is not dismembered and (health above
                        // retreatHealth, or not a reload retreat). Example: health 20 under a
                        // retreatHealth of 30 holds spacing unless it is reloading, and then it
                        // backs away.
                        if (((body.health > retreatHealth && !body.weapon.dismembered) || (DoReloadRetreat() && !body.weapon.dismembered)))
                        {
                            if (seesPlayer && targetBody.stamina > 0)
                            {
                                // Example: target at x 0, wantedDistance 8, deviation 1,
                                // distanceOffset 0.5, aiDistanceMult 1, enemy on the right. The
                                // goal lies between 7.5 and 9.5, so an enemy at 6 moves right and
                                // one at 10 moves left. This needs the target seen and with
                                // stamina above 0.
                                if (body.transform.position.x < targetBody.transform.position.x + (wantedDistance + Mathf.Sin(wantedDistanceSpeed * Time.time + randomOffset) * wantedDistanceDeviation + distanceOffset) * addX * weapon.stats.aiDistanceMult)
                                {
                                    body.CurrentState = BodyScript.EntityState.MoveRight;
                                }
                                else
                                {
                                    body.CurrentState = BodyScript.EntityState.MoveLeft;
                                }
                            }
                            else
                            {
                                // Without sight, it walks toward lastSeen and stops within 1 unit.
                                if (Mathf.Abs(body.transform.position.x - lastSeen.x) > 1f)
                                {
                                    if (IsOnRightSideOfPlayer())
                                    {
                                        body.CurrentState = BodyScript.EntityState.MoveLeft;
                                    }
                                    else
                                    {
                                        body.CurrentState = BodyScript.EntityState.MoveRight;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Retreat: it moves away from the target's side.
                            if (IsOnRightSideOfPlayer())
                            {
                                body.CurrentState = BodyScript.EntityState.MoveRight;
                            }
                            else
                            {
                                body.CurrentState = BodyScript.EntityState.MoveLeft;
                            }
                        }
                    }
                    else
                    {
                        if (body.transform.position.x > curAiBox.transform.position.x)
                        {
                            body.CurrentState = BodyScript.EntityState.MoveRight;
                        }
                        else
                        {
                            body.CurrentState = BodyScript.EntityState.MoveLeft;
                        }
                    }
                }
                else
                {
                    // A crouching body holds still.
                    body.CurrentState = BodyScript.EntityState.Idle;
                }
                currentShootTime -= Time.deltaTime;
                // Shooting needs the recoil pause to be over, no vehicle, the fire delay elapsed,
                // sight of the target and the first-shot delay spent.
                if (waitBeforeShoot < 0 && !body.inVehicle && currentShootTime <= 0 && seesPlayer && firstShotTime < 0)
                {
                    if (Random.Range(0f, 1f) < shootChance)
                    {
                        weapon.Shoot();
                        if (weapon.ammo < 1)
                        {
                            weapon.ReloadWeapon();
                        }
                        // Heavy recoil, with the last pause ended more than 1.2 s ago, imposes a
                        // 0.67 s pause.
                        if (Mathf.Abs(body.currentRecoil) > 10f && waitBeforeShoot < -1.2f)
                        {
                            waitBeforeShoot = 0.67f;
                        }
                    }
                    currentShootTime = weapon.stats.desiredFireDelay;
                }
                // Within 3 units a kick is tried; airborne bodies kick only 15% of the time, but
                // the 0.6 s cooldown is set either way.
                if (Vector2.Distance(targetBody.transform.position, body.transform.position) < 3f && body.kickCooldown <= 0f)
                {
                    if (body.grounded || Random.Range(0f, 1f) < 0.15f)
                    {
                        body.Kick();
                    }
                    body.kickCooldown = 0.6f;
                }
                // With oxygen above 10 it steers vertically toward the target's height; otherwise
                // it always steers upward.
                if (body.oxygen > 10f)
                {
                    if (body.transform.position.y > targetBody.transform.position.y)
                    {
                        body.upVector = -1;
                    }
                    else
                    {
                        body.upVector = 1;
                    }
                }
                else
                {
                    body.upVector = 1;
                }
            }
            else
            {
                if (body.onScreen)
                {
                    body.isWalking = true;
                    body.upVector = 1f;
                    // Without a custom look, it gazes one unit ahead in its facing direction with
                    // the weapon lowered.
                    if (customLookTime < 0)
                    {
                        if (body.isRight)
                        {
                            body.targetLookPos = body.limbs[0].transform.position + Vector3.right;
                            body.armRotation = -45;
                        }
                        else
                        {
                            body.targetLookPos = body.limbs[0].transform.position - Vector3.right;
                            body.armRotation = 45;
                        }
                    }
                    else
                    {
                        if (customLookTrans)
                        {
                            customLookPos = customLookTrans.transform.position;
                            // A tracked transform more than 3 units higher moves the walk goal 5
                            // units to the near side of it; a target to the right gives x - 5.
                            if (customLookPos.y - body.transform.position.y > 3f)
                            {
                                if (IsPosOnRightSide(customLookPos.x))
                                {
                                    targetX = customLookPos.x - 5;
                                }
                                else
                                {
                                    targetX = customLookPos.x + 5;
                                }
                            }
                        }
                        body.targetLookPos = customLookPos;
                        if (!SeesX(customLookPos.x))
                        {
                            body.SwitchDir(false);
                        }
                        // Unalerted bodies keep the weapon lowered. Alerted ones aim straight at
                        // the look point, using the same angle formula as the fight branch without
                        // wobble.
                        if (!alerted)
                        {
                            if (body.isRight)
                            {
                                body.armRotation = -45f;
                            }
                            else
                            {
                                body.armRotation = 45f;
                            }
                        }
                        else
                        {
                            Vector2 difVec = customLookPos - (Vector2)body.Arms.position;
                            float rotZ = Mathf.Atan2(difVec.x, -difVec.y) * Mathf.Rad2Deg;
                            float facingOffset = 0;
                            if (!body.isRight)
                            {
                                facingOffset = 180f;
                            }
                            body.armRotation = rotZ - 90 + facingOffset;
                        }
                    }
                    if (moveIdle)
                    {
                        timeBetweenChangeX -= Time.deltaTime;
                        if (timeBetweenChangeX < 0)
                        {
                            // The 4 s re-roll resets timeWasStill so a fresh goal does not
                            // immediately trigger the stuck jump.
                            timeBetweenChangeX = 4;
                            targetX = startX + Random.Range(-3f, 3f);
                            timeWasStill = 0;
                        }
                        if (!curAiBox)
                        {
                            // A 0.3 unit dead band stops jitter around targetX.
                            if (Mathf.Abs(targetX - body.transform.position.x) > 0.3f)
                            {
                                if (IsOnRightSideOfTarget())
                                {
                                    body.CurrentState = BodyScript.EntityState.MoveLeft;
                                    // It faces its walking direction only when no custom look is
                                    // holding its gaze.
                                    if (customLookTime < 0 && body.isRight)
                                    {
                                        body.SwitchDir(false);
                                    }
                                    // An alerted walker stuck for over 0.5 s jumps.
                                    if (alerted && timeWasStill > 0.5f)
                                    {
                                        body.Jump();
                                    }
                                }
                                else
                                {
                                    body.CurrentState = BodyScript.EntityState.MoveRight;
                                    if (customLookTime < 0 && !body.isRight)
                                    {
                                        body.SwitchDir(false);
                                    }
                                    if (alerted && timeWasStill > 0.5f)
                                    {
                                        body.Jump();
                                    }
                                }
                            }
                            else
                            {
                                body.CurrentState = BodyScript.EntityState.Idle;
                            }
                        }
                        else
                        {
                            if (body.transform.position.x > curAiBox.transform.position.x)
                            {
                                body.CurrentState = BodyScript.EntityState.MoveRight;
                            }
                            else
                            {
                                body.CurrentState = BodyScript.EntityState.MoveLeft;
                            }
                            // Resetting targetX to the current x makes it stop once it leaves the
                            // zone.
                            targetX = body.transform.position.x;
                        }
                    }
                    else
                    {
                        body.CurrentState = BodyScript.EntityState.Idle;
                    }
                }
            }
        }
        else
        {
            BodyScript p = PlayerScript.player.bodyScript;
            float targX = p.transform.position.x;
            // With a clear path and the player not climbing, the goal sits 1.5 units beside the
            // player on the follower's side; otherwise it jumps.
            if (!Physics2D.Linecast(body.transform.position, p.transform.position, LayerMask.GetMask("Ground")) && !p.isClimbing)
            {
                if (IsOnRightSideOfPlayer())
                {
                    targX += 1.5f;
                }
                else
                {
                    targX -= 1.5f;
                }
            }
            else
            {
                body.Jump();
            }
            // Example: with the player at 0 and the follower on the right, the goal is 1.5, and
            // the follower walks left only beyond x 2; it never walks toward the far side.
            if (IsOnRightSideOfPlayer() && targX - body.transform.position.x < -0.5f)
            {
                body.CurrentState = BodyScript.EntityState.MoveLeft;
            }
            else if (!IsOnRightSideOfPlayer() && targX - body.transform.position.x > 0.5f)
            {
                body.CurrentState = BodyScript.EntityState.MoveRight;
            }
            else
            {
                body.CurrentState = BodyScript.EntityState.Idle;
            }
            body.isCrouching = p.crouchAmount > 0.5f;
            // More than 0.5 below the player and over 2 units away horizontally, it jumps and
            // steers up.
            if (body.transform.position.y - p.transform.position.y < -0.5f && Mathf.Abs(body.transform.position.x - p.transform.position.x) > 2f)
            {
                body.Jump();
                body.upVector = 1;
            }
            // A follower more than a unit above the player drops off ledges; one from half a unit
            // to a unit above it steers down.
            if (body.transform.position.y - p.transform.position.y > 1f)
            {
                body.DropLedge();
            }
            else if (body.transform.position.y - p.transform.position.y > 0.5f)
            {
                body.upVector = -1;
            }
            // It faces and aims wherever the player is aiming, using the same angle formula as the
            // fight branch.
            if (p.targetLookPos.x > body.transform.position.x && !body.isRight)
            {
                body.SwitchDir(false);
            }
            if (p.targetLookPos.x < body.transform.position.x && body.isRight)
            {
                body.SwitchDir(false);
            }
            body.targetLookPos = p.targetLookPos;
            Vector2 difVec = body.targetLookPos - (Vector2)body.Arms.position;
            float rotZ = Mathf.Atan2(difVec.x, -difVec.y) * Mathf.Rad2Deg;
            float facingOffset = 0;
            if (!body.isRight)
            {
                facingOffset = 180f;
            }
            body.armRotation = rotZ - 90 + facingOffset;
            // It fires whenever the left mouse button is held and reloads when empty.
            if (Input.GetMouseButton(0))
            {
                weapon.Shoot();
            }
            if (weapon.ammo <= 0)
            {
                body.weapon.ReloadWeapon();
            }
        }
        // Sighted within 20 s while alive: music intensity is raised to at least 6 and never
        // lowered here.
        if (timeSinceLastSeen < 20f && body.isAlive)
        {
            if (MusicManager.main && MusicManager.main.intensity < 6)
            {
                MusicManager.main.intensity = 6f;
            }
        }
    }
}

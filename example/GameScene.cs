using System.Collections.Generic;
using DigitalRuby.RainMaker;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;

/// <summary>
/// The game's scenes and prefabs: the character bodies (player and enemies), the base every game
/// scene holds (camera, managers, HUD, player, mission) and the mission scene "Mission1".
/// </summary>
public static partial class Scenes
{
    /// <summary>What GameBase made, for the scene that calls it to wire its own parts to.</summary>
    public class GameParts
    {
        public Camera camera;
        public PlayerScript player;
        /// <summary>The body the scene holds for the player: PlayerScript.Start swaps it for the
        /// charPrefab body spawned at its position.</summary>
        public BodyScript body;
        public MissionManager mission;
        /// <summary>The MissionManager's second child, holding the finish camera tour's points.</summary>
        public Transform camPoints;
    }

    static partial void RegisterGame()
    {
        // The species of the table in MenuScene get the full body, with their stats.
        foreach (var s in Species)
        {
            var sp = s;
            Host.Prefab(sp.path, () => Character(sp.name, sp.health, sp.maxSpeed, sp.runForce, sp.jumpForce, sp.swim, sp.oxygen, sp.gills, false, false));
        }
        Host.Prefab("Enemies/Enemy", () => Character("Human", 50, 7, 250, 100, 1, 1, false, false, true));
        Host.Prefab("Enemies/RobotEnemy", () => Character("Robot", 80, 6, 250, 90, 0.6f, 0, false, true, false));
        Host.Prefab("Enemies/Abomination", () => Character("Abomination", 70, 6.5f, 260, 95, 1, 1.2f, false, false, false));

        // What a body spawns or holds (WakeUp, the player, the HUD).
        Host.Prefab("Spawnables/CasingGen", () => Particles("CasingGen"));
        Host.Prefab("Spawnables/DripParticle", () => Particles("DripParticle"));
        Host.Prefab("Spawnables/BreathMist", () => Particles("BreathMist"));
        Host.Prefab("Spawnables/Bubbles", () => Particles("Bubbles"));
        foreach (string ps in new[] { "FurTuft", "EyeGib", "BrainGib", "BrainDestroyGib", "GutGib", "GoreChunk", "BloodSplashGoreBleed", "BloodSplashVomit", "BloodSplashWater", "SnowParticle", "SnowPuff", "SparkBig", "HitSpark", "LampShards" })
        {
            string name = ps;
            Host.Prefab("Spawnables/" + name, () => Particles(name));
        }
        foreach (string sprite in new[] { "BloodPool", "MuzzleFlash", "DeathBlackBack", "DeathSplash" })
        {
            string name = sprite;
            Host.Prefab("Spawnables/" + name, () => Obj(name, null, typeof(SpriteRenderer)));
        }
        Host.Prefab("Spawnables/MiniCrack", () => Obj("MiniCrack", null, typeof(SpriteRenderer)));
        Host.Prefab("Spawnables/DropMag", () => Obj("DropMag", null, typeof(SpriteRenderer), typeof(Rigidbody2D), typeof(BoxCollider2D)));
        Host.Prefab("Spawnables/WeaponLaser", () => Obj("WeaponLaser", null, typeof(LineRenderer)));
        Host.Prefab("Spawnables/DamageNumber", DamageNumberPrefab);
        Host.Prefab("Spawnables/PickupWeapon", PickupWeaponPrefab);
        Host.Prefab("Spawnables/SwapTip", () => WorldText("SwapTip"));
        Host.Prefab("Spawnables/BulletTracer", () => Obj("BulletTracer", null, typeof(LineRenderer)));
        Host.Prefab("Spawnables/Rocket", RocketPrefab);
        Host.Prefab("Spawnables/ScreenBlood", () => { GameObject g = Obj("ScreenBlood", null, typeof(SpriteRenderer)); g.AddComponent<ScreenBlood>().startSprites = new[] { Art("Blood/Screen1") }; return g; });
        Host.Prefab("Spawnables/ScreenCrack", () => Obj("ScreenCrack", null, typeof(SpriteRenderer)));
        Host.Prefab("Scarf", ScarfPrefab);
        Host.Prefab("Vehicles/GoKart", GoKartPrefab);
        Host.Prefab("UI/ChatterText", () => UI("ChatterText", null).AddComponent<TextMeshProUGUI>().gameObject);

        Scene("Mission1", BuildMission1);
        Scene("Mission2", BuildMission2);
    }

    // ---- the character body ----

    static readonly string[] LimbNames =
    {
        "Head", "UpperTorso", "BackUpperArm", "BackForearm", "FrontUpperArm", "FrontForearm", "BackHand", "FrontHand",
        "Torso", "BackThigh", "BackShin", "BackFoot", "FrontThigh", "FrontShin", "FrontFoot",
    };

    /// <summary>
    /// A character prefab, as an enemy: the root holds the AIScript, its child "Body" the
    /// BodyScript. The body's first child "Limbs" holds the ragdoll in the order BodyScript indexes
    /// it: 0 head, 1 upper torso, 2 to 7 the arms (in "Arms", with the gun), 8 the torso, 9 to 11
    /// and 12 to 14 the legs. "AnimLimbs" holds the animated pose the limbs follow, with the
    /// body's Animator, and "Arms" in it the arms' Animator and the gun's pose. A species body
    /// carries its start weapon; a level enemy (randomWeapon) draws one from GameManager.allWeapons.
    /// </summary>
    public static GameObject Character(string species, float health, float maxSpeed, float runForce, float jumpForce,
        float swimSpeed, float oxygenUse, bool gills, bool robot, bool randomWeapon)
    {
        GameObject root = Obj(species + "Enemy");
        GameObject bodyObj = Obj("Body", root.transform);
        bodyObj.tag = "Body";
        Rigidbody2D rb = bodyObj.AddComponent<Rigidbody2D>();
        rb.mass = 8;
        rb.freezeRotation = true;
        BoxCollider2D coll = bodyObj.AddComponent<BoxCollider2D>();
        coll.size = new Vector2(0.5f, 1.5f);
        BodyScript body = bodyObj.AddComponent<BodyScript>();

        // The ragdoll.
        Transform limbsT = Obj("Limbs", bodyObj.transform).transform;
        Transform animT = Obj("AnimLimbs", bodyObj.transform).transform;
        Animator bodyAnim = animT.gameObject.AddComponent<Animator>();
        animT.gameObject.AddComponent<AnimatedBodyScript>();
        // The arms hang in "Arms", a child of the upper torso (the body that takes the gun's
        // recoil out of full control); so do their poses under the upper torso's pose.
        Transform arms = null, armsAnimT = null;

        // name, parent (null: in "Arms"), local position, size, type, parent limb index, hinge anchor, connected anchor
        var spec = new (Transform parent, Vector2 pos, Vector2 size, LimbScript.LimbType type, int joint, Vector2 anchor, Vector2 connected)[]
        {
            (limbsT, new Vector2(0, 0.6f), new Vector2(0.3f, 0.3f), LimbScript.LimbType.Head, 1, new Vector2(0, -0.12f), new Vector2(0, 0.18f)),
            (limbsT, new Vector2(0, 0.3f), new Vector2(0.3f, 0.3f), LimbScript.LimbType.Neck, 8, new Vector2(0, -0.12f), new Vector2(0, 0.18f)),
            (null, new Vector2(-0.05f, -0.1f), new Vector2(0.1f, 0.25f), LimbScript.LimbType.Arm, 1, new Vector2(0, 0.1f), new Vector2(-0.05f, 0.1f)),
            (null, new Vector2(-0.05f, -0.32f), new Vector2(0.1f, 0.22f), LimbScript.LimbType.Arm, 2, new Vector2(0, 0.1f), new Vector2(0, -0.12f)),
            (null, new Vector2(0.05f, -0.1f), new Vector2(0.1f, 0.25f), LimbScript.LimbType.Arm, 1, new Vector2(0, 0.1f), new Vector2(0.05f, 0.1f)),
            (null, new Vector2(0.05f, -0.32f), new Vector2(0.1f, 0.22f), LimbScript.LimbType.Arm, 4, new Vector2(0, 0.1f), new Vector2(0, -0.12f)),
            (null, new Vector2(-0.05f, -0.48f), new Vector2(0.1f, 0.1f), LimbScript.LimbType.Arm, 3, new Vector2(0, 0.05f), new Vector2(0, -0.11f)),
            (null, new Vector2(0.05f, -0.48f), new Vector2(0.1f, 0.1f), LimbScript.LimbType.Arm, 5, new Vector2(0, 0.05f), new Vector2(0, -0.11f)),
            (limbsT, new Vector2(0, 0), new Vector2(0.3f, 0.35f), LimbScript.LimbType.Normal, -1, Vector2.zero, Vector2.zero),
            (limbsT, new Vector2(-0.05f, -0.3f), new Vector2(0.12f, 0.2f), LimbScript.LimbType.Leg, 8, new Vector2(0, 0.1f), new Vector2(-0.05f, -0.2f)),
            (limbsT, new Vector2(-0.05f, -0.5f), new Vector2(0.1f, 0.2f), LimbScript.LimbType.Leg, 9, new Vector2(0, 0.1f), new Vector2(0, -0.1f)),
            (limbsT, new Vector2(-0.05f, -0.7f), new Vector2(0.15f, 0.1f), LimbScript.LimbType.Leg, 10, new Vector2(0, 0.1f), new Vector2(0, -0.1f)),
            (limbsT, new Vector2(0.05f, -0.3f), new Vector2(0.12f, 0.2f), LimbScript.LimbType.Leg, 8, new Vector2(0, 0.1f), new Vector2(0.05f, -0.2f)),
            (limbsT, new Vector2(0.05f, -0.5f), new Vector2(0.1f, 0.2f), LimbScript.LimbType.Leg, 12, new Vector2(0, 0.1f), new Vector2(0, -0.1f)),
            (limbsT, new Vector2(0.05f, -0.7f), new Vector2(0.15f, 0.1f), LimbScript.LimbType.Leg, 13, new Vector2(0, 0.1f), new Vector2(0, -0.1f)),
        };
        // Made in index order, so the hierarchy gives BodyScript the limbs in that order: head,
        // upper torso with the arms in it, torso, legs.
        LimbScript[] limbs = new LimbScript[spec.Length];
        GameObject[] objs = new GameObject[spec.Length];
        for (int i = 0; i < spec.Length; i++)
        {
            if (i == 2) arms = Obj("Arms", objs[1].transform).transform;
            objs[i] = Obj(LimbNames[i], spec[i].parent ?? arms);
            objs[i].transform.localPosition = spec[i].pos;
        }
        for (int i = 0; i < spec.Length; i++)
        {
            GameObject g = objs[i];
            SpriteRenderer sr = g.AddComponent<SpriteRenderer>();
            sr.sprite = Art("Characters/" + species + "/" + LimbNames[i]);
            sr.sortingLayerName = "Normal";
            sr.sortingOrder = i;
            Rigidbody2D lrb = g.AddComponent<Rigidbody2D>();
            lrb.mass = 0.4f;
            // Animated under full control: EnterHalfControl and EnterNoControl simulate them.
            lrb.simulated = false;
            g.AddComponent<BoxCollider2D>().size = spec[i].size;
            if (spec[i].joint >= 0)
            {
                HingeJoint2D hinge = g.AddComponent<HingeJoint2D>();
                hinge.anchor = spec[i].anchor;
                hinge.connectedAnchor = spec[i].connected;
                hinge.useLimits = true;
                hinge.limits = new JointAngleLimits2D { min = -60, max = 60 };
            }
            // The pose this limb follows, at the same place under AnimLimbs.
            if (i == 2)
            {
                armsAnimT = Obj("Arms", objs[1].GetComponent<LimbScript>().transformToFollow).transform;
                armsAnimT.gameObject.AddComponent<Animator>();
                armsAnimT.gameObject.AddComponent<AnimatedBodyScript>();
            }
            GameObject target = Obj(LimbNames[i], spec[i].parent == null ? armsAnimT : animT, typeof(SpriteRenderer));
            target.transform.localPosition = spec[i].pos;
            LimbScript limb = g.AddComponent<LimbScript>();
            limb.body = body;
            limb.transformToFollow = target.transform;
            limb.currentBody = limbsT;
            limb.animBody = animT;
            limb.limbType = (int)spec[i].type;
            limb.isCritical = i == 0;
            // Arms, head and both torsos go limp in half control; the legs keep their pose.
            limb.stopOnHalfControl = i <= 8;
            g.AddComponent<DismemberPasser>();
            limbs[i] = limb;
        }
        for (int i = 0; i < spec.Length; i++)
        {
            if (spec[i].joint >= 0)
            {
                objs[i].GetComponent<HingeJoint2D>().connectedBody = objs[spec[i].joint].GetComponent<Rigidbody2D>();
            }
        }
        // The body follows its ragdoll: held to the torso once that is simulated (out of full control).
        bodyObj.AddComponent<HingeJoint2D>().connectedBody = objs[8].GetComponent<Rigidbody2D>();
        // The four parts that can come off, each with the limbs it takes and the joint it breaks:
        // head (lethal), upper torso (lethal), the back arm and the front arm, the back leg and
        // the front leg. The HUD's limb icons show 0, 1, 2 and 9.
        DismemberManager head = Dismember(objs[0], body, limbs, new[] { 0 }, true, true);
        DismemberManager chest = Dismember(objs[1], body, limbs, new[] { 1 }, true, false);
        DismemberManager backArm = Dismember(objs[2], body, limbs, new[] { 2, 3, 6 }, false, false);
        DismemberManager frontArm = Dismember(objs[4], body, limbs, new[] { 4, 5, 7 }, false, false);
        DismemberManager backLeg = Dismember(objs[9], body, limbs, new[] { 9, 10, 11 }, false, false);
        DismemberManager frontLeg = Dismember(objs[12], body, limbs, new[] { 12, 13, 14 }, false, false);
        var parts = new (DismemberManager dm, int[] of)[]
        {
            (head, new[] { 0 }), (chest, new[] { 1, 8 }), (backArm, new[] { 2, 3, 6 }), (frontArm, new[] { 4, 5, 7 }),
            (backLeg, new[] { 9, 10, 11 }), (frontLeg, new[] { 12, 13, 14 }),
        };
        foreach (var p in parts) foreach (int i in p.of) objs[i].GetComponent<DismemberPasser>().relevantDismember = p.dm;

        // The gun, held in "Arms", and its pose in the animated arms.
        GameObject gun = Obj("Gun", arms, typeof(SpriteRenderer));
        // On the arms' aim line (less the arms' offset and the barrel's height), so a shot goes
        // where the arms aim: at the pointer.
        gun.transform.localPosition = new Vector3(0.25f, -0.1f);
        gun.GetComponent<SpriteRenderer>().sortingLayerName = "Normal";
        gun.GetComponent<SpriteRenderer>().sortingOrder = 20;
        gun.AddComponent<Rigidbody2D>().simulated = false;
        WeaponScript weapon = gun.AddComponent<WeaponScript>();
        weapon.body = body;
        weapon.stats = Resources.Load<WeaponPreset>("Weapons/Pistol");
        GameObject gunAnim = Obj("Gun", armsAnimT, typeof(SpriteRenderer));
        gunAnim.transform.localPosition = gun.transform.localPosition;

        // The face, the voice and the speech bubble on the head.
        FacialExpression face = bodyObj.AddComponent<FacialExpression>();
        face.head = objs[0].GetComponent<SpriteRenderer>();
        face.normalFace = Art("Characters/" + species + "/FaceNormal");
        face.worriedFace = Art("Characters/" + species + "/FaceWorried");
        face.deadFace = Art("Characters/" + species + "/FaceDead");
        face.halfClosedFace = Art("Characters/" + species + "/FaceHalfClosed");
        face.sadFace = Art("Characters/" + species + "/FaceSad");
        face.alertFace = Art("Characters/" + species + "/FaceAlert");
        face.fightFace = Art("Characters/" + species + "/FaceFight");
        Chatter chatter = objs[0].AddComponent<Chatter>();
        chatter.TextPrefab = Resources.Load<GameObject>("UI/ChatterText");
        chatter.textHeight = 0.8f;
        chatter.alertLines = new[] { "Who's there?", "Did you hear that?" };
        chatter.spotLines = new[] { "There!", "Contact!" };
        chatter.reloadLines = new[] { "Reloading!" };
        chatter.allyDeathLines = new[] { "Man down!" };
        chatter.deathLines = new[] { "Argh..." };
        chatter.ouchLines = new[] { "My arm!", "Ouch!" };
        bodyObj.AddComponent<BodyWepPickup>();
        // The two weapons not in hand, on the back (shown once the player takes this body).
        WeaponBackShow backShow = bodyObj.AddComponent<WeaponBackShow>();
        backShow.sprite1 = Add<SpriteRenderer>("BackWeapon1", objs[8].transform);
        backShow.sprite2 = Add<SpriteRenderer>("BackWeapon2", objs[8].transform);
        if (gills)
        {
            bodyObj.AddComponent<SharkEnemy>();
            body.tails = new[] { Tail(species, root.transform, objs[8].transform, bodyObj.transform) };
        }

        body.speciesName = species;
        body.team = "badguys";
        body.isAlive = true;
        body.health = health;
        body.dyingStateTreshold = health * 0.3f;
        body.healthRegen = 2;
        body.maxSpeed = maxSpeed;
        body.runForce = runForce;
        body.jumpForce = jumpForce;   // the menu's base is 100; on a mass of 8 it jumps at 12.5
        body.flipSpeed = 1;
        // No flip under way: a body placed just above the ground lands on its feet.
        body.flipTime = -1;
        body.slowdownMult = 0.8f;
        body.swimSpeed = swimSpeed;
        body.oxygenUseMult = oxygenUse;
        body.isRobot = robot;
        body.swappable = true;
        body.swapUnlockIndex = System.Math.Max(0, System.Array.FindIndex(MenuSpecies, x => x.name == species));
        body.enemyDescription = species + ": " + health + " health.";
        body.afterSwapTip = "You are now a " + species + ".";
        body.desiredStartWep = Resources.Load<WeaponPreset>("Weapons/Pistol");
        body.weapons = new List<WeaponPreset> { null, null, null };
        body.weaponAmmos = new List<int> { 0, 0, 0 };
        body.weapons[body.desiredStartWep.slot] = body.desiredStartWep;
        body.weaponAmmos[body.desiredStartWep.slot] = body.desiredStartWep.magSize;
        body.ammoAmount = new List<int> { 24, 30, 0, 0, 0 };
        body.bloodColor = robot ? new Color(0.2f, 0.2f, 0.2f) : new Color(0.6f, 0, 0);
        body.furColor = Color.white;
        body.baseBreathingCooldown = 3;
        body.gaspPitch = 1;
        body.minFallSpeedDamage = 14;
        body.fallDamagePerUnit = 4;
        body.painNoises = new List<AudioClip> { Clip("Sounds/Voice/" + species + "Pain1"), Clip("Sounds/Voice/" + species + "Pain2") };
        body.deathNoises = new List<AudioClip> { Clip("Sounds/Voice/" + species + "Death1") };
        body.headshotSound = Clip("Sounds/Headshot");
        body.BodyAnimator = bodyAnim;
        body.ArmsAnimator = armsAnimT.GetComponent<Animator>();
        body.Arms = arms;
        body.ClimbAnim = "PlayerClimb";
        body.bodyTransform = bodyObj.transform;
        body.headTransform = objs[0].transform;
        body.mainTorso = objs[8].GetComponent<Rigidbody2D>();
        body.gunTransform = gun.transform;
        body.gunAnimTransform = gunAnim.transform;

        AIScript ai = root.AddComponent<AIScript>();
        root.AddComponent<SusnessShow>();
        ai.body = body;
        ai.weapon = weapon;
        face.ai = ai;
        ai.wantedDistance = 8;
        ai.wantedDistanceDeviation = 2;
        ai.wantedDistanceSpeed = 1;
        ai.randomDistanceOffset = 1.5f;
        ai.timeBetweenJumpMin = 2;
        ai.timeBetweenJumpMax = 6;
        ai.aimDeviation = 0.5f;
        ai.susnessMult = 1;
        ai.randomizeWeaponOnStart = randomWeapon;
        ai.minPower = 0;
        ai.maxPower = 2;
        ai.retreatHealth = health * 0.4f;
        ai.shootChance = 0.5f;
        ai.firstShotTime = 1;
        ai.crouchChance = 0.1f;
        ai.threatMusicAmount = 0.4f;
        return root;
    }

    /// <summary>A tail as BodyScript and CustJoint walk it: a CustJoint object (outside the body, so
    /// the body's flip leaves it alone) that trails the torso, its first child the tail base, and
    /// under that the jointed segments, each hinged to the one before.</summary>
    static Transform Tail(string species, Transform root, Transform torso, Transform body)
    {
        GameObject g = Obj("Tail", root);
        g.transform.position = torso.TransformPoint(new Vector3(-0.15f, -0.1f));
        CustJoint joint = g.AddComponent<CustJoint>();
        joint.transConnect = torso;
        joint.scaleObj = body;
        joint.updateSpeed = 10;
        Transform parent = g.transform;
        for (int i = 0; i < 4; i++)
        {
            GameObject seg = Obj("TailSegment" + i, parent, typeof(SpriteRenderer), typeof(Rigidbody2D), typeof(BoxCollider2D));
            seg.transform.localPosition = new Vector3(i == 0 ? 0 : -0.15f, 0);
            seg.GetComponent<SpriteRenderer>().sprite = Art("Characters/" + species + "/Tail" + i);
            seg.GetComponent<Rigidbody2D>().mass = 0.2f;
            seg.GetComponent<BoxCollider2D>().size = new Vector2(0.15f, 0.1f);
            HingeJoint2D hinge = seg.AddComponent<HingeJoint2D>();
            hinge.anchor = new Vector2(0.075f, 0);
            if (i > 0) hinge.connectedBody = parent.GetComponent<Rigidbody2D>();
            parent = seg.transform;
        }
        return g.transform;
    }

    static DismemberManager Dismember(GameObject limb, BodyScript body, LimbScript[] limbs, int[] takes, bool lethal, bool deHead)
    {
        DismemberManager dm = limb.AddComponent<DismemberManager>();
        dm.body = body;
        dm.damageReq = deHead ? 60 : 45;
        dm.damageFall = 4;
        dm.lethal = lethal;
        dm.doDeHead = deHead;
        dm.dismemberLimbs = System.Array.ConvertAll(takes, i => limbs[i]);
        dm.dismemberJoint = new Joint2D[] { limb.GetComponent<HingeJoint2D>() };
        dm.dismemberRender = new[] { limb.GetComponent<SpriteRenderer>() };
        dm.dismemberSprites = new[] { Art("Characters/Gore/" + limb.name + "Cut") };
        return dm;
    }

    // ---- small prefabs ----

    static GameObject Particles(string name)
    {
        GameObject g = Obj(name, null, typeof(ParticleSystem));
        g.AddComponent<ParticleSystemRenderer>();
        return g;
    }

    static GameObject WorldText(string name)
    {
        GameObject g = Obj(name);
        g.AddComponent<TextMeshPro>();
        return g;
    }

    static GameObject DamageNumberPrefab()
    {
        GameObject g = WorldText("DamageNumber");
        g.AddComponent<DamageNumber>();
        return g;
    }

    static GameObject PickupWeaponPrefab()
    {
        GameObject g = Obj("PickupWeapon", null, typeof(SpriteRenderer), typeof(Rigidbody2D), typeof(BoxCollider2D));
        g.layer = 9;
        g.AddComponent<DroppedWeapon>();
        return g;
    }

    static GameObject RocketPrefab()
    {
        GameObject g = Obj("Rocket", null, typeof(SpriteRenderer), typeof(ParticleSystem), typeof(AudioSource));
        RocketProjectile r = g.AddComponent<RocketProjectile>();
        r.objOnDestroy = Particles("RocketSmoke");
        r.moveSpeed = 12;
        r.moveSpeedSpeedUp = 10;
        r.range = 3;
        r.force = 30;
        r.damage = 80;
        r.fireAmount = 3;
        r.sound = Clip("Sounds/Explosion");
        return g;
    }

    static GameObject ScarfPrefab()
    {
        GameObject g = Obj("Scarf", null, typeof(LineRenderer));
        ScarfPhysics s = g.AddComponent<ScarfPhysics>();
        s.pointRenderer = g.GetComponent<LineRenderer>();
        s.pointAmount = 8;
        s.maxDistance = 0.08f;
        s.maxVelocity = 20;
        s.springStrength = 40;
        s.speedDamp = 2;
        return g;
    }

    /// <summary>A drivable kart: VehicleBase on the root, the chassis (mainPart, the seat and the
    /// engine on it) and two wheels as VehicleParts on the Ground layer, the engine and brake sounds
    /// and the three smoke stages.</summary>
    static GameObject GoKartPrefab()
    {
        GameObject g = Obj("GoKart");
        VehicleBase v = g.AddComponent<VehicleBase>();
        v.vehicleName = "Go-Kart";
        v.health = 500;
        v.wheelAccel = 40;
        v.wheelHighSpeedAccel = 20;
        v.wheelHighSpeedTresh = 900;
        v.maxSpeed = 1500;
        v.upPush = 0.6f;
        v.engineIdlePitch = 0.8f;
        v.enginePitchPerWheelSpeed = 0.001f;
        v.engineVolActive = 0.6f;
        v.engineVolIdle = 0.3f;
        v.impactDamageMult = 1;
        v.crashSound = Clip("Sounds/Crash");
        v.explodeSound = Clip("Sounds/ExplosionBad");
        v.objOnExplode = Resources.Load<GameObject>("Spawnables/VehicleExplosion");
        v.engineSound = Sound("EngineSound", g.transform, "Sounds/Engine", true);
        v.brakeSound = Sound("BrakeSound", g.transform, "Sounds/Brake", true);
        v.miniSmoke = Particles("MiniSmoke").GetComponent<ParticleSystem>();
        v.bigSmoke = Particles("BigSmoke").GetComponent<ParticleSystem>();
        v.fireSmoke = Particles("FireSmoke").GetComponent<ParticleSystem>();
        foreach (ParticleSystem ps in new[] { v.miniSmoke, v.bigSmoke, v.fireSmoke }) ps.transform.SetParent(g.transform, false);
        v.mainPart = KartPart("Chassis", g.transform, new Vector2(0, 0.6f), new Vector2(2, 0.5f), false);
        v.seatPos = Obj("Seat", v.mainPart.transform).transform;
        v.seatPos.localPosition = new Vector3(-0.2f, 0.9f);
        v.enginePos = Obj("Engine", v.mainPart.transform).transform;
        v.enginePos.localPosition = new Vector3(-0.8f, 0.2f);
        v.wheels = new[] { KartPart("BackWheel", g.transform, new Vector2(-0.7f, 0.3f), new Vector2(0.6f, 0.6f), true), KartPart("FrontWheel", g.transform, new Vector2(0.7f, 0.3f), new Vector2(0.6f, 0.6f), true) };
        KartPennant(v);
        return g;
    }

    static VehiclePart KartPart(string name, Transform parent, Vector2 at, Vector2 size, bool wheel)
    {
        GameObject g = Obj(name, parent, typeof(SpriteRenderer), typeof(Rigidbody2D));
        g.layer = 6;
        g.transform.localPosition = at;
        g.GetComponent<SpriteRenderer>().sprite = Art("Vehicles/GoKart" + name);
        Rigidbody2D rb = g.GetComponent<Rigidbody2D>();
        rb.mass = wheel ? 2 : 20;
        if (wheel)
        {
            // A round wheel on an axle of the chassis: spun by VehicleBase, it rolls the kart.
            g.AddComponent<CircleCollider2D>().radius = size.x / 2;
            g.AddComponent<HingeJoint2D>().connectedBody = parent.Find("Chassis").GetComponent<Rigidbody2D>();
        }
        else
        {
            g.AddComponent<BoxCollider2D>().size = size;
            rb.freezeRotation = true;
        }
        VehiclePart part = g.AddComponent<VehiclePart>();
        part.isWheel = wheel;
        part.health = wheel ? 150 : 300;
        return part;
    }

    // ---- the base of every game scene ----

    /// <summary>
    /// What every game scene holds: the camera (CameraFollow, post-processing Volume), ErrorDetector,
    /// EventSystem, ResourceManager, GameManager with its pause menu, the screen effects and the
    /// music, the player with its HUD and the body the scene holds for it at playerSpawn, and the
    /// MissionManager with its canvas and camera points (progressToSet and missionIndexToLoad are
    /// what finishing gives). The level (ground, enemies, triggers) is the caller's.
    /// </summary>
    public static GameParts GameBase(Vector2 playerSpawn, int progressToSet = 0, int missionIndexToLoad = 0, bool canGoToEditor = false)
    {
        GameParts parts = new GameParts();
        SceneBase();

        // The camera: followed by CameraFollow, its first child the screen overlay.
        Camera cam = MainCamera(playerSpawn);
        parts.camera = cam;
        Obj("Overlay", cam.transform, typeof(SpriteRenderer));
        CameraFollow follow = cam.gameObject.AddComponent<CameraFollow>();
        follow.dampTime = 5;
        follow.screenCrackSound = Clip("Sounds/ScreenCrack");
        Volume volume = cam.gameObject.AddComponent<Volume>();
        volume.profile = ScriptableObject.CreateInstance<VolumeProfile>();
        volume.profile.Add<Bloom>();
        volume.profile.Add<FilmGrain>();
        volume.profile.Add<Tonemapping>();
        volume.profile.Add<WhiteBalance>();
        cam.gameObject.AddComponent<UnityEngine.Experimental.Rendering.Universal.PixelPerfectCamera>();

        BuildGameManager(canGoToEditor);
        Add<ScreenFXManager>("ScreenFXManager");
        BuildMusic();

        parts.body = SceneBody(playerSpawn);
        parts.player = BuildPlayer(parts.body);
        parts.mission = BuildMissionManager(progressToSet, missionIndexToLoad, playerSpawn);
        parts.camPoints = parts.mission.transform.GetChild(1);
        return parts;
    }

    /// <summary>The body placed in the scene for the player, a character prefab as the scene holds
    /// it: the player's team, and the pickup prompt that GameManager.Switch hands to the
    /// spawned body.</summary>
    static BodyScript SceneBody(Vector2 at)
    {
        GameObject g = (GameObject)Object.Instantiate(Resources.Load<GameObject>("Enemies/HumanEnemy"), at, Quaternion.identity);
        g.name = "PlayerBody";
        // The player's body has no brain and no voice.
        Object.DestroyImmediate(g.GetComponent<AIScript>());
        Object.DestroyImmediate(g.GetComponentInChildren<Chatter>());
        Object.DestroyImmediate(g.GetComponent<SusnessShow>());
        BodyScript body = g.GetComponentInChildren<BodyScript>();
        body.team = "goodguys";
        body.isPlayer = true;
        // A placeholder: switched out at start, it leaves no weapon behind.
        body.dropWeapon = false;
        BodyWepPickup pickup = body.GetComponent<BodyWepPickup>();
        pickup.pickupSprite = Add<SpriteRenderer>("PickupPrompt");
        pickup.pickupSprite.sprite = Art("UI/KeyV");
        GameObject outline = Obj("PickupOutline");
        Add<SpriteRenderer>("Outline", outline.transform);
        outline.SetActive(false);
        pickup.outlineObj = outline;
        return body;
    }

    static void BuildGameManager(bool canGoToEditor)
    {
        GameObject g = Obj("GameManager");
        GameManager gm = g.AddComponent<GameManager>();
        AudioSource deathStop = g.AddComponent<AudioSource>();
        deathStop.clip = Clip("Sounds/DeathStop");
        deathStop.playOnAwake = false;
        gm.canGoToEditor = canGoToEditor;
        gm.gameType = 0;
        gm.swapAmount = 2;
        gm.unarmedWep = UnarmedPreset();
        gm.whiteMat = Resources.Load<Material>("WhiteMat");
        gm.deathBlackBack = Resources.Load<GameObject>("Spawnables/DeathBlackBack");
        gm.deathSplash = Resources.Load<GameObject>("Spawnables/DeathSplash");
        gm.swapTip = Resources.Load<GameObject>("Spawnables/SwapTip");
        gm.dmgGradient = new Gradient();
        gm.playerDmgGradient = new Gradient();
        gm.pauseMenuQuotes = PauseQuotes();

        // Weather: the rain maker with its two particle systems, the snow with its child, the fog.
        RainScript2D rain = Add<RainScript2D>("Rain");
        rain.RainFallParticleSystem = Particles("RainFall").GetComponent<ParticleSystem>();
        rain.RainFallParticleSystem.transform.SetParent(rain.transform, false);
        rain.RainExplosionParticleSystem = Particles("RainExplosion").GetComponent<ParticleSystem>();
        rain.RainExplosionParticleSystem.transform.SetParent(rain.transform, false);
        gm.rain = rain;
        gm.snow = Particles("Snow").GetComponent<ParticleSystem>();
        Particles("SnowNear").transform.SetParent(gm.snow.transform, false);
        gm.fogSprite = Add<SpriteRenderer>("Fog");
        Add<SpriteRenderer>("FogNear", gm.fogSprite.transform);
        Add<SpriteRenderer>("FogFar", gm.fogSprite.transform);

        // The pause menu, on its own canvas.
        Canvas canvas = Canvas("GameCanvas");
        gm.charUnlockText = Text("CharUnlockText", canvas.transform, "New character unlocked!");
        GameObject pause = Image("PauseMenu", canvas.transform).gameObject;
        gm.pauseMenu = pause;
        gm.pauseMenuText = Text("PauseQuote", pause.transform);
        gm.killsText = Text("PauseKills", pause.transform);
        gm.deathsText = Text("PauseDeaths", pause.transform);
        gm.shotsText = Text("PauseShots", pause.transform);
        Button("Resume", pause.transform, gm.UnPause);
        Button("Restart", pause.transform, gm.Restart);
        Button("MainMenu", pause.transform, gm.MainMenu);
        Button("BackToEditor", pause.transform, gm.BackToEditor).gameObject.SetActive(canGoToEditor);
        Button("Quit", pause.transform, gm.QuitGame);
        gm.musicVolSlider = Slider("MusicVolume", pause.transform, 0, 1, v => gm.MusicVolumeChanged());
        gm.masterVolSlider = Slider("MasterVolume", pause.transform, 0, 1, v => gm.MasterVolumeChanged());
        pause.SetActive(false);
    }

    /// <summary>The empty-handed weapon the GameManager gives a body with nothing in its hands.</summary>
    static WeaponPreset UnarmedPreset()
    {
        WeaponPreset w = ScriptableObject.CreateInstance<WeaponPreset>();
        w.name = "Unarmed";
        w.IdleAnim = Resources.Load<AnimationClip>("Anims/UnarmedIdle");
        w.FireAnim = Resources.Load<AnimationClip>("Anims/UnarmedIdle");
        w.ReloadAnim = Resources.Load<AnimationClip>("Anims/UnarmedIdle");
        w.aimSpeed = 8;
        w.recoilRevovery = 5;
        w.magSize = 0;
        w.bulletAmount = 1;
        return w;
    }

    /// <summary>Both music players: the simple one (MusicManager) with its clip lists and the
    /// layered one (NewMusicManager) with a combat track; the "simpleMusic" setting picks.</summary>
    static void BuildMusic()
    {
        MusicManager mm = Add<MusicManager>("MusicManager");
        mm.ambientClips.Add(Music("Ambient", new[] { 0f, 40f, 80f }));
        mm.fightClips.Add(Music("Fight", new[] { 0f, 30f }));
        mm.dyingClips.Add(Music("Dying", null));
        mm.deadClips.Add(Music("Dead", null));
        mm.finishClips.Add(Music("FinishLow", null));
        mm.finishClips.Add(Music("FinishMid", null));
        mm.finishClips.Add(Music("FinishHigh", null));

        NewMusicManager nm = Add<NewMusicManager>("NewMusicManager");
        nm.combatTracks = new[] { Track("Combat") };
        nm.scaryTrack = Track("Scary");
    }

    static MusicClip Music(string name, float[] startTimes)
    {
        MusicClip c = ScriptableObject.CreateInstance<MusicClip>();
        c.name = name;
        c.trackName = name;
        c.clip = Clip("Music/" + name);
        c.clip.length = 120;   // a track two minutes long, past its last section
        c.startTimes = startTimes ?? new float[0];
        return c;
    }

    static ProcTrack Track(string name)
    {
        return new ProcTrack
        {
            name = name,
            volume = 1,
            // The same stems in two layer orders: ShuffleLayers picks one when the music falls silent.
            progressions = new[] { new Progression { Clips = new[] { Clip("Music/" + name + "Bass"), Clip("Music/" + name + "Drums"), Clip("Music/" + name + "Lead") } },
                new Progression { Clips = new[] { Clip("Music/" + name + "Drums"), Clip("Music/" + name + "Bass"), Clip("Music/" + name + "Lead") } } },
        };
    }

    /// <summary>The player: PlayerScript with its HUD canvas (child "PlayerCanvas"), the aim and
    /// levitation lines, the prompts and its sounds.</summary>
    static PlayerScript BuildPlayer(BodyScript sceneBody)
    {
        GameObject g = Obj("Player");
        PlayerScript p = g.AddComponent<PlayerScript>();
        p.bodyScript = sceneBody;
        p.goodColor = new Color(0, 1, 0);
        p.normalColor = Color.white;
        p.badColor = Color.red;
        p.noneColor = new Color(0.5f, 0.5f, 0.5f);
        p.healthGradient = new Gradient();
        p.levitGradient = new Gradient();
        p.levitBlockedGradient = new Gradient();
        p.healthSaturationCurve = new AnimationCurve(new Keyframe(0, -100), new Keyframe(1, 0));
        p.oxygenSaturationCurve = new AnimationCurve(new Keyframe(0, -100), new Keyframe(1, 0));
        p.konamisequence = new[] { KeyCode.UpArrow, KeyCode.UpArrow, KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.LeftArrow, KeyCode.RightArrow, KeyCode.LeftArrow, KeyCode.RightArrow, KeyCode.B, KeyCode.A };
        p.observersequence = new[] { KeyCode.O, KeyCode.B, KeyCode.S, KeyCode.E, KeyCode.R, KeyCode.V, KeyCode.E };
        PlazmaAssets(p);
        p.flatLine = Art("UI/FlatLine");
        p.emptyWep = Art("UI/EmptyWeapon");
        p.emptyAmmo = Art("UI/EmptyAmmo");
        p.ammoImages = new[] { Art("UI/AmmoMini"), Art("UI/AmmoNormal"), Art("UI/AmmoHeavy"), Art("UI/AmmoEnergy"), Art("UI/AmmoExplosive") };
        // Damage dealt fills the slow-motion bar (0 to 10); a level starts with some in it.
        p.slowmoBar = 3;
        p.slowmoSound = Clip("Sounds/Slowmo");
        p.unslowmoSound = Clip("Sounds/Unslowmo");
        p.levitImage = Art("UI/Levitate");
        p.slowmoImage = Art("UI/Slowmo");
        p.rozaMaterial = Resources.Load<Material>("RozaMaterial");
        p.rozaUnlit = Resources.Load<Material>("RozaUnlit");
        p.rozaFontAsset = Resources.Load<TMP_FontAsset>("Fonts/Roza");

        p.heartbeatSource = Sound("Heartbeat", g.transform, "Sounds/Heartbeat", true);
        p.windSource = Sound("Wind", g.transform, "Sounds/Wind", true);
        p.slowmoSource = Sound("SlowmoSource", g.transform, null, false);
        p.tinnitus = Sound("Tinnitus", g.transform, "Sounds/Tinnitus", true);
        p.tinnitus.playOnAwake = false;

        p.crossLine = Add<LineRenderer>("CrossLine", g.transform);
        p.levitLine = Add<LineRenderer>("LevitLine", g.transform);
        p.levitLine.gameObject.SetActive(false);
        p.buttonOutline = Add<SpriteRenderer>("ButtonOutline", g.transform);
        p.buttonKeyIcon = Add<SpriteRenderer>("ButtonKeyIcon", g.transform);
        p.vehicleKeyIcon = Add<SpriteRenderer>("VehicleKeyIcon", g.transform);
        p.observer = Add<SpriteRenderer>("Observer", g.transform).transform;
        p.observer.position = new Vector3(0, 1000);

        // The HUD.
        Canvas canvas = Canvas("PlayerCanvas", g.transform);
        p.mainCanvas = canvas;
        Transform c = canvas.transform;
        p.moveCanvasRect = (RectTransform)UI("MoveCanvas", c).transform;
        Transform m = p.moveCanvasRect;
        p.damageOverlay = Image("DamageOverlay", m);
        p.healthText = Text("HealthText", m);
        p.staminaText = Text("StaminaText", m);
        p.statusText = Text("StatusText", m);
        Transform heart = UI("HeartBeat", m).transform;
        p.heartBeatBackground = Image("HeartBeatBackground", heart);
        p.heartBeatBackground.sprite = Art("UI/HeartBeat");
        p.heartBeatImg = Image("HeartBeatImage", heart);
        p.heartBeatLine = (RectTransform)UI("HeartBeatLine", heart).transform;

        // Ammo: the magazine, the weapon name, the three slots and the reserve per ammo type.
        p.ammoText = Text("AmmoText", m);
        p.maxAmmoText = Text("MaxAmmoText", m);
        p.weaponNameText = Text("WeaponNameText", m);
        p.curWeaponMenu = (RectTransform)UI("CurrentWeapon", m).transform;
        p.weaponImgs = new Image[3];
        p.weaponBackImgs = new Image[3];
        p.wepAmmoTypeImg = new Image[3];
        for (int i = 0; i < 3; i++)
        {
            Image slot = Image("WeaponSlot" + i, m);
            ((RectTransform)slot.transform).anchoredPosition = new Vector2(-300 + i * 120, -480);
            p.weaponImgs[i] = slot;
            p.weaponBackImgs[i] = Image("WeaponSlotBack" + i, slot.transform);
            p.wepAmmoTypeImg[i] = Image("WeaponAmmoType" + i, slot.transform);
        }
        p.ammoTrans = (RectTransform)UI("AmmoPanel", m).transform;
        p.ammoTexts = new List<TextMeshProUGUI>();
        p.ammoAmountImages = new Image[5];
        for (int i = 0; i < 5; i++)
        {
            p.ammoTexts.Add(Text("AmmoReserve" + i, p.ammoTrans));
            p.ammoAmountImages[i] = Image("AmmoReserveIcon" + i, p.ammoTrans);
        }
        p.reloadBar = Image("ReloadBar", m);
        p.reloadText = Text("ReloadText", m, "RELOAD").gameObject;
        p.reloadText.SetActive(false);

        // Crosshair: its four lines, the dot where the gun points.
        p.crosshair = (RectTransform)UI("Crosshair", m).transform;
        p.crossHairLines = new RectTransform[4];
        for (int i = 0; i < 4; i++) p.crossHairLines[i] = (RectTransform)Image("CrosshairLine" + i, p.crosshair).transform;
        p.crossDot = (RectTransform)Image("CrossDot", m).transform;

        // Limb damage, oxygen, slow motion, mouse-over.
        p.limbImages = new Image[4];
        for (int i = 0; i < 4; i++) p.limbImages[i] = Image("LimbIcon" + i, m);
        p.lungRect = (RectTransform)UI("LungPanel", m).transform;
        p.lungBackImage = Image("LungBack", p.lungRect);
        p.lungImage = Image("LungImage", p.lungRect);
        p.slowmoText = Text("SlowmoText", m);
        p.slowmoBarImage = Image("SlowmoBar", m);
        p.powerBackImage = Image("PowerBack", m);
        p.powerImage = Image("PowerImage", m);
        GameObject slowmoPanel = UI("SlowmoActive", m);
        p.secondarySlowmoBarImage = Image("SlowmoBarSecondary", slowmoPanel.transform);
        slowmoPanel.SetActive(false);
        p.mouseOverUi = (RectTransform)UI("MouseOver", c).transform;
        p.mouseOverText = Text("MouseOverText", p.mouseOverUi);

        // Death and swap.
        p.deathNoise = Image("DeathNoise", c);
        p.deathText = Text("DeathText", c, "YOU DIED").gameObject;
        p.deathText.SetActive(false);
        GameObject swapPanel = UI("SwapPanel", c);
        p.swapText = Text("SwapText", swapPanel.transform);
        swapPanel.SetActive(false);
        p.reformText = Text("ReformText", c, "Press R to regrow").gameObject;
        p.reformText.SetActive(false);
        p.debugText = Text("DebugText", c, "DEBUG MODE").gameObject;
        p.debugText.SetActive(false);
        BloodBars blood = Add<BloodBars>("BloodBars", c);
        blood.bloodImg = new[] { Image("BloodLeft", blood.transform), Image("BloodRight", blood.transform) };
        blood.constTreshold = 20;
        blood.body = sceneBody;
        return p;
    }

    static AudioSource Sound(string name, Transform parent, string clip, bool loop)
    {
        AudioSource s = Add<AudioSource>(name, parent);
        if (clip != null) s.clip = Clip(clip);
        s.loop = loop;
        s.outputAudioMixerGroup = Mixer();
        return s;
    }

    /// <summary>The mission's manager: child 0 its canvas (counter, timer, finish screen, fade),
    /// child 1 the camera points of the finish tour.</summary>
    static MissionManager BuildMissionManager(int progressToSet, int missionIndexToLoad, Vector2 at)
    {
        GameObject g = Obj("MissionManager");
        Canvas canvas = Canvas("MissionCanvas", g.transform);
        Transform points = Obj("CameraPoints", g.transform).transform;
        Obj("CamPoint", points).transform.position = at + new Vector2(0, 3);
        MissionManager mm = g.AddComponent<MissionManager>();
        mm.progressToSet = progressToSet;
        mm.missionIndexToLoad = missionIndexToLoad;
        Transform c = canvas.transform;
        mm.killsText = Text("EnemiesText", c);
        mm.ingameTimeText = Text("TimerText", c);
        mm.scoreText = Text("ScoreText", c);
        mm.comboText = Text("ComboText", c);
        mm.blackImg = Image("FinishFade", c);
        mm.blackImg.color = new Color(0, 0, 0, 0);
        mm.blackImg.gameObject.SetActive(false);
        GameObject finish = UI("FinishScreen", c);
        mm.finishScreen = finish;
        Transform f = finish.transform;
        mm.missionCompleteText = Text("MissionCompleteText", f, "MISSION COMPLETE");
        mm.finalPtsText = Text("FinalPointsText", f);
        mm.finalKillsText = Text("FinalKillsText", f);
        mm.finalRankText = Text("FinalRankText", f);
        mm.finalToNextText = Text("FinalToNextText", f);
        mm.timeText = Text("FinalTimeText", f);
        mm.damageText = Text("DamageRatioText", f);
        mm.shotsText = Text("AccuracyText", f);
        mm.headshotsText = Text("HeadshotText", f);
        mm.performanceText = Text("PerformanceText", f);
        Text("ReturnHint", f, "Press Return to go back");
        finish.SetActive(false);
        mm.rankColors = new[] { new Color(0.5f, 0.5f, 0.5f), new Color(0, 1, 0), Color.cyan, new Color(0, 0, 1), new Color(1, 0.92f, 0.016f), new Color(1, 0, 1), Color.red };
        return mm;
    }

    // ---- the mission ----

    /// <summary>A piece of level ground: a box on the Ground layer. Not "Replacable", the tag of
    /// unit tiles, whose boxes the konami code sets to one tile.</summary>
    public static GameObject Ground(string name, Vector2 center, Vector2 size)
    {
        GameObject g = Obj(name, null, typeof(SpriteRenderer));
        g.layer = 6;
        g.transform.position = center;
        SpriteRenderer sr = g.GetComponent<SpriteRenderer>();
        sr.sprite = Art("Building/Tile");
        sr.drawMode = SpriteDrawMode.Tiled;
        sr.size = size;
        g.AddComponent<BoxCollider2D>().size = size;
        g.AddComponent<SurfaceType>().type = SType.Pavement;
        return g;
    }

    /// <summary>
    /// "Mission1": a street 90 units long, walled at both ends. The player starts at x 0. Behind,
    /// to the left: a button (x -3) that opens a door (x -6), and a go-kart (x -9). Ahead: a crate (x 3), a
    /// knee-high ledge (x 8), a pool of water 3 deep that cuts the street (x 11 to 15) with a
    /// shark in it, two enemies (x 18 and 34), and at x 60 a zone that activates the
    /// SpecialTrigger that finishes the mission.
    /// </summary>
    static void BuildMission1()
    {
        // Finishing raises progress to 1 (unlocking the next mission) and reopens the level
        // select at the next mission (index 1).
        GameParts parts = GameBase(new Vector2(0, 0.8f), 1, 1);
        Add<UnityEngine.Experimental.Rendering.Universal.Light2D>("Global Light 2D");
        Ground("Street", new Vector2(-2, -0.5f), new Vector2(26, 1));
        Ground("StreetFar", new Vector2(45, -0.5f), new Vector2(60, 1));
        Ground("WallLeft", new Vector2(-15.5f, 4), new Vector2(1, 10));
        Ground("WallRight", new Vector2(75.5f, 4), new Vector2(1, 10));
        Ground("Ledge", new Vector2(8.5f, 0.5f), new Vector2(2, 1));
        // The pool between the two streets, 3 deep.
        Ground("PoolFloor", new Vector2(13, -3.5f), new Vector2(6, 1));
        Ground("PoolWallLeft", new Vector2(10.5f, -2), new Vector2(1, 3));
        Ground("PoolWallRight", new Vector2(15.5f, -2), new Vector2(1, 3));

        GameObject button = Place("Obstacles/Button", new Vector2(-3, 0.6f));
        button.GetComponent<ButtonScript>().id = 2;
        GameObject door = Place("Obstacles/Door", new Vector2(-6, 1.5f));
        door.GetComponentInChildren<DoorScript>().id = 2;
        Place("Vehicles/GoKart", new Vector2(-10, 0));
        Place("Obstacles/Crate", new Vector2(3, 0.5f));
        ExplosivesYard();
        CombatYard();
        // Its water stands a unit below the street: a hop out of it does not clear the edge, so
        // a swimmer climbs out.
        GameObject water = Place("Building/Water", new Vector2(13, -2));
        water.GetComponent<SpriteRenderer>().size = new Vector2(4, 2);
        water.GetComponent<BoxCollider2D>().size = new Vector2(4, 2);
        water.GetComponent<BuoyancyEffector2D>().surfaceLevel = 1;

        Enemy("Enemies/SharkEnemy", new Vector2(13, -1.5f));
        Enemy("Enemies/Enemy", new Vector2(18, 0.8f));
        Enemy("Enemies/Enemy", new Vector2(34, 0.8f));

        EndZone(60, parts);
    }

    /// <summary>The second mission: a street 40 units long, walled at both ends, an ally behind
    /// the player (x -3) that a MakeFollower marker makes follow the player, one enemy (x 12) and
    /// the end zone.</summary>
    static void BuildMission2()
    {
        GameParts parts = GameBase(new Vector2(0, 0.8f), 2, 1);
        Add<UnityEngine.Experimental.Rendering.Universal.Light2D>("Global Light 2D");
        Ground("Street", new Vector2(15, -0.5f), new Vector2(40, 1));
        Ground("WallLeft", new Vector2(-5.5f, 4), new Vector2(1, 10));
        Ground("WallRight", new Vector2(35.5f, 4), new Vector2(1, 10));
        Enemy("Enemies/Enemy", new Vector2(-3, 0.8f)).GetComponentInChildren<BodyScript>().team = "goodguys";
        Place("Enemies/MakeFollower", new Vector2(-3, 0.8f));
        Enemy("Enemies/Enemy", new Vector2(12, 0.8f));
        EndZone(25, parts);
    }

    /// <summary>The end of a level: a one-shot zone, entered by the player's team, sends id 1 to
    /// every Activateable object, and the SpecialTrigger with id 1 (action 0) finishes the mission.</summary>
    static void EndZone(float x, GameParts parts)
    {
        GameObject zone = Obj("EndZone", null, typeof(BoxCollider2D));
        zone.tag = "Zone";
        zone.transform.position = new Vector2(x, 1.5f);
        zone.GetComponent<BoxCollider2D>().size = new Vector2(2, 3);
        zone.GetComponent<BoxCollider2D>().isTrigger = true;
        ActivateZoneScript az = zone.AddComponent<ActivateZoneScript>();
        az.id = 1;
        az.activateOnce = true;
        az.team = "goodguys";
        GameObject finish = Obj("FinishTrigger");
        finish.tag = "Activateable";
        finish.transform.position = zone.transform.position;
        SpecialTrigger st = finish.AddComponent<SpecialTrigger>();
        st.id = 1;
        st.action = 0;

        Obj("CamPointEnd", parts.camPoints).transform.position = new Vector2(x - 2, 3);
    }

    /// <summary>An enemy placed in a level: the character prefab, as a scene object.</summary>
    public static GameObject Enemy(string prefab, Vector2 at)
    {
        return Place(prefab, at);
    }

    /// <summary>A prefab placed in the scene at a point.</summary>
    public static GameObject Place(string prefab, Vector2 at)
    {
        GameObject g = (GameObject)Object.Instantiate(Resources.Load<GameObject>(prefab), at, Quaternion.identity);
        g.name = prefab.Substring(prefab.LastIndexOf('/') + 1);
        return g;
    }
}

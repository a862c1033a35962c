/*
 * Builds the play prefab for every level part and registers each under its part path with
 * Host.Prefab. Each builder returns a new GameObject with its layer, tag, sprite, collider, body
 * and script fields set, plus any children its script reads. Shared pieces keep the parts
 * consistent. Tile and TiledBox give building parts tiled sprites with boxes that follow their
 * size. Zone makes trigger boxes on the Ignore Raycast layer. Activateable and Tagged set the tags
 * that parts are recognised by.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Experimental.Rendering.Universal;
using UnityEngine.Rendering;
using UnityEngine.U2D;

/// <summary>
/// The play prefabs of the level parts: what LevelLoader instantiates for each part path (the
/// editor's "Editor/..." prefabs without "Editor/"), and the level-wide prefabs it adds (the ground
/// shape, the parallax background). Each holds the components LevelLoader configures and the
/// references and children their scripts read.
/// </summary>
public static class PartPrefabs
{
    /// <summary>
    /// Layer indices: 2 and 4 are Unity's built-in Ignore Raycast and Water layers, and 6 is the
    /// user layer called Ground here.
    /// </summary>
    const int IgnoreRaycast = 2, Water = 4, Ground = 6;

    public static void Register()
    {
        // Basic building parts.
        Host.Prefab("Building/WhiteTile", () => Tile("WhiteTile", Ground, "Replacable", SType.Pavement));
        // Differs from WhiteTile only in its tag and its surface type.
        Host.Prefab("Building/Platform", () => Tile("Platform", Ground, "Platform", SType.Wood));
        Host.Prefab("Building/BackWall", BackWall);
        Host.Prefab("Building/Lamp", Lamp);
        Host.Prefab("Building/Water", WaterPart);
        Host.Prefab("Building/MovingBelt", Belt);
        // A SpriteRenderer with no sprite assigned here.
        Host.Prefab("Building/GroundPoint", () => Marker("GroundPoint", typeof(GroundPoint), typeof(SpriteRenderer)));
        Host.Prefab("Building/GroundShape", GroundShape);
        Host.Prefab("Building/TileShadow", TileShadow);
        Host.Prefab("Building/Background/BackgroundParallax", Background);
        // Obstacles.
        Host.Prefab("Obstacles/Crate", () => Crate("Crate", 30f, 1f));
        // Door and QDoor share one builder. The flag adds the Q opener and its id.
        Host.Prefab("Obstacles/Door", () => Door(false));
        Host.Prefab("Obstacles/QDoor", () => Door(true));
        Host.Prefab("Obstacles/Button", ButtonPart);
        Host.Prefab("Obstacles/Saw", Saw);
        Host.Prefab("Obstacles/MiniCrateSpawner", MiniCrateSpawnerPart);
        // Enemies that are not bodies.
        Host.Prefab("Enemies/Drone", Drone);
        Host.Prefab("Enemies/WeaponChanger", () => Marker("WeaponChanger", typeof(EnemyWeaponChanger)));
        // Decor and markers.
        Host.Prefab("Decor/Text", TextPart);
        // Each marker's object name matches its tag.
        Host.Prefab("Misc/PlayerSpawn", () => Tagged("PlayerSpawn"));
        Host.Prefab("Misc/WepSpawn", () => Tagged("WepSpawn"));
        Host.Prefab("Misc/CamFinishPoint", () => Tagged("CamFinishPoint"));
        Host.Prefab("Misc/Volume", PostVolume);
        // Zones: trigger colliders that act on what enters.
        Host.Prefab("Triggers/ActivateZone", () => Zone("ActivateZone", typeof(ActivateZoneScript)));
        Host.Prefab("Triggers/PushZone", () => Zone("PushZone", typeof(PushZoneScript)));
        Host.Prefab("Triggers/KillZone", () => Zone("KillZone", typeof(KillZone)));
        Host.Prefab("Triggers/TeleportZone", TeleportZonePart);
        // The only zone that also gets a tag.
        Host.Prefab("Triggers/OxygenlessArea", () => { GameObject g = Zone("OxygenlessArea", typeof(OxygenlessArea)); g.tag = "Zone"; return g; });
        // Triggers: receivers of the "Activate" ids.
        Host.Prefab("Triggers/DelayedTrigger", () => Activateable("DelayedTrigger", typeof(DelayedTrigger)));
        Host.Prefab("Triggers/TimedTrigger", () => Activateable("TimedTrigger", typeof(TimedTrigger)));
        Host.Prefab("Triggers/GravityTrigger", () => Activateable("GravityTrigger", typeof(GravityTrigger)));
        Host.Prefab("Triggers/SpecialTrigger", () => Activateable("SpecialTrigger", typeof(SpecialTrigger)));
        Host.Prefab("Triggers/DoorPosChanger", () => Activateable("DoorPosChanger", typeof(DoorPosChanger)));
        Host.Prefab("Triggers/WeatherChanger", () => Activateable("WeatherChanger", typeof(WeatherChanger)));
    }

    // ---- pieces ----

    static GameObject Marker(string name, params Type[] components)
    {
        return Scenes.Obj(name, null, components);
    }

    static GameObject Tagged(string tag)
    {
        GameObject g = Scenes.Obj(tag);
        g.tag = tag;
        return g;
    }

    static GameObject Activateable(string name, Type script)
    {
        GameObject g = Marker(name, script);
        g.tag = "Activateable";
        return g;
    }

    static SpriteRenderer Sprite(GameObject g, string art, bool tiled)
    {
        SpriteRenderer sr = g.AddComponent<SpriteRenderer>();
        // Art paths get the "Sprites/" prefix. Tiled mode lets the size be stretched without
        // scaling the image.
        sr.sprite = Scenes.Art("Sprites/" + art);
        if (tiled) sr.drawMode = SpriteDrawMode.Tiled;
        return sr;
    }

    /// <summary>A box that follows its tiled sprite's size, as an auto-tiling collider does.</summary>
    static BoxCollider2D TiledBox(GameObject g, bool trigger = false)
    {
        BoxCollider2D box = g.AddComponent<BoxCollider2D>();
        // Every caller adds the tiled sprite before this box, so autoTiling has a SpriteRenderer
        // to follow.
        box.autoTiling = true;
        box.isTrigger = trigger;
        return box;
    }

    static GameObject Tile(string name, int layer, string tag, SType surface)
    {
        GameObject g = Scenes.Obj(name);
        g.layer = layer;
        g.tag = tag;
        // The art path comes from the name: "WhiteTile" loads "Sprites/Building/WhiteTile".
        Sprite(g, "Building/" + name, true);
        TiledBox(g);
        g.AddComponent<SurfaceType>().type = surface;
        return g;
    }

    static GameObject BackWall()
    {
        GameObject g = Scenes.Obj("BackWall");
        // A trigger box on Ignore Raycast that draws at sorting order -10, so it sits behind the
        // play space without being solid.
        g.layer = IgnoreRaycast;
        g.tag = "Backwall";
        SpriteRenderer sr = Sprite(g, "Building/BackWall", true);
        sr.sortingOrder = -10;
        TiledBox(g, true);
        return g;
    }

    /// <summary>The light on the root, the bulb at child(0) and its glow at child(0).child(0).</summary>
    static GameObject Lamp()
    {
        GameObject g = Scenes.Obj("Lamp");
        // The light sits on the root, with the bulb and its glow as the children the summary
        // gives.
        g.AddComponent<Light2D>();
        g.AddComponent<ColorLampTag>();
        GameObject bulb = Scenes.Obj("Bulb", g.transform);
        Sprite(bulb, "Building/LampBulb", false);
        Sprite(Scenes.Obj("Glow", bulb.transform), "Building/LampGlow", false);
        return g;
    }

    static GameObject WaterPart()
    {
        GameObject g = Scenes.Obj("Water");
        g.layer = Water;
        g.tag = "Water";
        // Tinted blue at half opacity.
        Sprite(g, "Building/Water", true).color = new Color(0.3f, 0.5f, 1f, 0.5f);
        TiledBox(g, true);
        // Water as dense as a body: what is in it neither sinks nor rises, and slows down.
        BuoyancyEffector2D buoyancy = g.AddComponent<BuoyancyEffector2D>();
        buoyancy.density = 1;
        buoyancy.linearDrag = 3;
        buoyancy.angularDrag = 3;
        WaterScript water = g.AddComponent<WaterScript>();
        // The splash is a separate object with no parent. The water script only holds a reference
        // to it.
        GameObject splash = Scenes.Obj("WaterSplash", null, typeof(ParticleSystem));
        water.SplashObject = splash;
        water.SplashSound = Scenes.Clip("Sounds/Splash");
        return g;
    }

    static GameObject Belt()
    {
        GameObject g = Scenes.Obj("MovingBelt");
        g.layer = Ground;
        Sprite(g, "Building/MovingBelt", true);
        TiledBox(g);
        // Kinematic, so physics never pushes the belt.
        g.AddComponent<Rigidbody2D>().isKinematic = true;
        g.AddComponent<MovingBelt>();
        return g;
    }

    static GameObject GroundShape()
    {
        // Only a polygon collider and a sprite shape controller, on the Ground layer. There is no
        // sprite or script.
        GameObject g = Scenes.Obj("GroundShape", null, typeof(PolygonCollider2D), typeof(SpriteShapeController));
        g.layer = Ground;
        return g;
    }

    static GameObject TileShadow()
    {
        GameObject g = Scenes.Obj("TileShadow");
        // Sixty-percent-opaque black at sorting order -1, just behind default-order sprites.
        SpriteRenderer sr = Sprite(g, "Building/TileShadow", true);
        sr.color = new Color(0, 0, 0, 0.6f);
        sr.sortingOrder = -1;
        return g;
    }

    /// <summary>Three layers that follow the camera by different amounts.</summary>
    static GameObject Background()
    {
        GameObject g = Scenes.Obj("BackgroundParallax");
        string[] names = { "Far", "Middle", "Near" };
        float[] amounts = { 0.9f, 0.75f, 0.5f };
        // i picks the layer's sorting order, its follow amount and its vertical offset. Far gets
        // order -100, amount 0.9 and y 2. Middle gets -99, 0.75 and 1. Near gets -98, 0.5 and 0,
        // so Near draws in front.
        for (int i = 0; i < names.Length; i++)
        {
            GameObject layer = Scenes.Obj(names[i], g.transform);
            Sprite(layer, "Building/Background/" + names[i], false).sortingOrder = -100 + i;
            Parallax p = layer.AddComponent<Parallax>();
            p.OriginToCameraAmount = amounts[i];
            p.offset = new Vector2(0, 2 - i);
        }
        return g;
    }

    // ---- obstacles ----

    static GameObject Crate(string name, float health, float mass)
    {
        GameObject g = Scenes.Obj(name);
        g.layer = Ground;
        Sprite(g, "Obstacles/" + name, false);
        // Mass picks the box size. A mass-1 crate gets a 1×1 box; the mass-0.5 mini crate gets
        // 0.5×0.5.
        g.AddComponent<BoxCollider2D>().size = Vector2.one * (mass < 1f ? 0.5f : 1f);
        g.AddComponent<Rigidbody2D>().mass = mass;
        g.AddComponent<SurfaceType>().type = SType.Wood;
        CrateScript crate = g.AddComponent<CrateScript>();
        crate.health = health;
        crate.dropWeaponMin = 0;
        crate.dropWeaponMax = 10;
        crate.crateHit = Scenes.Clip("Sounds/crateHit");
        crate.crateDestroy = Scenes.Clip("Sounds/crateDestroy");
        crate.scrapeSound = Scenes.Clip("Sounds/ScrapeSound");
        // An empty object named after the crate plus "Pieces", made at the scene root.
        crate.objOnDestroy = Scenes.Obj(name + "Pieces");
        g.AddComponent<ObjectUnloader>();
        return g;
    }

    /// <summary>
    /// The moving part (DoorScript, on a kinematic body, tagged Activateable) is a child, with the
    /// two points beside it under the root: point1 where it was placed, point2 where it opens to.
    /// </summary>
    static GameObject Door(bool openedByQ)
    {
        GameObject g = Scenes.Obj(openedByQ ? "QDoor" : "Door");
        GameObject body = Scenes.Obj("DoorBody", g.transform);
        body.layer = Ground;
        body.tag = "Activateable";
        SpriteRenderer sr = Sprite(body, "Obstacles/Door", true);
        // A 0.5 by 3 tiled door. The auto-tiling box takes the same size.
        sr.size = new Vector2(0.5f, 3f);
        TiledBox(body);
        body.AddComponent<Rigidbody2D>().isKinematic = true;
        AudioSource loop = body.AddComponent<AudioSource>();
        loop.clip = Scenes.Clip("Sounds/DoorLoop");
        loop.loop = true;
        DoorScript door = body.AddComponent<DoorScript>();
        // Both points are children of the root, not of the moving body, so they stay put while the
        // body moves between them. point2 is 3 units up in the root's space.
        door.point1 = Scenes.Obj("Point1", g.transform).transform;
        door.point2 = Scenes.Obj("Point2", g.transform).transform;
        door.point2.localPosition = new Vector3(0, 3, 0);
        door.followingFirstPoint = true;
        door.speed = 2;
        door.startSound = Scenes.Clip("Sounds/DoorStart");
        door.endSound = Scenes.Clip("Sounds/DoorEnd");
        // Only the Q variant gets id 69 and the QDoorOpen component.
        if (openedByQ)
        {
            door.id = 69;
            body.AddComponent<QDoorOpen>();
        }
        return g;
    }

    /// <summary>ButtonScript on the root; child(0) holds the sprite and the light it turns red.</summary>
    static GameObject ButtonPart()
    {
        GameObject g = Scenes.Obj("Button");
        Sprite(g, "Obstacles/ButtonBase", false);
        ButtonScript button = g.AddComponent<ButtonScript>();
        button.activateSound = Scenes.Clip("Sounds/Button");
        GameObject lit = Scenes.Obj("ButtonLight", g.transform);
        Sprite(lit, "Spawnables/buttonActive", false);
        // The light starts green.
        lit.AddComponent<Light2D>().color = new Color(0, 1, 0);
        return g;
    }

    /// <summary>The saw, a round blade, spins on a kinematic body; its sparks are child(0).</summary>
    static GameObject Saw()
    {
        GameObject g = Scenes.Obj("Saw");
        g.layer = Ground;
        Sprite(g, "Obstacles/Saw", false);
        g.AddComponent<CircleCollider2D>().radius = 1;
        g.AddComponent<Rigidbody2D>().isKinematic = true;
        // Sparks must stay the saw's first child.
        Scenes.Obj("Sparks", g.transform, typeof(ParticleSystem));
        SawScript saw = g.AddComponent<SawScript>();
        saw.damage = 20;
        saw.shockTime = 0.5f;
        saw.knockBack = 5;
        // Spins at 720 on a kinematic body, so physics never moves it.
        saw.rotSpeed = 720;
        saw.doSawSound = true;
        saw.hitSound = Scenes.Clip("Sounds/SawHit");
        saw.idleSound = Scenes.Clip("Sounds/SawIdle");
        saw.activeSound = Scenes.Clip("Sounds/SawActive");
        return g;
    }

    static GameObject MiniCrateSpawnerPart()
    {
        GameObject g = Scenes.Obj("MiniCrateSpawner");
        Sprite(g, "Obstacles/MiniCrateSpawner", false);
        // The spawn template is a mini crate built inline, with 8 health and a half-size box. It
        // is an object in its own right, not one of the registered prefabs.
        g.AddComponent<MiniCrateSpawner>().spawnPrefab = Crate("MiniCrate", 8f, 0.5f);
        g.AddComponent<ObjectUnloader>();
        return g;
    }

    // ---- enemies ----

    /// <summary>A hovering drone; its light goes out when it dies.</summary>
    static GameObject Drone()
    {
        GameObject g = Scenes.Obj("Drone");
        Sprite(g, "Enemies/Drone", false);
        g.AddComponent<BoxCollider2D>().size = new Vector2(1, 0.5f);
        // A dynamic body, unlike the kinematic saw, belt and door.
        g.AddComponent<Rigidbody2D>();
        AudioSource hum = g.AddComponent<AudioSource>();
        hum.clip = Scenes.Clip("Sounds/DroneHum");
        hum.loop = true;
        // Its only entry in deactiveOnDeath.
        GameObject light = Scenes.Obj("DroneLight", g.transform, typeof(Light2D));
        DroneScript drone = g.AddComponent<DroneScript>();
        // Starts at full health, 30 of 30.
        drone.health = drone.maxHealth = 30;
        drone.forceMult = 12;
        drone.sightRange = 12;
        drone.deadSprite = Scenes.Art("Sprites/DroneDead");
        drone.deactiveOnDeath = new[] { light };
        drone.impactSound = Scenes.Clip("Sounds/droneHit");
        drone.hitSound = Scenes.Clip("Sounds/Hit");
        drone.breakSound = Scenes.Clip("Sounds/droneBreak");
        return g;
    }

    // ---- decor, markers and zones ----

    /// <summary>A world text on a RectTransform child.</summary>
    static GameObject TextPart()
    {
        GameObject g = Scenes.Obj("Text");
        // The text sits on a RectTransform child named "Label", not on the root.
        Scenes.UI("Label", g.transform).AddComponent<TextMeshPro>();
        return g;
    }

    /// <summary>A post-processing volume whose 3D box LevelLoader sizes.</summary>
    static GameObject PostVolume()
    {
        // A 3D BoxCollider, not a 2D one.
        GameObject g = Scenes.Obj("Volume", null, typeof(BoxCollider));
        Volume v = g.AddComponent<Volume>();
        // Every build gets its own new, empty profile.
        v.profile = ScriptableObject.CreateInstance<VolumeProfile>();
        return g;
    }

    static GameObject Zone(string name, Type script)
    {
        GameObject g = Scenes.Obj(name);
        g.layer = IgnoreRaycast;
        // Trigger only, so whatever enters passes through.
        g.AddComponent<BoxCollider2D>().isTrigger = true;
        g.AddComponent(script);
        return g;
    }

    static GameObject TeleportZonePart()
    {
        GameObject g = Zone("TeleportZone", typeof(TeleportZone));
        // The Activateable tag is also set here, and teleportPoint is a child of the zone.
        g.tag = "Activateable";
        g.GetComponent<TeleportZone>().teleportPoint = Scenes.Obj("TeleportPoint", g.transform).transform;
        return g;
    }
}

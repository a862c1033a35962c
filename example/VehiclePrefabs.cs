using UnityEngine;

/// <summary>
/// Explosives, crates, vehicles and drones: the prefabs that explosions, breaking barrels,
/// wrecked vehicles and dying drones spawn, the explosive barrel, the kart's pennant, and the
/// explosives yard that the mission "Mission1" holds.
/// </summary>
public static partial class Scenes
{
    static partial void RegisterVehicles()
    {
        Host.Prefab("Obstacles/ExplosiveBarrel", ExplosiveBarrelPrefab);
        Host.Prefab("Spawnables/FireParticle", FireParticlePrefab);
        Host.Prefab("Spawnables/BackgroundCrack", () => Obj("BackgroundCrack", null, typeof(SpriteRenderer)));
        Host.Prefab("Spawnables/FloorCrack", () => Obj("FloorCrack", null, typeof(SpriteRenderer)));
        Host.Prefab("Spawnables/SmokeBodyExplosion", () => Particles("SmokeBodyExplosion"));
        Host.Prefab("Spawnables/Shock", () => Particles("Shock"));
        Host.Prefab("Spawnables/VehicleExplosion", () => Particles("VehicleExplosion"));
    }

    /// <summary>A barrel that explodes when broken; its sprite shows the damage in five stages.</summary>
    static GameObject ExplosiveBarrelPrefab()
    {
        GameObject g = Obj("ExplosiveBarrel", null, typeof(SpriteRenderer));
        g.layer = 6;
        g.GetComponent<SpriteRenderer>().sprite = Art("Sprites/Obstacles/ExplosiveBarrel0");
        g.AddComponent<BoxCollider2D>().size = new Vector2(0.8f, 1.2f);
        g.AddComponent<Rigidbody2D>().mass = 2;
        g.AddComponent<SurfaceType>().type = SType.Metal;
        CrateScript barrel = g.AddComponent<CrateScript>();
        barrel.breakType = CrateScript.BreakType.Explode;
        barrel.health = 20;
        barrel.crateHit = Clip("Sounds/BarrelHit");
        barrel.crateDestroy = Clip("Sounds/ExplosionBad");
        barrel.scrapeSound = Clip("Sounds/ScrapeSound");
        barrel.objOnDestroy = Particles("BarrelPieces");
        BarrelDamageShow show = g.AddComponent<BarrelDamageShow>();
        for (int i = 0; i < show.dmgSprites.Length; i++) show.dmgSprites[i] = Art("Sprites/Obstacles/ExplosiveBarrel" + i);
        g.AddComponent<ObjectUnloader>();
        return g;
    }

    /// <summary>A kart's pennant: a light body that trails its mount on the chassis.</summary>
    static void KartPennant(VehicleBase kart)
    {
        Transform mount = Obj("PennantMount", kart.mainPart.transform).transform;
        mount.localPosition = new Vector3(-0.9f, 1.2f);
        GameObject pennant = Obj("Pennant", kart.transform, typeof(SpriteRenderer), typeof(Rigidbody2D));
        pennant.transform.position = mount.position;
        pennant.GetComponent<SpriteRenderer>().sprite = Art("Vehicles/GoKartPennant");
        RbMoveToObj follow = pennant.AddComponent<RbMoveToObj>();
        follow.TransformToMoveTo = mount;
        follow.movetoSpeed = 8;
    }

    /// <summary>A fire: its particles, and the script that burns what is near.</summary>
    static GameObject FireParticlePrefab()
    {
        GameObject g = Particles("FireParticle");
        g.AddComponent<FireScript>();
        return g;
    }

    /// <summary>
    /// The mission's explosives: a drone hovering before the end (x 50); an explosive barrel and
    /// a crate on a shelf beside the first enemy; past the second enemy a crate under snow and a
    /// mini-crate spawner low enough that its crates land whole.
    /// </summary>
    static void ExplosivesYard()
    {
        Place("Enemies/Drone", new Vector2(50, 6));
        Ground("Shelf", new Vector2(20.6f, 3), new Vector2(2, 0.4f));
        Place("Obstacles/ExplosiveBarrel", new Vector2(19.9f, 3.8f));
        Place("Obstacles/Crate", new Vector2(21.1f, 3.7f)).name = "ShelfCrate";
        GameObject snowy = Place("Obstacles/Crate", new Vector2(39, 0.5f));
        snowy.name = "SnowyCrate";
        GameObject snow = Obj("Snow", snowy.transform, typeof(SpriteRenderer), typeof(SnowyObject));
        snow.transform.localPosition = new Vector3(0, 0.5f);
        snow.GetComponent<SpriteRenderer>().sprite = Art("Sprites/Obstacles/CrateSnow");
        Place("Obstacles/MiniCrateSpawner", new Vector2(40, 1.2f)).GetComponent<MiniCrateSpawner>().spawnCool = 2;
    }
}

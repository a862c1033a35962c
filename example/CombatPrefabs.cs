using UnityEngine;

/// <summary>
/// Weapons, damage and gore: the blood splash the weapon presets spray from a
/// wound, and what the mission holds for the weapons near the player's start: weapons lying on the
/// street and a hay bale that burns.
/// </summary>
public static partial class Scenes
{
    static partial void RegisterCombat()
    {
        // The presets' bloodSplash, and the bleeding a hard fall starts: their particles leave
        // blood drops where they land (a bleed's a darker red).
        Host.Prefab("Spawnables/BloodSplash", () => BloodSplashPrefab("BloodSplash", new Color(0.6f, 0, 0)));
        Host.Prefab("Spawnables/BloodSplashBleed", () => BloodSplashPrefab("BloodSplashBleed", new Color(0.5f, 0, 0)));
    }

    static GameObject BloodSplashPrefab(string name, Color color)
    {
        GameObject g = Particles(name);
        ParticleSystem.CollisionModule collision = g.GetComponent<ParticleSystem>().collision;
        collision.enabled = true;
        g.AddComponent<BleedParticle>().color = color;
        return g;
    }

    /// <summary>
    /// Behind the player's start: a hay bale (x -2) that a shot sets on fire and that the
    /// levitation can carry, then a rifle (x -3.3) and a rocket launcher (x -4.7) lying on the
    /// street with their ammo.
    /// </summary>
    static void CombatYard()
    {
        Weapon("Weapons/Rifle", 30, new Vector2(-3.3f, 0.15f));
        Weapon("Weapons/RocketLauncher", 2, new Vector2(-4.7f, 0.15f));

        GameObject hay = Obj("HayBale", null, typeof(SpriteRenderer), typeof(BoxCollider2D), typeof(Rigidbody2D), typeof(Flammable));
        hay.transform.position = new Vector2(-2f, 0.3f);
        hay.GetComponent<SpriteRenderer>().sprite = Art("Obstacles/HayBale");
        hay.GetComponent<BoxCollider2D>().size = new Vector2(0.8f, 0.6f);
        hay.GetComponent<Rigidbody2D>().mass = 25;
    }

    /// <summary>A weapon lying in the level with some ammo, as a crate or a weapon spawn drops it.</summary>
    public static DroppedWeapon Weapon(string preset, int ammo, Vector2 at)
    {
        GameObject g = Place("Spawnables/PickupWeapon", at);
        DroppedWeapon drop = g.GetComponent<DroppedWeapon>();
        drop.ChangeWeapon(Resources.Load<WeaponPreset>(preset), ammo);
        return drop;
    }
}

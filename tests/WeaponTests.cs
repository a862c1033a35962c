using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;

/// <summary>Weapons in the mission scene: firing and hits, ammo and reload, handling.</summary>
public class WeaponTests : GameTest
{
    /// <summary>Level to the left, at the door: a shot there hits no one and, level, does not
    /// push the shooter into the street.</summary>
    static readonly Vector2 Away = new Vector2(-12, 1.3f);

    /// <summary>The first human enemy, come up to stand a little in front of the player.</summary>
    internal static BodyScript EnemyInFront(BodyScript player, float distance = 1.8f)
    {
        BodyScript enemy = Object.FindObjectsOfType<BodyScript>().Where(b => !b.isPlayer && b.isAlive && b.speciesName == "Human").OrderBy(b => b.transform.position.x).First();
        enemy.transform.position = player.transform.position + Vector3.right * distance;
        return enemy;
    }

    /// <summary>Where to put the cursor so the shot goes through this limb: on it.</summary>
    internal static Vector2 At(LimbScript limb) { return limb.transform.position; }

    /// <summary>The enemies hold still (as the debug mode's K does), so only the player acts.</summary>
    internal static void StillEnemies()
    {
        foreach (AIScript ai in Object.FindObjectsOfType<AIScript>()) ai.enabled = false;
    }

    /// <summary>The body carries the preset in its slot, with a full magazine, and holds it.</summary>
    internal static void Give(BodyScript body, string preset)
    {
        WeaponPreset w = Resources.Load<WeaponPreset>("Weapons/" + preset);
        body.weapons[w.slot] = w;
        body.weaponAmmos[w.slot] = w.magSize;
        body.ChangeWeapon(w.slot);
    }

    [Fact]
    public void AShotKillsAnEnemy()
    {
        BodyScript player = Mission();
        BodyScript enemy = EnemyInFront(player);
        WeaponPreset gun = enemy.weapon.stats;
        Aim(At(enemy.limbs[0]));
        int shots = 0;
        while (enemy.isAlive && shots < 6)
        {
            Click(At(enemy.limbs[0]));
            shots++;
            Aim(At(enemy.limbs[0]), 12);
        }

        Assert.False(enemy.isAlive);
        Assert.Equal(shots, PlayerPrefs.GetInt("shotsFired"));
        Assert.Equal((12 - shots).ToString(), Find<TextMeshProUGUI>("AmmoText").text);
        Assert.Equal(1, PlayerPrefs.GetInt("kills"));
        Assert.Equal("Enemies: 2/3", Find<TextMeshProUGUI>("EnemiesText").text);
        // (A shot that goes over the falling body counts as missed.)
        Assert.InRange(MissionManager.main.hitShots, 1, shots);
        Assert.Equal(shots, MissionManager.main.hitShots + MissionManager.main.missedShots);
        Assert.True(MissionManager.main.headShots >= 1);
        // The hits left wounds on the head and one damage number adding them up.
        Assert.Contains(enemy.limbs[0].GetComponentsInChildren<SpriteRenderer>(), s => s.name == "gunshotwound");
        DamageNumber number = Object.FindObjectsOfType<DamageNumber>().Single(n => n.body == enemy);
        Assert.True(number.value >= 50);
        // The body fell as a ragdoll, let go of its gun and bleeds a pool on the street.
        Assert.Equal(BodyScript.RagdollState.NoControl, enemy.controlState);
        Assert.Contains(Object.FindObjectsOfType<DroppedWeapon>(), d => d.stats == gun && Vector2.Distance(d.transform.position, enemy.transform.position) < 1.5f);
        Step(50);
        Assert.NotNull(Host.Find("BloodPool(Clone)"));
    }

    [Fact]
    public void OnlyTheHeadTakesCriticalDamageAndMissesAreCounted()
    {
        BodyScript player = Mission();
        StillEnemies();
        // Pistol: 22 damage, give or take 3, less 0.2 a unit of distance; a crit adds 1x that.
        BodyScript enemy = EnemyInFront(player);
        Vector3 back = new Vector3(18, 0.8f);
        Aim(At(enemy.limbs[8]));
        float health = enemy.health, stamina = enemy.stamina;
        Click(At(enemy.limbs[8]));
        float hit = health - enemy.health;
        Assert.InRange(hit, 18.5f, 25f);
        Assert.InRange(stamina - enemy.stamina, hit * 1.5f - 0.5f, hit * 1.5f + 0.5f);
        Assert.Equal(0, MissionManager.main.headShots);

        enemy.transform.position = back;
        enemy = EnemyInFront(player);
        Aim(At(enemy.limbs[0]), 12);
        health = enemy.health;
        Click(At(enemy.limbs[0]));
        Assert.InRange(health - enemy.health, 2 * 18.5f, 2 * 25f);
        Assert.Equal(1, MissionManager.main.headShots);
        Assert.Equal(2, MissionManager.main.hitShots);

        Aim(Away, 20);
        Click(Away);
        Assert.Equal(1, MissionManager.main.missedShots);
        Assert.Equal(3, PlayerPrefs.GetInt("shotsFired"));
    }

    [Fact]
    public void ReloadMovesRoundsFromTheReserveOnce()
    {
        BodyScript player = Mission();
        StillEnemies();
        WeaponScript gun = player.weapon;
        Aim(Away);
        for (int i = 0; i < 3; i++) { Click(Away); Aim(Away, 12); }
        Assert.Equal(9, gun.ammo);

        // The coroutine waits out the reload animation (1 s), then tops the magazine up.
        Run("press R");
        Assert.True(gun.isReloading);
        Step(30);
        Assert.Equal(9, gun.ammo);
        Step(25);
        Assert.False(gun.isReloading);
        Assert.Equal(12, gun.ammo);
        Assert.Equal(21, player.ammoAmount[0]);
        Assert.Equal("12", Find<TextMeshProUGUI>("AmmoText").text);

        // The animation's MagInserted event ends it early, and the wait then refills nothing more.
        Click(Away); Aim(Away, 12); Click(Away);
        Run("press R");
        Step(5);
        player.ArmsAnimator.gameObject.SendMessage("MagInserted");
        Assert.Equal(12, gun.ammo);
        Assert.Equal(19, player.ammoAmount[0]);
        Step(60);
        Assert.Equal(19, player.ammoAmount[0]);

        // A full magazine starts nothing; a shot cancels a reload; an empty reserve starts nothing.
        Run("press R");
        Assert.False(gun.isReloading);
        Aim(Away, 12); Click(Away);
        Run("press R");
        Assert.True(gun.isReloading);
        Aim(Away, 12); Click(Away);
        Assert.False(gun.isReloading);
        Assert.Equal(10, gun.ammo);
        player.ammoAmount[0] = 0;
        Run("press R");
        Assert.False(gun.isReloading);

        // Shells go in one by one: the reload plays the clip for the rounds still loaded, each
        // AddOneBullet event moves a round, and racking the gun ends it.
        Give(player, "Shotgun");
        player.ammoAmount[2] = 10;
        Aim(Away, 15); Click(Away); Aim(Away, 32); Click(Away);
        Assert.Equal(4, gun.ammo);
        Run("press R");
        Assert.True(player.ArmsAnimator.GetCurrentAnimatorStateInfo(0).IsName("ShotgunLoad4"));
        player.ArmsAnimator.gameObject.SendMessage("AddOneBullet");
        Assert.Equal(5, gun.ammo);
        Assert.Equal(9, player.ammoAmount[2]);
        player.ArmsAnimator.gameObject.SendMessage("WeaponRacked");
        Assert.Equal(6, gun.ammo);
        Assert.Equal(8, player.ammoAmount[2]);
        Assert.False(gun.isReloading);
    }

    [Fact]
    public void SemiAutoNeedsAFreshPressAndTheCooldownHolds()
    {
        BodyScript player = Mission();
        StillEnemies();
        WeaponScript gun = player.weapon;
        Aim(Away);
        // The pistol fires once however long the button is held.
        Run("hold Mouse0");
        Aim(Away, 30);
        Run("release Mouse0");
        Assert.Equal(11, gun.ammo);
        // A press inside its 0.2 s cooldown does nothing; one after it fires.
        Click(Away);
        Assert.Equal(10, gun.ammo);
        Aim(Away, 3);
        Click(Away);
        Assert.Equal(10, gun.ammo);
        Aim(Away, 10);
        Click(Away);
        Assert.Equal(9, gun.ammo);

        // The rifle is full-auto: held, it fires every 0.1 s.
        Give(player, "Rifle");
        Aim(Away, 15);
        Run("hold Mouse0");
        Aim(Away, 50);
        Run("release Mouse0");
        Assert.InRange(gun.ammo, 30 - 11, 30 - 9);
        Assert.Equal(3 + 30 - gun.ammo, PlayerPrefs.GetInt("shotsFired"));

        // Empty, a press fires nothing and (autoReload on) starts the reload.
        gun.ammo = 0;
        Click(Away);
        Assert.Equal(0, gun.ammo);
        Assert.True(gun.isReloading);
    }

    [Fact]
    public void SlotsPickupsDropsAndAmmoOnTheStreet()
    {
        BodyScript player = Mission();
        StillEnemies();
        BodyWepPickup pickup = player.GetComponent<BodyWepPickup>();
        WeaponBackShow back = player.GetComponent<WeaponBackShow>();
        WeaponPreset pistol = player.weapons[0];
        Assert.True(back.active);

        // Walking up to the rifle on the street takes its ammo at once and offers the gun.
        Aim(new Vector2(-10, 1), 2);
        Run("hold A");
        for (int i = 0; i < 100 && !pickup.curDrop; i++) Aim(new Vector2(-10, 1), 1);
        Run("release A");
        Assert.Equal("Rifle", pickup.curDrop.stats.name);
        Assert.Equal(0, pickup.curDrop.ammoAmount);
        Assert.Equal(60, player.ammoAmount[1]);
        Assert.True(pickup.pickupSprite.enabled);

        // PickUp takes it into its slot (a third of a second's reach) and holds it.
        Run("press V");
        Step(20);
        Assert.Equal("Rifle", player.weapons[1].name);
        Assert.Equal(1, player.currentWeapon);
        Assert.Equal(pistol.sprite, back.sprite1.sprite);
        Assert.Null(back.sprite2.sprite);

        // The number keys and the wheel change slots; an empty slot is skipped by the keys.
        Run("press Alpha1");
        Assert.Equal(0, player.currentWeapon);
        Assert.Equal(player.weapons[1].sprite, back.sprite1.sprite);
        Run("press Alpha3");
        Assert.Equal(0, player.currentWeapon);
        Run("scroll 1");
        Assert.Equal(1, player.currentWeapon);
        Run("scroll -1");
        Assert.Equal(0, player.currentWeapon);

        // Walk + PickUp drops the held gun with its magazine.
        Run("hold LeftControl");
        Run("press V");
        Run("release LeftControl");
        Assert.True(player.unarmed);
        Assert.Null(player.weapons[0]);
        Assert.Contains(Object.FindObjectsOfType<DroppedWeapon>(), d => d.stats == pistol);

        // A pickup of a gun the body holds gives its ammo and is taken away.
        Run("press Alpha2");
        GameObject rifle = Scenes.Weapon("Weapons/Rifle", 25, player.transform.position).gameObject;
        Step(8);
        Assert.Equal(85, player.ammoAmount[1]);
        Assert.Null(rifle.GetComponent<DroppedWeapon>());
        Assert.NotNull(rifle.GetComponent<WepDestroyer>());
    }

    [Fact]
    public void ShotsDamageThingsSetFlammablesAlightAndRocketsFly()
    {
        BodyScript player = Mission();
        StillEnemies();
        // The hay bale catches fire; the fire burns a body standing in it.
        GameObject hay = Host.Find("HayBale");
        Aim(new Vector2(-2, 0.3f));
        Click(new Vector2(-2, 0.3f));
        FireScript fire = hay.GetComponentInChildren<FireScript>();
        Assert.NotNull(fire);
        // (The 5 s of fire immunity a body has after waking are over.)
        player.fireImmunityTime = 0;
        player.transform.position = hay.transform.position + new Vector3(0.5f, 0.5f);
        Step(20);
        Assert.True(player.health < 100);
        Assert.Contains(player.limbs, l => l.GetComponentInChildren<FireScript>() != null);
        player.transform.position = Vector3.up * 0.8f;

        // In the water it goes out.
        hay.transform.position = new Vector2(13, -1.5f);
        Step(20);
        Assert.True(fire == null);

        // Anything else is sent Damage: the crate loses the shot's damage (and is knocked away).
        CrateScript crate = Host.Find("Crate").GetComponent<CrateScript>();
        Aim(new Vector2(3, 0.4f));
        Click(new Vector2(3, 0.4f));
        Assert.Equal(30 - 22, crate.health);
        Assert.Contains(crate.GetComponentsInChildren<SpriteRenderer>(), s => s.name == "BulletHole");

        // The rocket launcher's shot, from farther back, is a rocket that leaves its shooter and
        // blows the crate up.
        Run("hold A");
        Step(30);
        Run("release A");
        Step(10);
        Give(player, "RocketLauncher");
        for (int i = 0; i < 12; i++) Aim(crate.transform.position, 1);
        Click(crate.transform.position);
        GameObject rocket = Host.Find("Rocket(Clone)");
        Assert.NotNull(rocket.GetComponent<RocketProjectile>());
        Assert.Equal(0, player.weapon.ammo);
        Step(20);
        Assert.Null(rocket.GetComponent<RocketProjectile>());
        Assert.True(crate == null);
        Assert.True(player.isAlive);
    }
}

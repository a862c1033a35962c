using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Explosives, crates, vehicles and drones in the mission scene.</summary>
public class ExplosiveTests : GameTest
{
    static BodyScript EnemyNear(float x)
    {
        return Object.FindObjectsOfType<AIScript>().Select(a => a.body).Where(b => b.speciesName == "Human").OrderBy(b => Mathf.Abs(b.transform.position.x - x)).First();
    }

    static int Count(string name)
    {
        return Host.Objects.Count(g => g.name == name);
    }

    [Fact]
    public void AShotBarrelExplodesAndHurtsTheEnemyAndTheCrateBesideIt()
    {
        BodyScript body = Mission();
        CrateScript barrel = Find<CrateScript>("ExplosiveBarrel");
        BodyScript enemy = EnemyNear(barrel.transform.position.x);
        float enemyHealth = enemy.health;
        Assert.True(Host.Find("ShelfCrate") != null);

        // Shot from the start, over the crate and the ledge (the pistol's damage at that range is
        // about the barrel's health, so it may take a second shot).
        Aim(barrel.transform.position, 20);
        for (int i = 0; i < 3 && Host.Find("ExplosiveBarrel") != null; i++)
        {
            Run("press Mouse0");
            Step(15);
        }

        Assert.True(Host.Find("ExplosiveBarrel") == null);
        Assert.Equal(1, Count("BarrelPieces(Clone)"));
        Assert.True(enemy.health <= enemyHealth - 50);
        Assert.True(Count("DamageNumber(Clone)") > 0);
        // The crate beside it broke into pieces; the shooter, far off, is unhurt.
        Assert.True(Host.Find("ShelfCrate") == null);
        Assert.Equal(1, Count("CratePieces(Clone)"));
        Assert.Equal(body.maxHealth, body.health);
        // Fire on the shelf, a crack in the floor below, both enemies alerted.
        Assert.True(Object.FindObjectsOfType<FireScript>().Length > 0);
        Assert.Equal(1, Count("FloorCrack(Clone)"));
        Assert.True(Object.FindObjectsOfType<AIScript>().Where(a => a.body.speciesName == "Human").All(a => a.alerted));
    }

    [Fact]
    public void AKartIsDrivenRunsOverABodyStopsInWaterAndIsWrecked()
    {
        BodyScript body = Mission();
        VehicleBase kart = Find<VehicleBase>("GoKart");
        VehiclePart chassis = kart.mainPart;
        // An enemy stands between the kart and the closed door.
        BodyScript enemy = EnemyNear(18);
        enemy.transform.position = new Vector3(-7.5f, 0.8f);
        float enemyHealth = enemy.health;

        // G beside it gets in; D turns the wheels forward (negative spin), revs the engine and
        // drives it on, the pennant trailing its mount on the chassis.
        body.transform.position = new Vector3(-9.5f, 0.8f);
        Step(5);
        Run("press G");
        Assert.Same(body, kart.occupant);
        Assert.True(body.inVehicle);
        Assert.Equal(kart.seatPos.position, body.transform.position);
        Transform pennant = kart.transform.Find("Pennant");
        float x = chassis.transform.position.x, pennantX = pennant.position.x;
        Run("hold D");
        Step(8);
        Assert.True(kart.wheels.All(w => w.rb.angularVelocity < -500));
        Assert.True(kart.engineSound.volume > kart.engineVolIdle);
        Assert.True(chassis.rb.velocity.x > 5);
        Assert.True(chassis.transform.position.x > x + 0.5f);

        // Running into the body hurts it by the impact (2.5 times what the kart loses; the
        // chassis loses the same), and the driver stays in.
        Step(6);
        Assert.True(pennant.GetComponent<Rigidbody2D>().velocity.x > 1);
        Assert.True(pennant.position.x > pennantX + 0.5f);
        Run("release D");
        float impact = 500 - kart.health;
        Assert.True(impact > 6);
        Assert.Equal(300 - impact, chassis.health, 1);
        Assert.InRange(enemy.health, enemyHealth - 2.5f * impact - 1, enemyHealth - 2.5f * impact + 1);
        Assert.NotEqual(BodyScript.RagdollState.FullControl, enemy.controlState);
        Assert.Same(body, kart.occupant);

        // In the pool the engine stops for good and the driver is thrown out.
        kart.transform.position += new Vector3(13, -2.4f) - chassis.transform.position;
        body.transform.position = kart.seatPos.position;
        Step(10);
        Assert.True(kart.engineDisabled);
        Assert.Null(kart.occupant);
        Assert.False(body.inVehicle);

        // Dropped upside down onto the street it crashes (sparks, the chassis losing what the
        // kart does); then hits sent as Damage take it below -100: it blows up, every part
        // broken and darkened, and its wreck left burning.
        float kartHealth = kart.health, chassisHealth = chassis.health;
        kart.transform.rotation = Quaternion.Euler(0, 0, 180);
        kart.transform.position += new Vector3(-12.5f, 12) - chassis.transform.position;
        Step(60);
        Assert.True(Count("SparkBig(Clone)") >= 1);
        impact = kartHealth - kart.health;
        Assert.True(impact > 6);
        Assert.Equal(chassisHealth - impact, chassis.health, 1);
        chassis.SendMessage("Damage", 300f);
        Step();
        Assert.Equal(0, Count("VehicleExplosion(Clone)"));
        chassis.SendMessage("Damage", 300f);
        Step();
        Assert.Equal(1, Count("VehicleExplosion(Clone)"));
        Assert.True(kart.parts.All(p => p.health <= 0));
        Assert.Equal(new Color(.25f, .25f, .25f, 1), kart.wheels[0].GetComponent<SpriteRenderer>().color);
        Assert.True(kart.fireSmoke.isPlaying);
        Assert.True(Object.FindObjectsOfType<FireScript>().Length > 0);
    }

    [Fact]
    public void ADroneChasesThePlayerIsHurtByImpactsAndDiesOfDamage()
    {
        BodyScript body = Mission();
        DroneScript drone = Find<DroneScript>("Drone");
        Rigidbody2D rb = drone.GetComponent<Rigidbody2D>();
        Vector2 start = drone.transform.position;

        // With no one in sight it holds its height: its lift, a force, is not cut by its 1 % slowing.
        Step(250);
        Assert.InRange(drone.transform.position.y, start.y - 0.2f, start.y + 0.2f);

        // It follows the player to the right, down to the height of its head, and soon hurts itself
        // on what it flies into.
        body.transform.position = new Vector3(58, 0.8f);
        Step(75);
        Assert.True(rb.velocity.x > 0);
        Assert.True(drone.transform.position.x > start.x + 2);
        for (int i = 0; i < 300 && drone.health == drone.maxHealth; i++) Step();
        Assert.True(drone.health < drone.maxHealth);

        // Damage sent as a weapon sends it: alive at 0, dead below, dark, shocked and adrift.
        drone.SendMessage("Damage", drone.health);
        Assert.NotSame(Scenes.Art("Sprites/DroneDead"), drone.GetComponent<SpriteRenderer>().sprite);
        drone.SendMessage("Damage", 1f);
        Step();
        Assert.True(drone == null);
        GameObject g = rb.gameObject;
        Assert.Same(Scenes.Art("Sprites/DroneDead"), g.GetComponent<SpriteRenderer>().sprite);
        Assert.False(g.transform.Find("DroneLight").gameObject.activeSelf);
        Assert.NotNull(g.transform.Find("Shock(Clone)"));
    }

    [Fact]
    public void CratesShowDamageBreakByKindHurtWhenFastAndRespawn()
    {
        BodyScript body = Mission();
        body.transform.position = new Vector3(43, 0.8f);
        Step(40);

        // The barrel's sprite follows its health in bands of 4.
        CrateScript barrel = Find<CrateScript>("ExplosiveBarrel");
        BarrelDamageShow show = barrel.GetComponent<BarrelDamageShow>();
        SpriteRenderer sprite = barrel.GetComponent<SpriteRenderer>();
        Assert.Same(show.dmgSprites[0], sprite.sprite);
        barrel.SendMessage("Damage", 5f);
        Step();
        Assert.Same(show.dmgSprites[1], sprite.sprite);
        barrel.SendMessage("Damage", 12f);
        Step();
        Assert.Same(show.dmgSprites[4], sprite.sprite);

        // A crate thrown hard into an enemy hurts it and itself. (First, ObjectUnloader's next
        // check wakes it: it was frozen while the camera was far.)
        CrateScript snowy = Find<CrateScript>("SnowyCrate");
        BodyScript enemy = EnemyNear(snowy.transform.position.x);
        for (int i = 0; i < 300 && snowy.GetComponent<Rigidbody2D>().constraints != RigidbodyConstraints2D.None; i++) Step();
        float health = enemy.health;
        snowy.GetComponent<Rigidbody2D>().velocity = new Vector2(-14, 3);
        Step(25);
        Assert.True(enemy.health < health - 5);
        Assert.True(snowy.health < 30);

        // Before any kill a crate in a mission drops nothing; after one it drops a weapon of its
        // power range. Under snow it also puffs snow.
        snowy.weaponChance = 1;
        snowy.Damage(100);
        Step();
        Assert.Equal(0, Count("PickupWeapon(Clone)"));
        Assert.Equal(1, Count("SnowPuff(Clone)"));
        CrateScript crate = Find<CrateScript>("ShelfCrate");
        Vector2 at = crate.transform.position;
        MissionManager.main.killAmount = 1;
        crate.weaponChance = 1;
        crate.dropWeaponMin = crate.dropWeaponMax = 2;
        crate.Damage(100);
        Step();
        DroppedWeapon drop = Object.FindObjectsOfType<DroppedWeapon>().Single(d => Vector2.Distance(d.transform.position, at) < 1);
        Assert.Equal(2, drop.stats.powerLevel);
        Assert.Equal(2, Count("CratePieces(Clone)"));

        // The spawner's mini crate falls out of its way, so a check 2 s later drops a second onto
        // it. That one sits in the way, so the next checks drop none, until it is gone.
        for (int i = 0; i < 150 && Count("MiniCrate(Clone)") < 2; i++) Step();
        Assert.Equal(2, Count("MiniCrate(Clone)"));
        GameObject top = Host.Objects.Where(g => g.name == "MiniCrate(Clone)").OrderBy(g => g.transform.position.y).Last();
        Step(150);
        Assert.Equal(2, Count("MiniCrate(Clone)"));
        top.GetComponent<CrateScript>().Damage(10);
        Step(150);
        Assert.Equal(2, Count("MiniCrate(Clone)"));
        Assert.True(top == null);
    }
}

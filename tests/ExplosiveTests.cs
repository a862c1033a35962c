using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Explosives, crates, vehicles and drones in the mission scene (job 14).</summary>
public class ExplosiveTests : GameTest
{
    static BodyScript EnemyNear(float x)
    {
        return Object.FindObjectsOfType<AIScript>().Select(a => a.body).OrderBy(b => Mathf.Abs(b.transform.position.x - x)).First();
    }

    static int Count(string name)
    {
        return Host.Objects.Count(g => g.name == name);
    }

    /// <summary>As the engine sends it: the other collider hits this one at that relative velocity.</summary>
    static void Hit(Component self, Collider2D other, Vector2 relativeVelocity, Vector2 normal)
    {
        Collision2D c = new Collision2D(other, self.GetComponent<Collider2D>(), relativeVelocity, new ContactPoint2D(self.transform.position, normal));
        self.gameObject.SendMessage("OnCollisionEnter2D", c);
    }

    [Fact]
    public void AShotBarrelExplodesAndHurtsTheEnemyAndTheCrateBesideIt()
    {
        BodyScript body = Mission();
        CrateScript barrel = Find<CrateScript>("ExplosiveBarrel");
        BodyScript enemy = EnemyNear(barrel.transform.position.x);
        float enemyHealth = enemy.health;
        Assert.True(Host.Find("ShelfCrate") != null);

        // Shot from the start, over the crate and the ledge.
        Aim(barrel.transform.position, 20);
        Run("press Mouse0");
        Step();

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

        // G beside it gets in; D turns the wheels forward (negative spin) and revs the engine.
        body.transform.position = new Vector3(-9.5f, 0.8f);
        Step(5);
        Run("press G");
        Assert.Same(body, kart.occupant);
        Assert.True(body.inVehicle);
        Assert.Equal(kart.seatPos.position, body.transform.position);
        Run("hold D");
        Step(20);
        Run("release D");
        Assert.True(kart.wheels.All(w => w.rb.angularVelocity < -500));
        Assert.True(kart.engineSound.volume > kart.engineVolIdle);

        // Rolling at 10 (pushed: no friction here) the pennant trails its mount on the chassis;
        // running a body over hurts it, and the driver stays in.
        Transform pennant = kart.transform.Find("Pennant");
        float pennantX = pennant.position.x;
        chassis.rb.velocity = new Vector2(10, 0);
        Step(10);
        Assert.True(pennant.GetComponent<Rigidbody2D>().velocity.x > 1);
        Assert.True(pennant.position.x > pennantX + 0.5f);
        BodyScript enemy = EnemyNear(18);
        float enemyHealth = enemy.health;
        Hit(chassis, enemy.coll, new Vector2(10, 0), Vector2.left);
        Assert.Equal(enemyHealth - 25, enemy.health, 1);
        Assert.NotEqual(BodyScript.RagdollState.FullControl, enemy.controlState);
        Assert.Equal(280, chassis.health, 1);
        Assert.Equal(490, kart.health, 1);
        Assert.Same(body, kart.occupant);
        chassis.rb.velocity = Vector2.zero;

        // Water stops the engine for good and throws the driver out.
        body.transform.position = new Vector3(13, 1.5f);
        Step(2);
        Assert.True(kart.engineDisabled);
        Assert.Null(kart.occupant);
        Assert.False(body.inVehicle);
        body.transform.position = new Vector3(0, 0.8f);

        // A hard crash into the street, then hits sent as Damage, take it below -100: it blows up,
        // every part broken and darkened, and its wreck left burning. (A part takes one impact in
        // 0.3 s.)
        Step(15);
        Hit(chassis, Find<Collider2D>("Street"), new Vector2(0, 40), Vector2.up);
        Assert.Equal(1, Count("SparkBig(Clone)"));
        Assert.Equal(450, kart.health, 1);
        Assert.Equal(200, chassis.health, 1);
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

        // It follows the player to the right.
        body.transform.position = new Vector3(25, 0.8f);
        Step(50);
        Assert.True(rb.velocity.x > 0);
        Assert.True(drone.transform.position.x > start.x + 2);

        // Flying hard into the street or a standing body costs it health; into a limb, nothing.
        BodyScript enemy = EnemyNear(18);
        float health = drone.health;
        Hit(drone, Find<Collider2D>("Street"), new Vector2(0, 10), Vector2.up);
        Assert.Equal(health - 8, drone.health, 1);
        Hit(drone, enemy.coll, new Vector2(-10, 0), Vector2.right);
        Assert.Equal(health - 16, drone.health, 1);
        Hit(drone, enemy.limbs[0].GetComponent<Collider2D>(), new Vector2(-10, 0), Vector2.right);
        Assert.Equal(health - 16, drone.health, 1);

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
        body.transform.position = new Vector3(28, 0.8f);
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

        // A crate flying at 10 into an enemy hurts it and itself.
        CrateScript snowy = Find<CrateScript>("SnowyCrate");
        BodyScript enemy = EnemyNear(snowy.transform.position.x);
        float health = enemy.health;
        snowy.GetComponent<Rigidbody2D>().velocity = new Vector2(-10, 0);
        Step();
        Hit(snowy, enemy.coll, new Vector2(-10, 0), Vector2.right);
        Assert.Equal(health - 18, enemy.health, 1);
        Assert.Equal(20, snowy.health, 1);
        snowy.GetComponent<Rigidbody2D>().velocity = Vector2.zero;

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

        // The spawner dropped a mini crate at the start; its check at 2 s drops none while that
        // one sits in the way, and the next drops another once it is gone.
        GameObject mini = Host.Find("MiniCrate(Clone)");
        Step(40);
        Assert.True(Time.timeSinceLevelLoad > 2.1f);
        Assert.Equal(1, Count("MiniCrate(Clone)"));
        mini.GetComponent<CrateScript>().Damage(10);
        Step(100);
        Assert.Equal(1, Count("MiniCrate(Clone)"));
        Assert.NotSame(mini, Host.Find("MiniCrate(Clone)"));
    }
}

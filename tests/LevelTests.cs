using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Experimental.Rendering.Universal;
using UnityEngine.Rendering;
using UnityEngine.U2D;
using Xunit;

public class LevelTests : GameTest
{
    static LevelPart P(string path, float x, float y, int id = 0, int activId = 0, string team = "", Vector2 size = default, Vector2 force = default)
    {
        return new LevelPart(new Vector2(x, y), 0f, path) { id = id, activId = activId, team = team, size = size, force = force };
    }

    /// <summary>A level code, as the editor's Ctrl+S puts it on the clipboard.</summary>
    static string Code(Level level)
    {
        return Compression.Compress(JsonUtility.ToJson(level));
    }

    /// <summary>
    /// Plays a level code as the editor does after Ctrl+L and PlayTest: the menu has written the
    /// settings, and levelEditString holds the level's JSON.
    /// </summary>
    static void Play(string code)
    {
        Run("load LevelSelect");
        Step(2);
        SceneLoader.main.levelEditString = Compression.Decompress(code);
        Host.Load("LevelLoader");
        Step(2);
    }

    static void Near(Color expected, Color actual)
    {
        Assert.True(Mathf.Abs(expected.r - actual.r) + Mathf.Abs(expected.g - actual.g) + Mathf.Abs(expected.b - actual.b) + Mathf.Abs(expected.a - actual.a) < 1e-4f, expected + " != " + actual);
    }

    static T One<T>() where T : Component
    {
        return Object.FindObjectsOfType<T>().Single();
    }

    [Fact]
    public void ALevelCodeBecomesALevelWithEachPartConfigured()
    {
        Level level = new Level { lightColor = new Color(1f, 0.5f, 0.25f), lightIntensity = 0.8f, hasBackground = true };
        level.parts = new[]
        {
            P("Building/WhiteTile", 0, -1, size: new Vector2(20, 1)),
            P("Building/Lamp", 2, 3, team: "#FF0000", force: new Vector2(2, 0)),
            P("Misc/Volume", 0, 0, id: 3, size: new Vector2(4, 5)),
            P("Obstacles/Door", 5, 0, id: 7, activId: 3, size: new Vector2(0.5f, 2), force: new Vector2(5, 4)),
            P("Building/MovingBelt", -5, -0.5f, size: new Vector2(3, 0.5f), force: new Vector2(2, 0)),
            P("Obstacles/Button", 1, 0, id: 7, activId: 1),
            P("Triggers/ActivateZone", 8, 0, id: 4, team: "goodguys", size: new Vector2(2, 3)),
            P("Triggers/TeleportZone", 10, 0, id: 5, size: new Vector2(1, 2), force: new Vector2(-3, 6)),
            P("Triggers/OxygenlessArea", 12, 0, size: new Vector2(3, 4)),
            P("Triggers/PushZone", 14, 0, size: new Vector2(2, 2), force: new Vector2(0, 30)),
            P("Triggers/KillZone", 16, -3, id: 1, size: new Vector2(5, 1)),
            P("Triggers/TimedTrigger", 0, 5, id: 8, activId: 9, force: new Vector2(1.5f, 0)),
            P("Triggers/GravityTrigger", 1, 5, id: 10, force: new Vector2(0, 10)),
            P("Triggers/DelayedTrigger", 2, 5, id: 11, activId: 12, force: new Vector2(0.5f, 0)),
            P("Triggers/SpecialTrigger", 3, 5, id: 13, activId: 1, team: "Hello", force: new Vector2(4, 0)),
            P("Triggers/DoorPosChanger", 4, 5, id: 14, activId: 7, force: new Vector2(9, 9)),
            P("Triggers/WeatherChanger", 5, 5, id: 15, activId: 2, force: new Vector2(0.6f, 0)),
            P("Obstacles/Crate", -2, 0, id: 1, activId: 1),
            P("Building/Water", -10, -2, id: 6, size: new Vector2(4, 2)),
            P("Obstacles/MiniCrateSpawner", -12, 4, force: new Vector2(3, 0)),
            P("Enemies/Drone", -14, 4, team: "robots"),
            P("Decor/Text", 0, 2, team: "Welcome", size: new Vector2(3, 1)),
            P("Enemies/Enemy", 6, 0.8f, id: 1, activId: 1, team: "badguys"),
            P("Enemies/WeaponChanger", 6, 0.8f, id: 1, team: "rifle"),
            P("Misc/WepSpawn", 3, 0.5f, id: 7, team: "pistol"),
            P("Misc/WepSpawn", 4, 0.5f, id: 7, team: "Slingshot"),
            P("Misc/CamFinishPoint", 30, 5),
            P("Misc/CamFinishPoint", 40, 6),
            P("Misc/PlayerSpawn", -3, 0.8f, id: 0),
            P("Building/GroundPoint", 0, -3, id: 2),
            P("Building/GroundPoint", 2, -3, id: 2),
            P("Building/GroundPoint", 1, -5, id: 2),
            P("Building/GroundPoint", 20, -3, id: 3),
            P("Building/GroundPoint", 22, -3, id: 3),
        };
        PlayerPrefs.SetInt("lighting", 1);   // low lighting dims the level's lights to 85 %
        Play(Code(level));

        Assert.Equal("LevelLoader", Host.ActiveScene);
        SpriteRenderer tile = GameObject.FindGameObjectsWithTag("Replacable").Single().GetComponent<SpriteRenderer>();
        Assert.Equal((new Vector2(20, 1), new Vector2(20, 1)), (tile.size, tile.GetComponent<BoxCollider2D>().size));
        Light2D lamp = One<ColorLampTag>().GetComponent<Light2D>();
        Assert.Equal((new Color(1, 0, 0), 1.7f), (lamp.color, lamp.intensity));
        Assert.Equal(0.4f, lamp.transform.GetChild(0).GetChild(0).GetComponent<SpriteRenderer>().color.a, 3);
        Volume volume = Object.FindObjectsOfType<Volume>().Single(v => v.GetComponent<BoxCollider>());
        Assert.Equal((new Vector3(4, 5, 9999), 3f), (volume.GetComponent<BoxCollider>().size, volume.blendDistance));

        DoorScript door = One<DoorScript>();
        Assert.Equal(new Vector2(0.5f, 2), door.GetComponent<SpriteRenderer>().size);
        Assert.Equal(new Vector2(0.5f, 2), door.GetComponent<BoxCollider2D>().size);
        Assert.Equal((7, 3f), (door.id, door.speed));
        Assert.Equal(new Vector3(5, 4, 0), door.point2.position);
        Assert.Equal(new Vector2(2, 0), One<MovingBelt>().speed);
        Assert.Equal((7, true), (One<ButtonScript>().id, One<ButtonScript>().activateOnce));
        ActivateZoneScript az = One<ActivateZoneScript>();
        Assert.Equal((4, true, "goodguys", new Vector2(2, 3)), (az.id, az.activateOnce, az.team, az.GetComponent<BoxCollider2D>().size));
        TeleportZone tz = One<TeleportZone>();
        Assert.Equal((5, new Vector3(-3, 6, 0), new Vector2(1, 2)), (tz.id, tz.teleportPoint.position, tz.GetComponent<BoxCollider2D>().size));
        Assert.Equal(new Vector3(3, 4, 0), One<OxygenlessArea>().transform.localScale);
        Assert.Equal((new Vector2(0, 30), new Vector2(2, 2)), (One<PushZoneScript>().force, One<PushZoneScript>().GetComponent<BoxCollider2D>().size));
        Assert.True(One<KillZone>().gibHead);
        Assert.Equal(new Vector2(5, 1), One<KillZone>().GetComponent<BoxCollider2D>().size);
        Assert.Equal((1.5f, 8, 9), (One<TimedTrigger>().cycleTime, One<TimedTrigger>().id, One<TimedTrigger>().targetId));
        Assert.Equal((10, new Vector2(0, 10)), (One<GravityTrigger>().id, One<GravityTrigger>().gravity));
        Assert.Equal((11, 12, 0.5f), (One<DelayedTrigger>().id, One<DelayedTrigger>().targetId, One<DelayedTrigger>().desiredDelay));
        SpecialTrigger st = One<SpecialTrigger>();
        Assert.Equal((13, 4f, 1, "Hello"), (st.id, st.number, st.action, st.text));
        Assert.Equal((14, 7, new Vector2(9, 9)), (One<DoorPosChanger>().id, One<DoorPosChanger>().targetId, One<DoorPosChanger>().pos));
        Assert.Equal((15, 0.6f, 2), (One<WeatherChanger>().id, One<WeatherChanger>().value, One<WeatherChanger>().type));
        CrateScript crate = Object.FindObjectsOfType<CrateScript>().Single(c => c.name.StartsWith("Crate"));
        Assert.Equal(9999999f, crate.health);
        Assert.True(crate.GetComponent<Rigidbody2D>().isKinematic);
        WaterScript water = One<WaterScript>();
        Assert.Equal((6f, 1f), (water.damagePerSecond, water.GetComponent<BuoyancyEffector2D>().surfaceLevel));
        Assert.Equal(3f, One<MiniCrateSpawner>().spawnCool);
        Assert.Equal("robots", One<DroneScript>().team);
        TextMeshPro text = Object.FindObjectsOfType<TextMeshPro>().Single(t => !t.name.StartsWith("SwapTip"));   // not an enemy's mark
        Assert.Equal(("Welcome", true, new Vector2(3, 1)), (text.text, text.enableWordWrapping, text.rectTransform.sizeDelta));

        // The ground points became one shape for each id and are gone; the background was added.
        Assert.Empty(Object.FindObjectsOfType<GroundPoint>());
        Assert.Equal(new[] { 2, 3 }, Object.FindObjectsOfType<SpriteShapeController>().Select(s => s.spline.GetPointCount()).OrderBy(n => n));
        // Each shape is solid ground: looking down from under the tile, the first one's top.
        RaycastHit2D onShape = Physics2D.Raycast(new Vector2(1, -2), Vector2.down, 10, LayerMask.GetMask("Ground"));
        Assert.NotNull(onShape.collider.GetComponent<SpriteShapeController>());
        Assert.Equal(-3, onShape.point.y, 3);
        Assert.Equal(3, Object.FindObjectsOfType<Parallax>().Length);
        // The global light and the camera follow the level.
        Light2D global = Object.FindObjectsOfType<Light2D>().First(l => l.name == "Global Light");
        Assert.Equal((new Color(1f, 0.5f, 0.25f), 0.68f), (global.color, global.intensity));
        Near(new Color(0.24f, 0.12f, 0.06f, 0.24f), Camera.main.backgroundColor);

        // The enemy: its team and flags, and the rifle the weapon changer gave it.
        AIScript ai = One<AIScript>();
        BodyScript enemy = ai.GetComponentInChildren<BodyScript>();
        Assert.Equal(("badguys", true, true), (enemy.team, enemy.crateDamage, ai.moveIdle));
        Assert.Equal("Rifle", enemy.weapons[1].name);
        Assert.Empty(Object.FindObjectsOfType<EnemyWeaponChanger>());
        // One weapon spawn named a preset and became a pickup with its ammo; the other named none.
        DroppedWeapon pickup = One<DroppedWeapon>();
        Assert.Equal(("Pistol", 7, new Vector3(3, 0.5f, 0)), (pickup.stats.name, pickup.ammoAmount, pickup.transform.position));
        Assert.Empty(GameObject.FindGameObjectsWithTag("WepSpawn"));
        // The first camera finish point moved the mission's point, the second joined it.
        Transform camPoints = MissionManager.main.transform.GetChild(1);
        Assert.Equal(new Vector3(30, 5, 0), camPoints.GetChild(0).position);
        Assert.Equal(new Vector3(40, 6, 0), camPoints.GetChild(1).position);
        // The player spawned at the spawn, without its start weapon (id 0).
        Assert.Empty(GameObject.FindGameObjectsWithTag("PlayerSpawn"));
        Assert.True(PlayerScript.player.removeSpawnWep);
        Assert.Equal(new Vector2(-3, 0.8f), (Vector2)PlayerScript.player.bodyScript.transform.position);
        Assert.All(PlayerScript.player.bodyScript.weapons, w => Assert.Null(w));

        // B, in the pause menu, goes back to the editor.
        Run("press Escape");
        Run("press B");
        Step(90);
        Assert.Equal("LevelEditor", Host.ActiveScene);
    }

    static Level Floor(params LevelPart[] parts)
    {
        return new Level { parts = new[] { P("Building/WhiteTile", 0, -0.5f, size: new Vector2(80, 1)) }.Concat(parts).ToArray() };
    }

    static DoorScript Door(int id)
    {
        return Object.FindObjectsOfType<DoorScript>().Single(d => d.id == id);
    }

    static void MovePlayer(float x, float y)
    {
        PlayerScript.player.bodyScript.transform.root.position = new Vector3(x, y, 0);
    }

    [Fact]
    public void DoorsOpenByButtonZoneAndQAndTheirTargetsMove()
    {
        Play(Code(Floor(
            P("Misc/PlayerSpawn", 0, 0.8f, id: 1),
            P("Obstacles/Button", 0.5f, 0.8f, id: 1, activId: 1),
            P("Obstacles/Door", 5, 1.5f, id: 1, activId: 10, size: new Vector2(0.5f, 3), force: new Vector2(5, 4.5f)),
            P("Triggers/ActivateZone", -8, 0.8f, id: 2, team: "goodguys", size: new Vector2(2, 3)),
            P("Obstacles/Door", -12, 1.5f, id: 2, activId: 10, size: new Vector2(0.5f, 3), force: new Vector2(-12, 4.5f)),
            P("Triggers/DoorPosChanger", 0, 8, id: 2, activId: 1, force: new Vector2(9, 1.5f)),
            P("Obstacles/QDoor", 20, 1.5f, id: 69, activId: 10, size: new Vector2(0.5f, 3), force: new Vector2(20, -1.5f)))));
        Step(10);
        Assert.Equal(new Vector3(5, 1.5f, 0), Door(1).transform.position);

        // Use by the one-shot button opens door 1 only, and the button goes red for good.
        Transform button = One<ButtonScript>().transform;
        Run("press E");
        Step(20);
        Assert.Equal(new Vector3(5, 4.5f, 0), Door(1).transform.position);
        Assert.Equal(new Vector3(-12, 1.5f, 0), Door(2).transform.position);
        Assert.Null(button.GetComponent<ButtonScript>());
        Assert.Equal(new Color(1, 0, 0), button.GetChild(0).GetComponent<Light2D>().color);

        // The zone, entered by the player's team, opens door 2; the position changer with the same
        // id sends door 1's open point elsewhere, and the resting door follows it.
        MovePlayer(-8, 0.8f);
        Step(30);
        Assert.Equal(new Vector3(-12, 4.5f, 0), Door(2).transform.position);
        Assert.Equal(new Vector3(9, 1.5f, 0), Door(1).transform.position);
        Assert.Null(Object.FindObjectOfType<ActivateZoneScript>());

        // Q near the QDoor opens door 69, once.
        MovePlayer(15, 0.8f);
        Step();
        Run("press Q");
        Step(50);
        Assert.Equal(new Vector3(20, -1.5f, 0), Door(69).transform.position);
        Assert.Null(Object.FindObjectOfType<QDoorOpen>());
    }

    [Fact]
    public void ZonesPushKillTeleportAndTakeTheAir()
    {
        Play(Code(Floor(
            P("Misc/PlayerSpawn", 0, 0.8f, id: 1),
            P("Triggers/OxygenlessArea", 0, 1, size: new Vector2(3, 3)),
            P("Triggers/PushZone", 6, 1, size: new Vector2(2, 2), force: new Vector2(0, 40)),
            P("Obstacles/Crate", 6, 1),
            P("Triggers/KillZone", 12, 0.8f, id: 1, size: new Vector2(2, 2)),
            P("Enemies/Enemy", 12, 0.8f, team: "badguys"),
            P("Triggers/TeleportZone", 18, 0.8f, id: 5, size: new Vector2(2, 2), force: new Vector2(30, 6)),
            P("Enemies/Enemy", 18, 0.8f, team: "badguys"))));
        BodyScript player = PlayerScript.player.bodyScript;
        float oxygen = player.oxygen;
        Step(25);

        // The push zone lifts the crate in it.
        Rigidbody2D crate = One<CrateScript>().GetComponent<Rigidbody2D>();
        Assert.True(crate.velocity.y > 0, "crate velocity " + crate.velocity);
        // The kill zone killed the enemy in it and took its head off.
        BodyScript[] enemies = Object.FindObjectsOfType<AIScript>().Select(a => a.GetComponentInChildren<BodyScript>()).ToArray();
        BodyScript killed = enemies.Single(b => !b.isAlive);
        Assert.True(killed.deHeaded);
        Assert.Equal(1, MissionManager.main.killAmount);
        // The teleport zone sent the other enemy, limbs and all, to its point, where it falls.
        BodyScript moved = enemies.Single(b => b.isAlive);
        Assert.Equal(30, moved.transform.position.x, 1);
        Assert.InRange(moved.transform.position.y, 0.7f, 6);
        Assert.True(Vector2.Distance(moved.limbs[0].transform.position, moved.transform.position) < 2);
        // The player, in the oxygenless area, runs out of air.
        Assert.True(player.oxygen < oxygen, player.oxygen + " < " + oxygen);
    }

    [Fact]
    public void TriggersFireOnTimeAfterTheirDelayAndChangeGravityAndWeather()
    {
        Play(Code(Floor(
            P("Misc/PlayerSpawn", 0, 0.8f, id: 1),
            P("Triggers/TimedTrigger", 0, 5, id: 20, activId: 1, force: new Vector2(1, 0)),
            P("Triggers/SpecialTrigger", 1, 5, id: 1, activId: 1, team: "Tick"),
            P("Triggers/DelayedTrigger", 2, 5, id: 1, activId: 2, force: new Vector2(0.5f, 0)),
            P("Triggers/GravityTrigger", 3, 5, id: 2, force: new Vector2(0, 10)),
            P("Triggers/WeatherChanger", 4, 5, id: 2, activId: 0, force: new Vector2(0.7f, 0)),
            P("Triggers/WeatherChanger", 5, 5, id: 2, activId: 1, force: new Vector2(0.4f, 0)),
            P("Triggers/WeatherChanger", 6, 5, id: 2, activId: 2, force: new Vector2(0.5f, 0)))));
        System.Func<int> ticks = () => Object.FindObjectsOfType<TextMeshPro>().Count(t => t.text == "Tick");
        GameManager gm = GameManager.main;
        Step(40);
        Assert.Equal(0, ticks());
        // After one cycle the clock fires id 1: the tip shows at once, the delayed trigger waits.
        Step(20);
        Assert.Equal(1, ticks());
        Assert.Equal((0f, new Vector2(0, -25)), (gm.rainIntensity, Physics2D.gravity));
        // Half a second on, it fires id 2: gravity and the three weathers change.
        Step(20);
        Assert.Equal(new Vector2(0, 10), Physics2D.gravity);
        Assert.Equal((0.7f, 0.4f, 0.5f), (gm.rainIntensity, gm.snowIntensity, gm.fogIntensity));
        Assert.Equal(0.7f, gm.rain.RainIntensity);
        Assert.Equal(0.45f, gm.fogSprite.color.a, 3);
        // Every cycle fires again.
        Step(30);
        Assert.Equal(2, ticks());
    }

    [Fact]
    public void ABodyFallingFastOntoUnitTilesRestsOnThemWhole()
    {
        // A floor of one-unit tiles, as the editor places them, and the spawn 9.25 units above it:
        // the body goes limp on the way down and lands at over 20, in one step deeper than a limb
        // is wide. An enemy dropped from 20 dies of its landing.
        Play(Code(new Level { parts = Enumerable.Range(-3, 13).Select(x => P("Building/WhiteTile", x, -0.5f, size: Vector2.one)).Append(P("Misc/PlayerSpawn", 0, 9.25f)).Append(P("Enemies/Enemy", 6, 20, team: "badguys")).ToArray() }));
        BodyScript body = PlayerScript.player.bodyScript;
        BodyScript enemy = Object.FindObjectOfType<AIScript>().GetComponentInChildren<BodyScript>();
        Step(80);
        // The landing costs what the scripts deal; the body and torso rest on the tiles, not in them.
        Assert.InRange(body.health, 40, 70);
        Assert.True(body.transform.position.y > 0 && body.limbs[8].transform.position.y > 0);
        Assert.DoesNotContain(body.limbs, l => l.dismembered);
        // The dead enemy lies on the tiles, no limb in them, and stays where it lies.
        Step(100);
        float x = enemy.transform.position.x;
        Step(100);
        Assert.False(enemy.isAlive);
        Assert.DoesNotContain(enemy.limbs, l => l.transform.position.y < 0);
        Assert.Equal(x, enemy.transform.position.x, 1);
    }

    [Fact]
    public void BeltSawAndWaterActOnWhatTouchesThem()
    {
        Play(Code(new Level
        {
            parts = new[]
            {
                P("Building/WhiteTile", 7.5f, -0.5f, size: new Vector2(25, 1)),
                P("Misc/PlayerSpawn", 0, 0.8f, id: 1),
                P("Obstacles/Saw", -3, 1),
                P("Building/MovingBelt", 6, 0.25f, size: new Vector2(3, 0.5f), force: new Vector2(3, 0)),
                P("Obstacles/Crate", 5.5f, 1.5f),
                P("Obstacles/Saw", 8.5f, 1.5f),
                P("Building/Water", -12, -2, id: 10, size: new Vector2(8, 4)),
                P("Enemies/Enemy", -14, -1f, team: "badguys"),
                P("Triggers/KillZone", -14, -1f, size: new Vector2(0.5f, 0.5f)),
                P("Obstacles/Crate", -10, 2),
            }
        }));
        CrateScript[] crates = Object.FindObjectsOfType<CrateScript>().OrderBy(c => c.transform.position.x).ToArray();
        BodyScript swimmer = Object.FindObjectOfType<AIScript>().GetComponentInChildren<BodyScript>();
        float swimmerHealth = swimmer.health;
        Step(25);

        // The belt keeps its place while its body moves at the belt speed, and it carries the
        // crate that fell on it.
        MovingBelt belt = One<MovingBelt>();
        Assert.Equal((new Vector2(3, 0), new Vector3(6, 0.25f, 0)), (belt.GetComponent<Rigidbody2D>().velocity, belt.transform.position));
        Assert.True(crates[1].GetComponent<Rigidbody2D>().velocity.x > 1);

        // The falling crate splashed as it entered the water, by its speed; the body lying in the
        // water (killed there) loses health by the water's damage per second.
        ParticleSystem splash = Object.FindObjectsOfType<ParticleSystem>().First(p => p.name.StartsWith("WaterSplash") && p.transform.position.x == -10);
        Assert.InRange(splash.emission.GetBurst(0).count.constantMax, 50, 150);
        Assert.False(swimmer.isAlive);
        Assert.InRange(swimmer.health, swimmerHealth - 10 * 0.5f, swimmerHealth - 1);

        // Walked into the saw, the player is hit: damage, shock, half control and dismember
        // damage.
        BodyScript player = PlayerScript.player.bodyScript;
        float health = player.health, cut = player.GetComponentsInChildren<DismemberManager>().Sum(d => d.currentDamage);
        Run("mouse -10 1");
        Run("hold A");
        for (int i = 0; i < 60 && player.controlState == BodyScript.RagdollState.FullControl; i++) Step();
        Run("release A");
        Assert.InRange(player.health, health - 21, health - 19);
        Assert.Equal(BodyScript.RagdollState.HalfControl, player.controlState);
        Assert.True(player.GetComponentsInChildren<DismemberManager>().Sum(d => d.currentDamage) >= cut + 25 - 1);
        // Held against the other saw by the belt, the crate is worn down until it breaks.
        Step(100);
        Assert.True(crates[1] == null, "the crate is still there");
    }

    [Fact]
    public void TheBackgroundFollowsTheCameraAndFarObjectsSleep()
    {
        // The crate prefab keeps its rotation frozen; a crate that wakes gets that back.
        Resources.Load<GameObject>("Obstacles/Crate").GetComponent<Rigidbody2D>().constraints = RigidbodyConstraints2D.FreezeRotation;
        Play(Code(new Level
        {
            hasBackground = true,
            parts = new[]
            {
                P("Building/WhiteTile", 0, -0.5f, size: new Vector2(10, 1)),
                P("Misc/PlayerSpawn", 0, 0.8f, id: 1),
                P("Obstacles/Crate", 3, 0.5f),
                P("Obstacles/Crate", 60, 0.5f),
            }
        }));
        PixelPerfectCamera pixels = Camera.main.GetComponent<PixelPerfectCamera>();
        Assert.Equal((480, 270), (pixels.refResolutionX, pixels.refResolutionY));
        CrateScript[] crates = Object.FindObjectsOfType<CrateScript>(true).OrderBy(c => c.transform.position.x).ToArray();
        System.Func<CrateScript, (bool, bool, bool, bool)> awake = c => (c.enabled, c.GetComponent<SpriteRenderer>().enabled,
            c.GetComponent<Rigidbody2D>().simulated, c.GetComponent<Rigidbody2D>().constraints == RigidbodyConstraints2D.FreezeAll);
        Assert.Equal((true, true, true, false), awake(crates[0]));
        Assert.Equal((false, false, false, true), awake(crates[1]));
        System.Action layersFollow = () =>
        {
            foreach (Parallax layer in Object.FindObjectsOfType<Parallax>())
            {
                Vector2 expected = Vector2.Lerp(Vector2.zero, Camera.main.transform.position, layer.OriginToCameraAmount) + layer.offset;
                Assert.True(Vector2.Distance(expected, layer.transform.position) < 1e-3f, layer.name + " at " + layer.transform.position);
            }
        };
        layersFollow();

        // The player goes to the far crate: the camera follows, and the layers with it. At their
        // next check (every 30 frames, from a random start) the crates swap states.
        MovePlayer(58, 0.8f);
        Step(45);
        Assert.True(Camera.main.transform.position.x > 50, "camera at " + Camera.main.transform.position);
        layersFollow();
        foreach (CrateScript c in crates) c.GetComponent<ObjectUnloader>().CheckDistance();
        Assert.Equal((false, false, false, true), awake(crates[0]));
        Assert.Equal((true, true, true, false), awake(crates[1]));
        Assert.Equal(RigidbodyConstraints2D.FreezeRotation, crates[1].GetComponent<Rigidbody2D>().constraints);
    }
}

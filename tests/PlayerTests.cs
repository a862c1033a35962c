using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The player in the mission scene: moving on the bound keys, and the rules the
/// actions rest on.</summary>
public class PlayerTests : GameTest
{
    [Fact]
    public void WalksJumpsAndCrouchesOnTheBoundKeys()
    {
        BodyScript body = Mission();
        Assert.Equal("Enemies/HumanEnemy", PlayerPrefs.GetString("charPrefab"));
        Assert.Equal("HumanEnemy(Clone)", body.transform.parent.name);
        Assert.True(body.isPlayer && body.grounded);
        float x = body.transform.position.x;

        Aim(new Vector2(20, 1), 2);
        Run("hold D");
        Step(20);
        Assert.True(body.rb.velocity.x > 3);
        Run("release D");
        Assert.True(body.transform.position.x > x + 1.5f);
        Assert.True(body.isRight);
        // The camera follows, leading toward the cursor ahead.
        Assert.True(Camera.main.transform.position.x > body.transform.position.x);

        // Walk (LeftControl) holds the speed down.
        Run("hold LeftControl");
        Run("hold D");
        Step(20);
        Assert.InRange(body.rb.velocity.x, 1, body.maxSpeed * 0.45f);
        Run("release D");
        Run("release LeftControl");

        // Idle, it stops; the cursor behind turns it round, and walking left takes it back.
        Step(20);
        Assert.InRange(body.rb.velocity.x, -0.5f, 0.5f);
        x = body.transform.position.x;
        Aim(new Vector2(-20, 1), 2);
        Assert.False(body.isRight);
        Run("hold A");
        Step(20);
        Run("release A");
        Assert.True(body.rb.velocity.x < -3);
        Assert.True(body.transform.position.x < x - 1.5f);
        Step(20);

        Run("hold S");
        Step(30);
        Assert.True(body.isCrouching && body.crouchAmount > 0.8f);
        Assert.True(body.coll.size.y < 1.2f);
        Run("release S");
        Step(20);
        Assert.True(body.crouchAmount < 0.2f);

        float stamina = body.stamina;
        Run("press Space");
        Assert.True(body.rb.velocity.y > 10);
        Assert.True(body.stamina < stamina - 9);
        Step(20);
        Assert.True(body.transform.position.y > 3);
        Assert.Equal("", Find<TextMeshProUGUI>("StatusText").text);
        Assert.EndsWith("%", Find<TextMeshProUGUI>("StaminaText").text);
    }

    [Fact]
    public void JumpsOnlyFromTheGroundOrJustAfterLeavingIt()
    {
        BodyScript body = Mission();

        // A jump; a second press right after it is held back by the jump cool-down.
        float stamina = body.stamina;
        Run("press Space");
        Assert.True(body.rb.velocity.y > 10);
        Assert.True(body.stamina < stamina - 9);
        stamina = body.stamina;
        float up = body.rb.velocity.y;
        Run("press Space");
        Assert.True(body.rb.velocity.y < up);
        Assert.True(body.stamina > stamina - 1);

        // High in the air, past the coyote time, no jump either; then it lands on the street.
        Step(15);
        Assert.False(body.grounded);
        up = body.rb.velocity.y;
        Run("press Space");
        Assert.True(body.rb.velocity.y < up);
        Step(70);
        Assert.True(body.grounded);
        Assert.InRange(body.transform.position.y, 0.7f, 0.8f);

        // Jumped up onto the ledge and walked off its end: just off it (within 0.15 s) the jump
        // still goes.
        Aim(new Vector2(30, 1), 2);
        Run("hold D");
        for (int i = 0; i < 100 && body.transform.position.x < 5.3f; i++) Step();
        Run("press Space");
        for (int i = 0; i < 100 && body.transform.position.x < 7.8f; i++) Step();
        Run("release D");
        Step(40);
        Assert.InRange(body.transform.position.y, 1.7f, 1.8f);
        Run("hold D");
        for (int i = 0; i < 100 && body.grounded; i++) Step();
        stamina = body.stamina;
        Run("press Space");
        Assert.True(body.rb.velocity.y > 10);
        Assert.True(body.stamina < stamina - 9);
    }

    [Fact]
    public void SlowMotionSlowsTimeDrainsTheBarAndGivesTimeBack()
    {
        BodyScript body = Mission();
        PlayerScript player = PlayerScript.player;
        Assert.Equal(3, player.slowmoBar);

        // With the bar at 1 or below it does not start.
        player.slowmoBar = 1;
        Run("press Q");
        Assert.False(player.inSlowmo);
        Assert.Equal(1, Time.timeScale);

        player.slowmoBar = 3;
        Run("press Q");
        Assert.True(player.inSlowmo);
        Assert.Equal(0.33f, Time.timeScale, 2);
        Assert.Equal(2, player.slowmoBar, 1);
        Step(25);                                   // half a real second
        Assert.Equal(1.5f, player.slowmoBar, 1);
        Assert.Equal("15%", Find<TextMeshProUGUI>("SlowmoText").text);

        // Pressed again: slow motion ends and time eases back to normal.
        Run("press Q");
        Assert.False(player.inSlowmo);
        Step(40);
        Assert.Equal(1, Time.timeScale);

        // Knocked out, slow motion ends by itself, and time comes back too.
        Step(150);                                  // the 3 s cool-down between starts
        Run("press Q");
        Assert.True(player.inSlowmo);
        body.stamina = -5;
        Step(2);
        Assert.False(player.inSlowmo);
        Step(40);
        Assert.Equal(1, Time.timeScale);
        Assert.Equal("KNOCKED OUT", Find<TextMeshProUGUI>("StatusText").text);
    }

    [Fact]
    public void LevitationPullsWhatIsUnderTheCursorAndLetsGo()
    {
        BodyScript body = Mission();
        Rigidbody2D crate = Find<Rigidbody2D>("Crate");
        LevitatorScript levit = PlayerScript.player.levit;

        // Nothing under the cursor: nothing is grabbed.
        Aim(new Vector2(1, 5), 10);
        Run("hold Mouse1");
        Aim(new Vector2(1, 5), 1);
        Assert.Null(levit.currentlyLevitating);
        Run("release Mouse1");
        Step();

        Aim(crate.position, 10);
        Run("hold Mouse1");
        Aim(crate.position, 1);
        Assert.Same(crate, levit.currentlyLevitating);
        Assert.True(Find<LineRenderer>("LevitLine").gameObject.activeSelf);
        // Pulled toward the cursor, now nearer the player.
        Aim(crate.position + new Vector2(-1.2f, 0), 5);
        Assert.True(crate.velocity.x < -1);
        Run("release Mouse1");
        Step();
        Assert.Null(levit.currentlyLevitating);
        Assert.False(Find<LineRenderer>("LevitLine").gameObject.activeSelf);

        // Slow motion lets go of it.
        crate.velocity = Vector2.zero;
        crate.position = new Vector2(3, 0.5f);
        Aim(crate.position, 10);
        Run("hold Mouse1");
        Aim(crate.position, 1);
        Assert.Same(crate, levit.currentlyLevitating);
        Run("press Q");
        Step(4);                                    // the next fixed step, in slowed time
        Assert.Null(levit.currentlyLevitating);
        Assert.True(body.isAlive);
    }

    [Fact]
    public void ActionKeysKickRagdollUseDriveHideTheHudAndRestart()
    {
        BodyScript body = Mission();

        // Kick (F): the crate in front takes the blow.
        CrateScript crate = Find<CrateScript>("Crate");
        float crateHealth = crate.health;
        body.transform.position = new Vector2(2, 0.8f);
        Aim(new Vector2(3, 0.4f), 5);
        Run("press F");
        Assert.True(crate.health < crateHealth);

        // Ragdoll (X): half control, then back on its feet.
        Run("press X");
        Assert.Equal(BodyScript.RagdollState.HalfControl, body.controlState);
        Step(50);
        Assert.Equal(BodyScript.RagdollState.FullControl, body.controlState);

        // Use (E) within a unit of the button: its door opens.
        Transform door = Find<Transform>("DoorBody");
        float doorY = door.position.y;
        body.transform.position = new Vector2(-3.5f, 0.8f);
        Step(2);
        Assert.True(Find<SpriteRenderer>("ButtonKeyIcon").enabled);
        Run("press E");
        Step(30);
        Assert.True(door.position.y > doorY + 1);

        // EnterVehicle (G) seats the body in the kart; pressed again, it gets out.
        body.transform.position = new Vector2(-10.5f, 0.8f);
        Step(20);
        Run("press G");
        Assert.True(body.inVehicle);
        Assert.Same(Find<VehicleBase>("GoKart"), body.curVehicle);
        Run("press G");
        Assert.False(body.inVehicle);

        // ToggleUI (F2) hides both canvases and shows them again.
        Run("press F2");
        Assert.False(Find<Canvas>("PlayerCanvas").gameObject.activeSelf);
        Assert.False(Find<Canvas>("MissionCanvas").gameObject.activeSelf);
        Run("press F2");
        Assert.True(Find<Canvas>("PlayerCanvas").gameObject.activeSelf);

        // The label under the cursor names an enemy and its state.
        BodyScript enemy = null;
        foreach (BodyScript b in Object.FindObjectsOfType<BodyScript>()) if (!b.isPlayer) enemy = b;
        Aim(enemy.transform.position, 2);
        Assert.Equal(enemy.characterName + "\nInactive Enemy", Find<TextMeshProUGUI>("MouseOverText").text);

        // Restart (Alpha0) loads the scene again, the player back at its start.
        PlayerScript before = PlayerScript.player;
        Run("press Alpha0");
        Step(40);
        Assert.Equal("Mission1", Host.ActiveScene);
        Assert.NotSame(before, PlayerScript.player);
        Assert.Equal(0, PlayerScript.player.bodyScript.transform.position.x, 1);
    }

    [Fact]
    public void AmmoTypeIconsTintTheSlotsThatShareAReserve()
    {
        BodyScript body = Mission();
        WeaponPreset rifle = Resources.Load<WeaponPreset>("Weapons/Rifle");
        body.weapons[0] = null;
        body.weapons[1] = rifle;
        body.weapons[2] = rifle;
        body.weaponAmmos[1] = body.weaponAmmos[2] = rifle.magSize;
        body.ChangeWeapon(1);
        Image[] icons = PlayerScript.player.wepAmmoTypeImg;
        Color red = new Color32(255, 100, 100, 255);
        Assert.Equal(Color.white, icons[0].color);
        Assert.Equal(red, icons[1].color);
        Assert.Equal(red, icons[2].color);
        Assert.Equal("Rifle", Find<TextMeshProUGUI>("WeaponNameText").text);
        Assert.Equal("30", Find<TextMeshProUGUI>("MaxAmmoText").text);
    }
}

using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;

/// <summary>Damage, gore and death in the mission scene: severed limbs, blood, death and
/// swapping into another body.</summary>
public class DamageTests : GameTest
{
    static int Count(string name) { return Host.Objects.Count(g => g.name == name); }

    /// <summary>The body, lifted that high over where it is, falls onto the street: the steps until
    /// the landing hurts it.</summary>
    static void Drop(BodyScript body, float height)
    {
        float health = body.health;
        body.transform.position += Vector3.up * height;
        for (int i = 0; i < 150 && body.health > health - 1; i++) Step();
    }

    [Fact]
    public void ALimbSeveredAndASwapIntoAnotherBody()
    {
        BodyScript player = Mission();
        WeaponTests.StillEnemies();
        BodyScript enemy = WeaponTests.EnemyInFront(player);
        LimbScript head = enemy.limbs[0];
        DismemberManager neck = head.GetComponent<DismemberManager>();

        // A shotgun's pellets to the head fill its dismember damage past its limit: it comes off.
        WeaponTests.Give(player, "Shotgun");
        Vector2 at = WeaponTests.At(head) + new Vector2(0, -0.1f);   // just under its middle
        Aim(at);
        Click(at);
        Step();
        Assert.Equal(0f, Time.timeScale);   // the kill's moment of stopped time
        Assert.True(neck == null);
        Assert.True(head.dismembered && enemy.deHeaded);
        Assert.Null(head.GetComponent<HingeJoint2D>());
        Assert.Equal("HeadCut", head.GetComponent<SpriteRenderer>().sprite.name);
        Assert.InRange(Count("EyeGib(Clone)"), 1, 2);
        Assert.Equal(1, Count("BrainGib(Clone)") + Count("BrainDestroyGib(Clone)"));
        Assert.Equal(1, Count("GoreChunk(Clone)"));
        Assert.False(enemy.isAlive);
        Assert.Equal(1, PlayerPrefs.GetInt("kills"));

        // (The kill's moment of stopped time passes.)
        Step(5);
        Assert.Equal(1f, Time.timeScale);

        // The player falls hard onto the street and dies: time stops on a white copy of the body.
        Drop(player, 32);
        Assert.False(player.isAlive);
        Assert.Equal(1, PlayerPrefs.GetInt("deaths"));
        Assert.Equal(0f, Time.timeScale);
        Assert.True(Count("LimbDeathSprite") >= 10);
        Assert.Equal("SWAP ALPHA", Find<TextMeshProUGUI>("SwapText").text);
        Step(10);
        Assert.Equal(0f, Time.timeScale);

        // Clicking the other enemy swaps into it; the species unlock is written.
        PlayerPrefs.SetInt("charUnlocked0", 0);
        BodyScript other = WeaponTests.EnemyInFront(player, 3f);
        Click(other.transform.position);
        Assert.Same(other, PlayerScript.player.bodyScript);
        Assert.True(other.isPlayer);
        Assert.Equal("goodguys", other.team);
        Assert.Null(other.GetComponentInParent<AIScript>());
        // Time eases back within half a second; the white copies of the dead body fade once it runs.
        Step(5);
        Assert.InRange(Time.timeScale, 0.05f, 0.95f);
        Step(25);
        Assert.Equal(1f, Time.timeScale);
        Step(30);
        Assert.Equal(0, Count("LimbDeathSprite"));
        Assert.Equal(1, GameManager.main.swapAmount);
        Assert.Equal(1, PlayerPrefs.GetInt("charUnlocked0"));
        Assert.Equal(1, PlayerPrefs.GetInt("newChar"));
        Assert.Equal("Enemies: 1/3", Find<TextMeshProUGUI>("EnemiesText").text);
        // Its stats double, and time comes back.
        Assert.Equal(100, other.maxHealth);
        Step(40);
        Assert.Equal(1f, Time.timeScale);
        Assert.False(Find<TextMeshProUGUI>("SwapText").gameObject.activeInHierarchy);
    }
    [Fact]
    public void ALimbComesOffOnceWithWhatItTakes()
    {
        BodyScript player = Mission();
        WeaponTests.StillEnemies();
        BodyScript enemy = WeaponTests.EnemyInFront(player);
        WeaponPreset gun = enemy.weapon.stats;
        Aim(enemy.transform.position);
        // Its shot that hits the player hard cracks the screen.
        float health = player.health;
        if (enemy.isRight) enemy.SwitchDir(true);
        enemy.armRotation = 0;
        Step(20);
        for (int i = 0; i < 3 && Count("ScreenCrack(Clone)") == 0; i++)
        {
            enemy.weapon.Shoot();
            Step(12);
        }
        Assert.Contains(Camera.main.GetComponentsInChildren<SpriteRenderer>(), s => s.name == "ScreenCrack(Clone)");
        Assert.True(player.health < health - 20);

        // Past its limit (shots, a saw, a blast or a fall add to it), an arm comes off with its gun.
        DismemberManager arm = enemy.limbs[4].GetComponent<DismemberManager>();
        arm.currentDamage = arm.damageReq + 1;
        Step();
        Assert.True(arm == null);
        Assert.True(enemy.limbs[4].dismembered && enemy.limbs[5].dismembered && enemy.limbs[7].dismembered);
        Assert.False(enemy.limbs[2].dismembered);
        Assert.Null(enemy.limbs[4].GetComponent<HingeJoint2D>());
        Assert.Same(enemy.transform.parent, enemy.limbs[4].transform.parent);
        Assert.True(enemy.unarmed && enemy.weapon.dismembered);
        Assert.Contains(Object.FindObjectsOfType<DroppedWeapon>(), d => d.stats == gun);
        // The body lives on, knocked down, and says so; gore flies and blood splashes the screen.
        Assert.True(enemy.isAlive);
        Assert.Equal(BodyScript.RagdollState.HalfControl, enemy.controlState);
        Assert.Contains(Object.FindObjectsOfType<TextMeshProUGUI>(), t => t.name == "ChatterText(Clone)" && (t.text == "My arm!" || t.text == "Ouch!"));
        Assert.Equal(1, Count("GoreChunk(Clone)"));
        Assert.Contains(enemy.limbs[4].GetComponentsInChildren<ParticleSystem>(), p => p.name == "BloodSplashGoreBleed(Clone)");
        Assert.Contains(Camera.main.GetComponentsInChildren<ScreenBlood>(), s => s.name == "ScreenBlood(Clone)");

        // A leg leaves the body without legs: it can't stand again.
        DismemberManager leg = enemy.limbs[9].GetComponent<DismemberManager>();
        leg.currentDamage = leg.damageReq + 1;
        Step();
        Assert.True(enemy.noLegs);
        Assert.Equal(enemy.maxHealth + 1, enemy.dyingStateTreshold);
        Assert.True(enemy.isAlive);

        // Under the limit the damage drains, 4 a second, and nothing comes off.
        DismemberManager other = enemy.limbs[2].GetComponent<DismemberManager>();
        other.currentDamage = 10;
        Step(50);
        Assert.InRange(other.currentDamage, 5.5f, 6.5f);
        Assert.False(enemy.limbs[2].dismembered);
    }

    [Fact]
    public void DeathDropsTheGunAndCountsAKillOrADeath()
    {
        BodyScript player = Mission();
        WeaponTests.StillEnemies();
        BodyScript enemy = WeaponTests.EnemyInFront(player);
        WeaponPreset gun = enemy.weapon.stats;
        int deaths = 0;
        enemy.OnDeath.AddListener(() => deaths++);

        // A death (health gone, as a hit leaves it) drops the gun, tells OnDeath, counts a kill.
        enemy.health = -1;
        enemy.Damaged();
        Assert.False(enemy.isAlive);
        Assert.Equal(1, deaths);
        Assert.Equal(1, PlayerPrefs.GetInt("kills"));
        Assert.Equal(1, MissionManager.main.killAmount);
        Assert.Contains(Object.FindObjectsOfType<DroppedWeapon>(), d => d.stats == gun);
        // Only once.
        enemy.Damaged();
        Assert.Equal(1, deaths);
        Assert.Equal(1, PlayerPrefs.GetInt("kills"));
        // The corpse bleeds a pool on the street below it.
        Step(20);
        GameObject pool = Host.Find("BloodPool(Clone)");
        Assert.Equal("Street", pool.transform.parent.name);
        Assert.Equal(0f, pool.transform.position.y, 2);
        Assert.Equal(enemy.bloodColor.r, pool.GetComponent<SpriteRenderer>().color.r, 3);

        // A follower's death is no kill.
        BodyScript ally = WeaponTests.EnemyInFront(player, 3);
        ally.wasAlly = true;
        ally.health = -1;
        ally.Damaged();
        Assert.False(ally.isAlive);
        Assert.Equal(1, PlayerPrefs.GetInt("kills"));

        // The player's death is a death, not a kill.
        player.health = -1;
        player.Damaged();
        Assert.Equal(1, PlayerPrefs.GetInt("deaths"));
        Assert.Equal(1, PlayerPrefs.GetInt("kills"));
    }

    [Fact]
    public void SwapsRegrowAndAreRefusedWhenNoneAreLeft()
    {
        BodyScript player = Mission();
        WeaponTests.StillEnemies();
        player.health = -1;
        player.Damaged();
        // No body to take in view: R regrows one where the player fell, and takes it over.
        Step();
        Assert.True(Find<TextMeshProUGUI>("ReformText").gameObject.activeSelf);
        Run("press R");
        BodyScript grown = PlayerScript.player.bodyScript;
        Assert.Equal("Abomination", grown.speciesName);
        Assert.Equal(1, PlayerPrefs.GetInt("charUnlocked8"));   // its place in the character select
        Assert.False(PlayerPrefs.HasKey("charUnlocked-1"));
        Assert.True(grown.isPlayer && grown.isAlive);
        Assert.Equal(player.mainTorso.transform.position.x, grown.transform.position.x, 1);
        Assert.Equal(1, GameManager.main.swapAmount);

        // The second death has the last swap; taking an enemy uses it.
        Step(30);
        grown.health = -1;
        grown.Damaged();
        Assert.Equal("SWAP LAST", Find<TextMeshProUGUI>("SwapText").text);
        BodyScript enemy = WeaponTests.EnemyInFront(grown, 2.5f);
        Click(enemy.transform.position);
        Assert.Same(enemy, PlayerScript.player.bodyScript);
        Assert.Equal(0, GameManager.main.swapAmount);

        // With none left, death is final: time runs on, clicks and R are refused.
        Step(30);
        enemy.health = -1;
        enemy.Damaged();
        Assert.Equal("SWAP OUT", Find<TextMeshProUGUI>("SwapText").text);
        Assert.True(Find<TextMeshProUGUI>("DeathText").gameObject.activeSelf);
        Assert.Equal(1f, Time.timeScale);
        BodyScript last = WeaponTests.EnemyInFront(enemy, 2.5f);
        Click(last.transform.position);
        Run("press R");
        Assert.Same(enemy, PlayerScript.player.bodyScript);
        Assert.True(last.GetComponentInParent<AIScript>() != null);
        Assert.Equal(1, Object.FindObjectsOfType<BodyScript>().Count(b => b.speciesName == "Abomination"));
    }

    [Fact]
    public void FallsHurtNumbersAddUpAndBloodIsLeftBehind()
    {
        BodyScript player = Mission();
        WeaponTests.StillEnemies();

        // Dropped 6 units on its feet, it lands at about 17, upward from the body's side: its own
        // landing costs (17 - 14) x 4 x 1.5 = 18 and more, and no limb takes a share.
        Drop(player, 6);
        Assert.InRange(100 - player.health, 15, 25);
        Assert.Null(Host.Find("BloodSplashBleed(Clone)"));
        player.health = 100;
        Step(60);

        // Dropped 9 units onto the street (21.2 at the landing: 7.2 over the body's limit of 14, 4
        // a unit, times 1.5 is 43), falling fast enough to go limp on the way: the limb it lands on
        // costs that much health, takes 0.46 of it as dismember damage, and bleeds.
        Drop(player, 9);
        float dealt = 100 - player.health;
        LimbScript hit = Host.Find("BloodSplashBleed(Clone)").transform.parent.GetComponent<LimbScript>();
        Assert.InRange(dealt, 40, 45);
        Assert.InRange(hit.passer.relevantDismember.currentDamage, dealt * 0.46f - 0.5f, dealt * 0.46f + 0.5f);
        Assert.Equal(BodyScript.RagdollState.HalfControl, player.controlState);
        DamageNumber number = Object.FindObjectsOfType<DamageNumber>().Single();
        Assert.Equal(Mathf.RoundToInt(dealt).ToString(), number.GetComponent<TextMeshPro>().text);
        // The screen's blood bars show the loss, and the bleeding leaves a drop of its own red on
        // what lies below it.
        Step(2);
        Assert.True(Find<UnityEngine.UI.Image>("BloodLeft").color.a > 1);
        Assert.Contains(Host.Objects, g => g.name == "BloodDrop" && g.GetComponent<SpriteRenderer>().color == new Color(0.5f, 0, 0, 0.7f));
        // Another drop soon after adds to the same number; after 1.1 s without damage it is gone.
        Drop(player, 6);
        Assert.Same(number, Object.FindObjectsOfType<DamageNumber>().Single());
        Assert.True(int.Parse(number.GetComponent<TextMeshPro>().text) > Mathf.RoundToInt(dealt) + 5);
        Step(60);
        Assert.True(number == null);
    }
}

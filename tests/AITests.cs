using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;

public class AITests : GameTest
{
    /// <summary>Starts "Mission1" from the menu; hard mode through the menu's Brutal toggle.</summary>
    static void StartMission(bool hard = false)
    {
        Random.InitState(3);
        Run("load LevelSelect");
        Step(2);
        if (hard) Run("set BrutalToggle 1");
        Run("load Mission1");
        Step(2);
    }

    /// <summary>An enemy placed in the street, as a level places one, standing guard (it does
    /// not wander off into the door or the pool).</summary>
    static AIScript Place(string prefab, float x)
    {
        AIScript ai = Scenes.Enemy(prefab, new Vector2(x, 0.8f)).GetComponent<AIScript>();
        ai.moveIdle = false;
        return ai;
    }

    static AIScript Street(float x)
    {
        return Object.FindObjectsOfType<AIScript>().Single(a => a.body.speciesName == "Human" && Mathf.Abs(a.body.transform.position.x - x) < 3);
    }

    /// <summary>The speech label over a body's head, as Chatter keeps it on the shared canvas.</summary>
    static TextMeshProUGUI Label(BodyScript body)
    {
        Vector3 over = Camera.main.WorldToScreenPoint(body.headTransform.position + Vector3.up * 0.8f);
        return Object.FindObjectsOfType<TextMeshProUGUI>().Where(t => t.name.StartsWith("ChatterText"))
            .OrderBy(t => Vector2.Distance(t.rectTransform.position, over)).First();
    }

    [Fact]
    public void AnEnemyThatSeesThePlayerIsAlertedAndShootsAndTheShotAlertsTheStreet()
    {
        StartMission();
        BodyScript player = PlayerScript.player.bodyScript;
        AIScript near = Place("Enemies/Enemy", -3.2f);

        // In sight, facing the player 3.2 units away: suspicion rises until it is alerted.
        float firstSus = 0;
        for (int i = 0; i < 60 && !near.alerted; i++)
        {
            Step(2);
            if (firstSus == 0) firstSus = near.susness;
        }
        Assert.True(firstSus > 0 && firstSus < 1);
        Assert.True(near.alerted);
        Assert.Same(player, near.targetBody);
        Step(5);
        Assert.True(near.isFighting);
        Assert.Contains(Label(near.body).text, near.body.headTransform.GetComponent<Chatter>().spotLines);
        Assert.True(Vector2.Distance(player.limbs[0].transform.position, near.body.targetLookPos) < 0.05f);

        // It jumps while it sees its target (no gravity here brings it back), and shoots once the
        // first shot time has run out.
        int mag = near.weapon.stats.magSize;
        for (int i = 0; i < 100 && near.weapon.ammo == mag; i++) Step(2);
        Assert.True(near.weapon.ammo < mag);
        Assert.True(near.body.transform.position.y > 1.5f);
        Chatter chatter = near.body.headTransform.GetComponent<Chatter>();
        // A reload is called out, and so is its death.
        near.weapon.ReloadWeapon();
        Step(2);
        Assert.True(near.weapon.isReloading);
        Assert.Contains(Label(near.body).text, chatter.reloadLines);
        near.body.health = -10;
        near.body.Damaged();
        Step(2);
        Assert.Contains(Label(near.body).text, chatter.deathLines);

        // The player's shot is heard down the street: both enemies there are alerted and turn to
        // look at it; they are beyond maxAlertDist (8), so neither is sent to it.
        AIScript a = Street(18), b = Street(34);
        Assert.False(a.alerted || b.alerted);
        Assert.True(a.body.isRight && b.body.isRight);
        Run("mouse -3 1");
        Run("click");
        Assert.True(a.alerted && b.alerted);
        Assert.True(a.customLookTime > 4 && b.customLookTime > 4);
        Assert.NotEqual(player.weapon.transform.position.x, a.targetX);
        Step(2);
        Assert.False(a.body.isRight || b.body.isRight);
    }

    [Fact]
    public void AlertDistanceGrowsInHardModeAndExplosionsAlertToo()
    {
        // A shot sends only the enemies within maxAlertDist to the shooter's x: 8 in normal mode,
        // 16 in hard mode. The enemy at 10.5 is between them.
        foreach (bool hard in new[] { false, true })
        {
            StartMission(hard);
            AIScript mid = Place("Enemies/Enemy", 10.5f);
            Step(30);
            Assert.Equal(hard ? 16 : 8, GameManager.main.maxAlertDist);
            Assert.Equal(hard ? 0.6f : 0.5f, mid.shootChance, 3);
            Run("mouse 10 1");
            float targetX = mid.targetX;
            Run("click");
            Assert.True(mid.alerted);
            Assert.Equal(hard, mid.targetX != targetX);
            if (hard) Assert.Equal(PlayerScript.player.bodyScript.weapon.transform.position.x, mid.targetX, 0);
        }

        // An explosion alerts enemies within 45 units; those within 12 go to it.
        AIScript a = Street(18), b = Street(34);
        a.alerted = b.alerted = false;
        ExplosionHandler.CreateExplosion(null, new Vector2(26, 6), 1, 5, 10, 0, null);
        Assert.True(a.alerted && b.alerted);
        Assert.Equal(26, a.targetX);
        Assert.Equal(26, b.targetX);
    }

    [Fact]
    public void WeaponsOuchNamesAndFollowers()
    {
        StartMission();
        // A level enemy draws its weapon from GameManager.allWeapons within its power range; a
        // weapon changer on it gives it a named weapon, or takes all its weapons away.
        AIScript armed = Place("Enemies/Enemy", -3.2f);
        AIScript rifle = Place("Enemies/Enemy", 5.5f);
        EnemyWeaponChanger give = Scenes.Place("Enemies/WeaponChanger", new Vector2(5.5f, 0.8f)).GetComponent<EnemyWeaponChanger>();
        give.wepName = "Rifle";
        give.giveWeapon = true;
        AIScript bare = Place("Enemies/Enemy", 20.5f);
        Scenes.Place("Enemies/WeaponChanger", new Vector2(20.5f, 0.8f));
        // A body placed at a character scale of 1.5 wakes up scaled by it once (this one unarmed).
        BodyScript big = Place("Enemies/Enemy", 8f).GetComponentInChildren<BodyScript>();
        Scenes.Place("Enemies/WeaponChanger", new Vector2(8f, 0.8f));
        float mass = big.GetComponent<Rigidbody2D>().mass, height = big.transform.localScale.y;
        big.characterScale = 1.5f;
        Step(3);
        Assert.Equal(1.5f, big.characterScale);
        Assert.Equal(height * 1.5f, big.transform.localScale.y, 4);
        Assert.Equal(mass * 1.5f, big.rb.mass, 4);
        Assert.Contains(armed.weapon.stats.name, GameManager.main.allWeapons.Where(w => w.powerLevel >= armed.minPower && w.powerLevel <= armed.maxPower).Select(w => w.name));
        Assert.Equal("Rifle", rifle.weapon.stats.name);
        Assert.Equal(rifle.weapon.stats.magSize, rifle.weapon.ammo);
        Assert.True(bare.startUnarmed && bare.body.unarmed);
        Assert.All(bare.body.weapons, w => Assert.Null(w));
        Assert.Empty(Object.FindObjectsOfType<EnemyWeaponChanger>());

        // An unarmed enemy picks up a gun lying by it, with the gun's magazine.
        Scenes.Weapon("Weapons/Rifle", 25, big.transform.position);
        Step(30);
        Assert.Equal("Rifle", big.weapon.stats.name);
        Assert.Equal(25, big.weapon.ammo);

        // Losing an arm is called out over the speaker.
        armed.body.GetComponentsInChildren<DismemberManager>().First(d => d.name == "FrontUpperArm").currentDamage = 1000;
        Step(2);
        Assert.Contains(Label(armed.body).text, armed.body.headTransform.GetComponent<Chatter>().ouchLines);

        // Names: a body's name comes from its species' section of NameList, or [BASE]; the last
        // section of the file is read to its end; a species with no section gets the fallback.
        string[] Section(string s)
        {
            string list = Resources.Load<TextAsset>("NameList").text;
            string from = list.Substring(list.IndexOf("[" + s + "]") + s.Length + 3);
            return from.Split('[')[0].Split('\n', System.StringSplitOptions.RemoveEmptyEntries);
        }
        foreach (AIScript ai in new[] { armed, rifle, bare })
            Assert.Contains(ai.body.characterName, Section("HUMAN").Concat(Section("BASE")));
        Assert.Contains(NameReader.RandomName("Albino"), Section("ALBINO"));
        Assert.Contains(NameReader.RandomName("base"), Section("BASE"));
        Assert.Contains(NameReader.RandomName("Carver"), Section("CARVER"));
        Assert.Equal("GLITCH GOD 3000 HAS ACTIVATED HIS HOLY SPELL", NameReader.RandomName("Nobody"));

        // Mission2's follower marker on the ally makes it join the player's team with doubled
        // health and endless ammo; it walks up to the player and copies its crouch, aim and fire.
        Run("load Mission2");
        Step(2);
        AIScript follower = Object.FindObjectsOfType<AIScript>().Single(a => a.transform.position.x == -3f);
        float health = Resources.Load<GameObject>("Enemies/Enemy").GetComponentInChildren<BodyScript>().health;
        Assert.True(follower.followPlayer);
        Assert.Empty(Object.FindObjectsOfType<MakeFollower>());
        Assert.Equal("goodguys", follower.body.team);
        Assert.Equal(health * 2, follower.body.health, 1);
        Assert.Equal(9999, follower.body.ammoAmount[0]);
        Run("mouse -4 3");
        Run("hold S");
        Step(50);
        Assert.True(follower.body.isCrouching);
        Assert.Equal(PlayerScript.player.bodyScript.targetLookPos, follower.body.targetLookPos);
        Assert.False(follower.body.isRight);
        Assert.True(follower.body.transform.position.x > -2.8f);
        Run("release S");
        int ammo = follower.weapon.ammo;
        Run("hold Mouse0");
        Step(3);
        Run("release Mouse0");
        Assert.True(follower.weapon.ammo < ammo);

        // One that stands above the player steers down.
        follower.body.transform.position = PlayerScript.player.bodyScript.transform.position + new Vector3(2, 0.75f);
        Step();
        Assert.Equal(-1, follower.body.upVector);
    }
}

using System;
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

public class SpeciesTests : GameTest
{
    /// <summary>Starts "Mission1" from the menu as the given species (the character select's
    /// charPrefab), and returns the player's body.</summary>
    static BodyScript PlayAs(string species)
    {
        Random.InitState(5);
        Run("load LevelSelect");
        Step(2);
        PlayerPrefs.SetString("charPrefab", "Enemies/" + species + "Enemy");
        Run("load Mission1");
        Step(2);
        return PlayerScript.player.bodyScript;
    }

    /// <summary>A species body placed in the level, as an enemy standing guard (it does not
    /// wander into the door or the pool).</summary>
    static BodyScript Place(string species, float x, float y = 0.8f)
    {
        GameObject enemy = Scenes.Enemy("Enemies/" + species + "Enemy", new Vector2(x, y));
        enemy.GetComponent<AIScript>().moveIdle = false;
        return enemy.GetComponentInChildren<BodyScript>();
    }

    static int Count(string prefix)
    {
        return Host.Objects.Count(g => g.name.StartsWith(prefix));
    }

    [Fact]
    public void EachSpeciesUsesItsAbility()
    {
        BodyScript velvet = PlayAs("Velvet");
        BodyScript avy = Place("Avy", -4.5f);
        BodyScript crystal = Place("Crystal", -4.5f);
        BodyScript angler = Place("Angler", 5.4f);
        BodyScript prey = Place("Human", 6.2f);
        BodyScript shark = Place("Shark", 13, -1.5f);
        BodyScript carver = Place("Carver", 22);

        // Velvet spits ahead: one web per 1.25 s, flying through her own head and sticking on the
        // first body of another team in its way (Angler), which it slows.
        Run("mouse 6.2 1.4");
        Run("hold LeftControl");
        Step(45);
        Run("release LeftControl");
        Assert.Equal(1, Count("Web("));
        GameObject web = Host.Objects.First(g => g.name.StartsWith("Web("));
        Assert.Same(angler, web.GetComponentInParent<BodyScript>());
        Assert.True(angler.temporarySlowdown > 0);

        // Avy jumps, then flaps up again in the air: each air jump is weaker than the one before.
        avy.Jump();
        Step(20);
        float before = avy.rb.velocity.y;
        avy.Jump();
        float flap1 = avy.rb.velocity.y - before;
        Step(14);
        before = avy.rb.velocity.y;
        avy.Jump();
        float flap2 = avy.rb.velocity.y - before;
        Assert.True(flap1 > flap2 && flap2 > 0);

        // Angler, crouched by a dead body, eats its head for health and stamina.
        prey.Death();
        angler.health = 30;
        angler.stamina = 30;
        angler.isCrouching = true;
        // Carver, visible while calm, fades once alerted.
        SpriteRenderer carverHead = carver.headTransform.GetComponent<SpriteRenderer>();
        Assert.True(carverHead.color.a >= 1);
        carver.GetComponentInParent<AIScript>().alerted = true;
        Step(40);
        Assert.True(prey.deHeaded);
        Assert.True(angler.health > 60 && angler.stamina > 60);
        Assert.True(angler.GetComponent<AnglerScript>().bloodSprite.gameObject.activeSelf);
        Assert.True(carverHead.color.a < 0.95f && carver.susnessMult < 0.95f);

        // A shark in the pool (it hops out and falls back in) keeps full lungs and heals twice
        // as fast while in the water.
        for (int i = 0; i < 100 && !shark.isInWater; i++) Step();
        Assert.True(shark.isInWater);
        Assert.Equal(30, shark.oxygen);
        Assert.Equal(2 * shark.GetComponent<SharkEnemy>().origHealthRegen, shark.healthRegen);

        // Crystal's tongue, shot the way it looks, grabs the player and pulls.
        CrystalTongue tongue = crystal.GetComponent<CrystalTongue>();
        tongue.Tongue();
        Step(5);
        Assert.Same(velvet.transform, tongue.pullTrans);
        Assert.True(tongue.line.enabled);
        Assert.True(crystal.rb.velocity.x > 0 && velvet.rb.velocity.x < 0);
    }

    [Fact]
    public void PlayersUseTheAbilitiesByTheirKeys()
    {
        // Avy: after a jump from the street, air jumps on the jump key, 0.25 s apart, each weaker.
        BodyScript avy = PlayAs("Avy");
        Step(20);
        Run("press Space");
        Step(20);
        float before = avy.rb.velocity.y;
        Run("press Space");
        float flap1 = avy.rb.velocity.y - before;
        before = avy.rb.velocity.y;
        Run("press Space");
        Assert.True(avy.rb.velocity.y < before);
        Step(12);
        before = avy.rb.velocity.y;
        Run("press Space");
        float flap2 = avy.rb.velocity.y - before;
        Assert.True(flap1 > flap2 && flap2 > 0);

        // Crystal: the tongue on the up key, toward the cursor; four grabs in the air.
        BodyScript crystal = PlayAs("Crystal");
        CrystalTongue tongue = crystal.GetComponent<CrystalTongue>();
        Run("mouse -7 2.9");
        Step(40);
        // Four grabs: the first lifts it off the ground, then three more, and no fifth (landing
        // gives none back).
        Run("press W");
        Assert.Equal(GameObject.Find("DoorBody").transform, tongue.pullTrans);
        Step(40);
        int grabs = 0;
        for (int i = 0; i < 5; i++)
        {
            Run("press W");
            if (tongue.tongueProgress < 0.1f) grabs++;
            Step(40);
        }
        Assert.Equal(3, grabs);

        // Carver: standing still it fades out and is hard to notice; moving fast (a running jump)
        // shows it.
        BodyScript carver = PlayAs("Carver");
        SpriteRenderer head = carver.headTransform.GetComponent<SpriteRenderer>();
        Step(10);
        Assert.True(head.color.a <= 0);
        Assert.Equal(0.25f, carver.susnessMult);
        Run("hold D");
        Step(20);
        Run("press Space");
        Step(40);
        Run("release D");
        Assert.True(head.color.a > 0.1f && carver.susnessMult > 0.25f);
    }

    [Fact]
    public void SharkRegenScarfFaceTeamWebsHatsAndBoobRemover()
    {
        // A shark's regeneration is its own as an enemy; swapped into, it becomes the swap regen.
        BodyScript shark = PlayAs("Shark");
        BodyScript enemyShark = Place("Shark", -4.5f);
        Step(2);
        Assert.Equal(shark.regenOnSwap, shark.GetComponent<SharkEnemy>().origHealthRegen);
        Assert.Equal(shark.regenOnSwap, shark.healthRegen);
        Assert.Equal(2, enemyShark.GetComponent<SharkEnemy>().origHealthRegen);

        // The player wears the scarf on the upper torso; it hangs from it.
        ScarfPhysics scarf = shark.limbs[1].GetComponentInChildren<ScarfPhysics>();
        Assert.Same(shark, scarf.refbody);
        Step(30);
        Assert.True(scarf.points.Last().y < scarf.transform.position.y - 0.2f);
        Assert.Equal((Vector3)scarf.points.Last(), scarf.pointRenderer.GetPosition(scarf.pointAmount - 1));

        // The player's face: normal, and the special face while spitting.
        BodyScript velvet = PlayAs("Velvet");
        FacialExpression face = velvet.GetComponent<FacialExpression>();
        SpriteRenderer head = velvet.headTransform.GetComponent<SpriteRenderer>();
        Step(5);
        Assert.Contains(head.sprite, new[] { face.normalFace, face.halfClosedFace, face.deadFace });
        Run("press LeftControl");
        Step(1);
        Assert.Same(face.specialSprite, head.sprite);
        Step(20);
        Assert.NotSame(face.specialSprite, head.sprite);

        // An enemy Velvet's web, spat at the player as its AI does, flies through her teammate.
        BodyScript spitter = Place("Velvet", 6.3f);
        BodyScript mate = Place("Human", 4.6f);
        Step(2);
        // (Aimed a little high, over the crate between them.)
        spitter.targetLookPos = velvet.headTransform.position + Vector3.up * 0.15f;
        spitter.GetComponent<VelvetScript>().Shoot();
        Step(30);
        Assert.Equal(0, mate.temporarySlowdown);
        Assert.True(velvet.temporarySlowdown > 0);

        // The seasonal hat stays only in its month with "seasonalHats" on; upside down for more
        // than 15 steps it falls off (to be gone 10 s later).
        BodyScript inSeason = Place("Avy", -4.5f);
        BodyScript offSeason = Place("Avy", 5.5f);
        inSeason.GetComponentInChildren<SantaHatScript>().month = DateTime.Now.Month;
        offSeason.GetComponentInChildren<SantaHatScript>().month = DateTime.Now.Month % 12 + 1;
        Step(2);
        SantaHatScript hat = inSeason.GetComponentInChildren<SantaHatScript>();
        Assert.True(hat.GetComponent<SpriteRenderer>().enabled);
        Assert.Null(offSeason.GetComponentInChildren<SantaHatScript>());
        inSeason.Death();
        Step(2);
        inSeason.headTransform.rotation = Quaternion.Euler(0, 0, 180);
        Step(10);
        Assert.Same(inSeason.headTransform, hat.transform.parent);
        Step(10);
        Assert.Null(hat.transform.parent);
        Assert.True(hat.GetComponent<Rigidbody2D>().simulated && hat.GetComponent<Collider2D>().enabled);

        PlayerPrefs.SetInt("seasonalHats", 0);
        BodyScript hatless = Place("Avy", -4.5f, 4);
        hatless.GetComponentInChildren<SantaHatScript>().month = DateTime.Now.Month;
        Step(2);
        Assert.Null(hatless.GetComponentInChildren<SantaHatScript>());

        // BoobRemover swaps Velvet's chest sprite on about one body in ten.
        BodyScript[] velvets = Enumerable.Range(0, 40).Select(i => Place("Velvet", 40 + i, 3)).ToArray();
        Step(1);
        int removed = velvets.Select(v => v.transform.Find("Limbs/UpperTorso")).Count(t => t.GetComponent<SpriteRenderer>().sprite == t.GetComponent<BoobRemover>().removedSprite);
        Assert.InRange(removed, 1, 10);
    }
}

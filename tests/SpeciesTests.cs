using System.Linq;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

public class SpeciesTests : GameTest
{
    readonly ITestOutputHelper o;
    public SpeciesTests(ITestOutputHelper o) { this.o = o; }

    BodyScript As(string sp)
    {
        PlayerPrefs.SetString("charPrefab", "Enemies/" + sp + "Enemy");
        Run("load Mission1"); Step(3);
        return PlayerScript.player.bodyScript;
    }

    [Fact]
    public void Probe()
    {
        Run("load LevelSelect"); Step(3);
        o.WriteLine("jumpkey " + PlayerPrefs.GetInt("Jump"));
        BodyScript b = As("Avy");
        b.transform.position = new Vector3(0, 5); b.rb.velocity = Vector2.zero; Step(2);
        o.WriteLine("avy air gr=" + b.grounded + " v=" + b.rb.velocity + " jf=" + b.jumpForce);
        Run("press Space"); o.WriteLine("after jump v=" + b.rb.velocity);
        Run("press Space"); o.WriteLine("after jump2 v=" + b.rb.velocity);
        Step(15); Run("press Space"); o.WriteLine("after jump3 v=" + b.rb.velocity + " sounds=" + Host.Objects.Count(g => g.name.StartsWith("Sound wing")));
        b.rb.velocity = new Vector2(0, -15); Step(1); o.WriteLine("fall v=" + b.rb.velocity + " cs=" + b.controlState); Step(10); o.WriteLine("fall v=" + b.rb.velocity + " cs=" + b.controlState);

        b = As("Velvet");
        Run("mouse 18 1.3");
        Run("hold LeftControl"); Step(5);
        o.WriteLine("webs " + Host.Objects.Count(g => g.name.StartsWith("Web(")) + " splash " + Host.Objects.Count(g => g.name.StartsWith("WebSplash")) + " crouch=" + b.crouchAmount);
        Step(30);
        o.WriteLine("webs " + Host.Objects.Count(g => g.name.StartsWith("Web(")));
        Run("release LeftControl");
        var web = Host.Objects.First(g => g.name.StartsWith("Web("));
        var enemy = Object.FindObjectsOfType<AIScript>().OrderBy(a => a.body.transform.position.x).First().body;
        for (int i = 0; i < 8; i++) { Step(10); o.WriteLine("web " + web.transform.position + " parent=" + (web.transform.parent ? web.transform.parent.name : "-") + " slow=" + enemy.temporarySlowdown); }

        b = As("Angler");
        GameObject prey = Scenes.Enemy("Enemies/Enemy", new Vector2(0.6f, 0.8f));
        Step(2);
        BodyScript pb = prey.GetComponentInChildren<BodyScript>();
        pb.Death(); b.health = 40; b.stamina = 40;
        Step(2);
        o.WriteLine("prey consc=" + pb.IsConsc() + " head=" + pb.deHeaded);
        Run("hold S");
        for (int i = 0; i < 6; i++) { Step(10); o.WriteLine("angler hp=" + b.health + " st=" + b.stamina + " crouch=" + b.isCrouching + " preyHead=" + pb.deHeaded + " blood=" + b.GetComponent<AnglerScript>().bloodSprite.gameObject.activeSelf); }
        Run("release S");

        b = As("Carver");
        var camo = b.GetComponent<CarverCamo>();
        var sr = b.limbs[0].GetComponent<SpriteRenderer>();
        for (int i = 0; i < 4; i++) { Step(25); o.WriteLine("carver alpha=" + sr.color.a + " sus=" + b.susnessMult); }
        var cE = Scenes.Enemy("Enemies/CarverEnemy", new Vector2(-12, 0.8f)).GetComponentInChildren<BodyScript>();
        Step(30);
        o.WriteLine("carver enemy alpha=" + cE.headTransform.GetComponent<SpriteRenderer>().color.a);
        cE.GetComponentInParent<AIScript>().alerted = true;
        Step(60);
        o.WriteLine("carver enemy alerted alpha=" + cE.headTransform.GetComponent<SpriteRenderer>().color.a + " sus=" + cE.susnessMult);

        b = As("Shark");
        var sh = b.GetComponent<SharkEnemy>();
        o.WriteLine("shark orig=" + sh.origHealthRegen + " regen=" + b.healthRegen + " onSwap=" + b.regenOnSwap);
    }
}

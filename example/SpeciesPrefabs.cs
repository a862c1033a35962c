using UnityEngine;

/// <summary>
/// The species with an ability of their own, as the engine's character prefabs hold them: the
/// character body (Character) with the species' component on its "Body" object, and what that
/// component reads (the web Velvet spits, Angler's blood sprite, Crystal's tongue line, Carver's
/// limb sprites and eye light). Every species body also carries the seasonal hat on its head, and
/// Velvet's chest the BoobRemover.
/// </summary>
public static partial class Scenes
{
    /// <summary>name, prefab path and body stats, as in the menu's table.</summary>
    static readonly (string name, string path, float health, float maxSpeed, float runForce, float jumpForce, float swim, float oxygen)[] AbilitySpecies =
    {
        ("Avy", "Enemies/AvyEnemy", 40, 7.5f, 240, 95, 0.8f, 1),
        ("Velvet", "Enemies/VelvetEnemy", 50, 6.8f, 240, 100, 1, 1),
        ("Angler", "Enemies/AnglerEnemy", 70, 6, 230, 85, 1.3f, 0.8f),
        ("Crystal", "Enemies/CrystalEnemy", 45, 7, 250, 100, 1, 1),
        ("Carver", "Enemies/CarverEnemy", 50, 7, 250, 100, 1, 1),
    };

    static partial void RegisterSpecies()
    {
        foreach (var s in AbilitySpecies)
        {
            var sp = s;
            Host.Prefab(sp.path, () => SpeciesBody(sp.name, sp.health, sp.maxSpeed, sp.runForce, sp.jumpForce, sp.swim, sp.oxygen));
        }
        // The level editor offers them as enemies, like "Enemies/Enemy" (with the shark).
        foreach (var sp in AbilitySpecies) EditorSpecies(sp.path, sp.name);
        EditorSpecies("Enemies/SharkEnemy", "Shark");
        Host.Prefab("Spawnables/Web", WebPrefab);
        Host.Prefab("Spawnables/WebSplashSpit", () => Particles("WebSplashSpit"));
        // A marker placed on an enemy in the same frame: that enemy follows the player.
        Host.Prefab("Enemies/MakeFollower", () => Obj("MakeFollower", null, typeof(MakeFollower)));
    }

    static GameObject SpeciesBody(string species, float health, float maxSpeed, float runForce, float jumpForce, float swim, float oxygen)
    {
        GameObject root = Character(species, health, maxSpeed, runForce, jumpForce, swim, oxygen, false, false, false);
        BodyScript body = root.GetComponentInChildren<BodyScript>();
        GameObject b = body.gameObject;
        // The face the species makes when it spits or eats.
        b.GetComponent<FacialExpression>().specialSprite = Art("Characters/" + species + "/FaceSpecial");
        SantaHat(body.headTransform);
        switch (species)
        {
            case "Avy":
                b.AddComponent<AvyScript>();
                break;
            case "Velvet":
                b.AddComponent<VelvetScript>().spawnPrefab = Resources.Load<GameObject>("Spawnables/Web");
                body.transform.Find("Limbs/UpperTorso").gameObject.AddComponent<BoobRemover>().removedSprite = Art("Characters/Velvet/UpperTorsoRemoved");
                break;
            case "Angler":
            {
                AnglerScript a = b.AddComponent<AnglerScript>();
                a.bloodSprite = Add<SpriteRenderer>("MouthBlood", body.headTransform);
                a.bloodSprite.gameObject.SetActive(false);
                a.bloodEatSprite = Art("Characters/Angler/BloodEat");
                a.bloodNormalSprite = Art("Characters/Angler/Blood");
                break;
            }
            case "Crystal":
            {
                CrystalTongue t = b.AddComponent<CrystalTongue>();
                t.line = Add<LineRenderer>("Tongue", b.transform);
                t.line.positionCount = 2;
                t.line.enabled = false;
                // Shot out and held at the grabbed point; a miss goes out and comes back.
                t.tongueCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.25f, 1), new Keyframe(1, 1));
                t.freeCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.5f, 1), new Keyframe(1, 0));
                break;
            }
            case "Carver":
            {
                CarverCamo c = b.AddComponent<CarverCamo>();
                foreach (LimbScript l in b.GetComponentsInChildren<LimbScript>(true)) c.limbs.Add(l.GetComponent<SpriteRenderer>());
                c.eyeLight = Add<UnityEngine.Experimental.Rendering.Universal.Light2D>("EyeLight", body.headTransform);
                c.eyeLight.intensity = 0.8f;
                break;
            }
        }
        return root;
    }

    /// <summary>The seasonal hat on a head: hidden sprites (with the bobble as its child) that
    /// SantaHatScript shows in December when "seasonalHats" is on, and a body and collider that
    /// stay off until it falls.</summary>
    static void SantaHat(Transform head)
    {
        GameObject hat = Obj("SantaHat", head, typeof(SpriteRenderer), typeof(Rigidbody2D), typeof(BoxCollider2D));
        hat.layer = 10;
        hat.transform.localPosition = new Vector3(0, 0.15f);
        hat.GetComponent<SpriteRenderer>().sprite = Art("Cosmetics/SantaHat");
        hat.GetComponent<SpriteRenderer>().enabled = false;
        hat.GetComponent<Rigidbody2D>().simulated = false;
        hat.GetComponent<BoxCollider2D>().size = new Vector2(0.25f, 0.15f);
        hat.GetComponent<BoxCollider2D>().enabled = false;
        Add<SpriteRenderer>("Bobble", hat.transform).enabled = false;
        SantaHatScript s = hat.AddComponent<SantaHatScript>();
        s.scaleReference = head;
        s.fallOff = true;
    }

    static void EditorSpecies(string path, string name)
    {
        Part(path, LevelEditType.Category.Enemy, name, "A " + name.ToLowerInvariant() + " enemy of the given team.", false, new Vector2(1, 2),
            p => { p.showTeam = true; p.part.team = "badguys"; p.showId = true; p.idNameOverride = "Crate Damage"; p.showActiveId = true; p.targetIdNameOverride = "Move Idle"; });
    }

    /// <summary>Velvet's spit: WebScript flies it and sticks it.</summary>
    static GameObject WebPrefab()
    {
        GameObject g = Obj("Web", null, typeof(SpriteRenderer));
        g.GetComponent<SpriteRenderer>().sprite = Art("Spawnables/WebSprite");
        g.AddComponent<WebScript>();
        return g;
    }
}

/*
 * These tests check debug mode, which End+Space turns on, and the Konami and Observer key
 * sequences in the mission scene. Each test starts with Mission(), then sends key presses as
 * "press" text commands through Press. It then checks the state of the game's shared objects, such
 * as GameManager.main, PlayerScript.player and the music managers. The debug-key test runs its
 * keys in an order it depends on: the head cut kills the player, Keypad5 then swaps into a robot,
 * and the neck cut is tested on that robot.
 */
using System;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Experimental.Rendering.Universal;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using Xunit;

/// <summary>Debug mode after End+Space and its keys, and the konami and observer key
/// sequences as the scene sets them, in "Mission1". (RightShift+Space in the menu is in MenuTests.)</summary>
public class DebugTests : GameTest
{
    /// <summary>
    /// Reads PlayerScript.player again on every access, so after a body swap it returns the new
    /// body. This is why the robot is fetched after Keypad5 rather than kept from before.
    /// </summary>
    static BodyScript Player { get { return PlayerScript.player.bodyScript; } }

    /// <summary>
    /// Sends one "press" command per key, in array order, so a whole sequence array can be passed
    /// straight in.
    /// </summary>
    static void Press(params KeyCode[] keys) { foreach (KeyCode k in keys) Run("press " + k); }

    /// <summary>
    /// Ten keys long; the restart test splits it after the fifth key, inserts a wrong key, then
    /// sends the remaining five.
    /// </summary>
    static readonly KeyCode[] Konami = { KeyCode.UpArrow, KeyCode.UpArrow, KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.LeftArrow, KeyCode.RightArrow, KeyCode.LeftArrow, KeyCode.RightArrow, KeyCode.B, KeyCode.A };
    static readonly KeyCode[] Observer = { KeyCode.O, KeyCode.B, KeyCode.S, KeyCode.E, KeyCode.R, KeyCode.V, KeyCode.E };

    [Fact]
    public void EndSpaceTurnsOnDebugModeAndEachDebugKeyWorks()
    {
        Mission();
        GameManager gm = GameManager.main;
        Press(KeyCode.I);
        Assert.Equal(2, gm.swapAmount);   // no debug keys before End+Space
        // End is held for the whole Space press and released afterwards.
        Host.Hold(KeyCode.End);
        Press(KeyCode.Space);
        Host.Release(KeyCode.End);
        Assert.True(gm.debugMode);
        Assert.NotNull(Host.Find("DebugText"));

        BodyScript b = Player;
        float scale = b.characterScale, health = b.health;
        // Minus halves characterScale and divides health by 3, so a health of 90 becomes 30.
        // Equals brings both back to the starting values, within the given precision.
        Press(KeyCode.Minus);
        Assert.Equal(scale * 0.5f, b.characterScale, 4);
        Assert.Equal(health / 3, b.health, 2);
        Press(KeyCode.Equals);
        Assert.Equal(scale, b.characterScale, 4);
        Assert.Equal(health, b.health, 2);

        // With G on, a health lowered to 10 is back at maxHealth after a single step. G is pressed
        // again before the next key.
        Press(KeyCode.G);
        b.health = 10;
        Step();
        Assert.Equal(b.maxHealth, b.health);
        Press(KeyCode.G);

        // The mouse is put at world point (5, 3), and T moves the player there, to within 0.01.
        Run("mouse 5 3");
        Press(KeyCode.T);
        Assert.True(Vector2.Distance(new Vector2(5, 3), b.transform.position) < 0.01f);
        // Alpha9 sets each of the first five ammo counts to 9999999, and the AmmoReserve0 label
        // shows the same number.
        Press(KeyCode.Alpha9);
        Assert.All(b.ammoAmount.Take(5), a => Assert.Equal(9999999, a));
        Assert.Equal("9999999", Find<TextMeshProUGUI>("AmmoReserve0").text);

        // Alpha6 puts the roza material on limb 0 and the roza font on HealthText, but ErrorText
        // keeps a different font.
        Press(KeyCode.Alpha6);
        Assert.True(SceneLoader.main.didRoza);
        Assert.Same(PlayerScript.player.rozaMaterial, b.limbs[0].GetComponent<SpriteRenderer>().material);
        Assert.Same(PlayerScript.player.rozaFontAsset, Find<TextMeshProUGUI>("HealthText").font);
        Assert.NotSame(PlayerScript.player.rozaFontAsset, Find<TextMeshProUGUI>("ErrorText").font);
        // Alpha5 turns off the PixelPerfectCamera component and sets the orthographic size to 6.4.
        Press(KeyCode.Alpha5);
        Assert.False(Camera.main.GetComponent<PixelPerfectCamera>().enabled);
        Assert.Equal(6.4f, Camera.main.orthographicSize);
        Press(KeyCode.K);
        Assert.All(UnityEngine.Object.FindObjectsOfType<AIScript>(), ai => Assert.False(ai.enabled));
        Press(KeyCode.I);
        Assert.Equal(99999999, gm.swapAmount);

        // 7 cuts the head off (lethal); Keypad5 spawns a robot and swaps into it; 8 cuts its neck.
        Press(KeyCode.Alpha7);
        // The dismemberment and death checks come after one Step.
        Step();
        Assert.True(b.limbs[0].dismembered);
        Assert.False(b.isAlive);
        Press(KeyCode.Keypad5);
        // Re-read here because Keypad5 made the spawned robot the player.
        BodyScript robot = Player;
        Assert.Equal("Robot", robot.speciesName);
        Assert.True(robot.isAlive && robot.isPlayer);
        Press(KeyCode.Alpha8);
        Step();
        Assert.True(robot.limbs[1].dismembered);
        // Alpha8 dismembers limb 1 of the robot, leaves limb 0 attached, and kills the robot.
        Assert.False(robot.limbs[0].dismembered);
        Assert.False(robot.isAlive);
    }

    [Fact]
    public void TheKonamiSequenceTurnsOnPlazmaMode()
    {
        Mission();
        PlayerScript p = PlayerScript.player;
        Press(Konami);
        Assert.True(p.plazmaBurstActivated);
        MusicManager mm = MusicManager.main;
        Assert.Equal("Ambience", mm.curPlaying.trackName);
        Assert.Equal("Erges", mm.fightClips.Single().trackName);
        Assert.True(mm.cantChangeToIntense);
        Assert.False(mm.simpleMusic);
        Assert.True(Camera.main.GetComponent<Volume>().profile.TryGet(out WhiteBalance wb) && !wb.active);
        Assert.Same(p.plazmaDot, p.crossDot.GetComponent<UnityEngine.UI.Image>().sprite);
        Assert.Same(p.pbPainSounds, p.bodyScript.painNoises);
        AIScript enemy = UnityEngine.Object.FindObjectsOfType<AIScript>().First();
        Assert.Same(p.pbAlienSounds, enemy.body.painNoises);
        Assert.Same(p.pbDoorStart, UnityEngine.Object.FindObjectOfType<DoorScript>().startSound);
        Assert.Contains(Host.Objects, g => g.name.StartsWith("TileShadow") && g.GetComponent<SpriteRenderer>().color.a > 0.5f);   // the untinted plazma shadows
        // After 200 steps in plazma mode, the body's y must still be above 0.
        Step(200);
        Assert.True(p.bodyScript.transform.position.y > 0);   // still on the street
    }

    [Fact]
    public void TheObserverSequenceObservifiesAndTheObserverWalksToThePlayer()
    {
        Mission();
        PlayerScript p = PlayerScript.player;
        Press(Observer);
        Assert.True(p.observed);
        // Observing sets targetFrameRate to 28 and the global 2D light intensity to 0.03.
        Assert.Equal(28, Application.targetFrameRate);
        Assert.Equal(0.03f, Find<Light2D>("Global Light 2D").intensity);
        // The true argument includes inactive objects, so every AIScript, active or not, must be
        // disabled.
        Assert.All(UnityEngine.Object.FindObjectsOfType<AIScript>(true), ai => Assert.False(ai.enabled));
        Assert.Null(Host.Find("PlayerCanvas"));
        Assert.Null(Host.Find("MissionCanvas"));
        Assert.False(MusicManager.main.enabled || MusicManager.main.source.isPlaying);
        NewMusicManager nm = NewMusicManager.main;
        Assert.True(nm.enabled);
        Assert.All(nm.GetComponents<AudioSource>(), s => Assert.StartsWith("Scary", s.clip.name));
        // Observify logs its own error, which the error overlay shows.
        Assert.Equal("why did you do that", ErrorDetector.main.errorText.text.Split('\n')[0]);
        Run("press Semicolon");
        Host.Errors.Clear();

        // The observer comes down from 20 units above at 3 units per real second.
        Vector3 body = p.bodyScript.transform.position;
        float from = Vector2.Distance(p.observer.position, body);
        Step(50);
        // Over 50 steps the observer's distance to the body must shrink by 2.5 to 3.5 units.
        Assert.InRange(from - Vector2.Distance(p.observer.position, p.bodyScript.transform.position), 2.5f, 3.5f);
        Assert.InRange(nm.intensity, 0.1f, 1f);
        // The observer is placed 1.1 units above the body. Within the next three steps, the
        // captured console output must hold exactly one "[Application.Quit]" line.
        p.observer.position = p.bodyScript.transform.position + Vector3.up * 1.1f;
        string said = Console(() => Run("step 3"));
        Assert.Single(said.Split('\n'), l => l == "[Application.Quit]");   // the step ends with the frame that quit
    }

    [Fact]
    public void ASequenceRestartsOnAWrongKeyAndNeitherRunsOnceASecretIsOn()
    {
        Mission();
        PlayerScript p = PlayerScript.player;
        // The first five Konami keys, a wrong X, then the last five, must not set plazma mode. The
        // X restarts the sequence, so those last five keys do not complete it.
        Press(Konami.Take(5).ToArray());
        Press(KeyCode.X);
        Press(Konami.Skip(5).ToArray());
        Assert.False(p.plazmaBurstActivated);
        // Three Observer keys followed by the full Konami sequence still set plazma mode, so an
        // unfinished Observer sequence does not block it.
        Press(Observer.Take(3).ToArray());
        Press(Konami);
        Assert.True(p.plazmaBurstActivated);
        // Once plazma mode is on, the full Observer sequence no longer sets observed, and nothing
        // is logged to Host.Errors.
        Press(Observer);
        Assert.False(p.observed);
        Assert.Empty(Host.Errors);
    }
}

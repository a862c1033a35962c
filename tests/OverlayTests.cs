/*
 * Tests, through the game host, the overlays that persist from the menu into the mission. The
 * achievements window toggles on J and shows unlocked entries brighter. The FPS text reads from
 * host frames. A logged error opens an overlay that stops time, pauses the game, plays a sound,
 * and can be copied, closed or used to restart. The second test checks which logged messages the
 * overlay leaves alone.
 */
using TMPro;
using UnityEngine;
using Xunit;

/// <summary>The achievements window, the error overlay and the FPS text, kept across
/// scenes from the menu into "Mission1".</summary>
public class OverlayTests : GameTest
{
    /// <summary>
    /// The expected alphas are 1.25 for an unlocked achievement and 0.25 for a locked one, so
    /// values above 1 are compared exactly as stored.
    /// </summary>
    static float Alpha(string name) { return Find<TextMeshProUGUI>(name).color.a; }

    static bool Shown(string name) { return Host.Find(name) != null; }

    /// <summary>
    /// The host answers "pressed &lt;name&gt;" when the button was clicked, so a missing button
    /// fails here rather than at a later check.
    /// </summary>
    static void Button(string name) { Assert.Equal("pressed " + name, Run("button " + name)); }

    static void Err(string message) { Debug.LogError(message); }

    [Fact]
    public void AchievementsToggleOnJAndAnErrorPausesUntilClosed()
    {
        // Set before the menu loads so ach1 already shows as unlocked; ach2 is set later, in the
        // mission, and appears once the window is opened again.
        PlayerPrefs.SetInt("ach1", 1);
        Run("load LevelSelect");
        Step(2);
        Assert.False(Shown("AchievementWindow"));
        Run("press J");
        Assert.True(Shown("AchievementWindow"));
        Assert.Equal(0.25f, Alpha("Ach0"));
        Assert.Equal(1.25f, Alpha("Ach1"));
        Assert.Equal(0.25f, Alpha("Ach2"));
        Run("press J");
        Assert.False(Shown("AchievementWindow"));

        Run("load Mission1");
        Step(60);
        Assert.Equal("50FPS", SceneLoader.main.fpsText.text);   // a host frame is 1/50 s
        PlayerPrefs.SetInt("ach2", 1);
        Run("press J");
        Assert.True(Shown("AchievementWindow"));
        Assert.Equal(1.25f, Alpha("Ach2"));
        Run("press J");

        // Any script's error opens the overlay, which stops time and pauses the game.
        Err("NullReferenceException in a script");
        Step();
        ErrorDetector ed = ErrorDetector.main;
        Assert.True(Shown("ErrorImage"));
        Assert.StartsWith("NullReferenceException in a script\n\n", ed.errorText.text);
        Assert.Equal("Something went wrong.", ed.flavorText.text);
        Assert.Equal(0, Time.timeScale);
        Assert.True(GameManager.main.paused);
        Assert.True(ed.GetComponent<AudioSource>().isPlaying);
        // C copies the error text to the system clipboard, and Semicolon closes the overlay,
        // restoring time scale 1 and unpausing.
        Run("press C");
        Assert.Equal(ed.errorText.text, GUIUtility.systemCopyBuffer);
        Run("press Semicolon");
        Assert.False(Shown("ErrorImage"));
        Assert.Equal(1, Time.timeScale);
        Assert.False(GameManager.main.paused);

        Err("Another error");
        // The clipboard is emptied first so StartsWith proves the button wrote to it, not the
        // earlier C press.
        GUIUtility.systemCopyBuffer = "";
        Button("CopyToClipboard");
        Assert.StartsWith("Another error", GUIUtility.systemCopyBuffer);
        Button("Close");
        Assert.Equal(1, Time.timeScale);
        Err("A third error");
        GameManager before = GameManager.main;
        // After the restart a new GameManager exists, the overlay is gone, time runs, and exactly
        // one ErrorDetector remains.
        Button("Restart");
        Step(6);
        Assert.Equal("Mission1", Host.ActiveScene);
        Assert.NotSame(before, GameManager.main);
        Assert.False(Shown("ErrorImage"));
        Assert.Equal(1, Time.timeScale);
        Assert.Single(Object.FindObjectsOfType<ErrorDetector>());
        // The errors logged on purpose are removed from Host.Errors before the test ends.
        Host.Errors.Clear();
    }

    [Fact]
    public void TheOverlayIgnoresLogsWarningsRepeatsTheSeekErrorAndWhatComesWhileOpen()
    {
        Run("load LevelSelect");
        Step(2);
        Debug.Log("a log");
        Debug.LogWarning("a warning");
        // The overlay stays closed for this seek-position error, as it does for the log and the
        // warning.
        Err("Error executing result (An invalid seek position was passed to this function. )");
        Assert.False(Shown("ErrorImage"));
        // On the first pass "the same error" opens the overlay and "while open" leaves its text
        // unchanged. After closing, the same message on the second pass does not reopen it, so i
        // == 1 expects no overlay and breaks out.
        for (int i = 0; i < 2; i++)
        {
            Err("the same error");
            Assert.Equal(i == 0, Shown("ErrorImage"));
            if (i > 0) break;
            Err("while open");
            Assert.StartsWith("the same error", ErrorDetector.main.errorText.text);
            Run("press Semicolon");
        }
        // A message not seen before still opens the overlay.
        Err("a new error");
        Assert.True(Shown("ErrorImage"));
        Host.Errors.Clear();
    }
}

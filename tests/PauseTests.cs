/*
 * Tests the pause menu and the settings applied as Mission1 starts. Mission loads LevelSelect
 * first so the menu writes default settings, then loads Mission1 and passes the GameManager to an
 * optional inspector before any step. That is after Awake and before Start, so PlayerPrefs and
 * GameManager fields set there are what Start applies. Reach waits out the scene loader, and the
 * tests cover the menu's buttons and sliders, the graphics and weather settings, the pause
 * cooldown, refusal while observed, and the quote that names the song.
 */
using System;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.Experimental.Rendering.Universal;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using Xunit;

/// <summary>The pause menu and the in-game settings, in "Mission1" as the menu starts it.</summary>
public class PauseTests : GameTest
{
    /// <summary>The menu writes the default settings; then the mission loads (Awake has run, Start
    /// runs on the first step).</summary>
    static GameManager Mission(Action<GameManager> inspector = null)
    {
        Run("load LevelSelect");
        Step(2);
        Run("load Mission1");
        // The GameManager is fetched directly after the load, with no step yet, so the inspector
        // changes it before its Start runs.
        GameManager gm = UnityEngine.Object.FindObjectOfType<GameManager>();
        inspector?.Invoke(gm);
        Step(3);
        return gm;
    }

    static void Button(string name) { Assert.Equal("pressed " + name, Run("button " + name)); }

    /// <summary>Steps until the scene loader has loaded the scene, and once more for its Start.</summary>
    static void Reach(string scene)
    {
        // Capped at 100 steps so a load that never completes fails at the assert instead of
        // looping forever.
        for (int i = 0; i < 100 && (Host.ActiveScene != scene || SceneLoader.main.isLoading); i++) Step();
        Assert.Equal(scene, Host.ActiveScene);
        Step();
    }

    static string Text(string name) { return Find<TextMeshProUGUI>(name).text; }

    [Fact]
    public void EscapeOpensThePauseMenuWhoseButtonsAndSlidersWork()
    {
        // These stats are stored before the mission loads and then appear in the pause menu as "3
        // kills", "2 deaths" and "40 shots fired".
        PlayerPrefs.SetInt("kills", 3);
        PlayerPrefs.SetInt("deaths", 2);
        PlayerPrefs.SetInt("shotsFired", 40);
        GameManager gm = Mission();
        Assert.Equal(0.5f, AudioListener.volume);   // the menu's default masterVol
        Run("press Escape");
        Assert.True(gm.paused);
        Assert.True(Host.Find("PauseMenu") != null);
        // The quote is chosen at random, so either a known quote or the song line is accepted.
        Assert.True(Scenes.PauseQuotes().Contains(Text("PauseQuote")) || Text("PauseQuote").StartsWith("The song playing is"));
        Assert.Equal("3 kills", Text("PauseKills"));
        Assert.Equal("2 deaths", Text("PauseDeaths"));
        Assert.Equal("40 shots fired", Text("PauseShots"));
        Assert.Null(Host.Find("BackToEditor"));   // a mission has no editor to go back to

        // The sliders store the value and set both managers' desired volume at once, but
        // MusicManager's source only reaches 0.25 after 60 steps, since its volume moves toward
        // the desired one over time.
        Run("set MusicVolume 0.25");
        Run("set MasterVolume 0.6");
        Assert.Equal(0.25f, PlayerPrefs.GetFloat("musicVol"));
        Assert.Equal(0.25f, MusicManager.desiredVolume);
        Assert.Equal(0.25f, NewMusicManager.main.desiredVolume);
        Assert.Equal(0.6f, PlayerPrefs.GetFloat("masterVol"));
        Assert.Equal(0.6f, AudioListener.volume);
        Step(60);
        Assert.Equal(0.25f, MusicManager.main.source.volume, 3);

        // Quit is checked through console output, where the host prints "[Application.Quit]".
        Assert.Contains("[Application.Quit]", Console(() => Button("Quit")));
        Button("Resume");
        Assert.False(gm.paused);
        Assert.Null(Host.Find("PauseMenu"));
        Step(15);
        Run("press Escape");

        Button("Restart");
        Reach("Mission1");
        Assert.NotSame(gm, GameManager.main);
        // The slider still reads 0.25 after the restart, so the saved music volume carries over
        // the reload.
        Assert.Equal(0.25f, Find<UnityEngine.UI.Slider>("MusicVolume").value);
        Run("press Escape");
        Button("MainMenu");
        Reach("LevelSelect");

        // Played from the editor, the pause menu goes back to it (button or B).
        Level level = new Level { parts = new[] { new LevelPart(new Vector2(0, 1), 0f, "Misc/PlayerSpawn") } };
        // The level, holding only a player spawn, is handed to LevelLoader as JSON; played this
        // way, the pause menu offers BackToEditor.
        SceneLoader.main.levelEditString = JsonUtility.ToJson(level);
        Run("load LevelLoader");
        Step(3);
        Run("press Escape");
        Assert.NotNull(Host.Find("BackToEditor"));
        Run("press B");
        Reach("LevelEditor");
    }

    [Fact]
    public void StartAppliesTheGraphicsAndWeatherSettings()
    {
        Light2D light = null;
        GameManager gm = Mission(g =>
        {
            // With bloom and tone mapping set to 0, both effects are inactive while film grain
            // stays on; lighting 1 gives disabled normal maps and a global light of 0.85.
            PlayerPrefs.SetInt("bloom", 0);
            PlayerPrefs.SetInt("toneMapping", 0);
            PlayerPrefs.SetInt("lighting", 1);
            g.rainIntensity = 0.6f;
            g.snowIntensity = 0.5f;
            g.fogIntensity = 2f;
            light = Find<Light2D>("Global Light 2D");
        });
        VolumeProfile profile = Camera.main.GetComponent<Volume>().profile;
        Assert.True(profile.TryGet(out Bloom bloom) && !bloom.active);
        Assert.True(profile.TryGet(out FilmGrain grain) && grain.active);
        Assert.True(profile.TryGet(out Tonemapping tone) && !tone.active);
        Assert.Equal(Light2D.NormalMapQuality.Disabled, light.normalMapQuality);
        Assert.Equal(0.85f, light.intensity, 4);
        Assert.Equal(0.6f, gm.rain.RainIntensity);
        // A snow intensity of 0.5 shows up as an emission rate of 150.
        Assert.Equal(150f, gm.snow.emission.rateOverTime.constantMax);
        Assert.True(gm.snow.isPlaying);
        Assert.Equal(0.9f, gm.fogSprite.color.a, 4);   // clamped to 1, then 90 %
        Assert.Equal(0.9f, gm.fogSprite.transform.GetChild(1).GetComponent<SpriteRenderer>().color.a, 4);

        // Weather off: no rain and no snow; the fog stays; the lights keep their quality.
        gm = Mission(g =>
        {
            // Weather 1 stops rain and snow; lighting 0 leaves normal maps at Accurate and the
            // global light at 1.
            PlayerPrefs.SetInt("weather", 1);
            PlayerPrefs.SetInt("lighting", 0);
            g.rainIntensity = 0.6f;
            g.snowIntensity = 0.5f;
            g.fogIntensity = 0.5f;
            light = Find<Light2D>("Global Light 2D");
        });
        Assert.Equal(0f, gm.rain.RainIntensity);
        Assert.False(gm.snow.isPlaying);
        // A fog of 0.5 is below the clamp, so only the 90 % applies: 0.5 × 0.9 = 0.45.
        Assert.Equal(0.45f, gm.fogSprite.color.a, 4);
        Assert.Equal(Light2D.NormalMapQuality.Accurate, light.normalMapQuality);
        Assert.Equal(1f, light.intensity);
    }

    [Fact]
    public void PausingWaitsOutItsCooldownIsRefusedWhileObservedAndMayNameTheSong()
    {
        GameManager gm = Mission();
        // The first press pauses and the second resumes, so the game is unpaused when the third
        // press comes within the cooldown.
        Run("press Escape");
        Run("press Escape");
        Assert.False(gm.paused);
        Run("press Escape");   // within 1.5 s of the last pause
        Assert.False(gm.paused);
        // 75 steps of 1/50 s make the 1.5 s cooldown.
        Step(75);
        Run("press Escape");
        Assert.True(gm.paused);
        Run("press Escape");

        // Index 60 of the quotes is the line naming the song MusicManager plays.
        string shown = "";
        for (int i = 0; i < 3000 && !shown.StartsWith("The song"); i++)
        {
            // The cooldown is cleared before every direct Pause call so only the random quote
            // varies; up to 3000 tries allow the song line to come up.
            gm.pauseCooldown = -1;
            gm.Pause();
            shown = gm.pauseMenuText.text;
            // The placeholder "(the current song)" must never show; it is replaced by the playing
            // track's name.
            Assert.NotEqual("(the current song)", shown);
        }
        Assert.Equal("The song playing is " + MusicManager.main.curPlaying.trackName, shown);
        gm.UnPause();

        // With the player observed, Escape is refused even though the cooldown is cleared.
        PlayerScript.player.observed = true;
        gm.pauseCooldown = -1;
        Run("press Escape");
        Assert.False(gm.paused);
        Assert.Null(Host.Find("PauseMenu"));
    }
}

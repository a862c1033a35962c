/*
 * Drives the main menu scene through the host's text commands ("load", "button", "press", "set",
 * "hold") and frame steps, then checks PlayerPrefs, on-screen labels and panel positions. Each
 * test starts from a reset host, so any prefs written before Menu() are what the menu reads on its
 * start. A panel counts as shown when its local y is near zero, which takes about 60 frames of
 * sliding. Loading the menu again is how saved values are proven: the controls must read them back
 * from PlayerPrefs.
 */
using System;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The main menu ("LevelSelect"): settings, key rebinding, character select and mission select, the RightShift+Space secret, and the rules they rest on.</summary>
public class MenuTests : GameTest
{
    /// <summary>
    /// Two frames let the menu's start-up run, including writing the default settings and bindings,
    /// before anything is checked.
    /// </summary>
    static void Menu()
    {
        Run("load LevelSelect");
        Step(2);
    }

    static string Text(string name) { return Find<TextMeshProUGUI>(name).text; }

    /// <summary>
    /// Used to tell which panel is in view: near 0 means on screen, above 1000 means slid away.
    /// </summary>
    static float Y(string name) { return Find<Transform>(name).localPosition.y; }

    [Fact]
    public void MenuNavigatesWritesSettingsAndReadsThemBack()
    {
        // Set beforehand so that ResetProgress later has stored progress and an unlock to clear.
        PlayerPrefs.SetInt("progress", 3);
        PlayerPrefs.SetInt("charUnlocked1", 1);
        Menu();
        Run("button EnterSettings");
        Step(60);
        Assert.InRange(Y("SettingsScreen"), -1f, 1f);
        Assert.True(Y("TitleScreen") > 1000);
        Run("press Escape");
        Step(60);
        Assert.InRange(Y("TitleScreen"), -1f, 1f);

        // Master volume and the windowed toggle take effect at once, as the next two asserts show,
        // without reloading.
        Run("set MusicVolSlider 0.3");
        Run("set MasterVolSlider 0.4");
        Run("set BloomToggle off");
        Run("set WindowedToggle off");
        Assert.Equal(0.4f, AudioListener.volume);
        Assert.Equal(FullScreenMode.ExclusiveFullScreen, Screen.fullScreenMode);
        AudioClip click = Find<ButtonSound>("MusicVolSlider").sound;
        Assert.Contains(UnityEngine.Object.FindObjectsOfType<AudioSource>(), a => a.clip == click && a.isPlaying);   // ButtonSound's click
        // Reloading the scene proves the values were stored, not only shown on the controls.
        Menu();
        Assert.Equal(0.3f, PlayerPrefs.GetFloat("musicVol"));
        Assert.Equal(0.3f, Find<Slider>("MusicVolSlider").value);
        Assert.Equal(0.3f, Find<AudioSource>("MainMenuManager").volume);
        Assert.True(Find<AudioSource>("MainMenuManager").isPlaying);   // the menu music, played on awake
        Assert.False(Find<Toggle>("BloomToggle").isOn);
        Assert.Equal(0, PlayerPrefs.GetInt("bloom"));
        Assert.False(Find<Toggle>("WindowedToggle").isOn);
        // Exactly one AchievementManager after two loads, so reloading the menu leaves no
        // duplicate.
        Assert.Single(UnityEngine.Object.FindObjectsOfType<AchievementManager>());

        // Console captures standard output, where the host prints the address an OpenURL call is
        // given.
        Assert.Contains("[Application.OpenURL] https://discord.gg/", Console(() => Run("button Discord")));
        Run("button ResetProgress");
        Step(2);
        Assert.Equal(0, PlayerPrefs.GetInt("progress"));
        Assert.Equal(0, PlayerPrefs.GetInt("charUnlocked1"));
        // After the reset only one of the nine species still counts as unlocked.
        Assert.Equal("1/9 species unlocked", Text("CharUnlocked"));
        Run("button ToLevelEditor");
        Step(5);
        Assert.True(SceneLoader.main.isLoading);
        Assert.True(SceneLoader.main.fadeImage.color.a > 0);
    }

    [Fact]
    public void QuitEndsTheProgram()
    {
        // Main reads commands from standard input; EndsWith checks that the quit marker is printed
        // before the "pressed" line.
        System.Console.SetIn(new StringReader("load LevelSelect\nbutton ExitGame\nshow\n"));
        Assert.EndsWith("[Application.Quit]\npressed ExitGame\n", Console(Program.Main));
    }

    [Fact]
    public void ControlBinderCapturesTheNextKeyCancelsOnEscapeAndResets()
    {
        Menu();
        // Bindings are stored as the integer value of the KeyCode.
        Assert.Equal((int)KeyCode.A, PlayerPrefs.GetInt("MoveLeft"));
        Run("button Controls");
        Step();
        Assert.Equal("D", Text("MoveRight"));
        Run("button MoveRight");
        Step();
        // While binding, BindText names the action; the next key pressed is stored and the label
        // resets.
        Assert.Contains("MoveRight", Text("BindText"));
        Run("press L");
        Step();
        Assert.Equal((int)KeyCode.L, PlayerPrefs.GetInt("MoveRight"));
        Assert.Equal("L", Text("MoveRight"));
        Assert.Equal("Not binding anything", Text("BindText"));

        // Escape cancels the pending bind, so the following P is ignored and Jump keeps its Space
        // default.
        Find<ControlBinder>("ControlBinder").BindTo("Jump");
        Run("press Escape");
        Run("press P");
        Assert.Equal((int)KeyCode.Space, PlayerPrefs.GetInt("Jump"));
        // ResetBinds writes the defaults back and refreshes the labels without a frame step.
        Run("button ResetBinds");
        Assert.Equal((int)KeyCode.D, PlayerPrefs.GetInt("MoveRight"));
        Assert.Equal("D", Text("MoveRight"));

        // Bound again, the key moves the player in a game scene.
        Run("button MoveRight");
        Step();
        Run("press L");
        Run("load Mission1");
        Step(2);
        Run("hold L");
        Step(20);
        Assert.True(PlayerScript.player.bodyScript.rb.velocity.x > 3);
    }

    [Fact]
    public void CharacterSelectBrowsesSpeciesAndSavesAnUnlockedOne()
    {
        PlayerPrefs.SetInt("charUnlocked1", 1);
        // newChar raises the unlocked count to two and shows the badge until character select is
        // opened.
        PlayerPrefs.SetInt("newChar", 1);   // the Shark unlocked in play
        Menu();
        Assert.Equal("2/9 species unlocked", Text("CharUnlocked"));
        Run("button EnterLevelSelect");
        Step(60);
        Assert.InRange(Host.Find("NewCharImg").transform.position.y, -1f, 1f);   // the badge, on screen by the Species button
        Run("button EnterCharacterSelect");
        Step();
        Assert.Null(Host.Find("NewCharImg"));
        Assert.Equal("Human", Text("CharName"));
        Assert.Equal("Health: 100", Text("CharHealth"));
        Assert.Equal("Move speed: 100%", Text("CharMove"));
        Assert.Equal("Jump force: 100%", Text("CharJump"));
        // Compared with the prefab's start weapon name, so the label follows the prefab rather
        // than a fixed string.
        Assert.Equal(Resources.Load<GameObject>("Enemies/HumanEnemy").GetComponentInChildren<BodyScript>().desiredStartWep.name, Text("CharStartWep"));
        // Browsing to an unlocked species saves charIndex and charPrefab at once and updates the
        // level select label.
        Run("press D");
        Assert.Equal("Shark", Text("CharName"));
        // Stats that differ from the human are colored: green for a gain, red for a loss such as
        // 90% speed.
        Assert.Equal("<color=\"green\">Has gills", Text("CharLung"));
        Assert.Equal("Move speed: <color=\"red\">90%", Text("CharMove"));
        Assert.Equal(1, PlayerPrefs.GetInt("charIndex"));
        Assert.Equal("Enemies/SharkEnemy", PlayerPrefs.GetString("charPrefab"));
        Assert.Equal("Species: Shark", Text("LevelCharName"));
        Menu();
        Assert.Equal("Shark", Text("CharName"));
    }

    [Fact]
    public void MissionSelectBrowsesAndLoadsAnUnlockedMissionThroughTheSceneLoader()
    {
        // A stored score of 3 shows as rank B; the second mission has none and shows "--".
        PlayerPrefs.SetInt("newRanks", 1);
        PlayerPrefs.SetInt("Mission1score", 3);
        Menu();
        Run("button EnterLevelSelect");
        Step();
        Assert.Equal("First Contact", Text("CurName"));
        Assert.Equal("B", Text("RankText"));
        Assert.Equal("Press SPACE to start", Text("StartText"));
        Run("press D");
        Assert.Equal("Second Wave", Text("CurName"));
        Assert.Equal("--", Text("RankText"));
        Assert.StartsWith("Mission locked", Text("StartText"));
        // A second D comes back to the first mission, so the list wraps.
        Run("press D");
        Assert.Equal("First Contact", Text("CurName"));
        Run("press Space");
        // Five frames in, the fade is partway, the progress bar is still empty and a tip is shown;
        // after 60 more the scene has switched.
        Step(5);
        SceneLoader loader = SceneLoader.main;
        Assert.True(loader.isLoading);
        Assert.InRange(loader.fadeImage.color.a, 0.05f, 0.99f);
        Assert.Equal(0, loader.progressImage.fillAmount);
        Assert.False(string.IsNullOrEmpty(loader.loadingTip.text));
        Step(60);
        Assert.Equal("Mission1", Host.ActiveScene);
        Assert.Contains("CHAPTER", loader.chapterText.text);
        Assert.True(loader.progressImage.fillAmount > 0.5f);
    }

    [Fact]
    public void RightShiftSpaceAlbinifiesTheFirstSpecies()
    {
        Menu();
        // RightShift must be held while Space is pressed; it is released before stepping.
        Host.Hold(KeyCode.RightShift);
        Run("press Space");
        Host.Release(KeyCode.RightShift);
        Step(60);
        Assert.InRange(Y("CharacterScreen"), -1f, 1f);
        Assert.Equal("Albino", Text("CharName"));
        Assert.Equal("Enemies/AlbinoEnemy", PlayerPrefs.GetString("charPrefab"));
    }

    [Fact]
    public void SettingsAreClampedRoundedOrForcedAsTheMenuSays()
    {
        Menu();
        // The cross size is rounded to 13, the load distance clamped to 5000 and the music volume
        // to 0; simple music saved as off is forced back on at the next load.
        Run("set CrossSizeSlider 12.6");
        Run("set LoadSlider 99999");
        Run("set MusicVolSlider -2");
        Run("set SimpleMusicToggle off");
        Assert.Equal(13, PlayerPrefs.GetInt("crossSize"));
        Assert.Equal(5000f, PlayerPrefs.GetFloat("loadDistance"));
        Assert.Equal(0f, PlayerPrefs.GetFloat("musicVol"));
        Assert.Equal(0, PlayerPrefs.GetInt("simpleMusic"));
        Menu();
        Assert.Equal(13f, Find<Slider>("CrossSizeSlider").value);
        Assert.Equal(1, PlayerPrefs.GetInt("simpleMusic"));
        Assert.True(Find<Toggle>("SimpleMusicToggle").isOn);
    }

    [Fact]
    public void LockedSpeciesShowNothingAndWriteNothing()
    {
        Menu();
        Run("button EnterLevelSelect");
        Run("button EnterCharacterSelect");
        Step();
        // A moves onto a locked species, which shows only "???" and a black image and leaves the
        // saved choice unchanged.
        Run("press A");
        Assert.Equal("???", Text("CharName"));
        Assert.Equal("???", Text("CharHealth"));
        Assert.Equal(Color.black, Find<Image>("CharImage").color);
        Assert.Equal(0, PlayerPrefs.GetInt("charIndex"));
        Assert.Equal("Enemies/HumanEnemy", PlayerPrefs.GetString("charPrefab"));
        Run("press Escape");
        Step(60);
        Assert.InRange(Y("LevelSelectScreen"), -1f, 1f);
    }

    [Fact]
    public void LockedMissionsAndIndicesPastTheListLoadNothing()
    {
        // levelPref 1 selects the second mission when the menu opens and is then cleared to 0.
        PlayerPrefs.SetInt("levelPref", 1);
        Menu();
        Assert.Equal("Second Wave", Text("CurName"));
        Assert.Equal(0, PlayerPrefs.GetInt("levelPref"));
        // Space on the locked mission, index 1 at progress 0 and index 2 past the list all leave
        // the loader idle; progress 1 unlocks index 1, and loading starts at once.
        Run("press Space");
        MissionSelect.main.TryLoadMission(1);
        MissionSelect.main.TryLoadMission(2);
        Step(30);
        Assert.False(SceneLoader.main.isLoading);
        Assert.Equal("LevelSelect", Host.ActiveScene);
        PlayerPrefs.SetInt("progress", 1);
        MissionSelect.main.TryLoadMission(1);
        Assert.True(SceneLoader.main.isLoading);
    }
}

/*
 * Builds the main menu scene. RegisterMenu maps "LevelSelect" to BuildMenu. BuildMenu makes a
 * camera with a background sprite and one canvas. It puts MainMenuManager, with its looping music,
 * on its own object. It then builds the title, level select, settings, character and credits
 * screens as children of the canvas. Every button, slider and toggle calls back into the manager,
 * and every text and image the manager fills is stored in one of its fields. The screens other
 * than the title start 1.5 screen sizes away, above, below or to the right. The control rebinding
 * menu and the achievements window are built last, by their own helpers.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// "LevelSelect", the main menu: MainMenuManager with its five screens, MissionSelect, ControlBinder,
/// AchievementManager, and the species list of the character select.
/// </summary>
public static partial class Scenes
{
    /// <summary>The species whose character prefab GameScene builds from this table: name, prefab
    /// path and body stats (the others add an ability, in SpeciesPrefabs).</summary>
    static readonly (string name, string path, float health, float maxSpeed, float runForce, float jumpForce, float swim, float oxygen, bool gills)[] Species =
    {
        ("Human", "Enemies/HumanEnemy", 50, 7, 250, 100, 1, 1, false),
        ("Shark", "Enemies/SharkEnemy", 60, 6.3f, 225, 90, 1.5f, 0.5f, true),
        ("Albino", "Enemies/AlbinoEnemy", 30, 6, 200, 80, 0.8f, 1.3f, false),
    };

    /// <summary>The character select's list: each species' place in it is its swapUnlockIndex
    /// ("charUnlocked" + place). The Albino takes the first place through Albinify.</summary>
    static readonly (string name, string path, string gameplay)[] MenuSpecies =
    {
        ("Human", "Enemies/HumanEnemy", "Balanced all-rounder"),
        ("Shark", "Enemies/SharkEnemy", "Breathes underwater, slow on land"),
        ("Avy", "Enemies/AvyEnemy", "Jumps again in mid-air"),
        ("Velvet", "Enemies/VelvetEnemy", "Spits webs"),
        ("Angler", "Enemies/AnglerEnemy", "Eats the downed to heal"),
        ("Crystal", "Enemies/CrystalEnemy", "Pulls itself along by its tongue"),
        ("Carver", "Enemies/CarverEnemy", "Fades out when still"),
        ("Robot", "Enemies/RobotEnemy", "Tough, needs no air"),
        ("Abomination", "Enemies/Abomination", "What a regrown body becomes"),
    };

    static partial void RegisterMenu()
    {
        Scene("LevelSelect", BuildMenu);
    }

    /// <summary>A button with ButtonSound, as every button of the menu has.</summary>
    static Button MenuButton(string name, Transform parent, UnityAction onClick, string label = null)
    {
        Button b = Button(name, parent, onClick);
        // The label falls back to the object name when label is null, so MenuButton("Discord",
        // title, null) shows "Discord".
        Text("Label", b.transform, label ?? name);
        Clicky(b.gameObject);
        return b;
    }

    /// <summary>
    /// Buttons, sliders, toggles and the rebinding labels all share this. Each call adds its own
    /// ButtonSound, all with the same click clip.
    /// </summary>
    static void Clicky(GameObject g)
    {
        g.AddComponent<ButtonSound>().sound = Clip("Sounds/UI/Click");
    }

    static Slider MenuSlider(string name, Transform parent, float min, float max, UnityAction changed)
    {
        // The lambda drops the new value, so changed is called with no argument. Any value the
        // handler needs must come from elsewhere, such as the slider stored in the manager's
        // field.
        Slider s = Slider(name, parent, min, max, v => changed());
        Clicky(s.gameObject);
        return s;
    }

    static Toggle MenuToggle(string name, Transform parent, UnityAction changed)
    {
        // As with sliders, the bool is dropped and the handler gets no argument.
        Toggle t = Toggle(name, parent, v => changed());
        Clicky(t.gameObject);
        return t;
    }

    static void BuildMenu()
    {
        Camera cam = MainCamera(Vector2.zero);
        // The background is a child of the camera, so it stays in view wherever the camera goes.
        SpriteRenderer background = Add<SpriteRenderer>("Background", cam.transform);
        background.sprite = Art("UI/MenuBackground");
        SceneBase();

        Canvas canvas = Canvas("MenuCanvas");
        canvas.gameObject.AddComponent<CanvasResFix>();
        Transform c = canvas.transform;

        GameObject managerObj = Obj("MainMenuManager");
        MainMenuManager mm = managerObj.AddComponent<MainMenuManager>();
        // The music source sits on the manager's object, loops, and plays through the Mixer()
        // group.
        AudioSource music = managerObj.AddComponent<AudioSource>();
        music.clip = Clip("Music/Menu");
        music.loop = true;
        music.outputAudioMixerGroup = Mixer();

        // Each of the five screens gets a fill color here and a matching edge color below: title,
        // level select, settings, character and credits.
        mm.camBackground = background;
        mm.clickSound = Clip("Sounds/UI/Click");
        mm.albinoSprite = Art("Characters/Albino");
        mm.titleColor = new Color(0.1f, 0.1f, 0.15f);
        mm.levelSelectColor = new Color(0.15f, 0.1f, 0.1f);
        mm.settingsColor = new Color(0.1f, 0.15f, 0.1f);
        mm.characterColor = new Color(0.12f, 0.1f, 0.15f);
        mm.creditColor = new Color(0.05f, 0.05f, 0.05f);
        mm.titleEdgeColor = new Color(1, 0.2f, 0.2f);
        mm.levelSelectEdgeColor = new Color(1, 0.6f, 0.2f);
        mm.settingsEdgeColor = new Color(0.2f, 1, 0.4f);
        mm.characterEdgeColor = new Color(0.6f, 0.3f, 1);
        mm.creditEdgeColor = Color.white;
        // Seven rank colors in order, from grey through green, two blues and yellow to magenta and
        // red.
        mm.rankColors = new[] { new Color(0.5f, 0.5f, 0.5f), new Color(0.4f, 1, 0.4f), new Color(0.4f, 0.8f, 1), new Color(0.4f, 0.4f, 1), new Color(1, 0.9f, 0.2f), new Color(1, 0.3f, 1), new Color(1, 0.2f, 0.2f) };

        // Title
        Transform title = UI("TitleScreen", c).transform;
        // The title screen keeps its position, so it is the only screen at the canvas centre when
        // the scene opens.
        mm.title = title.gameObject;
        Text("TitleText", title, "MAIN MENU");
        MenuButton("EnterLevelSelect", title, mm.EnterLevelSelect, "Play");
        MenuButton("EnterSettings", title, mm.EnterSettings, "Settings");
        MenuButton("EnterCredits", title, mm.EnterCredits, "Credits");
        MenuButton("ToLevelEditor", title, mm.ToLevelEditor, "Level editor");
        // Null is passed because the click handler belongs to a DiscordButton that only exists
        // once the button does. The listener is added on the next line.
        DiscordButton discord = MenuButton("Discord", title, null).gameObject.AddComponent<DiscordButton>();
        discord.GetComponent<Button>().onClick.AddListener(discord.ButtonPressed);
        MenuButton("ExitGame", title, mm.ExitGame, "Quit");

        // Level select
        Transform level = UI("LevelSelectScreen", c).transform;
        mm.levelSelect = level.gameObject;
        // Shifted up 1.5 screen heights, read from Screen.height when the scene is built. On a
        // 1080-pixel-high screen that is 1620 units.
        level.localPosition = new Vector3(0, Screen.height * 1.5f, 0);
        // Text slots for the previous, current and next level's number and name. The manager fills
        // them.
        mm.prevNum = Text("PrevNum", level);
        mm.prevName = Text("PrevName", level);
        mm.curNum = Text("CurNum", level);
        mm.curName = Text("CurName", level);
        mm.nextNum = Text("NextNum", level);
        mm.nextName = Text("NextName", level);
        mm.description = Text("Description", level);
        mm.rankText = Text("RankText", level);
        mm.startText = Text("StartText", level);
        mm.levelCharName = Text("LevelCharName", level);
        // The new-species badge, on the way into the character select.
        mm.newCharImg = Image("NewCharImg", MenuButton("EnterCharacterSelect", level, mm.EnterCharacterSelect, "Species").transform).gameObject;
        // The badge is a child of the species button, so it moves with it. It starts hidden.
        mm.newCharImg.SetActive(false);
        MenuButton("LevelBack", level, mm.EnterTitle, "Back");

        // MissionSelect gets its own object. Its missions unlock by progressReq, 0 for the first
        // and 1 for the second.
        MissionSelect missions = Obj("MissionSelect").AddComponent<MissionSelect>();
        missions.missions = new List<Mission>
        {
            new Mission { name = "First Contact", description = "Clear the outpost.", sceneName = "Mission1", progressReq = 0 },
            new Mission { name = "Second Wave", description = "Hold the ridge.", sceneName = "Mission2", progressReq = 1 },
        };

        // Settings
        Transform settings = UI("SettingsScreen", c).transform;
        mm.settings = settings.gameObject;
        // Settings sit 1.5 screen heights below, the opposite side from the level select.
        settings.localPosition = new Vector3(0, -Screen.height * 1.5f, 0);
        mm.musicVolSlider = MenuSlider("MusicVolSlider", settings, 0, 1, mm.MusicVolumeChanged);
        mm.masterVolSlider = MenuSlider("MasterVolSlider", settings, 0, 1, mm.MasterVolumeChanged);
        mm.tinnitusSlider = MenuSlider("TinnitusSlider", settings, 0, 1, mm.TinnitusVolumeChanged);
        // The slider ranges differ: load distance runs 500 to 5000, blood 0 to 100 and crosshair
        // size 1 to 30. The rest run 0 to 1.
        mm.loadSlider = MenuSlider("LoadSlider", settings, 500, 5000, mm.LoadDistChanged);
        mm.bloodSlider = MenuSlider("BloodSlider", settings, 0, 100, mm.BloodChanged);
        mm.crossSizeSlider = MenuSlider("CrossSizeSlider", settings, 1, 30, mm.CrossSizeChanged);
        mm.crossHueSlider = MenuSlider("CrossHueSlider", settings, 0, 1, mm.CrossHueChanged);
        mm.crossSatSlider = MenuSlider("CrossSatSlider", settings, 0, 1, mm.CrossSatChanged);
        mm.crossColorImage = Image("CrossColor", settings);
        // Two hue/saturation/value triples, one starting with ScSt and one with ScEn, with a
        // preview image for each set.
        mm.scStHue = MenuSlider("ScStHue", settings, 0, 1, mm.ScStHueChanged);
        mm.scStSat = MenuSlider("ScStSat", settings, 0, 1, mm.ScStSatChanged);
        mm.scStVal = MenuSlider("ScStVal", settings, 0, 1, mm.ScStValChanged);
        mm.scEnHue = MenuSlider("ScEnHue", settings, 0, 1, mm.ScEnHueChanged);
        mm.scEnSat = MenuSlider("ScEnSat", settings, 0, 1, mm.ScEnSatChanged);
        mm.scEnVal = MenuSlider("ScEnVal", settings, 0, 1, mm.ScEnValChanged);
        mm.scarfPreview1 = Image("ScarfPreview1", settings);
        mm.scarfPreview2 = Image("ScarfPreview2", settings);
        mm.simpleMusicToggle = MenuToggle("SimpleMusicToggle", settings, mm.SimpleMusicToggled);
        mm.whineToggle = MenuToggle("WhineToggle", settings, mm.WhinesToggled);
        mm.windowedToggle = MenuToggle("WindowedToggle", settings, mm.FullscreenToggled);
        mm.brutalToggle = MenuToggle("BrutalToggle", settings, mm.BrutalModeToggled);
        mm.saturationToggle = MenuToggle("SaturationToggle", settings, mm.SaturationToggled);
        mm.underwaterBlurToggle = MenuToggle("UnderwaterBlurToggle", settings, mm.UnderBlurToggled);
        mm.reloadToggle = MenuToggle("ReloadToggle", settings, mm.AutoReloadToggled);
        mm.cameraToggle = MenuToggle("CameraToggle", settings, mm.CameraToggled);
        mm.xCrossToggle = MenuToggle("XCrossToggle", settings, mm.XCrossToggled);
        mm.vSyncToggle = MenuToggle("VSyncToggle", settings, mm.VSyncToggled);
        mm.bloomToggle = MenuToggle("BloomToggle", settings, mm.BloomToggled);
        mm.filmToggle = MenuToggle("FilmToggle", settings, mm.FilmToggled);
        mm.toneToggle = MenuToggle("ToneToggle", settings, mm.ToneToggled);
        mm.weatherToggle = MenuToggle("WeatherToggle", settings, mm.WeatherToggled);
        mm.lightingToggle = MenuToggle("LightingToggle", settings, mm.LightingToggled);
        mm.keyPromptToggle = MenuToggle("KeyPromptToggle", settings, mm.KeyPromptsToggled);
        mm.seasonalToggle = MenuToggle("SeasonalToggle", settings, mm.SeasonalToggled);
        mm.scrollToggle = MenuToggle("ScrollToggle", settings, mm.ScrollToggled);
        mm.slowmoToggle = MenuToggle("SlowmoToggle", settings, mm.SlowmoToggled);
        mm.interpToggle = MenuToggle("InterpToggle", settings, mm.InterpToggled);
        MenuButton("ResetProgress", settings, mm.ResetProgress, "Reset progress");
        MenuButton("SettingsBack", settings, mm.EnterTitle, "Back");
        // Adds the rebinding menu and the button that opens it under the settings screen.
        BuildControls(settings);

        // Character select
        Transform chars = UI("CharacterScreen", c).transform;
        mm.characterObj = chars.gameObject;
        // Same offset as the level select, so both start at the same spot above the canvas.
        chars.localPosition = new Vector3(0, Screen.height * 1.5f, 0);
        mm.charImage = Image("CharImage", chars);
        mm.wepImage = Image("WepImage", chars);
        mm.charName = Text("CharName", chars);
        mm.charDesc1 = Text("CharDesc1", chars);
        mm.charDesc2 = Text("CharDesc2", chars);
        mm.charStartWep = Text("CharStartWep", chars);
        mm.charAim = Text("CharAim", chars);
        mm.charReload = Text("CharReload", chars);
        mm.charHealth = Text("CharHealth", chars);
        mm.charMove = Text("CharMove", chars);
        mm.charLung = Text("CharLung", chars);
        mm.charNotice = Text("CharNotice", chars);
        mm.charJump = Text("CharJump", chars);
        mm.charRun = Text("CharRun", chars);
        mm.charKick = Text("CharKick", chars);
        mm.charSwim = Text("CharSwim", chars);
        mm.charUnlocked = Text("CharUnlocked", chars);
        mm.advInfoTip = Text("AdvInfoTip", chars, "Press SPACE for advanced info").gameObject;
        mm.advInfoPanel = Image("AdvInfoPanel", chars).gameObject;
        // The advanced-info panel starts hidden.
        mm.advInfoPanel.SetActive(false);
        // Back from the character screen leads to the level select, not the title.
        MenuButton("CharBack", chars, mm.EnterLevelSelect, "Back");
        mm.characters = new List<SelectableCharacter>();
        // One SelectableCharacter per MenuSpecies entry, in order, so an entry's index in the list
        // matches its index in MenuSpecies. For "Shark" the lore reads "A shark from the
        // badlands." and the sprite comes from "Characters/Shark".
        foreach (var sp in MenuSpecies)
        {
            mm.characters.Add(new SelectableCharacter
            {
                name = sp.name,
                prefabPath = sp.path,
                loreDescription = "A " + sp.name.ToLowerInvariant() + " from the badlands.",
                gameplayDescription = sp.gameplay,
                charSprite = Art("Characters/" + sp.name),
            });
        }

        // Credits
        Transform credits = UI("CreditsScreen", c).transform;
        mm.credits = credits.gameObject;
        // Credits sit 1.5 screen widths to the right.
        credits.localPosition = new Vector3(Screen.width * 1.5f, 0, 0);
        Text("CreditsText", credits, "Made by the developer.\nThanks for playing.");
        MenuButton("CreditsBack", credits, mm.EnterTitle, "Back");

        // Created after every screen, so these are later siblings and Unity UI draws them over the
        // screens. The fade starts fully black.
        mm.edgeImage = Image("Edge", c);
        mm.startupFade = Image("StartupFade", c);
        mm.startupFade.color = Color.black;

        // The title is passed so the achievements button lands on the title screen.
        BuildAchievements(title);
    }

    /// <summary>The rebinding menu: one label per action, named as the action, which is also its
    /// bind button (BindObject passes the object, whose name is the key).</summary>
    static void BuildControls(Transform settings)
    {
        // The binder's object is a child of settings. The menu it drives is a separate UI object
        // beside it.
        ControlBinder binder = Obj("ControlBinder", settings).AddComponent<ControlBinder>();
        GameObject menu = UI("ControlMenu", settings);
        binder.controlMenu = menu;
        binder.bindText = Text("BindText", menu.transform);
        // Twenty-four actions. Each label's object name is the action name, which is what
        // BindObject receives.
        string[] actions = { "MoveLeft", "MoveRight", "MoveUp", "MoveDown", "Jump", "Fire", "Reload", "Levitate", "Kick", "ToggleUI", "Use", "Switch1", "Switch2", "Switch3", "Slowmo", "Ragdoll", "Walk", "ViewAmmo", "EnterVehicle", "Restart", "ToggleTimer", "SkipSong", "Unarmed", "PickUp" };
        foreach (string action in actions)
        {
            TextMeshProUGUI label = Text(action, menu.transform);
            Button b = label.gameObject.AddComponent<Button>();
            // A local per label, so each listener passes its own label's object to BindObject.
            GameObject self = label.gameObject;
            b.onClick.AddListener(() => binder.BindObject(self));
            Clicky(self);
        }
        MenuButton("ResetBinds", menu.transform, binder.ResetBinds, "Reset controls");
        // The menu is opened and closed only by toggling its active state, from Controls on the
        // settings screen and Back inside it.
        MenuButton("ControlsBack", menu.transform, () => menu.SetActive(false), "Back");
        MenuButton("Controls", settings, () => menu.SetActive(true), "Controls");
    }

    /// <summary>The achievements window: the labels are the children of child(0).child(1).</summary>
    static void BuildAchievements(Transform title)
    {
        Canvas canvas = Canvas("AchievementCanvas");
        // The manager sits on its own canvas, separate from the menu canvas.
        AchievementManager am = canvas.gameObject.AddComponent<AchievementManager>();
        GameObject window = Image("AchievementWindow", canvas.transform).gameObject;
        am.menu = window;
        Text("AchievementHeader", window.transform, "Achievements");
        // The header is the window's first child and the list its second, which gives the child(1)
        // path to the labels.
        Transform list = UI("AchievementList", window.transform).transform;
        Text("Ach0", list, "Finish the first mission");
        Text("Ach1", list, "Unlock a second species");
        Text("Ach2", list, "Rank X on any mission");
        // The toggle button goes on the title screen, but the window it opens is on the
        // achievements canvas.
        MenuButton("Achievements", title, am.ToggleWindow, "Achievements");
    }
}

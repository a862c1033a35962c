/*
 * These tests drive the LevelEditor scene through text commands. They use spawn buttons, clicks,
 * drags, Ctrl shortcuts, "set" field edits and "button" presses, then check the placed parts and
 * the selection panel. They also cover lighting, saving and loading through the clipboard, and the
 * editor music that carries over when the scene is left. Each test calls Open first, which loads
 * the scene and stores LevelEditor.main in ed; Parts depends on that field. Tests index Parts() in
 * the order they placed the parts, and Describe turns a part into a string so that a layout can be
 * compared before and after a reload.
 */
using System.Globalization;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Experimental.Rendering.Universal;
using Xunit;

public class EditorTests : GameTest
{
    /// <summary>
    /// Stays null until Open runs, so Parts cannot be used before it.
    /// </summary>
    LevelEditor ed;

    void Open()
    {
        Run("load LevelEditor");
        Step(2);
        ed = LevelEditor.main;
    }

    /// <summary>Presses the spawn button showing that part's name, as its onClick does.</summary>
    static void Spawn(string fullName)
    {
        // Includes inactive icons, since category menus may be hidden. Single throws if no button
        // or more than one button shows that name, so names must be unique.
        SpawnIcon icon = Object.FindObjectsOfType<SpawnIcon>(true).Single(i => i.GetComponent<TextMeshProUGUI>().text == fullName);
        icon.GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
    }

    /// <summary>A click at a world point, and the frame of its release.</summary>
    static void Click(float x, float y)
    {
        // InvariantCulture writes 1.1 as "1.1" whatever the machine's locale, so the decimal point
        // is never written as a comma.
        Run(string.Format(CultureInfo.InvariantCulture, "mouse {0} {1}", x, y));
        Run("click");
        Step();
    }

    /// <summary>
    /// LeftControl is held only around the key press, then one frame is stepped.
    /// </summary>
    static void Ctrl(string key)
    {
        Run("hold LeftControl");
        Run("press " + key);
        Run("release LeftControl");
        Step();
    }

    /// <summary>Press on the selected part at (x, y), move the held mouse to (tx, ty), release.</summary>
    static void Drag(float x, float y, float tx, float ty)
    {
        // Press, move and release each get their own frame, so the editor sees a held mouse moving
        // from one point to another.
        Run(string.Format(CultureInfo.InvariantCulture, "mouse {0} {1}", x, y));
        Run("hold Mouse0");
        Step();
        Run(string.Format(CultureInfo.InvariantCulture, "mouse {0} {1}", tx, ty));
        Step();
        Run("release Mouse0");
        Step();
    }

    /// <summary>
    /// The parent filter keeps only direct children of the editor, leaving out any LevelPartGame
    /// nested inside a part.
    /// </summary>
    LevelPartGame[] Parts() { return ed.GetComponentsInChildren<LevelPartGame>().Where(p => p.transform.parent == ed.transform).ToArray(); }

    static string Describe(LevelPartGame p)
    {
        Vector3 pos = p.transform.position;
        SpriteRenderer sr = p.GetComponent<SpriteRenderer>();
        // Rotation is rounded to whole degrees so that a tiny float difference after reloading
        // does not fail the comparison. The fields are joined with "|".
        return string.Join("|", p.part.path, pos.x, pos.y, Mathf.Round(p.transform.eulerAngles.z), sr.size.x, sr.size.y,
            p.part.id, p.part.activId, p.part.team, p.part.force.x, p.part.force.y);
    }

    [Fact]
    public void PlacedPartsAndLightingSurviveCtrlSClearAllAndLoad()
    {
        Open();
        // Menus come from the Editor prefabs, one button per part under its category; a hover
        // shows the description.
        Assert.Equal(Resources.LoadAll<GameObject>("Editor").Length, Object.FindObjectsOfType<SpawnIcon>(true).Length);
        Assert.Equal(Resources.LoadAll<GameObject>("Editor").Count(p => p.GetComponent<LevelEditType>().category == LevelEditType.Category.Obstacle),
            ed.obstacleMenu.GetComponentsInChildren<SpawnIcon>(true).Length);
        Run("mouse -10 -5");
        Step();
        Assert.Equal("A wall behind everything. Edit it in wall mode (B).", Find<TextMeshProUGUI>("HoverText").text);

        Spawn("White Tile");
        Assert.Equal("Editor/Building/WhiteTile", ed.curSpawnPath);
        Click(1.1f, 2.13f);
        // Off-grid clicks snap to 0.25: 1.1 / 0.25 = 4.4 rounds to 4, giving 1; 2.13 / 0.25 = 8.52
        // rounds to 9, giving 2.25.
        Assert.Equal(new Vector2(1, 2.25f), (Vector2)Parts()[0].transform.position);
        Run("set SizeX 3");
        Run("set Rot 30");
        Spawn("Colored Lamp");
        Click(-2, 0);
        // For a lamp, the Team field takes a colour, which shows up as the Light2D colour.
        Run("set Team #FF0000");
        Run("set ForceX 2");
        Assert.Equal(Color.red, Parts()[1].GetComponent<Light2D>().color);
        Spawn("Door");
        Click(4, -1);
        Run("set Id 4");
        Run("set TargetId 3");
        Run("set ForceX 6");
        // For a Door, the target-id field is labelled Speed.
        Assert.Equal("Speed", ed.tarIdName.text);
        Run("set R 0.5");
        Run("set Background 0");
        Assert.False(ed.backGround.activeSelf);
        // Snapshot of every part, compared after ClearAll and Load.
        string[] before = Parts().Select(Describe).ToArray();

        Ctrl("S");
        // Ctrl+S puts a compressed JSON level on the clipboard, and the test decompresses it to
        // count three parts.
        Level saved = JsonUtility.FromJson<Level>(Compression.Decompress(GUIUtility.systemCopyBuffer));
        Assert.Equal(3, saved.parts.Length);
        Assert.Equal("Level copied to clipboard.", ed.infoText.text);

        Run("button ClearAll");
        // R and Background are changed after clearing, so Load must itself bring back 0.5 and the
        // background being off.
        Run("set R 1");
        Run("set Background 1");
        Step();
        Assert.Empty(Parts());

        Run("button Load");
        Step();
        Assert.Equal(before, Parts().Select(Describe).ToArray());
        Assert.Equal(Color.red, Parts()[1].GetComponent<Light2D>().color);
        Assert.Equal(0.5f, ed.RSlid.value);
        Assert.Equal(0.5f, ed.light.color.r);
        Assert.False(ed.backToggle.isOn);
        Assert.False(ed.backGround.activeSelf);
        Assert.Equal("Level loaded.", ed.infoText.text);
    }

    [Fact]
    public void ClicksSelectAndCycleOverlappingPartsAndWallModeSelectsOnlyBackWalls()
    {
        Open();
        Spawn("Crate");
        Click(5, 5);
        Spawn("Enemy");
        Click(5, 5);
        Spawn("Back Wall");
        Click(5, 5);
        // Outside wall mode the back wall is drawn at alpha 0.3. Clicking empty space at (20, 20)
        // closes the object menu.
        Assert.Equal(0.3f, Parts()[2].GetComponent<SpriteRenderer>().color.a, 3);
        Click(20, 20);
        Assert.False(ed.objMenu.activeSelf);

        // A fresh click picks the second overlapping part, then each click moves on; the back
        // wall is never among them outside wall mode.
        Click(5, 5);
        Assert.Equal("Enemy", ed.curSelectText.text);
        Assert.Equal("badguys", Find<TMP_InputField>("Team").text);
        // An untiled part such as Enemy shows "--" in SizeX.
        Assert.Equal("--", Find<TMP_InputField>("SizeX").text);
        Click(5, 5);
        Assert.Equal("Crate", ed.curSelectText.text);
        Assert.Equal("Static", ed.tarIdName.text);
        Click(5, 5);
        Assert.Equal("Enemy", ed.curSelectText.text);

        // B turns wall mode on and shows the back wall at full alpha. Repeated clicks then keep
        // selecting the back wall.
        Run("press B");
        Assert.True(ed.backEditText.activeSelf);
        Assert.Equal(1f, Parts()[2].GetComponent<SpriteRenderer>().color.a);
        Click(5, 5);
        Assert.Equal("Back Wall", ed.curSelectText.text);
        Click(5, 5);
        Assert.Equal("Back Wall", ed.curSelectText.text);
        Run("press B");
        Assert.False(ed.backEditText.activeSelf);
        Assert.Equal(0.3f, Parts()[2].GetComponent<SpriteRenderer>().color.a, 3);
    }

    [Fact]
    public void DragsMoveRotateAndResizeOnTheirGridsAndKeysEditTheSelection()
    {
        Open();
        // LeftAlt places off the grid; otherwise parts snap to 0.25.
        Run("hold LeftAlt");
        Spawn("White Tile");
        Click(1.1f, 2.13f);
        Run("release LeftAlt");
        LevelPartGame tile = Parts()[0];
        Assert.Equal(1.1f, tile.transform.position.x, 3);
        Run("set PosX 0");
        Run("set PosY 0");
        // Text that is not a number is ignored, so the tile stays at (0, 0).
        Run("set PosX abc");
        Assert.Equal(Vector2.zero, (Vector2)tile.transform.position);

        Drag(0, 0, 2.1f, 0.9f);
        // Moving ends on the 0.25 grid: a drag to (2.1, 0.9) leaves the tile at (2, 1).
        Assert.Equal(new Vector2(2, 1), (Vector2)tile.transform.position);
        // Alpha2 makes drags rotate: dragging from (2, 1) to (0.6, 1) gives 15 degrees.
        Run("press Alpha2");
        Drag(2, 1, 0.6f, 1);
        Assert.Equal(15f, tile.transform.eulerAngles.z, 2);
        Run("set Rot 0");
        // Alpha3 makes drags resize: dragging to (3.3, 1.9) gives size (2.5, 2), and dragging to
        // (-2, -2) stops at (0.5, 0.5).
        Run("press Alpha3");
        Drag(2, 1, 3.3f, 1.9f);
        Assert.Equal(new Vector2(2.5f, 2), tile.GetComponent<SpriteRenderer>().size);
        Assert.Equal("2.5", Find<TMP_InputField>("SizeX").text);
        Drag(2, 1, -2, -2);
        Assert.Equal(new Vector2(0.5f, 0.5f), tile.GetComponent<SpriteRenderer>().size);

        // Untiled parts keep their size; a fixed-height part keeps its height.
        Spawn("Crate");
        Click(-4, 0);
        Drag(-4, 0, -1, 3);
        Assert.Equal(Vector2.one, Parts()[1].GetComponent<SpriteRenderer>().size);
        Spawn("Platform");
        Click(-4, 4);
        Drag(-4, 4, -1, 7);
        Assert.Equal(new Vector2(5, 0.5f), Parts()[2].GetComponent<SpriteRenderer>().size);

        // Arrows nudge by an eighth, Ctrl+D copies a quarter up with its own record, Delete removes.
        Run("press RightArrow");
        Run("press UpArrow");
        // The platform kept (-4, 4) through the resize drag, so one step right and one step up
        // give -3.875 and 4.125.
        Assert.Equal(new Vector2(-3.875f, 4.125f), (Vector2)Parts()[2].transform.position);
        Ctrl("D");
        Assert.Equal(4, Parts().Length);
        // The copy sits 0.25 higher, at 4.125 + 0.25 = 4.375, and holds a separate part record.
        Assert.Equal(4.375f, Parts()[3].transform.position.y);
        Assert.NotSame(Parts()[2].part, Parts()[3].part);
        // Delete removes the selected copy and closes the object menu.
        Run("press Delete");
        Step();
        Assert.Equal(3, Parts().Length);
        Assert.False(ed.objMenu.activeSelf);

        // L switches the editor to plain white light and back.
        Spawn("Colored Lamp");
        Click(0, 6);
        Run("set R 0.2");
        Run("press L");
        Assert.False(Parts()[3].GetComponent<Light2D>().enabled);
        Assert.Equal(Color.white, ed.light.color);
        Run("press L");
        Assert.True(Parts()[3].GetComponent<Light2D>().enabled);
        Assert.Equal(0.2f, ed.light.color.r, 3);
    }

    [Fact]
    public void LoadWithoutALevelOnTheClipboardKeepsTheLevelAndSaysSo()
    {
        Open();
        Spawn("Crate");
        Click(0, 0);
        // Plain text gives "No level in clipboard.". Compressed text that is not JSON gives the
        // failed message. In both cases the one crate stays.
        Run("clipboard hello there");
        Run("button Load");
        Assert.Equal("No level in clipboard.", ed.infoText.text);
        GUIUtility.systemCopyBuffer = Compression.Compress("not json");
        Run("button Load");
        Step();
        Assert.Equal("Load <color=\"red\">failed.", ed.infoText.text);
        Assert.Single(Parts());
    }

    [Fact]
    public void LeavingHandsTheLevelOnAndSavesTheMusicWhichResumesOnReturn()
    {
        // Set before Open, so the editor starts clip 2 at 30 seconds.
        PlayerPrefs.SetInt("lastEditorClip", 2);
        PlayerPrefs.SetFloat("lastEditorTime", 30f);
        Open();
        Assert.Same(ed.musicClips[2], ed.GetComponent<AudioSource>().clip);
        Assert.True(ed.GetComponent<AudioSource>().isPlaying);
        Spawn("Player Spawn");
        Click(3, 3);
        Step(50);

        Run("button BackToMenu");
        Assert.Equal(2, PlayerPrefs.GetInt("lastEditorClip"));
        // After the 50 steps before leaving, the saved time is between 30.9 and 31.2.
        Assert.InRange(PlayerPrefs.GetFloat("lastEditorTime"), 30.9f, 31.2f);
        // Up to 100 steps are allowed for the scene change to LevelSelect.
        for (int i = 0; i < 100 && Host.ActiveScene != "LevelSelect"; i++) Step();
        Assert.Equal("LevelSelect", Host.ActiveScene);
        Step();

        // Coming back rebuilds the level from the scene loader and resumes the track.
        Open();
        Assert.Equal(new Vector2(3, 3), (Vector2)Parts().Single().transform.position);
        Assert.InRange(ed.GetComponent<AudioSource>().time, 30.9f, 31.3f);
        // Ctrl+L reloads the opened level.
        Spawn("Crate");
        Click(-3, -3);
        // Ctrl+L brings back the opened level, which drops the crate placed after it.
        Ctrl("L");
        Step();
        Assert.Equal(new Vector2(3, 3), (Vector2)Parts().Single().transform.position);
        Run("button PlayTest");
        // PlayTest hands the level to SceneLoader as JSON, holding only the player spawn at (3,
        // 3).
        Level handed = JsonUtility.FromJson<Level>(SceneLoader.main.levelEditString);
        Assert.Equal("Misc/PlayerSpawn", handed.parts.Single().path);
        Assert.Equal(new Vector2(3, 3), handed.parts[0].pos);
        for (int i = 0; i < 100 && Host.ActiveScene != "LevelLoader"; i++) Step();
        Assert.Equal("LevelLoader", Host.ActiveScene);
    }
}

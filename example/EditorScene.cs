using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Experimental.Rendering.Universal;
using UnityEngine.UI;

/// <summary>
/// The "LevelEditor" scene: LevelEditor (with the music source on its object, whose children are
/// the placed parts), its menus, fields, sliders and texts on a screen-space canvas, the held-part
/// ghost, the selection highlight, the global light and the background.
/// </summary>
public static partial class Scenes
{
    /// <summary>Where the first spawn button of the open menu sits, in screen pixels. With the
    /// camera at its start, `mouse -10 -5` is over it and `mouse -10 -6.3` over the second.</summary>
    public static readonly Vector2 SpawnMenuOrigin = new Vector2(190, 155);

    static partial void RegisterEditor()
    {
        Scene("LevelEditor", BuildEditor);
        RegisterEditorParts();
        Host.Prefab("UI/SpawnButton", BuildSpawnButton);
    }

    /// <summary>The spawn button: label and SpawnIcon on the root, a frame (child 0) and the
    /// part's icon (child 1).</summary>
    static GameObject BuildSpawnButton()
    {
        GameObject g = UI("SpawnButton", null);
        ((RectTransform)g.transform).sizeDelta = new Vector2(116, 98);
        g.AddComponent<TextMeshProUGUI>();
        g.AddComponent<Button>();
        g.AddComponent<SpawnIcon>();
        Image("Frame", g.transform);
        Image("Icon", g.transform);
        return g;
    }

    static void BuildEditor()
    {
        MainCamera(Vector2.zero);
        SceneBase();

        Light2D globalLight = Add<Light2D>("Global Light 2D");
        GameObject background = Obj("BackgroundParallax", null, typeof(SpriteRenderer));
        background.GetComponent<SpriteRenderer>().sprite = Art("Building/Background/Sky");
        SpriteRenderer select = Add<SpriteRenderer>("SelectHighlight");
        SpriteRenderer held = Add<SpriteRenderer>("HeldObject");

        // The editor's own children are the placed parts, so nothing else goes under it.
        GameObject editorObj = Obj("LevelEditor");
        AudioSource music = editorObj.AddComponent<AudioSource>();
        music.outputAudioMixerGroup = Mixer();
        music.playOnAwake = false;
        LevelEditor ed = editorObj.AddComponent<LevelEditor>();
        ed.level = new Level();
        ed.light = globalLight;
        ed.backGround = background;
        ed.selectSprite = select;
        ed.miniHeldObj = held;
        ed.spawnButtonPrefab = Resources.Load<GameObject>("UI/SpawnButton");
        ed.musicClips = new List<AudioClip>();
        for (int i = 1; i <= 3; i++)
        {
            AudioClip clip = Clip("Music/Editor" + i);
            clip.length = 150f;
            ed.musicClips.Add(clip);
        }

        // A screen-space overlay canvas: world units are screen pixels, centred on the screen.
        Canvas canvas = Canvas("EditorCanvas");
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        canvas.transform.position = new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0);
        ((RectTransform)canvas.transform).sizeDelta = new Vector2(Screen.width, Screen.height);
        Transform c = canvas.transform;

        // Spawn menus, one open at a time; the tabs switch them.
        Transform menus = UI("Menus", c).transform;
        menus.localPosition = new Vector3(SpawnMenuOrigin.x - Screen.width * 0.5f, SpawnMenuOrigin.y - Screen.height * 0.5f, 0);
        string[] names = { "Basic", "Obstacle", "Enemy", "Decor", "Misc", "Trigger" };
        // The tabs' labels differ from the parts' names, so `button Enemy` finds the Enemy part.
        string[] labels = { "Basics", "Obstacles", "Enemies", "Decor", "Misc", "Triggers" };
        GameObject[] menu = new GameObject[names.Length];
        for (int i = 0; i < names.Length; i++) menu[i] = UI(names[i] + "Menu", menus);
        for (int i = 0; i < names.Length; i++)
        {
            GameObject open = menu[i];
            Button tab = Button(names[i] + "Tab", c, () => { foreach (GameObject m in menu) m.SetActive(m == open); });
            Text("Label", tab.transform, labels[i]);
            tab.transform.localPosition = new Vector3(-900 + 130 * i, -230, 0);
            if (i > 0) menu[i].SetActive(false);
        }
        ed.basicMenu = menu[0];
        ed.obstacleMenu = menu[1];
        ed.enemyMenu = menu[2];
        ed.decorMenu = menu[3];
        ed.miscMenu = menu[4];
        ed.triggerMenu = menu[5];

        // The selected part's fields.
        GameObject objMenu = UI("ObjMenu", c);
        objMenu.transform.localPosition = new Vector3(800, 100, 0);
        Transform o = objMenu.transform;
        ed.objMenu = objMenu;
        ed.curSelectText = Text("CurSelectText", o);
        ed.posXField = Field("PosX", o, s => ed.UpdatePart(0));
        ed.posYField = Field("PosY", o, s => ed.UpdatePart(1));
        ed.rotField = Field("Rot", o, s => ed.UpdatePart(2));
        ed.sizeXField = Field("SizeX", o, s => ed.UpdatePart(3));
        ed.sizeYField = Field("SizeY", o, s => ed.UpdatePart(4));
        ed.forceXField = Field("ForceX", o, s => ed.UpdatePart(5));
        ed.forceYField = Field("ForceY", o, s => ed.UpdatePart(6));
        ed.idField = Field("Id", o, s => ed.UpdatePart(7));
        ed.tarIdField = Field("TargetId", o, s => ed.UpdatePart(8));
        ed.teamField = Field("Team", o, s => ed.UpdatePart(9));
        ed.forceName = Text("ForceName", o, "Force");
        ed.idName = Text("IdName", o, "ID");
        ed.tarIdName = Text("TarIdName", o, "Target ID");
        Button("Delete", o, ed.DeleteObject);
        Button("Duplicate", o, ed.DuplicateObject);

        // Modes: move, rotate, resize.
        ed.texts = new[] { Text("MoveText", c, "Move (1)"), Text("RotateText", c, "Rotate (2)"), Text("ResizeText", c, "Resize (3)") };
        Button("MoveMode", c, () => ed.SelectMode(0));
        Button("RotateMode", c, () => ed.SelectMode(1));
        Button("ResizeMode", c, () => ed.SelectMode(2));

        // Lighting: the level's light colour and intensity, and the background.
        Transform lighting = UI("LightingPanel", c).transform;
        ed.RSlid = Slider("R", lighting, 0, 1, v => ed.SliderUpdated());
        ed.GSlid = Slider("G", lighting, 0, 1, v => ed.SliderUpdated());
        ed.BSlid = Slider("B", lighting, 0, 1, v => ed.SliderUpdated());
        ed.ISlid = Slider("I", lighting, 0, 2, v => ed.SliderUpdated());
        foreach (Slider s in new[] { ed.RSlid, ed.GSlid, ed.BSlid, ed.ISlid }) s.SetValueWithoutNotify(1f);
        ed.backToggle = Toggle("Background", lighting, v => ed.SliderUpdated());
        ed.backToggle.SetIsOnWithoutNotify(true);
        Button("WallMode", lighting, ed.SwitchWallMode);
        Button("ToggleLighting", lighting, ed.ToggleLighting);

        // Texts.
        ed.infoText = Text("InfoText", c);
        // The hover text is placed at the pointer in pixels: its anchor is the screen's corner.
        GameObject corner = UI("HoverAnchor", c);
        corner.transform.localPosition = new Vector3(-Screen.width * 0.5f, -Screen.height * 0.5f, 0);
        ed.hoverText = Text("HoverText", corner.transform);
        ed.hoverText.gameObject.SetActive(false);
        ed.backEditText = Text("BackEditText", c, "Editing back walls (B)").gameObject;
        ed.backEditText.SetActive(false);
        GameObject warning = Image("EditorWarning", c).gameObject;
        Text("WarningText", warning.transform, "The level editor is still in the works: copy your levels out often (Ctrl+S).");
        Button("CloseWarning", warning.transform, () => warning.SetActive(false));
        warning.SetActive(false);
        ed.editorWarning = warning;

        // Level and scene buttons.
        Button("Save", c, ed.SaveLevel);
        Button("Load", c, ed.LoadFromClipboard);
        Button("ClearAll", c, ed.ClearAll);
        Button("PlayTest", c, ed.PlayTest);
        Button("BackToMenu", c, ed.BackToMenu);
    }
}

/*
 * Builds in code the scenes and prefabs a game would load from files. `Register` names the physics
 * layers and sets their collision rules, registers the first scene and the scene-loader prefab
 * with `Host`, then calls the partial registration methods. `Scene` both hands a builder to `Host`
 * and records its name in `Names`, which the console's load command checks. The toolkit methods
 * create objects, parent them at the parent's origin and attach the given listeners before
 * returning the component. `Mixer` creates one group on first use and returns that same group to
 * every later caller.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// The scenes and prefabs that the engine's files would hold, built in code: the objects, the
/// hierarchy the scripts walk, the inspector values and references, and the UI listeners.
/// </summary>
public static partial class Scenes
{
    /// <summary>The first scene: the one holding ViolenceScreen.</summary>
    public const string First = "Violence";

    /// <summary>
    /// Filled by `Scene` in registration order, with each name at most once.
    /// </summary>
    public static readonly List<string> Names = new List<string>();

    /// <summary>
    /// Built lazily by `Mixer`, then shared by every caller, including each `ResourceManager`.
    /// </summary>
    static AudioMixerGroup mixer;

    public static void Register()
    {
        // The project's layers, after the engine's built-in ones (the scripts use 7 and 8 by number).
        string[] layers = { "Ground", "Entity", "EntityStand", "DropWeapon", "Cosmetic", "NoNoZone" };
        // Project layers start at index 6, giving Ground 6, Entity 7, EntityStand 8, DropWeapon 9,
        // Cosmetic 10 and NoNoZone 11; `CollisionMatrix` relies on these numbers.
        for (int i = 0; i < layers.Length; i++) Host.Layer(6 + i, layers[i]);
        CollisionMatrix();
        // Registered first, so it heads `Names`.
        Scene(First, BuildFirst);
        Host.Prefab("Base/SceneLoader", BuildSceneLoader);
        RegisterMenu();
        RegisterGame();
        RegisterEditor();
        RegisterLoader();
        RegisterSpecies();
        RegisterVehicles();
        RegisterCombat();
    }

    /// <summary>
    /// The project's layer collision matrix: ragdoll limbs (Entity) pass through each other, and
    /// weapons lying about (DropWeapon) and decor (Cosmetic) touch only the Ground.
    /// </summary>
    static void CollisionMatrix()
    {
        // These numbers must stay in step with the order of the layer names in `Register`: 6 plus
        // the name's index.
        const int Ground = 6, Entity = 7, DropWeapon = 9, Cosmetic = 10;
        Physics2D.IgnoreLayerCollision(Entity, Entity);
        for (int layer = 0; layer < 32; layer++)
        {
            // The third argument is true for every layer but Ground. So DropWeapon and Cosmetic
            // ignore each other, themselves and every other layer, and collide only with Ground.
            // The loop covers all 32 layers `Physics2D` has.
            Physics2D.IgnoreLayerCollision(DropWeapon, layer, layer != Ground);
            Physics2D.IgnoreLayerCollision(Cosmetic, layer, layer != Ground);
        }
    }

    /// <summary>
    /// A partial void method with no body anywhere is removed along with its calls, so `Register`
    /// still runs.
    /// </summary>
    static partial void RegisterMenu();
    static partial void RegisterGame();
    static partial void RegisterEditor();
    static partial void RegisterLoader();
    static partial void RegisterSpecies();
    static partial void RegisterVehicles();
    static partial void RegisterCombat();

    static void Scene(string name, Action builder)
    {
        Host.Scene(name, builder);
        // A repeated name is passed to `Host` again but listed only once.
        if (!Names.Contains(name)) Names.Add(name);
    }

    // ---- the builder's toolkit ----

    public static GameObject Obj(string name, Transform parent = null, params Type[] components)
    {
        GameObject g = new GameObject(name, components);
        // `worldPositionStays` false keeps the new object's zero local position, so it sits at its
        // parent's origin.
        if (parent != null) g.transform.SetParent(parent, false);
        return g;
    }

    public static T Add<T>(string name, Transform parent = null) where T : Component
    {
        return Obj(name, parent).AddComponent<T>();
    }

    public static GameObject UI(string name, Transform parent)
    {
        // UI objects get a `RectTransform` at creation, so the UI components added next lay out
        // against it.
        GameObject g = new GameObject(name, typeof(RectTransform));
        if (parent != null) g.transform.SetParent(parent, false);
        return g;
    }

    public static Canvas Canvas(string name, Transform parent = null)
    {
        Canvas c = UI(name, parent).AddComponent<Canvas>();
        c.gameObject.AddComponent<CanvasScaler>();
        return c;
    }

    public static TextMeshProUGUI Text(string name, Transform parent, string text = "")
    {
        TextMeshProUGUI t = UI(name, parent).AddComponent<TextMeshProUGUI>();
        t.text = text;
        return t;
    }

    public static Image Image(string name, Transform parent)
    {
        return UI(name, parent).AddComponent<Image>();
    }

    public static Button Button(string name, Transform parent, UnityAction onClick)
    {
        Button b = UI(name, parent).AddComponent<Button>();
        // A null listener is allowed; the button then does nothing until a listener is added.
        if (onClick != null) b.onClick.AddListener(onClick);
        return b;
    }

    public static Slider Slider(string name, Transform parent, float min, float max, UnityAction<float> onChange, bool wholeNumbers = false)
    {
        Slider s = UI(name, parent).AddComponent<Slider>();
        s.minValue = min;
        s.maxValue = max;
        s.wholeNumbers = wholeNumbers;
        // The listener is added after the range is set, so setting min and max here does not call
        // it.
        if (onChange != null) s.onValueChanged.AddListener(onChange);
        return s;
    }

    public static Toggle Toggle(string name, Transform parent, UnityAction<bool> onChange)
    {
        Toggle t = UI(name, parent).AddComponent<Toggle>();
        if (onChange != null) t.onValueChanged.AddListener(onChange);
        return t;
    }

    public static TMP_InputField Field(string name, Transform parent, UnityAction<string> onEndEdit = null)
    {
        TMP_InputField f = UI(name, parent).AddComponent<TMP_InputField>();
        // Only `onEndEdit` is listened to; the console's set command raises it itself after
        // changing the text.
        if (onEndEdit != null) f.onEndEdit.AddListener(onEndEdit);
        return f;
    }

    public static Camera MainCamera(Vector2 position)
    {
        GameObject g = Obj("Main Camera");
        // The "MainCamera" tag is what makes `Camera.main` find this camera.
        g.tag = "MainCamera";
        // A z of -10 places the camera in front of sprites at z 0, facing +z.
        g.transform.position = new Vector3(position.x, position.y, -10);
        Camera cam = g.AddComponent<Camera>();
        // A size of 7 is half the view height: 14 world units tall when the camera is
        // orthographic.
        cam.orthographicSize = 7;
        return cam;
    }

    public static Sprite Art(string name)
    {
        // `Resources.Load` returns null when no sprite exists at that path, so every `Art`
        // reference may be null.
        return Resources.Load<Sprite>(name);
    }

    public static AudioClip Clip(string name)
    {
        return Resources.Load<AudioClip>(name);
    }

    /// <summary>The game's one audio mixer group, as the project's mixer asset.</summary>
    public static AudioMixerGroup Mixer()
    {
        // Only the first call creates the group and its mixer; later calls reuse them.
        if (mixer == null)
        {
            mixer = new AudioMixerGroup { name = "Master" };
            mixer.audioMixer = new AudioMixer { name = "Mixer" };
        }
        return mixer;
    }

    static void ResourceManager()
    {
        ResourceManager rm = Add<ResourceManager>("ResourceManager");
        rm.mixer = Mixer();
        rm.characterEyes = new[] { Art("Characters/Eyes") };
        rm.lowWaterEnter = 5;
        rm.medWaterEnter = 10;
        rm.highWaterEnter = 20;
    }

    /// <summary>The error overlay, kept across scenes once created.</summary>
    static void ErrorDetector()
    {
        Canvas canvas = Canvas("ErrorCanvas");
        ErrorDetector ed = canvas.gameObject.AddComponent<ErrorDetector>();
        canvas.gameObject.AddComponent<AudioSource>();
        GameObject image = Image("ErrorImage", canvas.transform).gameObject;
        // The image is the panel holding both texts and all three buttons, so hiding it hides the
        // whole overlay.
        ed.image = image;
        ed.errorText = Text("ErrorText", image.transform);
        ed.flavorText = Text("FlavorText", image.transform);
        ed.flavorTexts = new[] { "Something went wrong." };
        ed.errorSounds = new[] { Clip("Sounds/Error") };
        Button("Close", image.transform, ed.Close);
        Button("Restart", image.transform, ed.Restart);
        Button("CopyToClipboard", image.transform, ed.CopyToClipboard);
        image.SetActive(false);
    }

    /// <summary>What every scene holds: the error overlay, the event system and the resource manager.</summary>
    public static void SceneBase()
    {
        ErrorDetector();
        // Without an `EventSystem`, UI buttons and fields get no pointer or keyboard events.
        Add<EventSystem>("EventSystem");
        ResourceManager();
    }

    // ---- the first scene and the scene loader ----

    static void BuildFirst()
    {
        MainCamera(Vector2.zero);
        SceneBase();
        Canvas canvas = Canvas("ViolenceCanvas");
        Text("Warning", canvas.transform, "This game contains violence and gore.\nPress any key.");
        // `ViolenceScreen` sits on the canvas and gets the full-screen "Fade" image as `img`.
        ViolenceScreen vs = canvas.gameObject.AddComponent<ViolenceScreen>();
        vs.img = Image("Fade", canvas.transform);
    }

    static GameObject BuildSceneLoader()
    {
        // The canvas object is what the builder returns to `Host.Prefab` as the prefab.
        Canvas canvas = Canvas("SceneLoader");
        SceneLoader sl = canvas.gameObject.AddComponent<SceneLoader>();
        sl.fadeImage = Image("Fade", canvas.transform);
        sl.iconImage = Image("Icon", canvas.transform);
        sl.progressImage = Image("Progress", canvas.transform);
        sl.loadingTip = Text("LoadingTip", canvas.transform);
        sl.chapterText = Text("ChapterText", canvas.transform);
        sl.fpsText = Text("FPSText", canvas.transform);
        sl.iconSprites = new[] { Art("UI/LoadingIcon") };
        sl.loadingTips = new[] { "Tip: rebind the controls in the settings." };
        sl.rozaWink = Art("UI/RozaWink");
        sl.rozaMaterial = Resources.Load<Material>("RozaMaterial");
        sl.rozaUnlit = Resources.Load<Material>("RozaUnlit");
        sl.rozaFontAsset = Resources.Load<TMP_FontAsset>("Fonts/Roza");
        return canvas.gameObject;
    }
}

/*
 * Registers the scenes, loads the first one, then reads standard input one command per line until
 * end of input, "quit"/"exit", or `Host.Quitting`. Each line goes to `Run`, which splits it into
 * words, switches on the first word and returns the text to print. Commands either act through
 * `Host` (loading, stepping frames, keys, mouse, running UI changes) or read state back through
 * `Show` and `Describe`. UI controls are found by exact object name through `FindComponent`, so
 * the names given in `Scenes` are the names typed here. A malformed argument gives a usage message
 * instead of ending the loop.
 */
using System;
using System.Globalization;
using System.Linq;
using DigitalRuby.RainMaker;
using TMPro;
using UnityEngine;
using UnityEngine.Experimental.Rendering.Universal;
using UnityEngine.UI;

/// <summary>
/// The start: plays the engine's part. It loads the first scene, then reads one command a line
/// from standard input and steps the frames that the commands ask for.
/// </summary>
public static class Program
{
    public static void Main()
    {
        // Register fills `Scenes.Names` and hands the builders to `Host`; the load command rejects
        // any name not in that list, so this must run before any load.
        Scenes.Register();
        Host.Load(Scenes.First);
        Console.WriteLine("Loaded " + Host.ActiveScene + ". Type help for the commands.");
        string line;
        // `ReadLine` returns null at end of input, which ends the loop just as "quit" does.
        while ((line = Console.ReadLine()) != null)
        {
            line = line.Trim();
            if (line == "quit" || line == "exit") break;
            // Blank lines and lines starting with # are skipped, so a piped command script can
            // carry its own comments.
            if (line.Length == 0 || line.StartsWith("#")) continue;
            Console.WriteLine(Run(line));
            // Checked after every command, so one that leaves `Host.Quitting` true stops any
            // further input from being read.
            if (Host.Quitting) break;
        }
    }

    const string Help = "load SCENE | step N | hold KEY | release KEY | press KEY | mouse X Y | click [0|1] | scroll N | button NAME | set NAME VALUE | show [NAME] | prefs | clipboard [TEXT] | quit";

    /// <summary>
    /// The invariant culture makes "1.5" parse the same on every locale; text that is not a number
    /// throws `FormatException`, which `Run` catches.
    /// </summary>
    static float F(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }

    /// <summary>Runs one typed command and returns what it shows.</summary>
    public static string Run(string line)
    {
        // Splitting with empties removed turns "step   3" into ["step", "3"]; `Main` passes only
        // trimmed, non-empty lines, so `w[0]` exists.
        string[] w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // `rest` keeps the inner spaces after the first word, so "button Start Game" gives "Start
        // Game" for names containing spaces.
        string rest = w.Length > 1 ? line.Substring(line.IndexOf(' ') + 1).Trim() : "";
        try
        {
            switch (w[0])
            {
                case "help": return Help;
                case "load":
                    if (!Scenes.Names.Contains(rest)) return "no scene named " + rest + " (" + string.Join(", ", Scenes.Names) + ")";
                    Host.Load(rest);
                    return "scene " + Host.ActiveScene;
                case "step":
                    // Steps N frames, 1 when no count is given, and stops early once a frame sets
                    // `Host.Quitting`. "step 0" or a negative count steps nothing, and "step x" or
                    // an overflowing count is reported as bad arguments.
                    for (int i = w.Length > 1 ? int.Parse(w[1]) : 1; i > 0 && !Host.Quitting; i--) Host.Step();
                    return "scene " + Host.ActiveScene + ", time " + Time.time.ToString("0.00", CultureInfo.InvariantCulture);
                case "hold":
                case "release":
                case "press":
                    // Key names match `KeyCode` without regard to case, so "space" and "Space"
                    // both give `KeyCode.Space`.
                    if (w.Length < 2 || !Enum.TryParse(w[1], true, out KeyCode key)) return "no key named " + rest;
                    // Hold and release only change the key state; press, like click and scroll,
                    // also steps one frame straight away.
                    if (w[0] == "hold") Host.Hold(key);
                    else if (w[0] == "release") Host.Release(key);
                    else { Host.Press(key); Host.Step(); }
                    return w[0] + " " + key;
                case "mouse":
                    // A missing Y (or X) throws `IndexOutOfRangeException`, which becomes the
                    // bad-arguments message.
                    Host.MouseWorld(new Vector2(F(w[1]), F(w[2])));
                    return "mouse at " + w[1] + " " + w[2];
                case "click":
                    // Only "click 1" uses `Mouse1`; "click", "click 0" or any other argument
                    // clicks `Mouse0`.
                    Host.Press(w.Length > 1 && w[1] == "1" ? KeyCode.Mouse1 : KeyCode.Mouse0);
                    Host.Step();
                    return "clicked";
                case "scroll":
                    Host.Scroll(F(w[1]));
                    Host.Step();
                    return "scrolled";
                case "button":
                {
                    // First tries an active object named exactly `rest` that has a `Button`.
                    // Failing that, it takes the first active `Button` with a `TMP_Text` child
                    // whose text equals `rest`, so "button Close" also finds a button by its
                    // label.
                    Button b = FindComponent<Button>(rest) ?? Host.Objects.Where(g => g.activeInHierarchy).Select(g => g.GetComponent<Button>())
                        .FirstOrDefault(x => x != null && x.GetComponentsInChildren<TMP_Text>().Any(t => t.text == rest));
                    if (b == null) return "no button named " + rest;
                    Host.Run(() => b.onClick.Invoke());
                    return "pressed " + rest;
                }
                case "set":
                {
                    // The value is everything after the first occurrence of the name, inner spaces
                    // kept. For example, "set Volume 0.5" gives name "Volume" and value "0.5".
                    string name = w[1], value = line.Substring(line.IndexOf(name, StringComparison.Ordinal) + name.Length).Trim();
                    Slider slider = FindComponent<Slider>(name);
                    Toggle toggle = FindComponent<Toggle>(name);
                    TMP_InputField field = FindComponent<TMP_InputField>(name);
                    // Slider, then toggle, then input field: the first one found is checked, and
                    // if it is not interactable nothing is changed.
                    Selectable control = (Selectable)slider ?? (Selectable)toggle ?? field;
                    if (control != null && !control.interactable) return name + " is not interactable";
                    // Sliders take an invariant float. Toggles turn on for "1", "true" or "on" in
                    // any case, and off for anything else. Input fields get the text and then fire
                    // `onEndEdit` with it, so end-edit listeners run.
                    if (slider != null) Host.Run(() => slider.value = F(value));
                    else if (toggle != null) Host.Run(() => toggle.isOn = value == "1" || value.ToLowerInvariant() == "true" || value.ToLowerInvariant() == "on");
                    else if (field != null) Host.Run(() => { field.text = value; field.onEndEdit.Invoke(value); });
                    else return "no slider, toggle or input field named " + name;
                    return "set " + name + " " + value;
                }
                case "show": return Show(rest);
                case "prefs":
                    // Keys are sorted ordinally so the listing order does not depend on culture,
                    // and values print with the invariant culture.
                    return string.Join("\n", Host.Prefs.OrderBy(p => p.Key, StringComparer.Ordinal)
                        .Select(p => p.Key + " = " + Convert.ToString(p.Value, CultureInfo.InvariantCulture)));
                case "clipboard":
                    // With text given, the system clipboard is set first; either way the current
                    // clipboard contents are reported.
                    if (rest.Length > 0) GUIUtility.systemCopyBuffer = rest;
                    return "clipboard: " + GUIUtility.systemCopyBuffer;
                default: return "unknown command " + w[0] + "; " + Help;
            }
        }
        catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is OverflowException)
        {
            // Only these three parsing exceptions become the usage message; any other exception
            // leaves `Run`.
            return "bad arguments for " + w[0] + "; " + Help;
        }
    }

    /// <summary>The component on the first active object of that name that has one.</summary>
    static T FindComponent<T>(string name) where T : Component
    {
        // Among active objects with that exact name, the first in `Host.Objects` order that
        // actually has a `T` wins, so an earlier same-named object without one is passed over.
        return Host.Objects.Where(g => g.activeInHierarchy && g.name == name).Select(g => g.GetComponent<T>()).FirstOrDefault(c => c != null);
    }

    /// <summary>Active objects with position, texts and values; one object when named.</summary>
    static string Show(string name)
    {
        // An empty name matches every active object.
        var objects = Host.Objects.Where(g => g.activeInHierarchy && (name.Length == 0 || g.name == name)).ToList();
        if (objects.Count == 0) return "nothing active named " + name;
        return string.Join("\n", objects.Select(Describe));
    }

    static string Describe(GameObject g)
    {
        Vector3 p = g.transform.position;
        // Only x and y are shown, to at most two decimals: a position of (1.5, 2) prints "(1.5,
        // 2)".
        string s = g.name + " (" + p.x.ToString("0.##", CultureInfo.InvariantCulture) + ", " + p.y.ToString("0.##", CultureInfo.InvariantCulture) + ")";
        TMP_Text text = g.GetComponent<TMP_Text>();
        // Newlines are escaped so the object's name, position and texts stay on one line.
        if (text != null && !string.IsNullOrEmpty(text.text)) s += " text=\"" + text.text.Replace("\n", "\\n") + "\"";
        TMP_InputField field = g.GetComponent<TMP_InputField>();
        if (field != null) s += " input=\"" + field.text + "\"";
        Slider slider = g.GetComponent<Slider>();
        if (slider != null) s += " value=" + slider.value.ToString(CultureInfo.InvariantCulture);
        Toggle toggle = g.GetComponent<Toggle>();
        if (toggle != null) s += " on=" + toggle.isOn;
        // What a screen would show or a speaker play: one line a component.
        foreach (AudioSource a in g.GetComponents<AudioSource>())
            s += "\n  audio: " + (a.clip != null ? a.clip.name : "no clip") + (a.isPlaying ? " playing" : " stopped") + " volume " + N(a.volume);
        Image image = g.GetComponent<Image>();
        if (image != null) s += "\n  image: fill " + N(image.fillAmount) + " alpha " + N(image.color.a);
        SpriteRenderer sprite = g.GetComponent<SpriteRenderer>();
        if (sprite != null) s += "\n  sprite: " + (sprite.sprite != null ? sprite.sprite.name : "none") + " colour " + C(sprite.color);
        Light2D light = g.GetComponent<Light2D>();
        if (light != null) s += "\n  light: colour " + C(light.color) + " intensity " + N(light.intensity);
        Camera cam = g.GetComponent<Camera>();
        if (cam != null) s += "\n  camera: background " + C(cam.backgroundColor);
        Volume volume = g.GetComponent<Volume>();
        // Lists the type names of the profile's active volume components, separated by spaces.
        if (volume != null && volume.profile != null) s += "\n  volume: " + string.Join(" ", volume.profile.components.Where(v => v.active).Select(v => v.GetType().Name));
        RainScript2D rain = g.GetComponent<RainScript2D>();
        if (rain != null) s += "\n  rain: intensity " + N(rain.RainIntensity);
        ParticleSystem ps = g.GetComponent<ParticleSystem>();
        // For a constant emission rate, `constantMax` is that rate.
        if (ps != null) s += "\n  particles: " + (ps.isPlaying ? "playing" : "stopped") + " rate " + N(ps.emission.rateOverTime.constantMax);
        return s;
    }

    /// <summary>
    /// "0.##" drops trailing zeros: 0.5 prints "0.5", 1 prints "1", and 0.333 prints "0.33".
    /// </summary>
    static string N(float f) { return f.ToString("0.##", CultureInfo.InvariantCulture); }

    /// <summary>
    /// Prints the r, g, b and a channels in that order, so opaque white shows as "(1 1 1 1)".
    /// </summary>
    static string C(Color c) { return "(" + N(c.r) + " " + N(c.g) + " " + N(c.b) + " " + N(c.a) + ")"; }
}

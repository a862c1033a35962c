/*
 * Shows and edits key bindings that are stored in PlayerPrefs under action names, with one
 * on-screen label per action. Start collects the labels, writes defaults on first run and fills
 * the labels. BindTo or BindObject then arms a capture, and Update writes the first key pressed to
 * PlayerPrefs under bindingTo and refreshes the labels through UpdateBindings. One action string
 * serves as the PlayerPrefs key, the dictionary key and the scene object name, so all three must
 * match.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class ControlBinder : MonoBehaviour
{
    /// <summary>
    /// Every KeyCode value as an int, cached once in Start so Update can poll each key during a
    /// capture.
    /// </summary>
    int[] values;

    /// <summary>
    /// Action name the next captured key is saved under; it only matters while binding is true.
    /// </summary>
    public string bindingTo;
    bool binding;

    /// <summary>
    /// One label per action, keyed by the same strings that are used as PlayerPrefs keys.
    /// </summary>
    Dictionary<string, TextMeshProUGUI> texts;
    public TextMeshProUGUI bindText;
    public GameObject controlMenu;

    void Start()
    {
        // GameObject.Find only returns active objects, so the menu is shown while the labels are
        // looked up and hidden again at the end of Start.
        controlMenu.SetActive(true);
        texts = new Dictionary<string, TextMeshProUGUI>()
        {
            { "MoveLeft", GameObject.Find("MoveLeft").GetComponent<TextMeshProUGUI>() },
            { "MoveRight", GameObject.Find("MoveRight").GetComponent<TextMeshProUGUI>() },
            { "MoveUp", GameObject.Find("MoveUp").GetComponent<TextMeshProUGUI>() },
            { "MoveDown", GameObject.Find("MoveDown").GetComponent<TextMeshProUGUI>() },
            { "Jump", GameObject.Find("Jump").GetComponent<TextMeshProUGUI>() },
            { "Fire", GameObject.Find("Fire").GetComponent<TextMeshProUGUI>() },
            { "Reload", GameObject.Find("Reload").GetComponent<TextMeshProUGUI>() },
            { "Levitate", GameObject.Find("Levitate").GetComponent<TextMeshProUGUI>() },
            { "Kick", GameObject.Find("Kick").GetComponent<TextMeshProUGUI>() },
            { "ToggleUI", GameObject.Find("ToggleUI").GetComponent<TextMeshProUGUI>() },
            { "Use", GameObject.Find("Use").GetComponent<TextMeshProUGUI>() },
            { "Switch1", GameObject.Find("Switch1").GetComponent<TextMeshProUGUI>() },
            { "Switch2", GameObject.Find("Switch2").GetComponent<TextMeshProUGUI>() },
            { "Switch3", GameObject.Find("Switch3").GetComponent<TextMeshProUGUI>() },
            { "Slowmo", GameObject.Find("Slowmo").GetComponent<TextMeshProUGUI>() },
            { "Ragdoll", GameObject.Find("Ragdoll").GetComponent<TextMeshProUGUI>() },
            { "Walk", GameObject.Find("Walk").GetComponent<TextMeshProUGUI>() },
            { "ViewAmmo", GameObject.Find("ViewAmmo").GetComponent<TextMeshProUGUI>() },
            { "EnterVehicle", GameObject.Find("EnterVehicle").GetComponent<TextMeshProUGUI>() },
            { "Restart", GameObject.Find("Restart").GetComponent<TextMeshProUGUI>() },
            { "ToggleTimer", GameObject.Find("ToggleTimer").GetComponent<TextMeshProUGUI>() },
            { "SkipSong", GameObject.Find("SkipSong").GetComponent<TextMeshProUGUI>() },
            { "Unarmed", GameObject.Find("Unarmed").GetComponent<TextMeshProUGUI>() },
            { "PickUp", GameObject.Find("PickUp").GetComponent<TextMeshProUGUI>() },
        };

        // Enum.GetValues returns the values sorted by number, so the capture loop in Update checks
        // lower key codes first.
        values = (int[])System.Enum.GetValues(typeof(KeyCode));

        // MoveLeft acts as a first-run marker: if it was never saved, every default is written
        // before the labels are filled.
        if (!PlayerPrefs.HasKey("MoveLeft") )
        {
            ResetBinds();
        }

        UpdateBindings();

        controlMenu.SetActive(false);
    }

    /// <summary>
    /// Fills each label from its saved int. A key that was never saved reads as 0, which matches no
    /// branch, so that label keeps the text it already had.
    /// </summary>
    public void UpdateBindings()
    {
        foreach (KeyValuePair<string, TextMeshProUGUI> pair in texts)
        {
            if (PlayerPrefs.GetInt(pair.Key) > 0)
            {
                // Positive values are cast back to KeyCode, so the label shows the enum name; for
                // example, KeyCode.Alpha1 shows as "Alpha1".
                pair.Value.text = ((KeyCode)PlayerPrefs.GetInt(pair.Key)).ToString();
            }
            else
            {
                //If you want to bind to mouse buttons, they are negative numbers for some reason
                if (PlayerPrefs.GetInt(pair.Key) == -1)
                {
                    pair.Value.text = "LMB";
                }
                else if (PlayerPrefs.GetInt(pair.Key) == -2)
                {
                    pair.Value.text = "RMB";
                }
                else if (PlayerPrefs.GetInt(pair.Key) == -3)
                {
                    pair.Value.text = "MMB";
                }
            }
        }
    }

    void Update()
    {
        if (binding)
        {
            bindText.text = "Binding to <color=\"red\">" + bindingTo + "</color>\nPress Escape to cancel";

            // anyKeyDown only signals that something was pressed this frame, and the loop below
            // finds which key by polling every code. Escape is checked first so that it cancels
            // the capture and is not itself bound.
            if (Input.anyKeyDown)
            {
                //Cancel binding
                if (Input.GetKeyDown(KeyCode.Escape))
                {
                    binding = false;
                    return;
                }

                //Loop for every key until the binded key is pressed
                for(int i = 0; i < values.Length; i++)
                {
                    // GetKey tests keys that are held, so if several are held the lowest key code
                    // wins; KeyCode.None never reports as held.
                    if (Input.GetKey((KeyCode)values[i]))
                    {
                        // Saved at once under the action name, and UpdateBindings refreshes the
                        // shown text before the capture ends.
                        PlayerPrefs.SetInt(bindingTo, values[i]);
                        UpdateBindings();
                        binding = false;
                        return;
                    }
                }
            }
        }
        else
        {
            bindText.text = "Not binding anything";
        }
    }

    /// <summary>
    /// Uses the object's name as the action, so a button that passes a label object binds that
    /// label's action.
    /// </summary>
    public void BindObject(GameObject obj)
    {
        BindTo(obj.name);
    }

    /// <summary>
    /// Any string is accepted. A name missing from texts is still saved when a key is captured, but
    /// no label shows it.
    /// </summary>
    public void BindTo(string bind)
    {
        bindingTo = bind;
        binding = true;
    }

    /// <summary>
    /// Overwrites every action with its default and refreshes the labels. Fire and Levitate use the
    /// Mouse0 and Mouse1 key codes, which are positive, so their labels show those enum names.
    /// </summary>
    public void ResetBinds()
    {
        PlayerPrefs.SetInt("MoveLeft", (int)KeyCode.A);
        PlayerPrefs.SetInt("MoveRight", (int)KeyCode.D);
        PlayerPrefs.SetInt("MoveUp", (int)KeyCode.W);
        PlayerPrefs.SetInt("MoveDown", (int)KeyCode.S);
        PlayerPrefs.SetInt("Jump", (int)KeyCode.Space);
        PlayerPrefs.SetInt("Fire", (int)KeyCode.Mouse0);
        PlayerPrefs.SetInt("Levitate", (int)KeyCode.Mouse1);
        PlayerPrefs.SetInt("Reload", (int)KeyCode.R);
        PlayerPrefs.SetInt("Kick", (int)KeyCode.F);
        PlayerPrefs.SetInt("Switch1", (int)KeyCode.Alpha1);
        PlayerPrefs.SetInt("Switch2", (int)KeyCode.Alpha2);
        PlayerPrefs.SetInt("Switch3", (int)KeyCode.Alpha3);
        PlayerPrefs.SetInt("Slowmo", (int)KeyCode.Q);
        PlayerPrefs.SetInt("Ragdoll", (int)KeyCode.X);
        PlayerPrefs.SetInt("Walk", (int)KeyCode.LeftControl);
        PlayerPrefs.SetInt("ViewAmmo", (int)KeyCode.Tab);
        PlayerPrefs.SetInt("Use", (int)KeyCode.E);
        PlayerPrefs.SetInt("EnterVehicle", (int)KeyCode.G);
        PlayerPrefs.SetInt("Restart", (int)KeyCode.Alpha0);
        PlayerPrefs.SetInt("ToggleUI", (int)KeyCode.F2);
        PlayerPrefs.SetInt("ToggleTimer", (int)KeyCode.Backslash);
        PlayerPrefs.SetInt("SkipSong", (int)KeyCode.K);
        PlayerPrefs.SetInt("PickUp", (int)KeyCode.V);
        PlayerPrefs.SetInt("Unarmed", (int)KeyCode.H);
        UpdateBindings();
    }
}

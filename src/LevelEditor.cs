/*
 * Runs an in-game 2D level editor: parts are placed as children of this object, selected, moved,
 * rotated and resized with the mouse, then serialized to JSON for the clipboard or for scene
 * changes. Start reads any level string handed over by SceneLoader.main, builds the spawn buttons
 * from the "Editor" resources and resumes the editor music. Update drives everything else each
 * frame: music fading, camera zoom and pan, keyboard shortcuts, click selection and drag edits,
 * and the selection overlay. GetLevelCode and LoadLevel are the two ends of the save format, and
 * the child list of this transform is the level's only part list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using TMPro;
using UnityEngine.EventSystems;
using UnityEngine.Experimental.Rendering.Universal;
using UnityEngine.UI;

public class LevelEditor : MonoBehaviour
{
    public List<AudioClip> musicClips = new List<AudioClip>();
    public Level level;
    /// <summary>
    /// JSON text that LoadLevel parses; Start fills it from SceneLoader.main.levelEditString and
    /// LoadFromClipboard fills it from the decompressed clipboard.
    /// </summary>
    public string loadString;
    public Light2D light;
    /// <summary>
    /// Drag tool chosen by keys 1 to 3 or SelectMode: 0 moves, 1 rotates, 2 resizes; it also picks
    /// which entry of texts is drawn at full alpha.
    /// </summary>
    int mode = 0;
    /// <summary>
    /// Point where the drag started, in the selected object's local space, so it stays attached to
    /// the object while that object moves or turns.
    /// </summary>
    Vector2 origGrabPos;
    /// <summary>
    /// Sprite size and Z rotation captured on mouse down, which the resize and rotate drags offset
    /// from.
    /// </summary>
    Vector2 origSize;
    float origRot;
    GameObject currentlySelected;
    /// <summary>
    /// Set only when a mouse press lands on the object that is already selected; the drag code in
    /// Update does nothing while it is false, so a first click only selects.
    /// </summary>
    bool hasGrabPos = false;
    public SpriteRenderer selectSprite;
    public TextMeshProUGUI[] texts;
    /// <summary>
    /// World point under the cursor when the right button went down; panning moves the camera so
    /// this point stays under the cursor.
    /// </summary>
    public Vector2 camGrabPos;
    public GameObject objMenu;
    public TMP_InputField posXField;
    public TMP_InputField posYField;
    public TMP_InputField sizeXField;
    public TMP_InputField sizeYField;
    public TMP_InputField rotField;
    public TMP_InputField forceXField;
    public TMP_InputField forceYField;
    public TMP_InputField idField;
    public TMP_InputField tarIdField;
    public TMP_InputField teamField;
    public TextMeshProUGUI forceName;
    public TextMeshProUGUI idName;
    public TextMeshProUGUI tarIdName;
    /// <summary>
    /// Resource path of the part that the next left click will place; SelectObj sets it.
    /// </summary>
    public string curSpawnPath;
    public GameObject spawnButtonPrefab;
    public GameObject basicMenu;
    public GameObject obstacleMenu;
    public GameObject enemyMenu;
    public GameObject decorMenu;
    public GameObject miscMenu;
    public GameObject triggerMenu;
    /// <summary>
    /// Static handle set in Awake, so other scripts can reach the editor once this object has
    /// woken.
    /// </summary>
    public static LevelEditor main;
    /// <summary>
    /// Alpha of infoText; SetInfoText sets it to 1 and Update lowers it by 0.25 per second, so a
    /// message fades over about four seconds.
    /// </summary>
    public float textTrans = 0;
    public TextMeshProUGUI infoText;
    public GameObject backGround;
    public Toggle backToggle;
    public Slider RSlid, GSlid, BSlid, ISlid;
    /// <summary>
    /// Preview of the part being placed; it follows the snapped cursor, and a non-null sprite here
    /// is what makes a left click place a part instead of selecting one.
    /// </summary>
    public UnityEngine.SpriteRenderer miniHeldObj;
    public TextMeshProUGUI curSelectText;
    /// <summary>
    /// World position of the last selection click, used to tell a repeated click on the same spot
    /// (within 0.25 units) from a click somewhere new.
    /// </summary>
    Vector2 lastSelectPos;
    /// <summary>
    /// Index into the overlapping colliders under the cursor, advanced on each repeated click so
    /// stacked parts can be reached one after another.
    /// </summary>
    int selectNum;
    /// <summary>
    /// Set by a mouse press that has just chosen a new selection, so the matching mouse release
    /// skips the cycling step once instead of moving straight to the next overlapping part.
    /// </summary>
    bool limitUpSelect;
    AudioSource musicSource;
    /// <summary>
    /// Counts frames in a row with no music playing; after more than 10, Update starts a random
    /// clip.
    /// </summary>
    int framesHasntPlayed;
    /// <summary>
    /// Target volume for the fade-in, the saved "musicVol" preference times 0.35.
    /// </summary>
    float desiredVol;
    /// <summary>
    /// Set by BackToMenu and PlayTest so that Update fades the music out while the next scene
    /// loads.
    /// </summary>
    bool fadingOut;
    /// <summary>
    /// Index into musicClips of the current track; it is saved to PlayerPrefs so the next Start can
    /// resume it.
    /// </summary>
    int lastClip;
    /// <summary>
    /// True while Left Alt is held; both snapping helpers then return positions and sizes
    /// unchanged.
    /// </summary>
    bool gridDisable = false;
    /// <summary>
    /// In wall mode only "Backwall"-tagged colliders can be clicked and those objects are drawn
    /// opaque; otherwise they are ignored by clicks and drawn at 0.3 alpha.
    /// </summary>
    bool wallMode = false;
    /// <summary>
    /// When true, the scene's own 2D lights are switched off and only the editor light is lit,
    /// plain white at full intensity.
    /// </summary>
    bool lightingOff = false;

    public GameObject backEditText;
    public GameObject editorWarning;

    List<Collider2D> selectedCols;
    List<Vector2> selectedColsOffset;

    /// <summary>
    /// Flips wall mode and restyles every "Backwall"-tagged object by changing only its alpha (1
    /// when editing walls, 0.3 otherwise) while keeping its RGB. LoadLevel and part placement apply
    /// the same alpha rule to new walls.
    /// </summary>
    public void SwitchWallMode()
    {
        wallMode = !wallMode;
        if (wallMode)
        {
            var bg = GameObject.FindGameObjectsWithTag("Backwall");
            foreach (var b in bg)
            {
                b.GetComponent<SpriteRenderer>().color = new Color(b.GetComponent<SpriteRenderer>().color.r,
                   b.GetComponent<SpriteRenderer>().color.g,
                    b.GetComponent<SpriteRenderer>().color.b,
                    1f);
            }
            backEditText.SetActive(true);
        } else
        {
            var bg = GameObject.FindGameObjectsWithTag("Backwall");
            foreach (var b in bg)
            {
                b.GetComponent<SpriteRenderer>().color = new Color(b.GetComponent<SpriteRenderer>().color.r,
                   b.GetComponent<SpriteRenderer>().color.g,
                    b.GetComponent<SpriteRenderer>().color.b,
                    0.3f);
            }
            backEditText.SetActive(false);
        }
    }

    /// <summary>
    /// Calling FindObjectsOfType catches every active Light2D, including ones on parts placed a
    /// moment ago, which is why placement calls this again. In flat mode the editor's own light is
    /// lit after the loop, since the loop has just switched it off along with the rest.
    /// </summary>
    public void UpdateLighting()
    {
        if (lightingOff)
        {
            FindObjectsOfType<Light2D>().ToList().ForEach(x => { x.enabled = false; });
            light.enabled = true;
            light.intensity = 1f;
            light.color = Color.white;
        } else
        {
            FindObjectsOfType<Light2D>().ToList().ForEach(x => { x.enabled = true; });
            light.color = level.lightColor;
            light.intensity = level.lightIntensity;
        }
    }

    public void ToggleLighting()
    {
        lightingOff = !lightingOff;
        UpdateLighting();
    }

    public void SetInfoText(string text)
    {
        infoText.text = text;
        textTrans = 1;
    }

    /// <summary>
    /// Copies the four sliders and the background toggle into the level data. The sliders are
    /// treated as 0 to 1 channels, and alpha is fixed at 1. It then refreshes the visuals at once.
    /// </summary>
    public void SliderUpdated()
    {
        level.lightColor = new Color(RSlid.value, GSlid.value, BSlid.value, 1f);
        level.lightIntensity = ISlid.value;
        level.hasBackground = backToggle.isOn;
        UpdateBackground();
    }

    /// <summary>
    /// Uses the WithoutNotify setters so that loading values from the level does not fire the
    /// controls' change events and write the same values straight back.
    /// </summary>
    public void UpdateSliders()
    {
        RSlid.SetValueWithoutNotify(level.lightColor.r);
        GSlid.SetValueWithoutNotify(level.lightColor.g);
        BSlid.SetValueWithoutNotify(level.lightColor.b);
        ISlid.SetValueWithoutNotify(level.lightIntensity);
        backToggle.SetIsOnWithoutNotify(level.hasBackground);
    }

    /// <summary>
    /// The light is left alone while lighting is off, so flat mode survives slider edits. The
    /// camera clear colour is a dimmed copy of the light: colour (1, 0.5, 0) at intensity 1 gives
    /// (0.3, 0.15, 0).
    /// </summary>
    public void UpdateBackground()
    {
        if (!lightingOff)
        {
            light.color = level.lightColor;
            light.intensity = level.lightIntensity;
        }
        backGround.SetActive(level.hasBackground);
        Camera.main.backgroundColor = level.lightColor * 0.3f * level.lightIntensity;
    }

    /// <summary>
    /// Saves the track and play position so the editor music resumes where it left off next time.
    /// It hands the serialized level to SceneLoader so that Start can reload it on return, and sets
    /// fadingOut so the music fades while the scene changes.
    /// </summary>
    public void BackToMenu()
    {
        fadingOut = true;
        PlayerPrefs.SetInt("lastEditorClip", lastClip);
        PlayerPrefs.SetFloat("lastEditorTime", musicSource.time);
        SceneLoader.main.levelEditString = GetLevelCode(false);
        SceneLoader.main.LoadScene("LevelSelect");
    }

    /// <summary>
    /// Applies one inspector field to the selected part, with type naming the field: 0/1 position
    /// X/Y, 2 rotation, 3/4 size X/Y, 5/6 force X/Y, 7 id, 8 target id, 9 team. Parse errors, and
    /// anything else that throws, are swallowed by the empty catch, so bad text leaves the part
    /// unchanged.
    /// </summary>
    public void UpdatePart(int type)
    {
        try
        {
            switch (type)
            {
                case 0:
                    currentlySelected.transform.position = new Vector2(float.Parse(posXField.text), currentlySelected.transform.position.y);
                    break;
                case 1:
                    currentlySelected.transform.position = new Vector2(currentlySelected.transform.position.x, float.Parse(posYField.text));
                    break;
                case 2:
                    currentlySelected.transform.eulerAngles = new Vector3(0f, 0f, float.Parse(rotField.text));
                    break;
                case 3:
                    currentlySelected.GetComponent<SpriteRenderer>().size = new Vector2(float.Parse(sizeXField.text), currentlySelected.GetComponent<SpriteRenderer>().size.y);
                    break;
                case 4:
                    // Parts with a fixed Y size ignore the Y size field, matching the resize drag,
                    // which also keeps Y for them.
                    if (!currentlySelected.GetComponent<LevelPartGame>().fixedYSize)
                    {
                        currentlySelected.GetComponent<SpriteRenderer>().size = new Vector2(currentlySelected.GetComponent<SpriteRenderer>().size.x, float.Parse(sizeYField.text));
                    }
                    break;
                case 5:
                    currentlySelected.GetComponent<LevelPartGame>().part.force.x = float.Parse(forceXField.text);
                    // A "Colored Lamp" takes its colour from force X and from the team text read
                    // as hex, so a change to either of those two values rebuilds the lamp colour.
                    if (currentlySelected.GetComponent<LevelPartGame>().fullName == "Colored Lamp")
                    {
                        LevelLoader.UpdateLampColor(currentlySelected, currentlySelected.GetComponent<LevelPartGame>().part.force.x, LevelLoader.HexToColor(currentlySelected.GetComponent<LevelPartGame>().part.team));
                    }
                    break;
                case 6:
                    currentlySelected.GetComponent<LevelPartGame>().part.force.y = float.Parse(forceYField.text);
                    break;
                case 7:
                    currentlySelected.GetComponent<LevelPartGame>().part.id = int.Parse(idField.text);
                    break;
                case 8:
                    currentlySelected.GetComponent<LevelPartGame>().part.activId = int.Parse(tarIdField.text);
                    break;
                case 9:
                    currentlySelected.GetComponent<LevelPartGame>().part.team = teamField.text;
                    if (currentlySelected.GetComponent<LevelPartGame>().fullName == "Colored Lamp")
                    {
                        LevelLoader.UpdateLampColor(currentlySelected, currentlySelected.GetComponent<LevelPartGame>().part.force.x, LevelLoader.HexToColor(currentlySelected.GetComponent<LevelPartGame>().part.team));
                    }
                    break;
            }
        }
        catch (Exception)
        {

        }
    }

    /// <summary>
    /// The copy is parented to this editor, so it is saved with the level. It is shifted up 0.25,
    /// one grid step, so it does not sit exactly on the original, and it becomes the new selection.
    /// </summary>
    public void DuplicateObject()
    {
        if (currentlySelected)
        {
            var newObj = Instantiate(currentlySelected, this.transform);
            newObj.transform.position += Vector3.up * 0.25f;
            SelectPart(newObj.GetComponent<Collider2D>());
        }
    }

    /// <summary>
    /// Order matters: the handed-over level loads before the menus are built, and music state is
    /// read from the same PlayerPrefs keys that BackToMenu and PlayTest write. A missing
    /// "lastEditorClip" key reads as 0, the first clip.
    /// </summary>
    void Start()
    {
        Time.timeScale = 1f;

        if (SceneLoader.main)
        {
            loadString = SceneLoader.main.levelEditString;
        }
        if (!string.IsNullOrEmpty(loadString))
        {
            LoadLevel();
        }
        objMenu.SetActive(false);
        // Groups every editor prefab by its category so that each category's buttons go into that
        // category's menu panel.
        var parts = Resources.LoadAll<GameObject>("Editor");
        float trans = 0f;
        Dictionary<LevelEditType.Category, List<GameObject>> knownValues = new Dictionary<LevelEditType.Category, List<GameObject>>();
        foreach (var p in parts)
        {
            if (!knownValues.ContainsKey(p.GetComponent<LevelEditType>().category))
            {
                knownValues.Add(p.GetComponent<LevelEditType>().category, new List<GameObject>());
            }
            knownValues[p.GetComponent<LevelEditType>().category].Add(p);
        }
        foreach (var v in knownValues)
        {
            GameObject menu = null;
            trans = 0f;
            switch (v.Key)
            {
                case LevelEditType.Category.Basic:
                    menu = basicMenu;
                    break;
                case LevelEditType.Category.Obstacle:
                    menu = obstacleMenu;
                    break;
                case LevelEditType.Category.Enemy:
                    menu = enemyMenu;
                    break;
                case LevelEditType.Category.Decor:
                    menu = decorMenu;
                    break;
                case LevelEditType.Category.Misc:
                    menu = miscMenu;
                    break;
                case LevelEditType.Category.Trigger:
                    menu = triggerMenu;
                    break;
            }
            // Buttons are laid out in two rows: even indices on the top row, odd ones 102 below,
            // and the column moves right by 121 after each odd index. So indices 0 to 3 land at
            // (0,0), (0,-102), (121,0) and (121,-102).
            for (int i = 0; i < v.Value.Count; i++)
            {
                var spawnButton = Instantiate(spawnButtonPrefab, menu.transform);
                if (i % 2 == 0)
                {
                    spawnButton.GetComponent<RectTransform>().anchoredPosition = Vector2.zero + Vector2.right * trans;
                }
                else
                {
                    spawnButton.GetComponent<RectTransform>().anchoredPosition = Vector2.down * 102f + Vector2.right * trans;
                    trans += 121f;
                }
                // The prefix "Editor/" matches the path LoadLevel uses, so a placed part's stored
                // path reloads the same prefab.
                spawnButton.GetComponent<SpawnIcon>().spawnString = "Editor/" + v.Value[i].GetComponent<LevelPartGame>().part.path;
                spawnButton.GetComponent<SpawnIcon>().descrption = v.Value[i].GetComponent<LevelPartGame>().description;
                spawnButton.GetComponent<TextMeshProUGUI>().text = v.Value[i].GetComponent<LevelPartGame>().fullName;
                spawnButton.GetComponent<Button>().onClick.AddListener(new UnityEngine.Events.UnityAction(spawnButton.GetComponent<SpawnIcon>().Clicked));
                var image = spawnButton.transform.GetChild(1).GetComponent<Image>();
                image.sprite = v.Value[i].GetComponent<SpriteRenderer>().sprite;
                image.color = v.Value[i].GetComponent<SpriteRenderer>().color;
                // Fits the icon inside a 64-unit box while keeping the texture's aspect ratio: a
                // 128x32 texture gives a ratio of 0.25 and a 64x16 icon, and a 32x128 texture
                // gives 16x64.
                if (image.sprite.texture.width >= image.sprite.texture.height)
                {
                    float ratio = (float)image.sprite.texture.height / (float)image.sprite.texture.width;
                    image.rectTransform.sizeDelta = new Vector2(64f, ratio * 64f);
                } else
                {
                    float ratio = (float)image.sprite.texture.width / (float)image.sprite.texture.height;
                    image.rectTransform.sizeDelta = new Vector2(ratio * 64f, 64f);
                }
            }
        }

        musicSource = GetComponent<AudioSource>();
        musicSource.volume = 0f;
        desiredVol = PlayerPrefs.GetFloat("musicVol") * 0.35f;
        musicSource.clip = musicClips[PlayerPrefs.GetInt("lastEditorClip")];
        musicSource.Play();
        // The time is set after Play, so playback resumes from the saved position instead of from
        // the start.
        musicSource.time = PlayerPrefs.GetFloat("lastEditorTime");
        lastClip = PlayerPrefs.GetInt("lastEditorClip");

        // The warning panel is shown once per SceneLoader lifetime, since the flag is stored on
        // the object that carries data between scenes.
        if (!SceneLoader.main.hadEditorWarning)
        {
            SceneLoader.main.hadEditorWarning = true;
            editorWarning.SetActive(true);
        }
    }

    

    /// <summary>
    /// Sets the static instance in Awake so it exists before any Start runs.
    /// </summary>
    private void Awake()
    {
        main = this;
    }

    /// <summary>
    /// Loads the prefab to copy its sprite and colour into the cursor preview; the part itself is
    /// created only on the next left click in the world.
    /// </summary>
    public void SelectObj(string path)
    {
        curSpawnPath = path;
        miniHeldObj.sprite = Resources.Load<GameObject>(curSpawnPath).GetComponent<SpriteRenderer>().sprite;
        miniHeldObj.color = Resources.Load<GameObject>(curSpawnPath).GetComponent<SpriteRenderer>().color;
    }

    public void SelectMode(int mod)
    {
        mode = mod;
    }

    /// <summary>
    /// Clears the reference and hides the inspector at once, because Destroy only takes effect
    /// later and Update would otherwise keep working on the dying object.
    /// </summary>
    public void DeleteObject()
    {
        if (currentlySelected)
        {
            Destroy(currentlySelected);
            currentlySelected = null;
            objMenu.SetActive(false);
        }
    }

    /// <summary>
    /// Fills the inspector from the part. Properties the part does not expose show "--" and are
    /// locked, so UpdatePart is not reached for them from the UI. hasGrabPos is cleared so the drag
    /// code cannot move the new selection with an old grab point.
    /// </summary>
    public void SelectPart(Collider2D col)
    {        
        hasGrabPos = false;
        currentlySelected = col.gameObject;
        objMenu.SetActive(true);
        posXField.text = currentlySelected.transform.position.x.ToString();
        posYField.text = currentlySelected.transform.position.y.ToString();
        rotField.text = currentlySelected.transform.eulerAngles.z.ToString();
        var part = currentlySelected.GetComponent<LevelPartGame>();
        curSelectText.text = part.fullName;
        if (part.showSize)
        {
            sizeXField.text = part.GetComponent<SpriteRenderer>().size.x.ToString();
            sizeYField.text = part.GetComponent<SpriteRenderer>().size.y.ToString();
            sizeXField.interactable = true;
            sizeYField.interactable = true;
        } else
        {
            sizeXField.text = "--";
            sizeYField.text = "--";
            sizeXField.interactable = false;
            sizeYField.interactable = false;
        }
        if (part.showForce)
        {
            forceXField.text = part.part.force.x.ToString();
            forceYField.text = part.part.force.y.ToString();
            forceXField.interactable = true;
            forceYField.interactable = true;
        }
        else
        {
            forceXField.text = "--";
            forceYField.text = "--";
            forceXField.interactable = false;
            forceYField.interactable = false;
        }
        if (part.showId)
        {
            idField.text = part.part.id.ToString();
            idField.interactable = true;
        }
        else
        {
            idField.text = "--";
            idField.interactable = false;
        }
        if (part.showActiveId)
        {
            tarIdField.text = part.part.activId.ToString();
            tarIdField.interactable = true;
        }
        else
        {
            tarIdField.text = "--";
            tarIdField.interactable = false;
        }
        if (part.showTeam)
        {
            teamField.text = part.part.team;
            teamField.interactable = true;
        }
        else
        {
            teamField.text = "--";
            teamField.interactable = false;
        }

        // Custom labels apply only while their field is shown; otherwise the default label comes
        // back so a previous part's label does not linger.
        if (part.showId && !string.IsNullOrEmpty(part.idNameOverride))
        {
            idName.text = part.idNameOverride;
        } else
        {
            idName.text = "ID";
        }
        if (part.showForce && !string.IsNullOrEmpty(part.forceNameOverride))
        {
            forceName.text = part.forceNameOverride;
        }
        else
        {
            forceName.text = "Force";
        }
        if (part.showActiveId && !string.IsNullOrEmpty(part.targetIdNameOverride))
        {
            tarIdName.text = part.targetIdNameOverride;
        }
        else
        {
            tarIdName.text = "Target ID";
        }
    }

    /// <summary>
    /// The Transform found first is this object's own, and enumerating a Transform visits its
    /// direct children, so each placed part is destroyed.
    /// </summary>
    public void ClearAll()
    {
        foreach (Transform t in this.transform.GetComponentInChildren<Transform>())
        {
            Destroy(t.gameObject);
        }
    }

    // Update is called once per frame
    void Update()
    {        

        hoverText.GetComponent<RectTransform>().anchoredPosition = Input.mousePosition;

        if (!fadingOut)
        {
            // Fade-in step is a quarter of the frame time, held between 0.001 and 0.05 per frame.
            // At 60 fps that is about 0.0042 per frame, so reaching a target of 0.35 takes about
            // 84 frames.
            float volSpeed = Time.deltaTime * 0.25f;
            if (volSpeed > 0.05f)
                volSpeed = 0.05f;
            if (volSpeed < 0.001f)
                volSpeed = 0.001f;

            musicSource.volume += volSpeed;
            if (musicSource.volume > desiredVol)
            {
                musicSource.volume = desiredVol;
            }
        } else
        {
            float volSpeed = Time.deltaTime;
            if (volSpeed > 0.05f)
                volSpeed = 0.05f;
            if (volSpeed < 0.001f)
                volSpeed = 0.01f;

            musicSource.volume -= volSpeed;
            if (musicSource.volume < 0f)
            {
                musicSource.volume = 0f;
            }
        }

        // Waiting more than 10 silent frames before picking a new random track avoids reacting to
        // a brief gap right after a clip starts. Saving time 0 means a scene change now resumes
        // the new track from its start.
        if (!musicSource.isPlaying)
        {
            framesHasntPlayed++;
            if (framesHasntPlayed > 10)
            {
                lastClip = UnityEngine.Random.Range(0, musicClips.Count);
                musicSource.clip = musicClips[lastClip];
                musicSource.Play();
                musicSource.time = 0;
                PlayerPrefs.SetFloat("lastEditorTime", 0);
                framesHasntPlayed = 0;
            }
        } else
        {
            framesHasntPlayed = 0;
        }

        // The colour takes the alpha before the clamp, and the clamp then keeps textTrans between
        // 0 and 1 for the next frame.
        textTrans -= Time.deltaTime * 0.25f;
        infoText.color = new Color(1f, 1f, 1f, textTrans);
        textTrans = Mathf.Clamp01(textTrans);
        for (int i = 0; i < texts.Length; i++)
        {
            if (i == mode)
            {
                texts[i].color = Color.white;
            } else
            {
                texts[i].color = new Color(1f, 1f, 1f, 0.4f);
            }
        }
        // Scroll zoom is ignored while the pointer is over UI, so scrolling a menu does not zoom.
        // The orthographic size is held between 1 and 50 world units.
        if (!EventSystem.current.IsPointerOverGameObject())
        {
            Camera.main.orthographicSize -= Input.mouseScrollDelta.y;
            Camera.main.orthographicSize = Mathf.Clamp(Camera.main.orthographicSize, 1f, 50f);
        }

        // The placement preview uses the same 0.25 snapping as placement, so it shows where the
        // part will land.
        miniHeldObj.transform.position = alignToGrid(Camera.main.ScreenToWorldPoint(Input.mousePosition));

        if (Input.GetKey(KeyCode.LeftAlt))
        {
            gridDisable = true;
        } else
        {
            gridDisable = false;
        }

        // Shortcuts and arrow nudges work only while the pointer is outside the UI, so typing into
        // inspector fields does not trigger them.
        if (!EventSystem.current.IsPointerOverGameObject())
        {
            //WORLD EDIT//
            if (Input.GetKeyDown(KeyCode.B))
            {
                SwitchWallMode();
            }
            if (Input.GetKeyDown(KeyCode.L))
            {
                ToggleLighting();
            }
            //KEYS//
            if (Input.GetKeyDown(KeyCode.Delete))
            {
                DeleteObject();
            }
            if (Input.GetKey(KeyCode.LeftControl) && Input.GetKeyDown(KeyCode.S))
            {
                SaveLevel();
            }
            if (Input.GetKey(KeyCode.LeftControl) && Input.GetKeyDown(KeyCode.L))
            {
                LoadLevel();
            }
            if (Input.GetKey(KeyCode.LeftControl) && Input.GetKeyDown(KeyCode.D))
            {
                DuplicateObject();
            }
            if (Input.GetKeyDown(KeyCode.Alpha1))
            {
                mode = 0;
            }
            if (Input.GetKeyDown(KeyCode.Alpha2))
            {
                mode = 1;
            }
            if (Input.GetKeyDown(KeyCode.Alpha3))
            {
                mode = 2;
            }
            if (Input.GetKeyDown(KeyCode.K))
            {
                lastClip = UnityEngine.Random.Range(0, musicClips.Count);
                musicSource.clip = musicClips[lastClip];
                musicSource.Play();
                musicSource.time = 0;
                PlayerPrefs.SetFloat("lastEditorTime", 0);
                framesHasntPlayed = 0;
            }
            if (currentlySelected)
            {
                // Arrow keys nudge by 0.125, half a grid step, and update the matching inspector
                // field so it matches the object.
                if (Input.GetKeyDown(KeyCode.RightArrow))
                {
                    currentlySelected.transform.position += Vector3.right * 0.125f;
                    posXField.text = currentlySelected.transform.position.x.ToString();
                }
                if (Input.GetKeyDown(KeyCode.LeftArrow))
                {
                    currentlySelected.transform.position += Vector3.left * 0.125f;
                    posXField.text = currentlySelected.transform.position.x.ToString();
                }
                if (Input.GetKeyDown(KeyCode.UpArrow))
                {
                    currentlySelected.transform.position += Vector3.up * 0.125f;
                    posYField.text = currentlySelected.transform.position.y.ToString();
                }
                if (Input.GetKeyDown(KeyCode.DownArrow))
                {
                    currentlySelected.transform.position += Vector3.down * 0.125f;
                    posYField.text = currentlySelected.transform.position.y.ToString();
                }
            }
        }

        // Mouse-up cycling: the mouse press stored lastSelectPos, so a release within 0.25 of it
        // counts as a repeated click and moves to the next collider under the cursor. A drag that
        // ends farther away does not cycle. limitUpSelect cancels this step once, right after a
        // press chose a fresh selection.
        if (Input.GetMouseButtonUp(0))
        {
            
            if (currentlySelected)
            {
                if (!limitUpSelect)
                {
                    List<Collider2D> cols = new List<Collider2D>();
                    cols.AddRange(Physics2D.OverlapCircleAll(Camera.main.ScreenToWorldPoint(Input.mousePosition), 0.04f));
                    Collider2D found = null;
                    float comparePos = Vector2.Distance(((Vector2)Camera.main.ScreenToWorldPoint(Input.mousePosition)), lastSelectPos);
                    if (wallMode)
                    {
                        // The index is stepped back after RemoveAt so the element that slid into
                        // slot i is also checked.
                        for (int i = 0; i < cols.Count; i++)
                        {
                            if (!cols[i].CompareTag("Backwall"))
                            {
                                cols.RemoveAt(i);
                                i--;
                            }
                        }
                    } else
                    {
                        for (int i = 0; i < cols.Count; i++)
                        {
                            if (cols[i].CompareTag("Backwall"))
                            {
                                cols.RemoveAt(i);
                                i--;
                            }
                        }
                    }
                    if (comparePos < 0.25f && cols.Count > 0)
                    {
                        selectNum++;
                        // Wraps the cycle: with three stacked colliders the picks run 1, 2, 0, 1,
                        // and so on.
                        if (selectNum >= cols.Count)
                        {
                            selectNum = 0;
                        }
                        found = cols[selectNum];
                        SelectPart(found);
                    }
                    lastSelectPos = ((Vector2)Camera.main.ScreenToWorldPoint(Input.mousePosition));
                } else
                {
                    limitUpSelect = false;
                }
            }
        }

        if (Input.GetMouseButtonDown(0))
        {
            if (!EventSystem.current.IsPointerOverGameObject())
            {
                // A held preview sprite means this click places a part; otherwise the click
                // selects. Placing clears the preview, so each pick from the menu places one part.
                if (miniHeldObj.sprite != null)
                {
                    if (!string.IsNullOrEmpty(curSpawnPath))
                    {
                        var newObject = Instantiate(Resources.Load<GameObject>(curSpawnPath), Camera.main.ScreenToWorldPoint(Input.mousePosition), Quaternion.identity);
                        newObject.transform.position = alignToGrid(newObject.transform.position);
                        newObject.transform.SetParent(this.transform);
                        miniHeldObj.sprite = null;
                        SelectPart(newObject.GetComponent<Collider2D>());
                        // Re-run so that any lights on the new part follow the current lighting
                        // mode.
                        UpdateLighting();
                        if (newObject.GetComponent<LevelPartGame>().fullName == "Colored Lamp")
                        {
                            LevelLoader.UpdateLampColor(newObject, newObject.GetComponent<LevelPartGame>().part.force.x, LevelLoader.HexToColor(newObject.GetComponent<LevelPartGame>().part.team));
                        }
                        // New wall pieces get the same alpha as existing walls in the current wall
                        // mode.
                        if (newObject.CompareTag("Backwall"))
                        {
                            if (wallMode)
                            {
                                newObject.GetComponent<SpriteRenderer>().color = new Color(newObject.GetComponent<SpriteRenderer>().color.r, newObject.GetComponent<SpriteRenderer>().color.g, newObject.GetComponent<SpriteRenderer>().color.b, 1f);
                            } else
                            {
                                newObject.GetComponent<SpriteRenderer>().color = new Color(newObject.GetComponent<SpriteRenderer>().color.r, newObject.GetComponent<SpriteRenderer>().color.g, newObject.GetComponent<SpriteRenderer>().color.b, 0.3f);
                            }
                        }
                    }
                }
                else
                {
                    List<Collider2D> cols = new List<Collider2D>();
                    cols.AddRange(Physics2D.OverlapCircleAll(Camera.main.ScreenToWorldPoint(Input.mousePosition), 0.04f));
                    Collider2D found = null;
                    if (wallMode)
                    {
                        for (int i = 0; i < cols.Count; i++)
                        {
                            if (!cols[i].CompareTag("Backwall"))
                            {
                                cols.RemoveAt(i);
                                i--;
                            }
                        }
                    }
                    else
                    {
                        for (int i = 0; i < cols.Count; i++)
                        {
                            if (cols[i].CompareTag("Backwall"))
                            {
                                cols.RemoveAt(i);
                                i--;
                            }
                        }
                    }
                    // With nothing selected, a click far from the last click restarts the cycle
                    // and the press pre-increments the index, so two overlapping colliders give
                    // index 1, and a single collider wraps to index 0. limitUpSelect stops the
                    // following release from advancing again.
                    if (!currentlySelected)
                    {
                        float comparePos = Vector2.Distance(((Vector2)Camera.main.ScreenToWorldPoint(Input.mousePosition)), lastSelectPos);
                        if (comparePos > 0.25f)
                        {
                            selectNum = 0;
                            limitUpSelect = true;
                        }
                        if (cols.Count > 0)
                        {
                            selectNum++;
                            if (selectNum >= cols.Count)
                            {
                                selectNum = 0;
                            }
                            found = cols[selectNum];
                        }
                    }
                    else
                    {
                        // When a part is already selected, clicking anywhere on it keeps it, so a
                        // drag can start. Clicking a different part picks the first hit and
                        // restarts cycling.
                        if (cols.Count > 0)
                        {
                            if (cols.Contains(currentlySelected.GetComponent<Collider2D>()))
                            {
                                found = currentlySelected.GetComponent<Collider2D>();
                            }
                            else
                            {
                                found = cols[0];
                                selectNum = 0;
                                limitUpSelect = true;
                            }
                        }
                    }
                    lastSelectPos = ((Vector2)Camera.main.ScreenToWorldPoint(Input.mousePosition));
                    // Pressing on the current selection records the grab point in local space plus
                    // the starting rotation and size, which the drag modes below offset from.
                    // Pressing on empty space clears the selection and hides the inspector.
                    if (found && found.gameObject == currentlySelected)
                    {
                        origGrabPos = currentlySelected.transform.InverseTransformPoint(Camera.main.ScreenToWorldPoint(Input.mousePosition));
                        origRot = currentlySelected.transform.eulerAngles.z;
                        origSize = found.GetComponent<SpriteRenderer>().size;
                        hasGrabPos = true;
                    } else
                    {
                        hasGrabPos = false;
                        if (found)
                        {
                            SelectPart(found);
                        } else
                        {
                            currentlySelected = null;
                            objMenu.SetActive(false);
                        }
                    }
                }
            }
        }

        

        if (Input.GetMouseButtonDown(1))
        {
            camGrabPos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        }
        if (Input.GetMouseButton(1))
        {
            // Moves the camera by the gap between the grabbed world point and the point now under
            // the cursor, so the grabbed point stays under the cursor. Because the camera moves,
            // the next frame's gap is about zero unless the mouse moved again.
            Camera.main.transform.position += (Vector3)(camGrabPos - (Vector2)Camera.main.ScreenToWorldPoint(Input.mousePosition));
        }

        if (currentlySelected)
        {
            var part = currentlySelected.GetComponent<LevelPartGame>();
            if (Input.GetMouseButton(0) && !EventSystem.current.IsPointerOverGameObject())
            {
                if (hasGrabPos)
                {
                    if (mode == 0)
                    {
                        // New position = current position - the grab point's current world
                        // position + cursor, so the grabbed spot follows the cursor exactly, then
                        // snaps to 0.25. An object grabbed 1 unit left of its centre stays 1 unit
                        // left of the cursor.
                        currentlySelected.transform.position = alignToGrid((Vector2)currentlySelected.transform.position - (Vector2)currentlySelected.transform.TransformPoint(origGrabPos) + (Vector2)Camera.main.ScreenToWorldPoint(Input.mousePosition));
                        posXField.text = currentlySelected.transform.position.x.ToString();
                        posYField.text = currentlySelected.transform.position.y.ToString();
                    }
                    else if (mode == 1)
                    {
                        if (!gridDisable)
                        {
                            // Each world unit of horizontal drag is 15 degrees, and dragging left
                            // turns the part counter-clockwise. With snapping, the step is rounded
                            // to whole 15-degree notches: grab X 2 and cursor X 1.4 give (30 - 21)
                            // / 15 = 0.6, which rounds to 1, so origRot + 15.
                            currentlySelected.transform.eulerAngles = new Vector3(0f, 0f, origRot + Mathf.Round(((currentlySelected.transform.TransformPoint(origGrabPos).x * 15f) - (Camera.main.ScreenToWorldPoint(Input.mousePosition).x * 15f)) / 15f) * 15f);
                        } else
                        {
                            currentlySelected.transform.eulerAngles = new Vector3(0f, 0f, origRot + ((currentlySelected.transform.TransformPoint(origGrabPos).x * 15f) - (Camera.main.ScreenToWorldPoint(Input.mousePosition).x * 15f)));
                        }
                        rotField.text = currentlySelected.transform.eulerAngles.z.ToString();
                    }
                    else if (mode == 2)
                    {
                        // Only tiled sprites can be resized, since only their size is drawn and
                        // saved. The new size is the start size plus the drag since the grab,
                        // snapped to 0.5 and held to at least 0.5. Start size (2,1), grab at (3,3)
                        // and cursor at (4.2,3.1) give (3.2,1.1), which snaps to (3,1).
                        if (currentlySelected.GetComponent<SpriteRenderer>().drawMode == SpriteDrawMode.Tiled)
                        {
                            float originalSizeValue = 1f;
                            if (part.fixedYSize)
                            {
                                originalSizeValue = currentlySelected.GetComponent<SpriteRenderer>().size.y; 
                            }
                            currentlySelected.GetComponent<SpriteRenderer>().size = alignToGridAlt(origSize - (Vector2)currentlySelected.transform.TransformPoint(origGrabPos) + (Vector2)Camera.main.ScreenToWorldPoint(Input.mousePosition));
                            if (currentlySelected.GetComponent<SpriteRenderer>().size.x < 0.5f)
                            {
                                currentlySelected.GetComponent<SpriteRenderer>().size = new Vector2(0.5f, currentlySelected.GetComponent<SpriteRenderer>().size.y);
                            }
                            if (currentlySelected.GetComponent<SpriteRenderer>().size.y < 0.5f)
                            {
                                currentlySelected.GetComponent<SpriteRenderer>().size = new Vector2(currentlySelected.GetComponent<SpriteRenderer>().size.x, 0.5f);
                            }
                            // Parts with a fixed Y size get their Y restored after snapping and
                            // clamping, so only the width changes.
                            if (part.fixedYSize)
                            {
                                currentlySelected.GetComponent<SpriteRenderer>().size = new Vector2(currentlySelected.GetComponent<SpriteRenderer>().size.x, originalSizeValue);
                            }
                            if (part.showSize)
                            {
                                sizeXField.text = part.GetComponent<SpriteRenderer>().size.x.ToString();
                                sizeYField.text = part.GetComponent<SpriteRenderer>().size.y.ToString();
                            }
                        }
                    }
                }
            }
        }

        // Draws a faint white copy of the selected sprite over it, with the same size, draw mode
        // and transform, as the selection highlight.
        if (currentlySelected)
        {
            selectSprite.sprite = currentlySelected.GetComponent<SpriteRenderer>().sprite;
            selectSprite.size = currentlySelected.GetComponent<SpriteRenderer>().size;
            selectSprite.drawMode = currentlySelected.GetComponent<SpriteRenderer>().drawMode;
            selectSprite.transform.position = currentlySelected.transform.position;
            selectSprite.transform.rotation = currentlySelected.transform.rotation;
            selectSprite.transform.localScale = Vector3.one;
            selectSprite.color = new Color(1f, 1f, 1f, 0.25f);
        } else
        {
            selectSprite.sprite = null;
        }
    }

    void TestSpawnLamp()
    {
        Instantiate(Resources.Load<GameObject>("Editor/Building/Lamp"), this.transform);
    }

    /// <summary>
    /// The clipboard holds compressed text, as written by SaveLevel. If decompressing throws, the
    /// message reports that no level was found. A failure inside LoadLevel is reported by LoadLevel
    /// itself.
    /// </summary>
    public void LoadFromClipboard()
    {
        try
        {
            loadString = Compression.Decompress(GUIUtility.systemCopyBuffer);
            LoadLevel();
        }
        catch (Exception)
        {
            SetInfoText("No level in clipboard.");
        }
    }

    public void LoadLevel()
    {
        try
        {
            // JSON parsing comes first, so if it throws, the scene has not yet been cleared and
            // the level is left as it was.
            level = JsonUtility.FromJson<Level>(loadString);
            //Clear
            for (int i = 0; i < transform.childCount; i++)
            {
                Destroy(transform.GetChild(i).gameObject);
            }
            UpdateBackground();
            UpdateSliders();
            // Parts whose prefab cannot be found under "Editor/" are skipped without an error.
            // Size is applied only to tiled sprites, matching what GetLevelCode saves.
            foreach (var part in level.parts)
            {
                var prefab = Resources.Load<GameObject>("Editor/" + part.path);
                if (prefab)
                {
                    var newObj = Instantiate(prefab, part.pos, Quaternion.Euler(0f, 0f, part.rot));
                    newObj.transform.SetParent(this.transform);
                    if (newObj.TryGetComponent(out SpriteRenderer sr))
                    {
                        if (sr.drawMode == SpriteDrawMode.Tiled)
                        {
                            sr.size = part.size;
                        }
                    }
                    newObj.GetComponent<LevelPartGame>().part = part;
                    if (newObj.GetComponent<LevelPartGame>().fullName == "Colored Lamp")
                    {
                        LevelLoader.UpdateLampColor(newObj, newObj.GetComponent<LevelPartGame>().part.force.x, LevelLoader.HexToColor(newObj.GetComponent<LevelPartGame>().part.team));
                    }
                }
            }
            if (wallMode)
            {
                var bg = GameObject.FindGameObjectsWithTag("Backwall");
                foreach (var b in bg)
                {
                    b.GetComponent<SpriteRenderer>().color = new Color(b.GetComponent<SpriteRenderer>().color.r,
                       b.GetComponent<SpriteRenderer>().color.g,
                        b.GetComponent<SpriteRenderer>().color.b,
                        1f);
                }
            } else
            {
                var bg = GameObject.FindGameObjectsWithTag("Backwall");
                foreach (var b in bg)
                {
                    b.GetComponent<SpriteRenderer>().color = new Color(b.GetComponent<SpriteRenderer>().color.r,
                       b.GetComponent<SpriteRenderer>().color.g,
                        b.GetComponent<SpriteRenderer>().color.b,
                        0.3f);
                }
            }
            SetInfoText("Level loaded.");
        } catch(Exception)
        {
            SetInfoText("Load <color=\"red\">failed.");
        }
    }

    /// <summary>
    /// Snaps to the 0.25 grid used for positions: 1.13 becomes Round(4.52) * 0.25 = 1.25. Holding
    /// Left Alt turns snapping off.
    /// </summary>
    public Vector2 alignToGrid(Vector2 vec)
    {
        if (!gridDisable)
        {
            return new Vector2(Mathf.Round(vec.x * 4f) * 0.25f, Mathf.Round(vec.y * 4f) * 0.25f);
        }
        return vec;
    }

    /// <summary>
    /// Coarser 0.5 grid used for sizes: 3.2 becomes Round(6.4) * 0.5 = 3.
    /// </summary>
    public Vector2 alignToGridAlt(Vector2 vec)
    {
        if (!gridDisable)
        {
            return new Vector2(Mathf.Round(vec.x * 2f) * 0.5f, Mathf.Round(vec.y * 2f) * 0.5f);
        }
        return vec;
    }

    public void TestSpawnTile()
    {
        Instantiate(Resources.Load<GameObject>("Editor/Building/WhiteTile"), this.transform);
    }

    public void PlayTest()
    {
        fadingOut = true;
        PlayerPrefs.SetInt("lastEditorClip", lastClip);
        PlayerPrefs.SetFloat("lastEditorTime", musicSource.time);
        SceneLoader.main.levelEditString = GetLevelCode(false);
        SceneLoader.main.LoadScene("LevelLoader");
    }

    /// <summary>
    /// Writes each child's current transform back into its part data, then serializes the level
    /// with those parts in child order. Every child is expected to carry LevelPartGame. Size is
    /// stored only for tiled sprites, so other parts keep whatever size they loaded with. A fresh
    /// Level is created if none was loaded.
    /// </summary>
    public string GetLevelCode(bool prettyFormat = false)
    {
        if (level == null)
        {
            level = new Level();
        }
        level.parts = new LevelPart[transform.childCount];
        for (int i = 0; i < transform.childCount; i++)
        {
            var part = transform.GetChild(i).GetComponent<LevelPartGame>();
            part.part.pos = part.transform.position;
            part.part.rot = part.transform.eulerAngles.z;
            if (part.GetComponent<SpriteRenderer>() && part.GetComponent<SpriteRenderer>().drawMode == SpriteDrawMode.Tiled)
            {
                part.part.size = part.GetComponent<SpriteRenderer>().size;
            }
            level.parts[i] = transform.GetChild(i).GetComponent<LevelPartGame>().part;
        }
        return JsonUtility.ToJson(level, prettyFormat);
    }

    /// <summary>
    /// Compressed JSON goes to the system clipboard, which LoadFromClipboard reads back.
    /// </summary>
    public void SaveLevel()
    {
        GUIUtility.systemCopyBuffer = Compression.Compress(GetLevelCode());
        SetInfoText("Level copied to clipboard.");
    }
    /// <summary>
    /// Label moved to the mouse position every frame in Update.
    /// </summary>
    public TextMeshProUGUI hoverText;
    public int hoverTextAmt;
}

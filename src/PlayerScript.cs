/*
 * Runs the player's side of the game each frame. Awake loads rebindable keys from PlayerPrefs into
 * keys. Start spawns the chosen character prefab, hides the placeholder body and points bodyScript
 * at the new one. Update then turns input into movement, aiming, firing, weapon swaps, levitation,
 * slow motion and button or vehicle use, and redraws the HUD and audio effects from the body's
 * state. The body's OnWeaponChanged, OnAmmoChanged and OnDeath events call back into
 * BodyWeaponChanged, BodyAmmoChanged and OnDied. Two key sequences switch on global modes:
 * plazmaBurstActivated reskins the level and music, and Observify hands the scene to an observer
 * that closes in on the body.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine.Experimental.Rendering.Universal;
using UnityEngine.Events;
using UnityEngine.Rendering.Universal;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class PlayerScript : MonoBehaviour
{
    public UnityEvent death = new UnityEvent();
    /// <summary>
    /// Starts as the placeholder body placed in the scene. Start deactivates it and reassigns this
    /// field to the body spawned from the charPrefab resource, so every later read goes to the
    /// spawned body.
    /// </summary>
    public BodyScript bodyScript;
    /// <summary>
    /// Static handle to the spawned body's transform, set in Start after the swap; it stays null
    /// until then.
    /// </summary>
    public static Transform globalBody;
    public Image damageOverlay;
    public Image lungImage;
    public Image lungBackImage;
    public TextMeshProUGUI ammoText;
    /// <summary>
    /// One label per ammo type, indexed like bodyScript.ammoAmount. BodyAmmoChanged walks this
    /// whole list, so it can't have more entries than ammoAmount.
    /// </summary>
    public List<TextMeshProUGUI> ammoTexts = new List<TextMeshProUGUI>();
    public TextMeshProUGUI maxAmmoText;
    public TextMeshProUGUI weaponNameText;
    public TextMeshProUGUI mouseOverText;
    public Color goodColor;
    public Color normalColor;
    public Color badColor;
    public Color noneColor;
    public RectTransform mouseOverUi;
    public RectTransform curWeaponMenu;
    public RectTransform lungRect;
    /// <summary>
    /// Set in Awake to the PlayerScript that last woke, which lets other code reach the player
    /// through PlayerScript.player.
    /// </summary>
    public static PlayerScript player;
    public RectTransform crosshair;
    public RectTransform crossDot;
    public LineRenderer crossLine;
    public Image deathNoise;
    public GameObject deathText;
    /// <summary>
    /// Inspector color of deathNoise, captured in Start before the image is made clear; after death
    /// Update fades deathNoise back toward it.
    /// </summary>
    private Color deathstaticcolor;
    public Gradient healthGradient;
    /// <summary>
    /// Seconds left for the ammo panel to stay slid in. BodyAmmoChanged sets it to 3, holding
    /// ViewAmmo keeps it at 1, and Update counts it down.
    /// </summary>
    public float ammoShowTime;
    public RectTransform ammoTrans;
    /// <summary>
    /// Makes OnDied run its effects and the deaths counter once per death; UnDie clears it.
    /// </summary>
    private bool died;
    public Sprite[] ammoImages;
    public Image[] wepAmmoTypeImg;
    public Image[] weaponImgs;
    public Image[] weaponBackImgs;
    public RectTransform heartBeatLine;
    public Image heartBeatImg;
    /// <summary>
    /// Phase of the heartbeat trace sweep; Update resets it to 0 once the line passes x 180.
    /// </summary>
    private float heartBeatProgress;
    public Image heartBeatBackground;
    public Sprite flatLine;
    public TextMeshProUGUI healthText;
    public TextMeshProUGUI staminaText;
    /// <summary>
    /// Added at runtime to the spawned body in Start, so it has no inspector value; Update drives
    /// it from the Levitate key.
    /// </summary>
    [HideInInspector]
    public LevitatorScript levit;
    public RectTransform[] crossHairLines;
    public GameObject contr1;
    public GameObject contr2;
    public AudioSource heartbeatSource;
    /// <summary>
    /// Keys in order. Each matching press advances sequenceIndex and any other key press resets it;
    /// reaching the end sets plazmaBurstActivated.
    /// </summary>
    public KeyCode[] konamisequence = new KeyCode[1];
    /// <summary>
    /// Same scheme as konamisequence, tracked by sequence2Index; completing it calls Observify.
    /// </summary>
    public KeyCode[] observersequence = new KeyCode[1];
    private Sprite normalHeartBeatSprite;
    public TextMeshProUGUI swapText;
    public Gradient levitGradient;
    public Gradient levitBlockedGradient;
    public LineRenderer levitLine;
    public TextMeshProUGUI statusText;
    public Canvas mainCanvas;
    private int sequenceIndex;
    private int sequence2Index;
    /// <summary>
    /// Set once konamisequence is completed, after which neither key sequence is checked again.
    /// </summary>
    [HideInInspector]
    public bool plazmaBurstActivated;
    public Sprite plazmaGroundSprite;
    public Sprite plazmaWallSprite;
    public Sprite plazmaDot;
    public Sprite plazmaLine;
    public List<AudioClip> pbPainSounds;
    public List<AudioClip> pbDeathSounds;
    public List<AudioClip> pbAlienSounds;
    public List<AudioClip> pbAlienDeaths;
    public AudioClip pbDoorStart;
    public AudioClip pbDoorLoop;
    public AudioClip pbDoorStop;
    public AudioClip pbButton;
    public GameObject reloadText;
    public Sprite emptyWep;
    public Sprite emptyAmmo;
    public GameObject reformText;
    public Image reloadBar;
    /// <summary>
    /// Fraction of the current reload that has passed. It feeds both the fill and the alpha of
    /// reloadBar and is zeroed whenever the weapon isn't reloading.
    /// </summary>
    private float reloadProgress;
    public float aimPunchAmount = 65f;
    public BloodBars bloodBars;
    public GameObject ammoInterLine;
    /// <summary>
    /// When true, Start empties every weapon slot and leaves the body unarmed. Otherwise it equips
    /// only desiredStartWep with a full magazine.
    /// </summary>
    public bool removeSpawnWep;
    public AudioSource windSource;
    private AudioSource underwaterSource;
    private AudioSource oxygenAlert;
    /// <summary>
    /// Health lost recently. Update adds each frame's loss, drains it by 16 per second and keeps it
    /// within 0 to 50.
    /// </summary>
    private float recentHealthLoss;
    private float lastHealth;
    /// <summary>
    /// Current low-pass cutoff in Hz, written to the mixer's Cutoff parameter every frame; 22000
    /// leaves the sound open.
    /// </summary>
    private float cutoffFreq = 22000f;
    /// <summary>
    /// Smoothed ceiling on the cutoff. It sinks toward 850 while knocked out or 1380 while downed
    /// and returns to 22000 otherwise.
    /// </summary>
    private float maxFreq = 22000f;
    /// <summary>
    /// Smoothed copies of health and stamina, used only for the HUD percentages so the numbers roll
    /// instead of jumping.
    /// </summary>
    private float curHealthShow;
    private float curStaminaShow;
    public bool inSlowmo;
    /// <summary>
    /// Slow-motion charge from 0 to 10. The HUD shows it times 10 as a percent, entering slow
    /// motion costs 1, and it drains 1 per real second while inSlowmo.
    /// </summary>
    public float slowmoBar;
    /// <summary>
    /// Seconds until slow motion can be entered again. Entering sets it to 3, and it counts down
    /// only while not in slow motion.
    /// </summary>
    private float powerSwitchCooldown;
    public AudioClip slowmoSound;
    public AudioClip unslowmoSound;
    public AudioSource slowmoSource;
    public TextMeshProUGUI slowmoText;
    public Image slowmoBarImage;
    public Image powerImage;
    public Image powerBackImage;
    public Sprite levitImage;
    public Sprite slowmoImage;
    public Image secondarySlowmoBarImage;
    /// <summary>
    /// Four limb damage trackers, paired by index with limbImages; a null entry is drawn as a lost
    /// limb.
    /// </summary>
    public DismemberManager[] dismemberMananagers = new DismemberManager[4];
    public Image[] limbImages = new Image[4];
    public AnimationCurve healthSaturationCurve;
    public AnimationCurve oxygenSaturationCurve;
    /// <summary>
    /// Settings flags read once in Start; changing the prefs later has no effect until the next
    /// Start.
    /// </summary>
    private bool doSaturation;
    private bool doWaterBlur;
    private bool autoReload;
    public Image[] ammoAmountImages;
    /// <summary>
    /// Crosshair color from the crossHue and crossSat prefs at full value; the reload bar reuses
    /// it.
    /// </summary>
    private Color crossColor;
    public GameObject debugText;
    /// <summary>
    /// Debug-only toggle on G. While on, Update refills health and stamina to maxHealth every
    /// frame.
    /// </summary>
    private bool godMode;
    public RectTransform moveCanvasRect;
    /// <summary>
    /// Public offset of moveCanvasRect. LateUpdate clamps it to 100 units and eases it back to
    /// zero.
    /// </summary>
    public Vector2 moveCanvasPos;
    public Sprite rozaWink;
    public Material rozaMaterial;
    public Material rozaUnlit;
    public TMP_FontAsset rozaFontAsset;
    /// <summary>
    /// ButtonScript objects, gathered on the first Update and re-sorted by distance to the body
    /// every frame. Buttons spent through activateOnce are dropped from the array.
    /// </summary>
    private ButtonScript[] buttons;
    public SpriteRenderer buttonOutline;
    public SpriteRenderer buttonKeyIcon;
    public SpriteRenderer vehicleKeyIcon;
    private bool scrollSwap;
    /// <summary>
    /// Countdown between vehicle proximity scans, which run every 0.3 s.
    /// </summary>
    private float vehicleCheckTime = 0.3f;
    /// <summary>
    /// Main part of the last usable vehicle found nearby; the vehicle key icon is positioned over
    /// it.
    /// </summary>
    private Transform vehFollow;
    /// <summary>
    /// Countdown between the 2 s fence checks made while the body is in HalfControl.
    /// </summary>
    private float fenceCheckTime;
    /// <summary>
    /// UI visibility chosen with ToggleUI. ReenableCanvas restores this value rather than always
    /// showing the UI.
    /// </summary>
    private bool canvasVisible = true;
    /// <summary>
    /// Resting y of lungRect, captured in Start; the sinking and breathing motion is measured from
    /// it.
    /// </summary>
    private float lungVerticalPos;
    /// <summary>
    /// When true, Update ignores Fire and Reload.
    /// </summary>
    public bool missFinished;
    /// <summary>
    /// actTin is the raw ringing level and decays 0.25 per second. tinnitusAmount eases toward
    /// twice that and drives both the tinnitus volume and the dip in overall volume.
    /// </summary>
    public float tinnitusAmount;
    public float actTin;
    public AudioSource tinnitus;
    /// <summary>
    /// Tinnitus volume multiplier from the tinnitus pref, read once in Start.
    /// </summary>
    private float tinVol;
    /// <summary>
    /// Map from action name to KeyCode, filled in Awake. Update indexes it by these exact strings,
    /// so renaming an entry here breaks the lookup there.
    /// </summary>
    public Dictionary<string, KeyCode> keys;
    /// <summary>
    /// Set by Observify. It switches Update into the observer chase and blocks ToggleUI, Restart
    /// and both key sequences.
    /// </summary>
    public bool observed;
    public Transform observer;

    /// <summary>
    /// Awake runs before any Start, so player and keys are ready before Start or Update read them.
    /// Each binding is the saved int cast to KeyCode.
    /// </summary>
    private void Awake() {
        player = this;
        keys = new Dictionary<string, KeyCode>
        {
            { "MoveLeft", (KeyCode)PlayerPrefs.GetInt("MoveLeft") },
            { "MoveRight", (KeyCode)PlayerPrefs.GetInt("MoveRight") },
            { "MoveUp", (KeyCode)PlayerPrefs.GetInt("MoveUp") },
            { "MoveDown", (KeyCode)PlayerPrefs.GetInt("MoveDown") },
            { "Jump", (KeyCode)PlayerPrefs.GetInt("Jump") },
            { "Fire", (KeyCode)PlayerPrefs.GetInt("Fire") },
            { "Reload", (KeyCode)PlayerPrefs.GetInt("Reload") },
            { "Levitate", (KeyCode)PlayerPrefs.GetInt("Levitate") },
            { "Kick", (KeyCode)PlayerPrefs.GetInt("Kick") },
            { "ToggleUI", (KeyCode)PlayerPrefs.GetInt("ToggleUI") },
            { "Use", (KeyCode)PlayerPrefs.GetInt("Use") },
            { "Switch1", (KeyCode)PlayerPrefs.GetInt("Switch1") },
            { "Switch2", (KeyCode)PlayerPrefs.GetInt("Switch2") },
            { "Switch3", (KeyCode)PlayerPrefs.GetInt("Switch3") },
            { "Slowmo", (KeyCode)PlayerPrefs.GetInt("Slowmo") },
            { "Ragdoll", (KeyCode)PlayerPrefs.GetInt("Ragdoll") },
            { "Walk", (KeyCode)PlayerPrefs.GetInt("Walk") },
            { "ViewAmmo", (KeyCode)PlayerPrefs.GetInt("ViewAmmo") },

            { "EnterVehicle", (KeyCode)PlayerPrefs.GetInt("EnterVehicle") },
            { "Restart", (KeyCode)PlayerPrefs.GetInt("Restart") },
            { "ToggleTimer", (KeyCode)PlayerPrefs.GetInt("ToggleTimer") },
            { "SkipSong", (KeyCode)PlayerPrefs.GetInt("SkipSong") },
            { "Unarmed", (KeyCode)PlayerPrefs.GetInt("Unarmed") },
            { "PickUp", (KeyCode)PlayerPrefs.GetInt("PickUp") }
        };
        // With keyPrompts at 0 the key icon objects are deactivated. Update still sets their
        // renderers' enabled flag, but inactive objects stay invisible.
        if(PlayerPrefs.GetInt("keyPrompts") == 0) {
            buttonKeyIcon.gameObject.SetActive(false);
            vehicleKeyIcon.gameObject.SetActive(false);
        }
    }

    public void ChangeStamina(float stam, float reg) {
        // Spends (or adds) stam on the player's body; a cost that drives it below 0 knocks the
        // body out as exhaustion does. reg sets back the regeneration ramp, which builds up after
        // 2.3 s without damage, by that many seconds: a frontflip (2.2) holds the bonus regen back
        // longer than a wall jump (1).
        bodyScript.stamina += stam;
        // Max keeps the timer at or above zero: 1.5 s since damage with reg 2.2 becomes 0, not
        // -0.7.
        bodyScript.timeSinceLastDamaged = Mathf.Max(0, bodyScript.timeSinceLastDamaged - reg);
    }
    /// <summary>
    /// Runs once, guarded by observed. It dims every Light2D to 0.03, turns off every non-player
    /// BodyScript and every AIScript, and gives loose rigidbodies and crates random gravity and
    /// scale. It hides the UI unless a mission is finished, caps the frame rate at 28 and places
    /// the observer 20 units above the body.
    /// </summary>
    public void Observify() {
        if(!observed) {
            observed = true;
            foreach(Light2D light in GameObject.FindObjectsOfType<Light2D>()) {
                light.intensity = 0.03f;
            }
            // EnableAllAis is called first; the AIScript loop that follows disables every AIScript
            // regardless.
            GameManager.main.EnableAllAis();
            foreach(BodyScript body in GameObject.FindObjectsOfType<BodyScript>()) {
                if(!body.isPlayer) {
                    body.enabled = false;
                }

            }
            foreach(AIScript ai in GameObject.FindObjectsOfType<AIScript>()) {
                ai.enabled = false;
            }
            foreach(Rigidbody2D rb in GameObject.FindObjectsOfType<Rigidbody2D>()) {
                // Only rigidbodies that carry neither BodyScript nor LimbScript get a gravity
                // scale between 0.75 and 1.25, so characters keep their physics.
                if(!rb.GetComponent<BodyScript>() && !rb.GetComponent<LimbScript>()) {
                    rb.gravityScale = UnityEngine.Random.Range(0.75f, 1.25f);

                }
            }
            foreach(CrateScript cs in GameObject.FindObjectsOfType<CrateScript>()) {
                cs.transform.localScale = new Vector3(UnityEngine.Random.Range(0.8f, 1.2f), UnityEngine.Random.Range(0.8f, 1.2f), 1);
            }
            Camera.main.backgroundColor = Color.black;
            // The UI is hidden only while no finished mission is shown. Setting canvasVisible
            // false also stops ReenableCanvas from bringing it back.
            if(!MissionManager.main || !MissionManager.main.finished) {
                canvasVisible = false;
                mainCanvas.gameObject.SetActive(false);
                // The mission canvas is taken from child 0 of MissionManager; every UI toggle in
                // this class uses the same lookup.
                if(MissionManager.main)
                    MissionManager.main.transform.GetChild(0).GetComponent<Canvas>().gameObject.SetActive(false);
            }


            Application.targetFrameRate = 28;
            observer.transform.position = bodyScript.transform.position + Vector3.up * 20;

            // Both music managers are switched: the new one enters its observer mode, and the old
            // one's two sources are stopped and the component disabled.
            NewMusicManager.main.Observify();

            MusicManager.main.source.Stop();
            MusicManager.main.source2.Stop();
            MusicManager.main.enabled = false;
            Debug.LogError("why did you do that");
        }
    }

    /// <summary>
    /// Order matters here. The new body is spawned at the placeholder's position, the placeholder
    /// is hidden, the levitator is added and control is switched before bodyScript is reassigned,
    /// so everything after the reassignment works on the spawned body.
    /// </summary>
    void Start() {
        normalHeartBeatSprite = heartBeatBackground.sprite;
        bloodBars = GetComponentInChildren<BloodBars>();
        tinVol = PlayerPrefs.GetFloat("tinnitus");
        // charPrefab is a Resources path kept in prefs. A wrong path makes Load return null, and
        // Instantiate then throws.
        GameObject body = Instantiate(Resources.Load<GameObject>(PlayerPrefs.GetString("charPrefab")), bodyScript.transform.position, Quaternion.identity);
        bodyScript.gameObject.SetActive(false);
        body.GetComponentInChildren<BodyScript>().WakeUp();
        levit = body.GetComponentInChildren<BodyScript>().gameObject.AddComponent<LevitatorScript>();
        // levitMask takes only the Ground layer, while grabMask takes five layers.
        levit.levitMask = LayerMask.GetMask("Ground");
        levit.grabMask = LayerMask.GetMask("Default", "Ground", "Entity", "EntityStand", "DropWeapon");
        GameManager.main.Switch(body.GetComponentInChildren<BodyScript>().limbs[0]);
        bodyScript = body.GetComponentInChildren<BodyScript>();
        globalBody = bodyScript.transform;
        // Slot 0 is cleared first, then desiredStartWep goes into its own slot with magSize rounds
        // and is equipped. If that slot is 0 it fills the cleared entry; other slots are left as
        // they were.
        if(!removeSpawnWep) {
            bodyScript.weapons[0] = null;
            bodyScript.weaponAmmos[0] = 0;
            bodyScript.weapons[bodyScript.desiredStartWep.slot] = bodyScript.desiredStartWep;
            bodyScript.weaponAmmos[bodyScript.desiredStartWep.slot] = bodyScript.desiredStartWep.magSize;
            bodyScript.ChangeWeapon(bodyScript.desiredStartWep.slot);
        } else {
            // ChangeToUnarmed is called on every pass. The end state is every slot empty with zero
            // ammo and the body unarmed.
            for(int i = 0; i < bodyScript.weapons.Count; i++) {
                bodyScript.weapons[i] = null;
                bodyScript.weaponAmmos[i] = 0;
                bodyScript.ChangeToUnarmed();
            }
        }
        // Called by hand because the listeners are added only afterwards, so the HUD matches the
        // starting loadout.
        BodyWeaponChanged();
        BodyAmmoChanged();
        bodyScript.OnWeaponChanged.AddListener(BodyWeaponChanged);
        bodyScript.OnDeath.AddListener(OnDied);
        bodyScript.OnAmmoChanged.AddListener(BodyAmmoChanged);
        CameraFollow.cam.target = bodyScript.transform;
        deathstaticcolor = deathNoise.color;
        deathNoise.color = Color.clear;

        // Shadows at 0.4 black for tiles and ground-layer activateables; AddTileShadows adds more
        // if plazma mode is switched on.
        AddTileShadowsGeneral();

        // Both looping sources start muted and keep playing, and Update only changes their volume,
        // so the sounds fade in and out without restarts. Only the underwater source is routed to
        // the mixer group.
        underwaterSource = gameObject.AddComponent<AudioSource>();
        underwaterSource.loop = true;
        underwaterSource.clip = Resources.Load<AudioClip>("Sounds/Underwater");
        underwaterSource.volume = 0;
        underwaterSource.outputAudioMixerGroup = ResourceManager.main.mixer;
        underwaterSource.spatialBlend = 0;
        underwaterSource.Play();
        oxygenAlert = gameObject.AddComponent<AudioSource>();
        oxygenAlert.loop = true;
        oxygenAlert.clip = Resources.Load<AudioClip>("Sounds/oxygenAlert");
        oxygenAlert.volume = 0;
        oxygenAlert.spatialBlend = 0;
        oxygenAlert.Play();

        //set all the settings
        doSaturation = PlayerPrefs.GetInt("saturation") > 0;
        doWaterBlur = PlayerPrefs.GetInt("underBlur") > 0;
        autoReload = PlayerPrefs.GetInt("autoReload") > 0;
        scrollSwap = PlayerPrefs.GetInt("scrollSwap") > 0;
        crossColor = Color.HSVToRGB(PlayerPrefs.GetFloat("crossHue"), PlayerPrefs.GetFloat("crossSat"), 1);
        // xCross turns the whole crosshair 45 degrees.
        if(PlayerPrefs.GetInt("xCross") > 0) {
            crosshair.eulerAngles += new Vector3(0, 0, 45);
        }
        foreach(Transform child in crosshair.transform) {
            // crossSize is stored in tenths: a pref of 10 gives scale 1, and 15 gives 1.5.
            child.localScale = new Vector3(PlayerPrefs.GetInt("crossSize") * 0.1f, PlayerPrefs.GetInt("crossSize") * 0.1f, 1);
            if(child.GetComponent<Image>()) {
                child.GetComponent<Image>().color = Color.HSVToRGB(PlayerPrefs.GetFloat("crossHue"), PlayerPrefs.GetFloat("crossSat"), 1);
            }
        }
        crossDot.GetComponent<Image>().color = crossColor;
        crossDot.localScale = new Vector3(PlayerPrefs.GetInt("crossSize") * 0.1f, PlayerPrefs.GetInt("crossSize") * 0.1f, 1);
        crossLine.colorGradient.colorKeys[0].color = crossColor;
        crossLine.colorGradient.colorKeys[1].color = crossColor;
        // The aim line starts at the crosshair color and ends at the same color with zero alpha,
        // so it fades out at the mouse end.
        crossLine.startColor = crossColor;
        crossLine.endColor = crossColor;
        crossLine.endColor = new Color(crossLine.endColor.r, crossLine.endColor.g, crossLine.endColor.b, 0);
        // Read after the canvas is set up, giving the lung panel's resting height.
        lungVerticalPos = lungRect.anchoredPosition.y;
    }
    /// <summary>
    /// Writes each ammo type's count into its label, with a half-transparent dash for zero, and
    /// slides the ammo panel in for 3 seconds. Start also attaches it to bodyScript.OnAmmoChanged.
    /// </summary>
    public void BodyAmmoChanged() {
        for(int i = 0; i < ammoTexts.Count; i++) {
            ammoTexts[i].text = bodyScript.ammoAmount[i].ToString();
            if(bodyScript.ammoAmount[i] == 0) {
                ammoTexts[i].color = new Color32(255, 255, 255, 128);
                ammoTexts[i].text = "-";
            } else {
                ammoTexts[i].color = Color.white;
            }
        }
        ammoShowTime = 3;
    }

    /// <summary>
    /// Returns how empty an ammo type's reserve is, from 0 to 1, against a fixed full count per
    /// type: 50, 30, 15, 100 and 3. For example, 12 rounds of type 1 gives 1 - 12/30 = 0.6. A count
    /// above the full value clamps to 0, and any slot outside 0 to 4 returns 0.
    /// </summary>
    public float minAmmoAmount(int slot) {
        switch(slot) {
            case 0:
            return Mathf.Clamp01(1 - bodyScript.ammoAmount[0] / 50f);
            case 1:
            return Mathf.Clamp01(1 - bodyScript.ammoAmount[1] / 30f);
            case 2:
            return Mathf.Clamp01(1 - bodyScript.ammoAmount[2] / 15f);
            case 3:
            return Mathf.Clamp01(1 - bodyScript.ammoAmount[3] / 100f);
            case 4:
            return Mathf.Clamp01(1 - bodyScript.ammoAmount[4] / 3f);
        }
        return 0;
    }

    /// <summary>
    /// Hides the main and mission canvases for one real-time second, which timeScale doesn't
    /// affect, then restores both to canvasVisible. OnDied starts it when swaps remain.
    /// </summary>
    public IEnumerator ReenableCanvas() {
        mainCanvas.gameObject.SetActive(false);
        if(MissionManager.main)
            MissionManager.main.transform.GetChild(0).GetComponent<Canvas>().gameObject.SetActive(false);
        yield return new WaitForSecondsRealtime(1);
        mainCanvas.gameObject.SetActive(canvasVisible);
        if(MissionManager.main)
            MissionManager.main.transform.GetChild(0).GetComponent<Canvas>().gameObject.SetActive(canvasVisible);

    }

    /// <summary>
    /// Attached to bodyScript.OnDeath. died turns repeat calls into no-ops until UnDie, so the
    /// deaths pref goes up once per death.
    /// </summary>
    public void OnDied() {
        if(!died) {
            died = true;
            heartBeatBackground.sprite = flatLine;
            Sound.Play(Resources.Load<AudioClip>("Sounds/FlatlineSound"), Vector2.zero, true, false);
            reformText.SetActive(false);
            // With swaps left, the cool death effect plays and the UI blinks out for a second
            // through ReenableCanvas.
            if(GameManager.main.swapAmount > 0) {
                GameManager.main.CoolDeathEffect();
                StartCoroutine("ReenableCanvas");
            }
            PlayerPrefs.SetInt("deaths", PlayerPrefs.GetInt("deaths") + 1);
            // Only gameType 0 shows the swap panel. With no swaps left it also shows deathText and
            // plays the death bass; otherwise it prepares the swap effect.
            if(GameManager.main.gameType == 0) {
                if(GameManager.main.swapAmount < 1) {
                    deathText.SetActive(true);
                    Sound.Play(Resources.Load<AudioClip>("Sounds/DeathBass"), Vector2.zero, true, false);
                    if(ScreenFXManager.main) {
                        ScreenFXManager.main.PlayerDeath();
                    }
                } else {
                    if(ScreenFXManager.main) {
                        ScreenFXManager.main.PreSwap();
                    }
                }
                swapText.transform.parent.gameObject.SetActive(true);
                switch(GameManager.main.swapAmount) {
                    case 2:
                    swapText.text = "SWAP ALPHA";
                    swapText.color = Color.cyan;
                    break;
                    case 1:
                    swapText.text = "SWAP LAST";
                    swapText.color = Color.white;
                    break;
                    case 0:
                    swapText.text = "SWAP OUT";
                    swapText.color = Color.red;
                    break;
                    default:
                    swapText.text = "cheater.";
                    swapText.color = new Color32(255, 153, 235, 255);
                    break;
                }
            }


        }
    }

    /// <summary>
    /// Reverses OnDied's HUD changes and clears died so OnDied can fire again.
    /// </summary>
    public void UnDie() {
        died = false;
        deathText.SetActive(false);
        heartBeatBackground.sprite = normalHeartBeatSprite;
        deathNoise.color = Color.clear;
        swapText.transform.parent.gameObject.SetActive(false);
        if(GameManager.main.gameType == 0) {
            foreach(AIScript ai in FindObjectsOfType<AIScript>()) {
                // Only alerted AIs get 3 added to firstShotTime; unalerted ones are left alone.
                if(ai.alerted) {
                    ai.firstShotTime += 3;
                }
            }
        }
    }

    /// <summary>
    /// Rebuilds the three-slot weapon strip. A filled slot shows its sprite at native size, white
    /// if equipped and grey 0.7 otherwise; an empty slot shows emptyWep at grey 0.5. Only slots 0
    /// to 2 are read.
    /// </summary>
    public void BodyWeaponChanged() {
        for(int i = 0; i < 3; i++) {
            if(bodyScript.weapons[i]) {
                weaponImgs[i].sprite = bodyScript.weapons[i].sprite;
                weaponBackImgs[i].sprite = weaponImgs[i].sprite;
                weaponImgs[i].SetNativeSize();
                weaponBackImgs[i].SetNativeSize();
                if(!bodyScript.unarmed && bodyScript.currentWeapon == i) {
                    weaponImgs[i].color = Color.white;
                } else {
                    weaponImgs[i].color = new Color(0.7f, 0.7f, 0.7f, 1);
                }
            } else {
                weaponImgs[i].sprite = emptyWep;
                weaponBackImgs[i].sprite = emptyWep;
                weaponImgs[i].SetNativeSize();
                weaponBackImgs[i].SetNativeSize();
                weaponImgs[i].color = new Color(0.5f, 0.5f, 0.5f, 1);
            }
        }
        // curWeaponMenu is lined up under the equipped slot's image. When unarmed it is pushed to
        // x 1e8, far off-screen, instead of being deactivated.
        if(!bodyScript.unarmed) {
            maxAmmoText.text = bodyScript.weapon.stats.magSize.ToString();
            weaponNameText.text = bodyScript.weapon.stats.name;
            curWeaponMenu.anchoredPosition = new Vector2(weaponImgs[bodyScript.currentWeapon].GetComponent<RectTransform>().anchoredPosition.x, curWeaponMenu.anchoredPosition.y);
        } else {
            curWeaponMenu.anchoredPosition = new Vector2(1E+08f, curWeaponMenu.anchoredPosition.y);
        }
        // A second pass marks ammo clashes: when two carried weapons share an ammoType, both icons
        // turn red. For example, if slots 0 and 2 both use type 1, then at slot 2 IndexOf(1) finds
        // index 0, so slots 0 and 2 are tinted.
        List<int> ammoTypes = new List<int>();
        for(int i = 0; i < 3; i++) {
            if(bodyScript.weapons[i]) {
                wepAmmoTypeImg[i].sprite = ammoImages[bodyScript.weapons[i].ammoType];
                wepAmmoTypeImg[i].SetNativeSize();
                if(ammoTypes.Contains(bodyScript.weapons[i].ammoType)) {
                    wepAmmoTypeImg[i].color = new Color32(255, 100, 100, 255);
                    wepAmmoTypeImg[ammoTypes.IndexOf(bodyScript.weapons[i].ammoType)].color = new Color32(255, 100, 100, 255);
                } else {
                    wepAmmoTypeImg[i].color = Color.white;
                }
                ammoTypes.Add(bodyScript.weapons[i].ammoType);
            } else {
                wepAmmoTypeImg[i].sprite = emptyAmmo;
                wepAmmoTypeImg[i].SetNativeSize();
                wepAmmoTypeImg[i].color = Color.white;
                // An empty slot holds its place, so an index in ammoTypes is a slot index.
                ammoTypes.Add(-1);
            }
        }
    }

    /// <summary>
    /// Stops game time for one real second, then sets timeScale to 1 whatever it was before. Update
    /// starts it at random while observed.
    /// </summary>
    private IEnumerator FreezeGame() {
        Time.timeScale = 0;
        ScreenFXManager.main.fullStopTime = 1;
        yield return new WaitForSecondsRealtime(1);
        Time.timeScale = 1;
    }

    /// <summary>
    /// Sets mouseOverText for a hovered body. While alive, or in any gameType but 0, a body with an
    /// AIScript above it gets its name and a state. Enemies are checked in this order: dead, then
    /// unconscious, dying (health below dyingStateTreshold), fighting, alerted, inactive. Allies
    /// show only dead or ally, and a body without an AIScript hides the label with a clear color.
    /// </summary>
    public void DoBodyMouseOver(BodyScript body) {
        if(!died || GameManager.main.gameType != 0) {
            AIScript ai = body.GetComponentInParent<AIScript>();
            if(ai) {
                if(body.team != bodyScript.team) {
                    if(!body.isAlive) {
                        mouseOverText.text = body.characterName + "\nDead Enemy";
                        mouseOverText.color = noneColor;
                    } else {
                        if(body.IsConsc()) {
                            if(body.health < body.dyingStateTreshold) {
                                if(body.IsConsc()) {
                                    mouseOverText.text = body.characterName + "\nDying enemy";
                                    mouseOverText.color = badColor;
                                }
                            } else if(ai.isFighting) {
                                if(body.IsConsc()) {
                                    mouseOverText.text = body.characterName + "\nFighting Enemy";
                                    mouseOverText.color = badColor;
                                }
                            } else {
                                if(ai.alerted) {
                                    mouseOverText.text = body.characterName + "\nAlert Enemy";
                                    mouseOverText.color = normalColor;
                                } else {
                                    mouseOverText.text = body.characterName + "\nInactive Enemy";
                                    mouseOverText.color = normalColor;
                                }
                            }
                        } else {
                            mouseOverText.text = body.characterName + "\nUnconscious enemy";
                            mouseOverText.color = normalColor;
                        }
                    }
                } else {
                    if(!body.isAlive) {
                        mouseOverText.text = body.characterName + "\nDead Ally";
                        mouseOverText.color = noneColor;
                    } else {
                        mouseOverText.text = body.characterName + "\nAlly";
                        mouseOverText.color = goodColor;
                    }
                }

            } else {
                mouseOverText.color = Color.clear;
            }
        } else {
            // gameType 0 after death: a living swappable body is offered for a swap, anything else
            // is marked unswappable, and with no swaps left the label is hidden. The color tags
            // are TextMeshPro rich text.
            if(GameManager.main.swapAmount > 0) {
                if(body.swappable && body.isAlive) {
                    mouseOverText.text = body.enemyDescription + "<color=#00FFFF>\nCLICK TO SWAP";
                } else {
                    mouseOverText.text = body.enemyDescription + "<color=\"red\">\nCANNOT SWAP";
                }
                mouseOverText.color = Color.white;
            } else {
                mouseOverText.color = Color.clear;
            }


        }

    }

    /// <summary>
    /// Static helper. It instantiates the Scarf resource under limb 1 of the given body at a fixed
    /// local offset, links it to the body, and colors its line from six HSV prefs, three for the
    /// start and three for the end.
    /// </summary>
    public static void AddScarfToCreature(BodyScript body) {
        GameObject scarf = (GameObject)Instantiate(Resources.Load("Scarf"), body.limbs[1].transform);
        scarf.transform.localRotation = Quaternion.identity;
        scarf.transform.localPosition = new Vector2(-0.067f, 0.052f);
        scarf.GetComponent<ScarfPhysics>().refbody = body;
        scarf.GetComponent<LineRenderer>().startColor = Color.HSVToRGB(PlayerPrefs.GetFloat("scStHue"), PlayerPrefs.GetFloat("scStSat"), PlayerPrefs.GetFloat("scStVal"));
        scarf.GetComponent<LineRenderer>().endColor = Color.HSVToRGB(PlayerPrefs.GetFloat("scEnHue"), PlayerPrefs.GetFloat("scEnSat"), PlayerPrefs.GetFloat("scEnVal"));
    }

    /// <summary>
    /// Runs after every Update, so the aim line and canvas offset use this frame's final gun and
    /// mouse positions.
    /// </summary>
    private void LateUpdate() {
        // Point 0 is pushed out along the gun's right axis by the gun-to-mouse distance. The
        // body's x scale flips it when facing left, and dividing by characterScale shortens it: 4
        // units away at characterScale 2 gives 2 units. Update places crossDot with the same
        // formula.
        crossLine.SetPosition(0, bodyScript.gunTransform.position + bodyScript.gunTransform.right * bodyScript.transform.localScale.x * Vector2.Distance(bodyScript.gunTransform.position, Camera.main.ScreenToWorldPoint(Input.mousePosition)) / bodyScript.characterScale);
        crossLine.SetPosition(1, (Vector2)Camera.main.ScreenToWorldPoint(Input.mousePosition));
        // Sized to the screen in canvas units; for example, 1920x1080 at scaleFactor 2 gives
        // 960x540.
        moveCanvasRect.sizeDelta = new Vector2(Screen.width, Screen.height) / mainCanvas.scaleFactor;
        // The clamp limits a push to 100 units. The lerp then closes 8 times deltaTime of the gap
        // per frame, so at 60 fps an offset of 100 drops to about 87 on the next frame.
        moveCanvasPos = Vector2.ClampMagnitude(moveCanvasPos, 100f);
        moveCanvasRect.localPosition = moveCanvasPos;
        moveCanvasPos = Vector2.Lerp(moveCanvasPos, Vector2.zero, 8 * Time.deltaTime);
    }

    /// <summary>
    /// Runs in this order each frame: observer chase, tinnitus, fence check, debug keys, audio
    /// filter, reload bar, ammo panel, movement and action keys, HUD, firing, weapon swaps,
    /// levitation, crosshair spread, status, key sequences, slow motion, screen effects, then
    /// buttons and vehicles.
    /// </summary>
    void Update() {
        if(observed) {
            // About a 1% chance per frame to freeze time for a second while observed.
            if(UnityEngine.Random.Range(0f, 1f) > 0.99f) {
                StartCoroutine("FreezeGame");
            }
            // The observer moves 3 units per real second toward the body. Music intensity falls
            // from 1 at distance 0 to 0.1 at 40 units, since Lerp's t is distance times 0.025; at
            // 20 units it is 0.55.
            observer.position = Vector3.MoveTowards(observer.position, bodyScript.transform.position, Time.unscaledDeltaTime * 3f);
            NewMusicManager.main.intensity = Mathf.Lerp(1f, 0.1f, Vector2.Distance(observer.transform.position, bodyScript.transform.position) * 0.025f);
            // Within 1 unit the chase ends: in the editor the body dies, and in a build the
            // application quits.
            if(Vector2.Distance(observer.transform.position, bodyScript.transform.position) < 1) {
                if(Application.isEditor) {
                    bodyScript.Death();
                } else {
                    Application.Quit();
                }
            }
            Vector2 dir = bodyScript.headTransform.position - observer.transform.position;
            // Atan2(x, -y) makes straight down 0 degrees; subtracting 90 turns the observer to
            // face the body's head.
            float targ = Mathf.Atan2(dir.x, -dir.y) * Mathf.Rad2Deg;
            observer.transform.eulerAngles = new Vector3(0, 0, targ - 90);
        }


        // For example, actTin 0.5 decays to 0.25 over one second, while tinnitusAmount chases
        // twice that at rate 3.5. OverallVolume goes down to -40 at full ringing.
        actTin -= Time.deltaTime * 0.25f;
        actTin = Mathf.Clamp01(actTin);
        tinnitusAmount = Mathf.Lerp(tinnitusAmount, actTin * 2f, Time.deltaTime * 3.5f);
        tinnitusAmount = Mathf.Clamp01(tinnitusAmount);
        tinnitus.volume = tinnitusAmount * tinVol;
        // Play and Stop are called only when crossing the thresholds, so the looping clip isn't
        // restarted every frame.
        if(tinnitusAmount > 0 && !tinnitus.isPlaying) {
            tinnitus.Play();
        }
        if(tinnitusAmount <= 0.001f && tinnitus.isPlaying) {
            tinnitus.Stop();
        }
        ResourceManager.main.mixer.audioMixer.SetFloat("OverallVolume", -tinnitusAmount * 40);


        // While half-ragdolled, every 2 s it casts lines on Ground from limb 0 to limbs 11 and 14.
        // If either line hits something with SoundOnJointBreak, the body is forced back into full
        // control.
        if(bodyScript.controlState == BodyScript.RagdollState.HalfControl) {
            fenceCheckTime -= Time.deltaTime;
            if(fenceCheckTime < 0) {
                fenceCheckTime = 2;
                RaycastHit2D cl = Physics2D.Linecast(bodyScript.limbs[0].transform.position, bodyScript.limbs[11].transform.position, LayerMask.GetMask("Ground"));
                RaycastHit2D cr = Physics2D.Linecast(bodyScript.limbs[0].transform.position, bodyScript.limbs[14].transform.position, LayerMask.GetMask("Ground"));
                if((cl && cl.collider.GetComponent<SoundOnJointBreak>()) || (cr && cr.collider.GetComponent<SoundOnJointBreak>())) {
                    bodyScript.EnterFullControl();
                }
            }
        }

        // Holding End and pressing Space turns debug mode on; nothing in this class turns it off
        // again.
        if(Input.GetKey(KeyCode.End) && Input.GetKeyDown(KeyCode.Space)) {
            GameManager.main.debugMode = true;
            debugText.SetActive(true);
        }
        if(GameManager.main.debugMode) {
            // Minus halves the body's scale and cuts health, maxHealth and stamina to a third.
            // Equals doubles the scale and triples them, so pressing one of each returns roughly
            // to the start.
            if(Input.GetKeyDown(KeyCode.Minus)) {
                bodyScript.UpdateScale(0.5f);
                bodyScript.health /= 3;
                bodyScript.maxHealth /= 3;
                bodyScript.stamina /= 3;
            }
            if(Input.GetKeyDown(KeyCode.Equals)) {
                bodyScript.UpdateScale(2f);
                bodyScript.health *= 3;
                bodyScript.maxHealth *= 3;
                bodyScript.stamina *= 3;
            }
            // Stamina is refilled to maxHealth too, because the HUD measures stamina against
            // maxHealth.
            if(godMode) {
                bodyScript.health = bodyScript.maxHealth;
                bodyScript.stamina = bodyScript.maxHealth;
                bodyScript.temporarySlowdown = 0;
            }
            if(Input.GetKeyDown(KeyCode.G)) {
                godMode = !godMode;
            }
            // T teleports the body to the mouse and stops its motion.
            if(Input.GetKeyDown(KeyCode.T)) {
                bodyScript.transform.position = (Vector2)Camera.main.ScreenToWorldPoint(Input.mousePosition);
                bodyScript.rb.velocity = Vector2.zero;
            }
            // Fills the first five ammo types to 9999999 and refreshes the labels.
            if(Input.GetKeyDown(KeyCode.Alpha9)) {
                for(int i = 0; i < 5; i++) {
                    bodyScript.ammoAmount[i] = 9999999;
                }
                BodyAmmoChanged();
            }
            // Alpha7 and, below, Alpha8 set currentDamage to 1e11 on every head or neck limb
            // tracker respectively.
            if(Input.GetKeyDown(KeyCode.Alpha7)) {
                DismemberManager[] limbs = bodyScript.GetComponentsInChildren<DismemberManager>();
                foreach(DismemberManager dm in limbs) {
                    if(dm.GetComponent<LimbScript>().limbType == (int)LimbScript.LimbType.Head) {
                        dm.currentDamage = 1e+11f;
                    }
                }
            }
            // Alpha6 gives every sprite, UI image and text, inactive ones included, the roza
            // materials and font, except a text object named ErrorText. It also sets the base
            // sprite material and the didRoza flag on SceneLoader.
            if(Input.GetKeyDown(KeyCode.Alpha6)) {
                SpriteRenderer[] sprites = FindObjectsOfType<SpriteRenderer>(true);
                for(int i = 0; i < sprites.Length;i++) {
                    sprites[i].material = rozaMaterial;
                }
                Image[] images = FindObjectsOfType<Image>(true);
                for(int i = 0; i < images.Length;i++) {
                    images[i].material = rozaUnlit;
                }
                TextMeshProUGUI[] textsGUI = FindObjectsOfType<TextMeshProUGUI>(true);
                for(int i = 0; i < textsGUI.Length;i++) {
                    TextMeshProUGUI text = textsGUI[i];
                    if(text.name != "ErrorText") {
                        text.font = rozaFontAsset;
                    }
                }
                TextMeshPro[] texts = FindObjectsOfType<TextMeshPro>(true);
                for(int i = 0; i < texts.Length;i++) {
                    texts[i].font = rozaFontAsset;
                }
                ResourceManager.main.baseSpriteMaterial = rozaMaterial;
                SceneLoader.main.didRoza = true;
            }
            // Alpha5 turns off the pixel-perfect camera and fixes the orthographic size at 6.4.
            if(Input.GetKeyDown(KeyCode.Alpha5)) {
                Camera.main.GetComponent<PixelPerfectCamera>().enabled = false;
                Camera.main.orthographicSize = 6.4f;
            }
            if(Input.GetKeyDown(KeyCode.Alpha8)) {
                DismemberManager[] limbs = bodyScript.GetComponentsInChildren<DismemberManager>();
                foreach(DismemberManager dm in limbs) {
                    if(dm.GetComponent<LimbScript>().limbType == (int)LimbScript.LimbType.Neck) {
                        dm.currentDamage = 1e+11f;
                    }
                }
            }
            if(Input.GetKeyDown(KeyCode.I)) {
                GameManager.main.swapAmount = 99999999;
            }
            // K disables every AIScript currently in the scene.
            if(Input.GetKeyDown(KeyCode.K)) {
                AIScript[] ais = FindObjectsOfType<AIScript>();
                for(int i = 0; i < ais.Length; i++) {
                    ais[i].enabled = false;
                }
            }
            // Keypad5 spawns a RobotEnemy at the body, wakes it and hands control to it through
            // GameManager.Switch, the same steps Start takes for the player's body.
            if(Input.GetKeyDown(KeyCode.Keypad5)) {
                GameObject body2 = Instantiate(Resources.Load<GameObject>("Enemies/RobotEnemy"), bodyScript.transform.position, Quaternion.identity);
                body2.GetComponentInChildren<BodyScript>().WakeUp();
                GameManager.main.Switch(body2.GetComponentInChildren<BodyScript>().limbs[0]);
            }
        }
        // Each frame adds the health lost since the last frame, capped at 50 and ignoring gains,
        // before the drain and clamp below.
        recentHealthLoss += Mathf.Clamp(lastHealth - bodyScript.health, 0, 50);
        recentHealthLoss -= Time.deltaTime * 16f;
        recentHealthLoss = Mathf.Clamp(recentHealthLoss, 0, 50);
        // Low-pass target is 22000 Hz normally and 600 Hz with the head underwater; maxFreq caps
        // it. For example, downed on land gives 1380 once maxFreq settles, and underwater while
        // downed gives 600.
        float muffle = 22000;
        float maxMuffle = 22000;
        if(bodyScript.headInWater) {
            muffle = 600;
            underwaterSource.volume = Mathf.Lerp(underwaterSource.volume, 1, Time.deltaTime * 7);
        } else {
            underwaterSource.volume = Mathf.Lerp(underwaterSource.volume, 0, Time.deltaTime * 7);
        }
        if(bodyScript.isAlive) {
            if(bodyScript.stamina < 0) {
                maxMuffle = 850;
            } else if(bodyScript.health < bodyScript.dyingStateTreshold) {
                maxMuffle = 1380;
            }
        }
        // maxFreq eases at rate 3 and cutoffFreq at rate 7, so the filter closes and reopens
        // smoothly instead of jumping.
        maxFreq = Mathf.Lerp(maxFreq, maxMuffle, Time.deltaTime * 3);
        if(muffle > maxFreq) {
            muffle = maxFreq;
        }
        cutoffFreq = Mathf.Lerp(cutoffFreq, muffle, Time.deltaTime * 7);
        lastHealth = bodyScript.health;
        ResourceManager.main.mixer.audioMixer.SetFloat("Cutoff", cutoffFreq);
        // Below 3 oxygen while alive, the alert plays at 0.65 volume, pitched up to 1.15 when
        // unconscious.
        if(bodyScript.oxygen < 3 && bodyScript.isAlive) {
            oxygenAlert.volume = 0.65f;
            if(bodyScript.IsConsc()) {
                oxygenAlert.pitch = 1;
            } else {
                oxygenAlert.pitch = 1.15f;
            }
        } else {
            oxygenAlert.volume = 0;
        }
        if(!MissionManager.main || !MissionManager.main.finished) {
            // Wind grows with the last move speed above 7: speed 20 targets (20 - 7) times 0.015 =
            // 0.195. Below 7 the target is negative, and AudioSource volume is clamped to 0.
            windSource.volume = Mathf.Lerp(windSource.volume, (bodyScript.lastMoveDir.magnitude - 7) * 0.015f, Time.deltaTime * 10);
        } else {
            windSource.volume = Mathf.Lerp(windSource.volume, 0, Time.deltaTime * 10);
        }

        // Each frame adds deltaTime over the reload animation length, times reloadSpeedMult, so a
        // 2 s animation at multiplier 1 fills in 2 s. Special reloads use the weapon's
        // lastAnimLength instead. The bar's alpha equals the progress, then fades by 3 per second
        // once reloading stops.
        if(bodyScript.weapon.isReloading) {
            if(!bodyScript.weapon.stats.hasSpecialReload) {
                reloadProgress += Time.deltaTime / bodyScript.weapon.stats.ReloadAnim.length * bodyScript.reloadSpeedMult;
            } else {
                reloadProgress += Time.deltaTime / bodyScript.weapon.lastAnimLength * bodyScript.reloadSpeedMult;
            }
            reloadBar.color = new Color(crossColor.r, crossColor.g, crossColor.b, reloadProgress);
            reloadBar.fillAmount = reloadProgress;
        } else {
            reloadProgress = 0;
            reloadBar.color = new Color(crossColor.r, crossColor.g, crossColor.b, reloadBar.color.a - Time.deltaTime * 3);
        }


        // Holding ViewAmmo keeps the panel in; after release it stays about one more second before
        // sliding out.
        if(Input.GetKey(keys["ViewAmmo"])) {
            ammoShowTime = 1;
        }

        ammoShowTime -= Time.deltaTime;
        // Eases at rate 10 between the shown position and x 150, which is off to the side.
        if(ammoShowTime > 0) {
            ammoTrans.anchoredPosition = Vector2.Lerp(ammoTrans.anchoredPosition, new Vector2(-59.34198f, -274.39f), 10f * Time.deltaTime);
        } else {
            ammoTrans.anchoredPosition = Vector2.Lerp(ammoTrans.anchoredPosition, new Vector2(150f, -274.39f), 10f * Time.deltaTime);
        }

        // Right wins when both left and right are held.
        if(Input.GetKey(keys["MoveRight"])) {
            bodyScript.CurrentState = BodyScript.EntityState.MoveRight;
        } else if(Input.GetKey(keys["MoveLeft"])) {
            bodyScript.CurrentState = BodyScript.EntityState.MoveLeft;
        } else {
            bodyScript.CurrentState = BodyScript.EntityState.Idle;
        }
        // The vertical axis is read only while MoveUp or MoveDown is held; otherwise upVector is
        // 0.
        if(Input.GetKey(keys["MoveUp"])) {
            bodyScript.upVector = Input.GetAxisRaw("Vertical");
        } else if(Input.GetKey(keys["MoveDown"])) {
            bodyScript.upVector = Input.GetAxisRaw("Vertical");
        } else {
            bodyScript.upVector = 0;
        }
        if(Input.GetKeyDown(keys["Jump"])) {
            bodyScript.Jump();
        }
        bodyScript.isWalking = Input.GetKey(keys["Walk"]);
        // Walk held together with a PickUp press drops a single weapon, only while alive.
        if(Input.GetKey(keys["Walk"]) && Input.GetKeyDown(keys["PickUp"]) && bodyScript.isAlive) {
            bodyScript.DropWeaponSingle();
        }
        if(Input.GetKey(keys["MoveUp"])) {
            bodyScript.TryClimb();
        }
        // Pressing Ragdoll enters half control when conscious, and holding it keeps shockTime at
        // 0.5 every frame.
        if(Input.GetKeyDown(keys["Ragdoll"]) && bodyScript.IsConsc()) {
            bodyScript.EnterHalfControl();
        }
        if(Input.GetKey(keys["Ragdoll"])) {
            bodyScript.shockTime = 0.5f;
        }
        if(Input.GetKeyDown(keys["Kick"])) {
            bodyScript.Kick();
        }
        if(Input.GetKeyDown(keys["Unarmed"])) {
            bodyScript.ChangeToUnarmed();
        }
        // Ignored while observed or after a mission is finished. It flips canvasVisible and
        // applies it to both canvases.
        if(Input.GetKeyDown(keys["ToggleUI"]) && !observed) {
            if(!MissionManager.main || !MissionManager.main.finished) {
                canvasVisible = !canvasVisible;
                mainCanvas.gameObject.SetActive(canvasVisible);
                if(MissionManager.main)
                    MissionManager.main.transform.GetChild(0).GetComponent<Canvas>().gameObject.SetActive(canvasVisible);
            }
        }
        if(Input.GetKeyDown(keys["EnterVehicle"])) {
            bodyScript.TryEnterVehicle();
        }


        // Below 29 oxygen the lung panel slides in. It sinks by up to 35 units as oxygen falls
        // from 30 and bobs by the absolute value of sin(4t) times up to 70; oxygen 15 gives a
        // depth of 17.5 and a bob of up to 35.
        if(bodyScript.oxygen < 29) {
            float breath = Mathf.Abs(Mathf.Sin(Time.time * 4)) * ((30 - bodyScript.oxygen) / 30f) * 70;
            lungRect.anchoredPosition = Vector2.Lerp(lungRect.anchoredPosition, new Vector2(80.7f, lungVerticalPos - (30 - bodyScript.oxygen) / 30f * 35 + breath), Time.deltaTime * 3);
            lungImage.color = healthText.color;
            lungBackImage.color = staminaText.color;
        } else {
            lungRect.anchoredPosition = Vector2.Lerp(lungRect.anchoredPosition, new Vector2(-300, lungRect.anchoredPosition.y), Time.deltaTime * 3);
        }
        // Fill is oxygen over 30, snapped to 29 steps: oxygen 20 gives round(19.33) = 19, so 19/29
        // is about 0.655.
        lungImage.fillAmount = (Mathf.Round(bodyScript.oxygen * (1 / 30f) * (30 - 1)) / (30 - 1));

        // Aim angle from the arms to the mouse uses Atan2(x, -y), so straight down is 0. A mouse
        // straight to the right gives 90 - 90 = 0, and facing left adds 180 for the mirrored body.
        if(bodyScript.IsConsc()) {
            Vector2 aimVector = (Vector2)Camera.main.ScreenToWorldPoint(Input.mousePosition) - (Vector2)bodyScript.Arms.position;
            float targ = Mathf.Atan2(aimVector.x, -aimVector.y) * Mathf.Rad2Deg;
            float facingOffset = 0;
            if(!bodyScript.isRight) {
                facingOffset = 180;
            }
            bodyScript.armRotation = targ + facingOffset - 90;
        }

        // Unless paused, the body turns to face whichever side of it the mouse is on.
        if(!GameManager.main.paused) {
            if(Camera.main.ScreenToWorldPoint(Input.mousePosition).x < bodyScript.transform.position.x && bodyScript.isRight
                || Camera.main.ScreenToWorldPoint(Input.mousePosition).x > bodyScript.transform.position.x && !bodyScript.isRight) {
                bodyScript.SwitchDir(false);
            }
        }

        // Reloads the active scene; ignored while observed.
        if(Input.GetKeyDown(keys["Restart"]) && !observed) {

            SceneLoader.main.LoadScene(SceneManager.GetActiveScene().name);

        }


        // Full-auto weapons fire while Fire is held, others once per press. With autoReload on, an
        // empty magazine starts a reload first, and Shoot is called either way.
        if(!GameManager.main.paused && !missFinished) {
            if(bodyScript.weapon.stats.fullAuto) {
                if(Input.GetKey(keys["Fire"])) {
                    if(bodyScript.weapon.ammo <= 0 && autoReload) {
                        bodyScript.weapon.ReloadWeapon();
                    }
                    bodyScript.Shoot();
                }
            } else {
                if(Input.GetKeyDown(keys["Fire"])) {
                    if(bodyScript.weapon.ammo <= 0 && autoReload) {
                        bodyScript.weapon.ReloadWeapon();
                    }
                    bodyScript.Shoot();
                }
            }
        }

        // A manual reload hides crossDot and crossLine; they come back further down once the
        // weapon stops reloading.
        if(Input.GetKeyDown(keys["Reload"]) && !missFinished) {
            bodyScript.weapon.ReloadWeapon();
            crossDot.gameObject.SetActive(false);
            crossLine.gameObject.SetActive(false);
        }

        ammoText.text = bodyScript.weapon.ammo.ToString();

        mouseOverUi.position = Input.mousePosition;
        // Probes a 0.1 square at the mouse's world position and labels the collider found. Bodies
        // and limbs go through DoBodyMouseOver, dropped weapons show their name and rounds, and
        // vehicle parts show their state; anything else hides the label.
        Collider2D mouseOverHit = Physics2D.OverlapBox(Camera.main.ScreenToWorldPoint(Input.mousePosition), Vector2.one * 0.1f, 0);
        if(mouseOverHit) {
            if(mouseOverHit.TryGetComponent<BodyScript>(out BodyScript body)) {
                DoBodyMouseOver(body);
            } else if(mouseOverHit.TryGetComponent<LimbScript>(out LimbScript limb)) {
                DoBodyMouseOver(limb.body);
            } else if(mouseOverHit.TryGetComponent<DroppedWeapon>(out DroppedWeapon weapon)) {
                mouseOverText.text = weapon.stats.name + ", " + weapon.ammoAmount.ToString() + " rounds";
                mouseOverText.color = goodColor;
            } else if(mouseOverHit.TryGetComponent<VehiclePart>(out VehiclePart part)) {
                if(part.health > 0) {
                    if(!part.vehicle.engineDisabled) {
                        // Health bands: above 30% shows the plain name, above 15% Damaged, above 0
                        // Critical, otherwise Disabled. For example, 40 of 200 is 20%, labelled
                        // Damaged; the shown percent is clamped to 0 to 100.
                        float healthPercent = part.vehicle.health / part.vehicle.maxHealth;
                        string hp = part.vehicle.vehicleName + " (" + Mathf.RoundToInt(Mathf.Clamp01(healthPercent) * 100) + "%)";
                        if(healthPercent > 0.3f) {
                            mouseOverText.text = hp;
                            mouseOverText.color = goodColor;
                        } else if(healthPercent > 0.15f) {
                            mouseOverText.text = "Damaged " + hp;
                            mouseOverText.color = normalColor;
                        } else if(healthPercent > 0) {
                            mouseOverText.text = "Critical " + hp;
                            mouseOverText.color = badColor;
                        } else {
                            mouseOverText.text = "Disabled " + hp;
                            mouseOverText.color = noneColor;
                        }
                    } else {
                        // engineDisabled takes priority over the vehicle's health, and a part at 0
                        // health reads as loose metal.
                        mouseOverText.text = "Engine hydrolocked";
                        mouseOverText.color = noneColor;
                    }
                } else {
                    mouseOverText.text = "Dislodged piece of metal";
                    mouseOverText.color = noneColor;
                }
            } else {
                mouseOverText.color = Color.clear;
            }
        } else {
            mouseOverText.color = Color.clear;
        }

        crosshair.position = Input.mousePosition;
        // Same projection as the aim line in LateUpdate, converted to screen space for the UI dot.
        crossDot.position = Camera.main.WorldToScreenPoint(bodyScript.gunTransform.position + bodyScript.gunTransform.right * bodyScript.transform.localScale.x * Vector2.Distance(bodyScript.gunTransform.position, Camera.main.ScreenToWorldPoint(Input.mousePosition)) / bodyScript.characterScale);
        // Shows the dot and aim line again once reloading has ended, after the Reload key hid
        // them.
        if(!bodyScript.weapon.isReloading && !crossDot.gameObject.activeSelf) {
            crossDot.gameObject.SetActive(true);
            crossLine.gameObject.SetActive(true);
        }

        if(died) {
            // After death the static fades toward its inspector color at rate 1 per second.
            deathNoise.color = Color.Lerp(deathNoise.color, deathstaticcolor, 1 * Time.deltaTime);
        }

        if(bodyScript.IsConsc()) {
            // Number keys select slots 0 to 2, and the HUD strip is refreshed at once.
            if(Input.GetKeyDown(keys["Switch1"])) {
                bodyScript.ChangeWeapon(0);
                BodyWeaponChanged();
            } else if(Input.GetKeyDown(keys["Switch2"])) {
                bodyScript.ChangeWeapon(1);
                BodyWeaponChanged();
            } else if(Input.GetKeyDown(keys["Switch3"])) {
                bodyScript.ChangeWeapon(2);
                BodyWeaponChanged();
            }

            // Scrolling up moves to the next slot and down to the previous one, wrapping over
            // weapons.Count: with 3 slots, up from 2 goes to 0 and down from 0 goes to 2. No
            // empty-slot check is made here.
            if(scrollSwap) {
                if(Input.mouseScrollDelta.y > 0) {
                    int nextAvail = bodyScript.currentWeapon + 1;
                    if(nextAvail >= bodyScript.weapons.Count) {
                        nextAvail = 0;
                    }
                    bodyScript.ChangeWeapon(nextAvail);
                    BodyWeaponChanged();
                }
                if(Input.mouseScrollDelta.y < 0) {
                    int nextAvail = bodyScript.currentWeapon - 1;
                    if(nextAvail < 0) {
                        nextAvail = bodyScript.weapons.Count - 1;
                    }
                    bodyScript.ChangeWeapon(nextAvail);
                    BodyWeaponChanged();
                }
            }
        }


        // Beat speed runs from 3 at zero health to 0.8 at full. The trace x moves in steps of 3:
        // progress 1 gives round(90.7 / 3) times 3 = 90. It wraps after about 2.2 s at full health
        // and 0.6 s at zero.
        heartBeatImg.color = healthGradient.Evaluate(bodyScript.health / bodyScript.maxHealth);
        heartBeatProgress += Time.deltaTime * Mathf.Lerp(3, 0.8f, bodyScript.health / bodyScript.maxHealth);
        heartBeatLine.anchoredPosition = new Vector2(Mathf.Round((heartBeatProgress * 121f - 30.3f) / 3) * 3, 0);
        if(heartBeatLine.anchoredPosition.x > 180) {
            heartBeatProgress = 0;
        }
        curHealthShow = Mathf.Lerp(curHealthShow, bodyScript.health, 8 * Time.deltaTime);
        curStaminaShow = Mathf.Lerp(curStaminaShow, bodyScript.stamina, 8 * Time.deltaTime);
        // Uses the smoothed values. Health at 0 or below shows --, and stamina at 0 or below shows
        // K/O. Stamina is also divided by maxHealth, so both read on one scale.
        if(curHealthShow > 0) {
            healthText.text = Mathf.Round((curHealthShow / bodyScript.maxHealth) * 100).ToString() + "%";
        } else {
            healthText.text = "--";
        }
        healthText.color = heartBeatImg.color;
        statusText.color = healthText.color;
        if(curStaminaShow > 0) {
            staminaText.text = Mathf.Round((curStaminaShow / bodyScript.maxHealth) * 100).ToString() + "%";
        } else {
            staminaText.text = "K/O";
        }
        staminaText.color = new Color(healthText.color.r, healthText.color.g, healthText.color.b, 0.5f);
        if(bodyScript.isAlive) {
            // The heartbeat sound starts once stamina is under half of maxHealth and is full at 0:
            // stamina at 25% gives (0.5 - 0.25) times 2 = 0.5.
            heartbeatSource.volume = Mathf.Clamp01((0.5f - bodyScript.stamina / bodyScript.maxHealth) * 2f);
        } else {
            heartbeatSource.volume = 0;
        }

        if(ScreenFXManager.main) {
            // (1 - stamina fraction) times 0.9, clamped to 0.45 to 0.9, so anything at or above
            // half stamina sits at 0.45.
            ScreenFXManager.main.targetVign = Mathf.Clamp((1 - bodyScript.stamina / bodyScript.maxHealth) * 0.9f, 0.45f, 0.9f);
        }

        // Above 80% of damageReq shows red, above 50% yellow, otherwise hidden; a missing tracker
        // is drawn dark red.
        for(int i = 0; i < 4; i++) {
            if(dismemberMananagers[i]) {
                if(dismemberMananagers[i].currentDamage > dismemberMananagers[i].damageReq * 0.8f) {
                    limbImages[i].color = new Color(1, 0, 0, 0.75f);
                } else if(dismemberMananagers[i].currentDamage > dismemberMananagers[i].damageReq * 0.5f) {
                    limbImages[i].color = new Color(1, 1, 0, 0.5f);
                } else {
                    limbImages[i].color = Color.clear;
                }
            } else {
                limbImages[i].color = new Color(0.5f, 0, 0, 0.8f);
            }
        }

        // levit.point follows the mouse every frame. A press tries a grab and a release lets go.
        // While held, the line joins the body to the grab point when something is levitating;
        // otherwise it takes the blocked gradient and its width shrinks.
        if(levit) {
            levit.point = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            if(Input.GetKeyDown(keys["Levitate"])) {
                levit.TryGrab();
                levitLine.SetPosition(1, Camera.main.ScreenToWorldPoint(Input.mousePosition));
            }
            if(Input.GetKeyUp(keys["Levitate"])) {
                levit.UnGrab();
            }
            if(Input.GetKey(keys["Levitate"])) {
                levitLine.gameObject.SetActive(true);
                if(levit.currentlyLevitating) {
                    levitLine.colorGradient = levitGradient;
                    levitLine.startWidth = 0.027f;
                    levitLine.endWidth = 0.027f;
                    levitLine.SetPosition(0, bodyScript.transform.position);
                    levitLine.SetPosition(1, levit.currentlyLevitating.transform.TransformPoint(levit.localGrabPoint));
                } else {
                    levitLine.colorGradient = levitBlockedGradient;
                    levitLine.startWidth = Mathf.Lerp(levitLine.startWidth, 0, Time.deltaTime * 3);
                    levitLine.endWidth = Mathf.Lerp(levitLine.endWidth, 0, Time.deltaTime * 3);
                    levitLine.SetPosition(0, bodyScript.transform.position);
                }
            } else {
                levitLine.gameObject.SetActive(false);
            }
        }
        if(Input.GetKey(keys["MoveDown"])) {
            bodyScript.isCrouching = true;
        } else {
            bodyScript.isCrouching = false;
        }

        bodyScript.targetLookPos = Camera.main.ScreenToWorldPoint(Input.mousePosition);

        //crosshair shake
        float dist = 0;
        // Spread radius is 100 times bulletSpread times the weapon-to-mouse distance, cut by up to
        // 30% when crouched. Spread 0.02 at 5 units gives 10, or 7 fully crouched.
        if(!bodyScript.unarmed) {
            dist = 100 * bodyScript.weapons[bodyScript.currentWeapon].bulletSpread * Vector2.Distance(bodyScript.weapon.transform.position, Camera.main.ScreenToWorldPoint(Input.mousePosition));
        }
        dist = Mathf.Lerp(dist, dist * 0.7f, bodyScript.crouchAmount);
        // Indexes 0 and 2 move up and down, and 1 and 3 move right and left.
        for(int i = 0; i < 4; i++) {
            switch(i) {
                case 0:
                crossHairLines[i].anchoredPosition = new Vector2(0, dist);
                break;
                case 2:
                crossHairLines[i].anchoredPosition = new Vector2(0, -dist);
                break;
                case 1:
                crossHairLines[i].anchoredPosition = new Vector2(dist, 0);
                break;
                case 3:
                crossHairLines[i].anchoredPosition = new Vector2(-dist, 0);
                break;
            }
        }
        if(Input.GetKeyDown(keys["MoveDown"])) {
            bodyScript.DropLedge();
        }
        // Priority is dead, then knocked out (stamina below 0), downed, leg injury, otherwise
        // blank.
        if(!bodyScript.isAlive) {
            statusText.text = "DECEASED";
        } else
        if(bodyScript.stamina < 0) {
            statusText.text = "KNOCKED OUT";
        } else if(bodyScript.health < bodyScript.dyingStateTreshold) {
            statusText.text = "DOWNED";
        } else if(bodyScript.temporarySlowdown > 0) {
            statusText.text = "LEG INJURY";
        } else {
            statusText.text = "";
        }

        // Both sequences are checked only before plazma mode is on and while not observed. A
        // matching press advances the index, and any other key press resets it to 0 without
        // counting that press.
        if(!plazmaBurstActivated && !observed) {
            if(Input.GetKeyDown(konamisequence[sequenceIndex])) {
                sequenceIndex++;
                if(sequenceIndex == konamisequence.Length) {
                    sequenceIndex = 0;
                    plazmaBurstActivated = true;
                    // Music lists are replaced: PbAmbience for ambient and dead music, Erges for
                    // fights, and the dying list left empty. cantChangeToIntense is set and
                    // simpleMusic cleared.
                    MusicManager.main.ambientClips.Clear();
                    MusicManager.main.fightClips.Clear();
                    MusicManager.main.dyingClips.Clear();
                    MusicManager.main.deadClips.Clear();
                    MusicManager.main.cantChangeToIntense = true;
                    MusicManager.main.ambientClips.Add(Resources.Load<MusicClip>("MusicPref/PbAmbience"));
                    MusicManager.main.deadClips.Add(Resources.Load<MusicClip>("MusicPref/PbAmbience"));
                    MusicManager.main.fightClips.Add(Resources.Load<MusicClip>("MusicPref/Erges"));
                    Sound.Play(Resources.Load<AudioClip>("Sounds/pbStart"), Vector2.zero, true, false);
                    MusicManager.main.SwitchMusic(MusicManager.main.ambientClips[0]);
                    MusicManager.main.simpleMusic = false;
                    // Tiles tagged Replacable get the plazma ground sprite and, when they have
                    // one, a 2.15 square box collider; backwalls get the wall sprite.
                    foreach(GameObject t in GameObject.FindGameObjectsWithTag("Replacable")) {
                        t.GetComponent<SpriteRenderer>().sprite = plazmaGroundSprite;
                        if(t.GetComponent<BoxCollider2D>()) {
                            t.GetComponent<BoxCollider2D>().size = new Vector2(2.15f, 2.15f);
                        }
                    }

                    foreach(GameObject bw in GameObject.FindGameObjectsWithTag("Backwall")) {
                        bw.GetComponent<SpriteRenderer>().sprite = plazmaWallSprite;
                    }
                    Volume vol = Camera.main.GetComponent<Volume>();
                    WhiteBalance wb;
                    vol.profile.TryGet(out wb);
                    // Turns off the white balance override on the camera's volume profile.
                    wb.active = false;

                    foreach(RectTransform cl in crossHairLines) {
                        cl.GetComponent<Image>().sprite = plazmaLine;
                    }
                    // Every Body-tagged BodyScript gets the alien noises first; the player's body
                    // then gets the pb pain and death sounds, so its own sounds win.
                    GameObject[] bodies = GameObject.FindGameObjectsWithTag("Body");
                    for(int i = 0; i < bodies.Length; i++) {
                        if(bodies[i].TryGetComponent<BodyScript>(out BodyScript b)) {
                            b.painNoises = pbAlienSounds;
                            b.deathNoises = pbAlienDeaths;
                        }
                    }

                    bodyScript.painNoises = pbPainSounds;
                    bodyScript.deathNoises = pbDeathSounds;


                    crossDot.GetComponent<Image>().sprite = plazmaDot;
                    crossLine.GetComponent<LineRenderer>().colorGradient = levitBlockedGradient;

                    // Doors get the pb start, stop and loop sounds; buttons get the pb button
                    // sound.
                    GameObject[] buttons = GameObject.FindGameObjectsWithTag("Activateable");
                    for(int i = 0; i < buttons.Length; i++) {
                        GameObject button = buttons[i];
                        if(button.TryGetComponent<DoorScript>(out DoorScript door)) {
                            door.startSound = pbDoorStart;
                            door.endSound = pbDoorStop;
                            door.GetComponent<AudioSource>().clip = pbDoorLoop;
                        } else if(button.TryGetComponent<ButtonScript>(out ButtonScript bscript)) {
                            bscript.activateSound = pbButton;
                        }
                    }

                    // Adds a second set of shadows, at the prefab's own color, after the reskin;
                    // it also removes DecalBack objects.
                    AddTileShadows();
                }
            } else if(Input.anyKeyDown) {
                sequenceIndex = 0;
            }

            if(Input.GetKeyDown(observersequence[sequence2Index])) {
                sequence2Index++;
                // Completing the sequence calls Observify; the index isn't reset, but observed
                // then stops this block from running.
                if(sequence2Index == observersequence.Length) {
                    Observify();
                }
            } else if(Input.anyKeyDown) {
                sequence2Index = 0;
            }
        }

        if(!bodyScript.unarmed) {
            // The reload hint blinks while the magazine is at or under half with spare ammo of its
            // type, outside hard mode. PingPong over 0.35 is above 0.1525 for about 56% of each
            // 0.7 s cycle.
            if(!bodyScript.weapon.isReloading && bodyScript.weapon.ammo <= bodyScript.weapon.stats.magSize * 0.5f && bodyScript.ammoAmount[bodyScript.weapon.stats.ammoType] > 0
                && Mathf.PingPong(Time.time, 0.35f) > 0.1525f && !GameManager.main.hardMode) {
                reloadText.SetActive(true);
            } else {
                reloadText.SetActive(false);
            }
        }


        // The charge runs from 0 to 10: 7.5 shows 75% and fills the bar to 0.75. The power image
        // fills as the cooldown runs out, full at 0.
        slowmoText.text = Mathf.RoundToInt(slowmoBar * 10) + "%";
        slowmoBarImage.fillAmount = slowmoBar * 0.1f;
        secondarySlowmoBarImage.fillAmount = slowmoBarImage.fillAmount;
        powerImage.fillAmount = (3 - powerSwitchCooldown) / 3f;
        // Toggling needs more than 1 charge. Entering also needs the cooldown to have run out; it
        // costs 1 charge, restarts the 3 s cooldown and sets timeScale to 0.33. Leaving needs no
        // cooldown and plays the exit sound.
        if(Input.GetKeyDown(keys["Slowmo"])) {
            if(slowmoBar > 1) {
                if(inSlowmo || powerSwitchCooldown < 0) {
                    inSlowmo = !inSlowmo;
                    if(inSlowmo) {
                        slowmoBar--;
                        slowmoSource.clip = slowmoSound;
                        slowmoSource.time = 0;
                        slowmoSource.Play();
                        powerSwitchCooldown = 3;
                        secondarySlowmoBarImage.transform.parent.gameObject.SetActive(true);
                        ScreenFXManager.main.StartSlowmo();
                        Time.timeScale = 0.33f;
                    } else {

                        slowmoSource.clip = unslowmoSound;
                        slowmoSource.time = 0;
                        slowmoSource.Play();
                        secondarySlowmoBarImage.transform.parent.gameObject.SetActive(false);
                    }
                }
            }
        }

        // Slow motion also ends when the charge runs out or the body isn't conscious.
        if(slowmoBar <= 0 && inSlowmo || !bodyScript.IsConsc() && inSlowmo) {
            inSlowmo = false;
            slowmoSource.clip = unslowmoSound;
            slowmoSource.time = 0;
            slowmoSource.Play();
            secondarySlowmoBarImage.transform.parent.gameObject.SetActive(false);
        }
        // The charge drains in real time, so a full bar of 10 lasts 10 real seconds; the cooldown
        // runs on scaled time and only outside slow motion.
        if(inSlowmo) {
            slowmoBar -= Time.unscaledDeltaTime;
        } else {
            powerSwitchCooldown -= Time.deltaTime;
        }
        slowmoBar = Mathf.Clamp(slowmoBar, 0, 10);

        if(doSaturation) {
            // The lower of the health and oxygen curves wins, so either low health or low oxygen
            // drains the color.
            float saturation = Mathf.Min(healthSaturationCurve.Evaluate(bodyScript.health / bodyScript.maxHealth), oxygenSaturationCurve.Evaluate(bodyScript.oxygen / 30f));
            ScreenFXManager.main.saturation = saturation;
        } else {
            ScreenFXManager.main.saturation = 0;
        }
        // With the head underwater and the setting on, the blur eases toward 2.3 and fog blur is
        // off; otherwise it eases toward 4 with fog blur on.
        if(bodyScript.headInWater && doWaterBlur) {
            ScreenFXManager.main.targetBlur = Mathf.Lerp(ScreenFXManager.main.targetBlur, 2.3f, Time.deltaTime * 2);
            ScreenFXManager.main.doFogBlur = false;
        } else {
            ScreenFXManager.main.targetBlur = Mathf.Lerp(ScreenFXManager.main.targetBlur, 4, Time.deltaTime);
            ScreenFXManager.main.doFogBlur = true;
        }

        for(int i = 0; i < ammoAmountImages.Length; i++) {
            // The equipped weapon's ammo icon pulses its alpha with a period of about 0.85 s; the
            // others stay solid.
            if(!bodyScript.unarmed && i == bodyScript.weapon.stats.ammoType) {
                ammoAmountImages[i].color = new Color(1, 1, 1, Mathf.PingPong(Time.time * 2.35f, 1));
            } else {
                ammoAmountImages[i].color = Color.white;
            }
        }

        // ButtonScript objects are gathered once, on the first Update.
        if(buttons == null) {
            buttons = FindObjectsOfType<ButtonScript>();
        }
        if(bodyScript.IsConsc() && buttons.Length != 0) {
            // Re-sorted every frame so index 0 is the nearest. Within 1 unit it gets the outline
            // and the key icon 0.85 above it, and Use activates it. activateOnce buttons are
            // removed after use so they aren't offered again.
            buttons = buttons.OrderBy(d => (d.transform.position - bodyScript.transform.position).sqrMagnitude).ToArray();
            if(Vector2.Distance(buttons[0].transform.position, bodyScript.transform.position) < 1) {
                buttonOutline.enabled = true;
                buttonKeyIcon.enabled = true;
                buttonOutline.transform.position = buttons[0].transform.position;
                buttonOutline.transform.rotation = buttons[0].transform.rotation;
                buttonKeyIcon.transform.position = buttons[0].transform.position + Vector3.up * 0.85f;
                if(Input.GetKeyDown(keys["Use"]) && bodyScript.IsConsc()) {
                    buttons[0].Activated();
                    if(buttons[0].activateOnce) {
                        List<ButtonScript> newButtons = new List<ButtonScript>();
                        newButtons.AddRange(buttons);
                        newButtons.Remove(buttons[0]);
                        buttons = newButtons.ToArray();
                    }
                }
            } else {
                buttonOutline.enabled = false;
                buttonKeyIcon.enabled = false;
            }
        } else {
            buttonOutline.enabled = false;
            buttonKeyIcon.enabled = false;
        }

        vehicleCheckTime -= Time.deltaTime;
        // Every 0.3 s, if not already in a vehicle, Ground colliders within 2 units are checked
        // for a part of a vehicle that has health and a working engine, and the icon shows when
        // one is found. If several qualify, the last one in the overlap result is followed.
        if(vehicleCheckTime < 0) {
            vehicleCheckTime = 0.3f;
            Collider2D[] cl = Physics2D.OverlapCircleAll(bodyScript.transform.position, 2, LayerMask.GetMask("Ground"));
            bool found = false;
            if(!bodyScript.inVehicle) {
                foreach(var col in cl) {
                    if(col.TryGetComponent<VehiclePart>(out VehiclePart veh)) {
                        if(veh.vehicle.health > 0 && !veh.vehicle.engineDisabled) {
                            found = true;
                            vehFollow = veh.vehicle.mainPart.transform;
                        }
                    }
                }
            }
            vehicleKeyIcon.enabled = found;
        }
        if(vehFollow) {
            // The icon floats 2 units above the followed vehicle's main part.
            vehicleKeyIcon.transform.position = vehFollow.transform.position + Vector3.up * 2;
        }
    }


    /// <summary>
    /// Hides the system cursor on each physics step while unpaused, since the crosshair follows the
    /// mouse instead.
    /// </summary>
    private void FixedUpdate() {
        if(!GameManager.main.paused) {
            Cursor.visible = false;
        }
    }

    /// <summary>
    /// Adds a TileShadow 1.5 units larger in each dimension than every Replacable tile (a 2x2 tile
    /// gets 3.5x3.5) and removes DecalBack objects. It does the same for Ground-layer Activateable
    /// objects that have a sprite and a collider. Called when plazma mode turns on.
    /// </summary>
    public void AddTileShadows() {
        foreach(GameObject tile in GameObject.FindGameObjectsWithTag("Replacable")) {
            GameObject shad = (GameObject)Instantiate(Resources.Load("Building/TileShadow"), tile.transform.position, tile.transform.rotation);
            shad.GetComponent<SpriteRenderer>().size = new Vector2(tile.GetComponent<SpriteRenderer>().size.x + 1.5f, tile.GetComponent<SpriteRenderer>().size.y + 1.5f);
        }

        foreach(GameObject tile in GameObject.FindGameObjectsWithTag("DecalBack")) {
            Destroy(tile);
        }

        foreach(GameObject butt in GameObject.FindGameObjectsWithTag("Activateable")) {
            if(LayerMask.LayerToName(butt.layer) == "Ground" && butt.GetComponent<SpriteRenderer>() && butt.GetComponent<Collider2D>()) {
                GameObject shad = (GameObject)Instantiate(Resources.Load("Building/TileShadow"), butt.transform.position, butt.transform.rotation);
                shad.GetComponent<SpriteRenderer>().size = new Vector2(butt.GetComponent<SpriteRenderer>().size.x + 1.5f, butt.GetComponent<SpriteRenderer>().size.y + 1.5f);
                // Parented to the object so the shadow moves with it.
                shad.transform.SetParent(butt.transform);
            }

        }
    }
    /// <summary>
    /// Same shadows as AddTileShadows, but tinted black at 0.4 alpha and without removing DecalBack
    /// objects; Start runs it once.
    /// </summary>
    public void AddTileShadowsGeneral() {
        foreach(GameObject tile in GameObject.FindGameObjectsWithTag("Replacable")) {
            GameObject shad = (GameObject)Instantiate(Resources.Load("Building/TileShadow"), tile.transform.position, tile.transform.rotation);
            shad.GetComponent<SpriteRenderer>().size = new Vector2(tile.GetComponent<SpriteRenderer>().size.x + 1.5f, tile.GetComponent<SpriteRenderer>().size.y + 1.5f);
            shad.GetComponent<SpriteRenderer>().color = new Color(0, 0, 0, 0.4f);
        }

        foreach(GameObject butt in GameObject.FindGameObjectsWithTag("Activateable")) {
            if(LayerMask.LayerToName(butt.layer) == "Ground" && butt.GetComponent<SpriteRenderer>() && butt.GetComponent<Collider2D>()) {
                GameObject shad = (GameObject)Instantiate(Resources.Load("Building/TileShadow"), butt.transform.position, butt.transform.rotation);
                shad.GetComponent<SpriteRenderer>().size = new Vector2(butt.GetComponent<SpriteRenderer>().size.x + 1.5f, butt.GetComponent<SpriteRenderer>().size.y + 1.5f);
                shad.GetComponent<SpriteRenderer>().color = new Color(0, 0, 0, 0.4f);
                // Parented so the shadow follows the activateable when it moves.
                shad.transform.SetParent(butt.transform);
            }
        }
    }
}

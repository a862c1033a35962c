/*
 * Runs one gameplay scene: it reads saved settings into audio, weather, post-processing and
 * lighting, and it handles pausing, damage numbers, the death effect and switching the player into
 * another body. Start caches the particle renderers and modules. Update then throttles AI objects
 * by distance to the camera, handles swap and regrow input while the player's body is dead,
 * toggles pause, and re-sorts the weather behind roofs. Switch moves control, event listeners,
 * inventory and stat bonuses from the current player body to the chosen one. After that the
 * previous body is killed. Other scripts reach this instance through the static main field.
 */
using UnityEngine;
using UnityEngine.Experimental.Rendering.Universal;
using UnityEngine.Rendering.Universal;
using UnityEngine.SceneManagement;
using TMPro;
using DigitalRuby.RainMaker;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Reflection;

/// <summary>
/// The negative execution order runs this component's Awake, Start and Update before scripts with
/// the default order of 0.
/// </summary>
[DefaultExecutionOrder(-50)]
public class GameManager : MonoBehaviour
{
    /// <summary>
    /// Both gradients colour damage numbers: a value is sampled at value * 0.01, so 50 damage reads
    /// the gradient at 0.5; the player gradient is used when the damaged body is the player.
    /// </summary>
    public Gradient dmgGradient;
    public Gradient playerDmgGradient;
    /// <summary>
    /// Assigned in Start rather than Awake, so other scripts can only use it from their own Start
    /// onward.
    /// </summary>
    public static GameManager main;
    public bool paused;
    public GameObject pauseMenu;
    public string[] pauseMenuQuotes;
    public TextMeshProUGUI pauseMenuText;
    public bool whinesEnabled = false;
    [Tooltip("Determines a lot of behaviours. 0 is normal, 1 is deathmatch")]
    public int gameType;
    [Header("Deathmatch settings")]
    public Transform[] spawnPoints;
    public int bodiesPerTeam;
    public bool canGoToEditor;
    public WeaponPreset unarmedWep;
    public bool hardMode;
    /// <summary>
    /// Overwritten in Awake: 8 normally, 16 in hard mode.
    /// </summary>
    public float maxAlertDist;
    /// <summary>
    /// Start appends every WeaponPreset found under the Resources "Weapons" folder to whatever the
    /// inspector already lists.
    /// </summary>
    public List<WeaponPreset> allWeapons = new List<WeaponPreset>();

    /// <summary>
    /// Pause only opens while this is below zero; Update lowers it by the frame time and Pause
    /// resets it to 1.5 seconds.
    /// </summary>
    public float pauseCooldown;
    public TextMeshProUGUI charUnlockText;
    /// <summary>
    /// Alpha of the unlock text; Update fades it by 0.2 per second, so a full 1 disappears in 5
    /// seconds.
    /// </summary>
    private float charUnlockOpacity;

    /// <summary>
    /// Reactivates every AI still alive in the cached list; the round-robin check in Update
    /// switches distant ones off again two per frame.
    /// </summary>
    public void EnableAllAis() {
        foreach (AIScript ai in ais) {
            if (ai) {
                ai.gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Returns the unit vector pointing at the given angle, measured counter-clockwise from +x.
    /// </summary>
    public static Vector2 RadianToVector2(float radian) {
        return new Vector2(Mathf.Cos(radian), Mathf.Sin(radian));
    }
    /// <summary>
    /// Converts to radians first, so 90 degrees gives roughly (0, 1).
    /// </summary>
    public static Vector2 DegreeToVector2(float degree) {
        return RadianToVector2(degree * Mathf.Deg2Rad);
    }

    /// <summary>
    /// Static, so the list outlives this instance; Start adds the BoxCollider2D of every object
    /// tagged "Backwall".
    /// </summary>
    public static List<BoxCollider2D> wallColls = new List<BoxCollider2D>();

    /// <summary>
    /// Number of body swaps left; a click swap and an R regrow each spend one, and both stop once
    /// it reaches 0.
    /// </summary>
    public int swapAmount = 2;

    /// <summary>
    /// Cleared while SwitchDelayed runs; Update only accepts swap input while it is true.
    /// </summary>
    private bool canSwap = true;

    /// <summary>
    /// Shows the unlock text at full opacity and saves the "newChar" flag.
    /// </summary>
    public void CharacterUnlocked() {
        charUnlockOpacity = 1;
        PlayerPrefs.SetInt("newChar", 1);
    }

    /// <summary>
    /// Tests against the orthographic camera view widened by 5 units on every side, so bodies just
    /// off the edge still count.
    /// </summary>
    public bool IsOnscreen(BodyScript body) {
        // The player's body counts as onscreen wherever it is.
        if (body.isPlayer) return true;
        // Half extents of the view: with orthographicSize 5 and aspect 16/9 this is (8.89, 5), so
        // a body passes inside x ±13.89 and y ±10 around the camera.
        Vector2 bounds = new Vector2(Camera.main.orthographicSize * Camera.main.aspect, Camera.main.orthographicSize);
        Vector2 camPos = Camera.main.transform.position;
        return (body.transform.position.x < camPos.x + bounds.x + 5 && body.transform.position.x > camPos.x - bounds.x - 5 && body.transform.position.y < camPos.y + bounds.y + 5 && body.transform.position.y > camPos.y - bounds.y - 5);
    }
    /// <summary>
    /// Same test as above for a world point, with no player exception.
    /// </summary>
    public bool IsOnscreen(Vector2 mpos) {
        Vector2 bounds = new Vector2(Camera.main.orthographicSize * Camera.main.aspect, Camera.main.orthographicSize);
        Vector2 camPos = Camera.main.transform.position;
        return (mpos.x < camPos.x + bounds.x + 5 && mpos.x > camPos.x - bounds.x - 5 && mpos.y < camPos.y + bounds.y + 5 && mpos.y > camPos.y - bounds.y - 5);
    }

    /// <summary>
    /// One live number per body; DamageNumber adds new hits to a body's existing entry instead of
    /// spawning another.
    /// </summary>
    public List<DamageNumber> damageNumbers = new List<DamageNumber>();

    /// <summary>
    /// Makes the first Switch call skip the tip, the AI confusion and the music boost.
    /// </summary>
    private bool firstSwap = true;

    public bool debugMode;

    public Material whiteMat;
    public GameObject deathBlackBack;
    public GameObject deathSplash;

    public TextMeshProUGUI killsText;
    public TextMeshProUGUI deathsText;
    public TextMeshProUGUI shotsText;

    public Slider musicVolSlider;
    public Slider masterVolSlider;

    /// <summary>
    /// Each is clamped to 0..1 by its matching Update method before being applied.
    /// </summary>
    public float rainIntensity = 0;
    public float snowIntensity = 0;
    public float fogIntensity = 0;

    public RainScript2D rain;
    public ParticleSystem snow;
    public SpriteRenderer fogSprite;

    /// <summary>
    /// False means LateUpdate must restart or clear the snow; UpdateSnow clears it whenever the
    /// emission changes.
    /// </summary>
    private bool updatedSnow = false;

    
    public GameObject swapTip;

    /// <summary>
    /// Sets the difficulty values in Awake so they exist before any Start reads them.
    /// </summary>
    private void Awake()
    {
        // A saved "difficulty" above 0 turns on hard mode, which doubles the alert distance below.
        hardMode = PlayerPrefs.GetInt("difficulty") > 0;
        print("Hard mode enabled: " + hardMode);
        maxAlertDist = 8;
        if (hardMode) {
            maxAlertDist = 16;
        }
    }

    void Start()
    {
        main = this;
        // Collects the colliders of all back walls into the static wallColls list.
        for (int i = 0; i < GameObject.FindGameObjectsWithTag("Backwall").Length; i++)
        {
            wallColls.Add(GameObject.FindGameObjectsWithTag("Backwall")[i].GetComponent<BoxCollider2D>());
        }
        allWeapons.AddRange(Resources.LoadAll<WeaponPreset>("Weapons"));
        print("GameManagerStarted "+gameObject.name);
        // Applies the saved master volume at once and mirrors it, with the music volume, on the
        // pause-menu sliders.
        AudioListener.volume = PlayerPrefs.GetFloat("masterVol");

        whinesEnabled = PlayerPrefs.GetInt("whines") > 0;

        masterVolSlider.value = PlayerPrefs.GetFloat("masterVol");
        musicVolSlider.value = PlayerPrefs.GetFloat("musicVol");
        // Pushes the inspector weather intensities through the same clamping and the same weather
        // setting checks used at runtime.
        UpdateRain();
        UpdateSnow();
        UpdateFog();


        // Reads Bloom, FilmGrain and Tonemapping from the camera's Volume profile and enables each
        // only if its saved setting is above 0.
        Volume vol = Camera.main.GetComponent<Volume>();
        Bloom bloom = null;
        FilmGrain filmGrain = null;
        Tonemapping tonemapping = null;
        vol.profile.TryGet<Bloom>(out bloom);
        vol.profile.TryGet<FilmGrain>(out filmGrain);
        vol.profile.TryGet<Tonemapping>(out tonemapping);

        bloom.active = PlayerPrefs.GetInt("bloom") > 0;
        filmGrain.active = PlayerPrefs.GetInt("filmGrain") > 0;
        tonemapping.active = PlayerPrefs.GetInt("toneMapping") > 0;

        // The lighting setting 1 turns off normal-map lighting on every Light2D in the scene and
        // dims each light to 85% of its intensity.
        if (PlayerPrefs.GetInt("lighting") == 1) {
            foreach (Light2D light in FindObjectsOfType<Light2D>()) {
                // The normal-map quality is a non-public field, so it is written through
                // reflection.
                typeof(Light2D).GetField("m_NormalMapQuality", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(light, Light2D.NormalMapQuality.Disabled);
                light.intensity = light.intensity * 0.85f;
            }
        }
        // Caches particle modules and renderers once, so Update can re-sort the weather each frame
        // without calling GetComponent.
        snowMain = snow.main;
        rainMain = rain.RainFallParticleSystem.main;
        snowRender = snow.GetComponent<ParticleSystemRenderer>();
        rainRender = rain.RainFallParticleSystem.GetComponent<ParticleSystemRenderer>();
        rainHitRender = rain.RainExplosionParticleSystem.GetComponent<ParticleSystemRenderer>();
        rainStartColor = rainMain.startColor.colorMin; 
    }
    /// <summary>
    /// Clamps the stored intensity and passes it to the rain script only when the saved "weather"
    /// setting is 0.
    /// </summary>
    public void UpdateRain() {
        rainIntensity = Mathf.Clamp01(rainIntensity);
        if (PlayerPrefs.GetInt("weather") == 0) {
            rain.RainIntensity = rainIntensity;
        }
    }

    /// <summary>
    /// Fog is applied regardless of the weather setting; the parent sprite's colour is copied onto
    /// its first two children.
    /// </summary>
    public void UpdateFog() {
        fogIntensity = Mathf.Clamp01(fogIntensity);
        // Alpha is intensity * 0.9, so full fog stays slightly see-through at 0.9.
        fogSprite.color = new Color(fogSprite.color.r, fogSprite.color.g, fogSprite.color.b, fogIntensity * 0.9f);
        fogSprite.transform.GetChild(0).GetComponent<SpriteRenderer>().color = fogSprite.color;
        fogSprite.transform.GetChild(1).GetComponent<SpriteRenderer>().color = fogSprite.color;
    }

    /// <summary>
    /// Sets emission on the snow system and its first child to 300 particles per second at
    /// intensity 1, or 150 at 0.5.
    /// </summary>
    public void UpdateSnow() {
        snowIntensity = Mathf.Clamp01(snowIntensity);
        if (PlayerPrefs.GetInt("weather") == 0) {
            var emit = snow.emission;
            emit.rateOverTime = snowIntensity * 300;
            emit = snow.transform.GetChild(0).GetComponent<ParticleSystem>().emission;
            emit.rateOverTime = snowIntensity * 300;
            // Makes the next LateUpdate restart and pre-simulate the snow.
            updatedSnow = false;
        }
    }

    /// <summary>
    /// Freezes time and draws a white silhouette of the player's visible limbs above a black
    /// backdrop with a splash.
    /// </summary>
    public void CoolDeathEffect()
    {
        // A time scale of 0 stops scaled updates and physics until something restores it.
        Time.timeScale = 0;
        GetComponent<AudioSource>().Play();
        CameraFollow.cam.CenterToPlayer();
        foreach (SpriteRenderer limb in PlayerScript.player.bodyScript.transform.GetChild(0).GetComponentsInChildren<SpriteRenderer>())
        {
            if (limb.enabled)
            {
                // Only limbs that are enabled and not fully transparent get a silhouette copy.
                if (limb.color.a > 0)
                {
                    GameObject newSprObj = new GameObject("LimbDeathSprite");
                    SpriteRenderer newSpr = newSprObj.AddComponent<SpriteRenderer>();
                    newSprObj.AddComponent<DelIfTimeScale>();
                    newSpr.sprite = limb.sprite;
                    newSpr.material = whiteMat;
                    newSpr.sortingLayerName = "Foreground";
                    newSpr.sortingOrder = 10000;
                    newSprObj.transform.position = limb.transform.position;
                    // lossyScale and the world angles make the copy match the limb's world size
                    // and pose, even though it has no parent.
                    newSprObj.transform.localScale = limb.transform.lossyScale;
                    newSprObj.transform.eulerAngles = limb.transform.eulerAngles;
                }
            }
        }
        // The cast to Vector2 drops the camera's z, so the backdrop spawns at z 0.
        Instantiate(deathBlackBack, (Vector2)Camera.main.transform.position, Quaternion.identity);
        // The splash gets a random rotation and a uniform random scale between 0.7 and 1.
        GameObject splash = Instantiate(deathSplash, (Vector2)PlayerScript.player.bodyScript.transform.position, Quaternion.Euler(0, 0, Random.Range(0f, 360f)));
        float scale = Random.Range(0.7f, 1f);
        splash.transform.localScale = new Vector3(scale, scale, scale);
        // Destroys every child of the camera except the first sibling.
        foreach (Transform tr in Camera.main.transform) {
            if (tr.GetSiblingIndex() != 0) {
                Destroy(tr.gameObject);
            }
        }
    }

    public void BackToEditor() {
        SceneLoader.main.LoadScene("LevelEditor");
    }

    /// <summary>
    /// Adds a hit to the body's existing damage number if there is one; otherwise it spawns a new
    /// number from Resources.
    /// </summary>
    public void DamageNumber(Vector2 pos, float number, BodyScript body) {
        var found = false;
        // Entries are matched by body, so repeated hits build up: 30 shown, then a 25 hit, gives
        // "55", coloured at 0.55, with its timer reset to 1.1 and its speed reset to 3.
        foreach (DamageNumber num in damageNumbers) {
            if (num) {
                if (num.body == body) {
                    num.value += number;
                    num.vel = 3;
                    num.transform.position = pos;
                    num.GetComponent<TextMeshPro>().text = Mathf.Round(num.value).ToString();
                    if (!num.body.isPlayer) {
                        num.GetComponent<TextMeshPro>().color = GameManager.main. dmgGradient.Evaluate(num.value * 0.01f);
                    } else {
                        num.GetComponent<TextMeshPro>().color = GameManager.main.playerDmgGradient.Evaluate(num.value * 0.01f);
                    }
                    num.time = 1.1f;
                    found = true;
                    break;
                }
            }
        }
        // No live number exists for this body yet, so a fresh one starts with this hit alone.
        if (!found) {
            GameObject text = Instantiate(Resources.Load("Spawnables/DamageNumber"), pos, Quaternion.identity) as GameObject;
            text.GetComponent<TextMeshPro>().text = Mathf.Round(number).ToString();
            if (!body.isPlayer) {
                text.GetComponent<TextMeshPro>().color = GameManager.main.dmgGradient.Evaluate(number * 0.01f);
            } else {
                text.GetComponent<TextMeshPro>().color = GameManager.main.playerDmgGradient.Evaluate(number * 0.01f);
            }
            text.GetComponent<DamageNumber>().body = body;
            text.GetComponent<DamageNumber>().value = number;
            damageNumbers.Add(text.GetComponent<DamageNumber>());
        }
        // Destroyed numbers compare equal to null in Unity, so this drops the entries that have
        // expired.
        damageNumbers.RemoveAll(s => s == null);
    }

    /// <summary>
    /// Opens the menu only after the cooldown and while the player is not observed. It shows a
    /// random quote and saved stats, and it shows the cursor.
    /// </summary>
    public void Pause()
    {
        if (pauseCooldown < 0 && !PlayerScript.player.observed)
        {
            pauseCooldown = 1.5f;
            paused = true;
            pauseMenu.SetActive(true);
            // The integer Range excludes the upper bound, so the index always falls inside the
            // quotes array.
            int random = Random.Range(0, pauseMenuQuotes.Length);
            // The index 60 shows the current song, or "Nothing is playing.", instead of a quote;
            // this can only happen when there are more than 60 quotes.
            if (random != 60) {
                pauseMenuText.text = pauseMenuQuotes[random];
            }
            else if (MusicManager.main && MusicManager.main.curPlaying) {
                pauseMenuText.text = "The song playing is " + MusicManager.main.curPlaying.trackName;
            } else {
                pauseMenuText.text = "Nothing is playing.";
            }
            Cursor.visible = true;
            deathsText.text = PlayerPrefs.GetInt("deaths")+" deaths";
            killsText.text = PlayerPrefs.GetInt("kills")+" kills";
            shotsText.text = PlayerPrefs.GetInt("shotsFired")+" shots fired";
        }
    }

    /// <summary>
    /// Closes the menu with no cooldown and hides the cursor again.
    /// </summary>
    public void UnPause()
    {
        paused = false;
        pauseMenu.SetActive(false);
        Cursor.visible = false;
    }

    public void QuitGame()
    {
        Application.Quit();
    }

    public void Restart()
    {
        SceneLoader.main.LoadScene(SceneManager.GetActiveScene().name);
    }

    public void MainMenu()
    {
        SceneLoader.main.LoadScene("LevelSelect");
    }

    /// <summary>
    /// Makes the given body the player's. It also stuns it for 3 units of shockTime, puts it in
    /// half control and attaches a bleeding effect to every limb, each destroyed after 30 seconds.
    /// </summary>
    public IEnumerator SwitchDelayed(BodyScript body)
    {
        // Everything before the yield runs inside the StartCoroutine call, so the swap and the
        // reset of canSwap both finish in the same frame.
        canSwap = false;
        Switch(body.limbs[0]);
        body.shockTime = 3;
        body.EnterHalfControl();
        foreach (LimbScript limb in body.limbs)
        {
            Destroy(Instantiate(Resources.Load("Spawnables/BloodSplashBleed"), limb.transform),30);
        }
        canSwap = true;
        yield return null;
    }
    /// <summary>
    /// Null until the first Update, which fills it with every active AIScript in the scene.
    /// </summary>
    List<AIScript> ais;
    /// <summary>
    /// Round-robin cursor into ais, advanced twice per frame.
    /// </summary>
    int aiIndex;
    private void LateUpdate() {
        // Keeps the snow emitter above the view at 3.5 × orthographicSize over the camera centre,
        // pushed 4 units forward in z.
        snow.transform.position = Camera.main.transform.position + Vector3.up * Camera.main.orthographicSize * 3.5f + Vector3.forward * 4;
        if (!updatedSnow) {
            if (PlayerPrefs.GetInt("weather") == 0) {
                snow.Play(true);
                // Simulating 10 seconds makes the snow already fill the screen instead of starting
                // from an empty sky.
                snow.Simulate(10, true, true);
                snow.Play(true);
            } else {
                snow.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            }
            updatedSnow = true;
        }
    }

    void Update()
    {
        // While the error image is shown, the game is forced into the paused state every frame.
        if (ErrorDetector.main.image.activeSelf) {
            paused = true;
        }
        // First frame: builds the AI list and sets each AI's object active only if it is the
        // player or is close to the camera.
        if (ais == null) {
            ais = new List<AIScript>();
            ais.AddRange(GameObject.FindObjectsOfType<AIScript>());
            foreach (AIScript ai in ais) {
                GameObject gm = ai.gameObject;
                bool active;
                if (!ai.body.isPlayer) {
                    Vector3 disp = ai.body.transform.position - Camera.main.transform.position;
                    // The distance is squared, so maxDistance is compared in squared units: a
                    // value of 400 keeps AIs within 20 units.
                    active = (disp.sqrMagnitude < ResourceManager.maxDistance);
                } else {
                    active = true;
                }
                gm.SetActive(active);
            }
        }
        if (ais.Count > 0) {
            // Rechecks only two AIs per frame to spread the cost; with 100 AIs each one is
            // revisited every 50 frames.
            for (int i = 0; i < 2; i++) {
                aiIndex = aiIndex + 1;
                if (aiIndex >= ais.Count) aiIndex = 0;
                if (aiIndex < ais.Count) {
                    if (ais[aiIndex]) {
                        GameObject gm = ais[aiIndex].gameObject;
                        bool active;
                        if (!ais[aiIndex].body.isPlayer) {
                            var disp = ais[aiIndex].body.transform.position - Camera.main.transform.position;
                            active = (disp.sqrMagnitude < ResourceManager.maxDistance);
                        } else {
                            active = true;
                        }
                        gm.SetActive(active);
                    } else {
                        // The AI was destroyed, so its slot is removed from the cache.
                        ais.RemoveAt(aiIndex);
                    }
                }
            }
        }
        
        // Counts down the pause cooldown and fades the unlock text.
        pauseCooldown -= Time.deltaTime;
        charUnlockText.color = new Color(charUnlockText.color.r, charUnlockText.color.g, charUnlockText.color.b, charUnlockOpacity);
        charUnlockOpacity -= Time.deltaTime * 0.2f;
        charUnlockOpacity = Mathf.Clamp01(charUnlockOpacity);

        // Swapping and regrowing happen only in the normal game type, with swaps left and no swap
        // in progress.
        if (swapAmount > 0 && gameType == 0 && canSwap) {
            // Because && binds tighter than ||, this reads: the player's body is dead, and there
            // is either no MissionManager or its mission is not finished.
            if (!PlayerScript.player.bodyScript.isAlive && !MissionManager.main || !PlayerScript.player.bodyScript.isAlive && !MissionManager.main.finished)
            {
                if (Input.GetMouseButtonDown(0)) {
                    // Searches a circle of radius 1 around the clicked world point; the first
                    // other body that is swappable and alive gets controlled, and the break ends
                    // the search so only one swap happens.
                    foreach (Collider2D col in Physics2D.OverlapCircleAll(Camera.main.ScreenToWorldPoint(Input.mousePosition), 1)) {
                        LimbScript limb = null;
                        if (col.TryGetComponent<LimbScript>(out limb)) {
                            if (limb.body != PlayerScript.player.bodyScript) {
                                if (limb.body.swappable && limb.body.isAlive) {
                                    if (MissionManager.main) {
                                        // When a MissionManager exists, taking over a body that
                                        // was not an ally counts as an enemy kill.
                                        if (!limb.body.wasAlly) {
                                            MissionManager.main.EnemyKilled();
                                        }
                                    }
                                    Switch(limb);
                                    swapAmount--;
                                    break;

                                }
                            }
                        }
                        // Colliders sitting on the body object itself are handled the same way,
                        // switching through its first limb.
                        BodyScript body = null;
                        if (col.TryGetComponent<BodyScript>(out body)) {
                            if (body != PlayerScript.player.bodyScript) {
                                if (body.swappable && body.isAlive) {
                                    if (MissionManager.main) {
                                        if (!body.wasAlly) {
                                            MissionManager.main.EnemyKilled();
                                        }
                                    }
                                    Switch(body.limbs[0]);
                                    swapAmount--;
                                    break;

                                }
                            }
                        }
                    }
                }
                var canRegrow = true;
                // The box spans the whole camera view and turns with the camera, using the
                // Default, Entity and EntityStand layers.
                foreach (Collider2D col in Physics2D.OverlapBoxAll(Camera.main.transform.position, new Vector2(Camera.main.orthographicSize * 2 * Camera.main.aspect, Camera.main.orthographicSize * 2), Camera.main.transform.eulerAngles.z, LayerMask.GetMask("Default","Entity","EntityStand"))) {
                    BodyScript body = null;
                    LimbScript limb = null;
                    if (col.TryGetComponent<BodyScript>(out body)) {
                        if (body.swappable && body.isAlive) {
                            canRegrow = false;
                            break;
                        }
                    }
                    if (col.TryGetComponent<LimbScript>(out limb)) {
                        if (limb.body.swappable && limb.body.isAlive) {
                            canRegrow = false;
                            break;
                        }
                    }
                }
                // The reform prompt is shown only while no swappable living body is in view.
                PlayerScript.player.reformText.SetActive(canRegrow);
                // A single & evaluates both sides. The result is the same as &&, because canRegrow is
                // a plain local.
                if (Input.GetKeyDown(KeyCode.R) & canRegrow) {
                    // Spawns an Abomination at the dead torso, wakes it, leaves a blood splash
                    // that is destroyed after 30 seconds, and spends a swap to move into it.
                    GameObject abomination = Instantiate(Resources.Load("Enemies/Abomination"), PlayerScript.player.bodyScript.mainTorso.transform.position, Quaternion.identity) as GameObject;
                    abomination.GetComponentInChildren<BodyScript>().WakeUp();
                    Destroy(Instantiate(Resources.Load("Spawnables/BloodSplashBleed"), PlayerScript.player.bodyScript.mainTorso.transform.position, Quaternion.identity), 30);
                    BodyScript abominationBody = abomination.GetComponentInChildren<BodyScript>();
                    swapAmount--;
                    // The coroutine is started by name with the new body as its argument.
                    StartCoroutine("SwitchDelayed", abominationBody);
                }

            }
        }

        // Escape toggles between the paused and unpaused states.
        if (Input.GetKeyDown(KeyCode.Escape)) {
            if (paused) {
                UnPause();
            } else {
                Pause();
            }
        }
        if (paused && canGoToEditor) {
            if (Input.GetKeyDown(KeyCode.B)) {
                BackToEditor();
            }
        }
        // Every 0.5 seconds, casts up to 100 units above the player along the Ground layer.
        roofCheckTime -= Time.deltaTime;
        if (roofCheckTime < 0) {
            roofCheckTime = 0.5f;
            underRoof = false;
            var hit = Physics2D.RaycastAll(PlayerScript.player.bodyScript.transform.position, Vector2.up, 100, LayerMask.GetMask("Ground"));
            for (int i = 0; i < hit.Length; i++) {
                // Only static or kinematic ground counts as a roof, so dynamic physics objects
                // overhead do not.
                if (!hit[i].rigidbody || hit[i].rigidbody.isKinematic) {
                    underRoof = true;
                    break;
                }
            }
        }
        // Under a roof, rain, rain splashes and snow move to the Background layer at order -1 so
        // they draw behind the scene; in the open they go back to Default at order 0.
        if (underRoof) {
            rainRender.sortingLayerName = "Background";
            rainRender.sortingOrder = -1;

            rainHitRender.sortingLayerName = "Background";
            rainHitRender.sortingOrder = -1;

            snowRender.sortingLayerName = "Background";
            snowRender.sortingOrder = -1;
        } else {
            rainRender.sortingLayerName = "Default";
            rainRender.sortingOrder = 0;

            rainHitRender.sortingLayerName = "Default";
            rainHitRender.sortingOrder = 0;

            snowRender.sortingLayerName = "Default";
            snowRender.sortingOrder = 0;
        }

    }
    ParticleSystem.MainModule snowMain;
    ParticleSystem.MainModule rainMain;

    ParticleSystemRenderer snowRender;
    ParticleSystemRenderer rainRender;
    ParticleSystemRenderer rainHitRender;

    Color rainStartColor;
    [System.NonSerialized]
    bool underRoof;
    float roofCheckTime;
    /// <summary>
    /// Transfers player control to the body that owns the given limb, then kills the previous body.
    /// </summary>
    public void Switch(LimbScript limb) {
        bool follows = false;
        PlayerScript.player.bodyScript.isPlayer = false;
        // The player's UI listeners are moved from the old body to the new one, so weapon, death
        // and ammo events follow the controlled body.
        PlayerScript.player.bodyScript.OnWeaponChanged.RemoveListener(PlayerScript.player.BodyWeaponChanged);
        PlayerScript.player.bodyScript.OnDeath.RemoveListener(PlayerScript.player.OnDied);
        PlayerScript.player.bodyScript.OnAmmoChanged.RemoveListener(PlayerScript.player.BodyAmmoChanged);
        // The old body is kept here for the inventory copy and the kill at the end.
        BodyScript prevBody = PlayerScript.player.bodyScript;
        PlayerScript.player.bodyScript = limb.body;
        Camera.main.GetComponent<CameraFollow>().target = limb.body.transform;
        Camera.main.GetComponent<CameraFollow>().followedBody = limb.body;
        // A body that had an AI loses it; whether that AI was following the player decides below
        // if stat bonuses apply.
        if (limb.GetComponentInParent<AIScript>()) {
            if (limb.GetComponentInParent<AIScript>().followPlayer) {
                follows = true;
            }
            Destroy(limb.GetComponentInParent<AIScript>());
        }
        limb.body.team = "goodguys";
        limb.body.isPlayer = true;
        if (limb.body.GetComponent<WeaponBackShow>()) limb.body.GetComponent<WeaponBackShow>().active = true;
        PlayerScript.player.bodyScript.OnWeaponChanged.AddListener(PlayerScript.player.BodyWeaponChanged);
        PlayerScript.player.bodyScript.OnDeath.AddListener(PlayerScript.player.OnDied);
        PlayerScript.player.bodyScript.OnAmmoChanged.AddListener(PlayerScript.player.BodyAmmoChanged);
        // The new body must already have a BodyWepPickup; it takes over the previous pickup sprite
        // and outline.
        PlayerScript.player.bodyScript.gameObject.GetComponent<BodyWepPickup>().pickupSprite = prevBody.GetComponent<BodyWepPickup>().pickupSprite;
        PlayerScript.player.bodyScript.gameObject.GetComponent<BodyWepPickup>().outlineObj = prevBody.GetComponent<BodyWepPickup>().outlineObj;
        PlayerScript.player.bodyScript.healthRegen = limb.body.regenOnSwap;
        // Bodies that were not following the player get doubled stats, so maxHealth 100 and health
        // 60 become 200 and 120.
        if (!follows) {
            PlayerScript.player.bodyScript.maxHealth = PlayerScript.player.bodyScript.maxHealth * 2;
            PlayerScript.player.bodyScript.health = PlayerScript.player.bodyScript.health * 2;
            PlayerScript.player.bodyScript.stamina = PlayerScript.player.bodyScript.stamina * 2;
            foreach (DismemberManager dis in PlayerScript.player.bodyScript.GetComponentsInChildren<DismemberManager>()) {
                // Limbs also become harder to remove: damageFall rises by 4 and damageReq grows by
                // a factor of 1.8, so 10 becomes 18.
                dis.damageFall = dis.damageFall + 4;
                dis.damageReq = dis.damageReq * 1.8f;
            }
        }
        // Refills health to the possibly doubled maximum and sets stamina to the same number.
        if (PlayerScript.player.bodyScript.fullHealthOnSwap) {
            PlayerScript.player.bodyScript.health = PlayerScript.player.bodyScript.maxHealth;
            PlayerScript.player.bodyScript.stamina = PlayerScript.player.bodyScript.health;
        }
        PlayerScript.player.bloodBars.body = limb.body;
        // The old body loses its pickup, dies, and has every DismemberManager's currentDamage set
        // to 9999.
        Destroy(prevBody.GetComponent<BodyWepPickup>());
        prevBody.Death();
        foreach (DismemberManager dis in prevBody.GetComponentsInChildren<DismemberManager>()) {
                dis.currentDamage = 9999;
        }
        if (limb.body.GetComponentInChildren<Chatter>()) {
            Destroy(limb.body.GetComponentInChildren<Chatter>());
        }
        // The new body's own weapons and ammo are replaced by copies of the previous body's lists.
        limb.body.weapons.Clear();
        limb.body.weapons.AddRange(prevBody.weapons);
        limb.body.ammoAmount.Clear();
        limb.body.ammoAmount.AddRange(prevBody.ammoAmount);
        limb.body.weaponAmmos.Clear();
        limb.body.weaponAmmos.AddRange(prevBody.weaponAmmos);
        // Slot 0 is equipped only if the previous body was armed and that slot holds a weapon;
        // otherwise the new body goes unarmed.
        if (!prevBody.unarmed && limb.body.weapons[0]) {
            limb.body.ChangeWeapon(0);

        } else {
            limb.body.ChangeToUnarmed();
        }
        limb.body.crateDamage = true;
        if (limb.body.GetComponentInParent<SusnessShow>()) {
            Destroy(limb.body.GetComponentInParent<SusnessShow>());

        }
        PlayerScript.player.BodyAmmoChanged();
        PlayerScript.player.BodyWeaponChanged();
        PlayerScript.player.levit.rb = limb.body.rb;
        PlayerScript.player.levit.refBody = limb.body;
        limb.body.isWalking = false;
        if (ScreenFXManager.main)
            ScreenFXManager.main.Swap();
        // The player tracks the dismember managers of limbs 0, 1, 2 and 9 of the new body, so the
        // body needs at least ten limbs.
        PlayerScript.player.dismemberMananagers[0] = limb.body.limbs[0].GetComponent<DismemberManager>();
        PlayerScript.player.dismemberMananagers[1] = limb.body.limbs[1].GetComponent<DismemberManager>();
        PlayerScript.player.dismemberMananagers[2] = limb.body.limbs[2].GetComponent<DismemberManager>();
        PlayerScript.player.dismemberMananagers[3] = limb.body.limbs[9].GetComponent<DismemberManager>();
        PlayerScript.player.UnDie();

        // Also adds a scarf sprite on limb 1, one sorting order above it, tinted from the saved
        // HSV scarf colour.
        PlayerScript.AddScarfToCreature(limb.body);
        GameObject scarf = new GameObject("ScarfHold", typeof(SpriteRenderer));
        scarf.GetComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>("scarfImage");
        scarf.GetComponent<SpriteRenderer>().material = limb.body.limbMat;
        scarf.GetComponent<SpriteRenderer>().color = Color.HSVToRGB(PlayerPrefs.GetFloat("scStHue"), PlayerPrefs.GetFloat("scStSat"), PlayerPrefs.GetFloat("scStVal"));
        scarf.GetComponent<SpriteRenderer>().sortingOrder = limb.body.limbs[1].GetComponent<SpriteRenderer>().sortingOrder + 1;
        scarf.GetComponent<SpriteRenderer>().sortingLayerName = limb.body.limbs[1].GetComponent<SpriteRenderer>().sortingLayerName;
        scarf.transform.SetParent(limb.body.limbs[1].transform);
        scarf.transform.localPosition = Vector3.zero;
        scarf.transform.localRotation = Quaternion.identity;
        scarf.transform.localScale = Vector3.one;
        SharkEnemy shark;
        if (limb.body.TryGetComponent<SharkEnemy>(out shark)) {
            // A shark body stores its swap regeneration value in origHealthRegen.
            shark.origHealthRegen = limb.body.regenOnSwap;
        }
        if (!canGoToEditor) {
            // Outside the editor, the unlock text fires only the first time this body's unlock
            // index is saved.
            if (PlayerPrefs.GetInt("charUnlocked"+limb.body.swapUnlockIndex.ToString()) == 0) {
                CharacterUnlocked();
            }
            PlayerPrefs.SetInt("charUnlocked"+limb.body.swapUnlockIndex.ToString(), 1);
        }

        // The tip floats 1.75 units above the new body for 4 seconds; alerted AIs that are not
        // "goodguys" are confused, and music intensity is raised to 1.
        if (!firstSwap) {
            GameObject tip = Instantiate(swapTip, limb.body.transform.position + Vector3.up * 1.75f, Quaternion.identity);
            tip.GetComponent<TextMeshPro>().text = limb.body.afterSwapTip;
            foreach (AIScript ai in GameObject.FindObjectsOfType<AIScript>()) {
                if (ai.alerted) {
                    if (ai.body.team != "goodguys") {
                        ai.Confuse();
                    }
                }
            }
            Destroy(tip, 4);
            NewMusicManager.main.intensity = 1;
        }
        // From now on every Switch call shows the tip and runs the confusion step.
        firstSwap = false;
    }
    /// <summary>
    /// Saves the slider value and always passes it to NewMusicManager; the static MusicManager
    /// volume follows only when "simpleMusic" is above 0.
    /// </summary>
    public void MusicVolumeChanged() {

        PlayerPrefs.SetFloat("musicVol", musicVolSlider.value);
        if (PlayerPrefs.GetInt("simpleMusic") > 0) {
            MusicManager.desiredVolume = musicVolSlider.value;
        }
        NewMusicManager.main.desiredVolume = musicVolSlider.value;
    }
    /// <summary>
    /// Applies the master volume to the whole listener at once and saves it for the next Start.
    /// </summary>
    public void MasterVolumeChanged() {

        AudioListener.volume = masterVolSlider.value;
        PlayerPrefs.SetFloat("masterVol", masterVolSlider.value);
    }


}

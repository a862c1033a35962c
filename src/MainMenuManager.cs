/*
 * Runs a menu scene with five screens (title, level select, settings, character select and
 * credits). The active screen is held in one integer, and Update slides every panel and blends the
 * background colours toward that screen's layout each frame. Settings live in PlayerPrefs: Start
 * fills in missing defaults and copies the stored values onto the sliders and toggles, and each UI
 * callback writes its value back. Mission and character browsing wrap their indices with the A and
 * D keys. UpdateLevelText and UpdateCharacter turn the selected entry, plus stored progress and
 * unlock flags, into display text. Start caches the panel RectTransforms that Update moves, so it
 * has to run first.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;

public class MainMenuManager : MonoBehaviour
{
	/// <summary>
	/// Filled only by UpdateLevelText: the selected mission with its two neighbours, its
	/// description, its stored rank and the start prompt.
	/// </summary>
	public TextMeshProUGUI curName, nextName, prevName, curNum, nextNum, prevNum, description, rankText, startText;

	/// <summary>
	/// Index into MissionSelect.main.missions. Update wraps it to 0..Count-1, and Start can restore
	/// it from "levelPref".
	/// </summary>
	int curIndex = 0;
	/// <summary>
	/// Read once in Start and compared against each mission's progressReq to decide the locked or
	/// unlocked display.
	/// </summary>
	int progress;

	/// <summary>
	/// Indexed with the stored score minus one, so it needs an entry for every score value a
	/// mission can save.
	/// </summary>
	public Color[] rankColors;

	public GameObject levelSelect, title, settings, credits, characterObj;

	/// <summary>
	/// Cached in Start from the panel objects above. Update moves these every frame.
	/// </summary>
	RectTransform titleRect, levelRect, settingsRect, characterRect, creditRect;

	/// <summary>
	/// 0 title, 1 level select, 2 settings, 3 character select, 4 credits. Only the Enter methods
	/// change it.
	/// </summary>
	int currentScreen = 0;

	public SpriteRenderer camBackground;

	/// <summary>
	/// Per-screen background colours that Update blends camBackground toward.
	/// </summary>
	public Color titleColor;
	public Color levelSelectColor;
	public Color settingsColor;
	public Color characterColor;
	public Color creditColor;

	/// <summary>
	/// Per-screen colours that Update blends edgeImage toward.
	/// </summary>
	public Color titleEdgeColor;
	public Color levelSelectEdgeColor;
	public Color settingsEdgeColor;
	public Color characterEdgeColor;
	public Color creditEdgeColor;

	/// <summary>
	/// Update lowers startupFade's alpha by 0.25 per second, so a fully opaque overlay clears in
	/// about four seconds.
	/// </summary>
	public Image startupFade, edgeImage;

	AudioSource music;

	/// <summary>
	/// Cached music volume. Update reapplies it to the AudioSource every frame, so slider changes
	/// reach the music on the next frame.
	/// </summary>
	float volume;

	/// <summary>
	/// Start loads these from PlayerPrefs, and the matching Changed callback below saves each one
	/// back.
	/// </summary>
	public Slider musicVolSlider, masterVolSlider, crossSizeSlider, crossHueSlider, crossSatSlider, bloodSlider, tinnitusSlider, loadSlider, scStHue, scStSat, scStVal, scEnHue, scEnSat, scEnVal;
	/// <summary>
	/// Each toggle shows a stored int as on when it is above zero, and its Toggled callback stores
	/// 1 or 0.
	/// </summary>
	public Toggle simpleMusicToggle, whineToggle, windowedToggle, brutalToggle, saturationToggle, underwaterBlurToggle, reloadToggle, cameraToggle, xCrossToggle, vSyncToggle, bloomToggle, filmToggle, toneToggle, weatherToggle, lightingToggle, keyPromptToggle, seasonalToggle, scrollToggle, slowmoToggle, interpToggle;

	public AudioClip clickSound;

	/// <summary>
	/// Entry i pairs with the PlayerPrefs key "charUnlocked" plus i, which records whether that
	/// character is unlocked.
	/// </summary>
	public List<SelectableCharacter> characters; //Character select stuff
	[Header("Char select")]
	public Image charImage, wepImage;
	public GameObject newCharImg;
	public TextMeshProUGUI charName, charDesc1, charDesc2, charStartWep, levelCharName, charAim, charReload, charHealth, charMove, charUnlocked, charLung, charNotice, charJump, charRun, charKick, charSwim;
	/// <summary>
	/// Wrapped to 0..characters.Count-1 in Update. It is written to PlayerPrefs only when the
	/// selected character is unlocked.
	/// </summary>
	public int charIndex;
	public Image crossColorImage;
	public Image scarfPreview1, scarfPreview2;

	public Sprite albinoSprite;

	public GameObject advInfoTip, advInfoPanel;


	/// <summary>
	/// Changes entry 0 of the in-memory list only. Start always unlocks slot 0, so UpdateCharacter
	/// takes the unlocked branch, loads the new prefab path and saves it as "charPrefab".
	/// </summary>
	public void Albinify() //For testing and funny joke
	{
		characters[0].name = "Albino";
		characters[0].prefabPath = "Enemies/AlbinoEnemy";
		characters[0].charSprite = albinoSprite;
		characters[0].gameplayDescription = "Weak, frail and unfit for combat\nBasically hard mode";
		charIndex = 0;
		UpdateCharacter();
	}

	/// <summary>
	/// Reads the stored HSV values rather than the sliders, so each scarf callback saves its value
	/// before calling this.
	/// </summary>
	public void UpdateScarfPreview()
	{
		scarfPreview1.color = Color.HSVToRGB(PlayerPrefs.GetFloat("scStHue"), PlayerPrefs.GetFloat("scStSat"), PlayerPrefs.GetFloat("scStVal"));
		scarfPreview2.color = Color.HSVToRGB(PlayerPrefs.GetFloat("scEnHue"), PlayerPrefs.GetFloat("scEnSat"), PlayerPrefs.GetFloat("scEnVal"));

	}

	void Start()
	{
		// The flag stays set until EnterCharacterSelect clears it, so the badge shows on every
		// menu load until then.
		if (PlayerPrefs.GetInt("newChar") > 0) //New char to play?
		{
			newCharImg.SetActive(true);
		}

		// Read once here. Later unlock checks on this screen use this snapshot.
		progress = PlayerPrefs.GetInt("progress");

		// Forces slot 0 to be unlocked so that at least one character is always selectable and
		// counted.
		PlayerPrefs.SetInt("charUnlocked0", 1); //Always unlock first char
		if (string.IsNullOrEmpty(PlayerPrefs.GetString("charPrefab")))
			PlayerPrefs.SetString("charPrefab", characters[0].prefabPath);

		// Runs once: if the marker key is missing, it writes a score of 0 for every mission, which
		// UpdateLevelText shows as "--".
		if (!PlayerPrefs.HasKey("newRanks")) //For the lazy ass that didnt reset PlayerPrefs on adding mission ranks
		{
			PlayerPrefs.SetInt("newRanks", 1);

			foreach (Mission mission in MissionSelect.main.missions) //Sets default ranks to 0
			{
				PlayerPrefs.SetInt(mission.sceneName + "score", 0);
			}
		}

		// Shows mission 0 first. If a preferred level was stored, the branch below redraws the
		// text.
		UpdateLevelText();

		titleRect = title.GetComponent<RectTransform>();
		levelRect = levelSelect.GetComponent<RectTransform>();
		settingsRect = settings.GetComponent<RectTransform>();
		characterRect = characterObj.GetComponent<RectTransform>();
		creditRect = credits.GetComponent<RectTransform>();

		// Time.deltaTime is scaled by timeScale, so the panel and colour blending in Update would
		// not move at 0.
		Time.timeScale = 1;

		// A non-zero "levelPref" opens level select on that mission and is then cleared, so it
		// applies to one load only. Index 0 cannot be requested this way because 0 means none.
		if (PlayerPrefs.GetInt("levelPref") != 0)
		{
			EnterLevelSelect();
			curIndex = PlayerPrefs.GetInt("levelPref");
			UpdateLevelText();
			PlayerPrefs.SetInt("levelPref", 0);
		}

		Cursor.visible = true;

		// Each default below is written only when its key is missing, so the player's earlier
		// choices are kept.
		if (!PlayerPrefs.HasKey("musicVol"))
			PlayerPrefs.SetFloat("musicVol", 0.7f);

		if (!PlayerPrefs.HasKey("bloodAmt"))
			PlayerPrefs.SetInt("bloodAmt", 90);


		if (!PlayerPrefs.HasKey("masterVol"))
			PlayerPrefs.SetFloat("masterVol", 0.5f);


		if (!PlayerPrefs.HasKey("whines"))
			PlayerPrefs.SetInt("whines", 1);


		// Written every time rather than only when missing, so this option starts on at each menu
		// load.
		PlayerPrefs.SetInt("simpleMusic", 1);

			

		if (!PlayerPrefs.HasKey("borderless"))
			PlayerPrefs.SetInt("borderless", 1);


		if (!PlayerPrefs.HasKey("underBlur"))
			PlayerPrefs.SetInt("underBlur", 1);


		if (!PlayerPrefs.HasKey("saturation"))
			PlayerPrefs.SetInt("saturation", 1);


		if (!PlayerPrefs.HasKey("autoReload"))
			PlayerPrefs.SetInt("autoReload", 1);


		if (!PlayerPrefs.HasKey("crossSize"))
			PlayerPrefs.SetInt("crossSize", 10);


		if (!PlayerPrefs.HasKey("bloom"))
			PlayerPrefs.SetInt("bloom", 1);


		if (!PlayerPrefs.HasKey("filmGrain"))
			PlayerPrefs.SetInt("filmGrain", 1);


		if (!PlayerPrefs.HasKey("toneMapping"))
			PlayerPrefs.SetInt("toneMapping", 1);

			


		if (!PlayerPrefs.HasKey("keyPrompts"))
			PlayerPrefs.SetInt("keyPrompts", 1);


		if (!PlayerPrefs.HasKey("seasonalHats"))
			PlayerPrefs.SetInt("seasonalHats", 1);


		if (!PlayerPrefs.HasKey("scrollSwap"))
			PlayerPrefs.SetInt("scrollSwap", 1);


		if (!PlayerPrefs.HasKey("slowmo"))
			PlayerPrefs.SetInt("slowmo", 1);


		if (!PlayerPrefs.HasKey("tinnitus"))
			PlayerPrefs.SetFloat("tinnitus", 1f);
		

		if (!PlayerPrefs.HasKey("loadDistance"))
			PlayerPrefs.SetFloat("loadDistance", 1800);


		if (!PlayerPrefs.HasKey("interp"))
			PlayerPrefs.SetInt("interp", 1);


		// Only the first scarf key is checked, and all six scarf values are seeded together when
		// it is missing.
		if (!PlayerPrefs.HasKey("scStHue")) //Scarf default colours SPECIAL CASE
		{
			PlayerPrefs.SetFloat("scStHue", 0.9805555f);
			PlayerPrefs.SetFloat("scStSat", 0.71f);
			PlayerPrefs.SetFloat("scStVal", 0.85f);

			PlayerPrefs.SetFloat("scEnHue", 0);
			PlayerPrefs.SetFloat("scEnSat", 0.8f);
			PlayerPrefs.SetFloat("scEnVal", 0.68f);
		}



		// Stored music volume goes to both the slider and the cached field that Update applies.
		volume = PlayerPrefs.GetFloat("musicVol");
		musicVolSlider.value = volume;

		music = GetComponent<AudioSource>();
		music.volume = volume;

		// Master volume takes effect at once through AudioListener and is mirrored on its slider.
		AudioListener.volume = PlayerPrefs.GetFloat("masterVol");
		masterVolSlider.value = PlayerPrefs.GetFloat("masterVol");

		// Keys that are never given a default ("difficulty", "simpleCam", "xCross", "vSync",
		// "weather", "lighting") read as 0, so those toggles start off.
		whineToggle.isOn = PlayerPrefs.GetInt("whines") > 0;

		simpleMusicToggle.isOn = PlayerPrefs.GetInt("simpleMusic") > 0;

		windowedToggle.isOn = PlayerPrefs.GetInt("borderless") > 0;

		brutalToggle.isOn = PlayerPrefs.GetInt("difficulty") > 0;

		saturationToggle.isOn = PlayerPrefs.GetInt("saturation") > 0;

		underwaterBlurToggle.isOn = PlayerPrefs.GetInt("underBlur") > 0;

		reloadToggle.isOn = PlayerPrefs.GetInt("autoReload") > 0;

		cameraToggle.isOn = PlayerPrefs.GetInt("simpleCam") > 0;

		xCrossToggle.isOn = PlayerPrefs.GetInt("xCross") > 0;


		vSyncToggle.isOn = PlayerPrefs.GetInt("vSync") > 0;

		bloomToggle.isOn = PlayerPrefs.GetInt("bloom") > 0;
		filmToggle.isOn = PlayerPrefs.GetInt("filmGrain") > 0;
		toneToggle.isOn = PlayerPrefs.GetInt("toneMapping") > 0;
		weatherToggle.isOn = PlayerPrefs.GetInt("weather") > 0;
		lightingToggle.isOn = PlayerPrefs.GetInt("lighting") > 0;

		keyPromptToggle.isOn = PlayerPrefs.GetInt("keyPrompts") > 0;
		seasonalToggle.isOn = PlayerPrefs.GetInt("seasonalHats") > 0;
		scrollToggle.isOn = PlayerPrefs.GetInt("scrollSwap") > 0;
		slowmoToggle.isOn = PlayerPrefs.GetInt("slowmo") > 0;
		interpToggle.isOn = PlayerPrefs.GetInt("interp") > 0;

		// The crosshair hue and saturation have no defaults and read as 0. The indicator then
		// shows HSVToRGB(0, 0, 1), which is white.
		crossSizeSlider.value = PlayerPrefs.GetInt("crossSize");
		crossHueSlider.value = PlayerPrefs.GetFloat("crossHue");
		crossSatSlider.value = PlayerPrefs.GetFloat("crossSat");

		tinnitusSlider.value = PlayerPrefs.GetFloat("tinnitus");

		scStHue.value = PlayerPrefs.GetFloat("scStHue");
		scStSat.value = PlayerPrefs.GetFloat("scStSat");
		scStVal.value = PlayerPrefs.GetFloat("scStVal");

		scEnHue.value = PlayerPrefs.GetFloat("scEnHue");
		scEnSat.value = PlayerPrefs.GetFloat("scEnSat");
		scEnVal.value = PlayerPrefs.GetFloat("scEnVal");

		loadSlider.value = PlayerPrefs.GetFloat("loadDistance");

		bloodSlider.value = PlayerPrefs.GetInt("bloodAmt");

		// Borderless uses a full-screen window at the desktop resolution. Otherwise exclusive mode
		// is applied, and the switch is skipped when already in exclusive mode.
		if (windowedToggle.isOn)
		{
			Screen.SetResolution(Display.main.systemWidth, Display.main.systemHeight, FullScreenMode.FullScreenWindow);
		}
		else
		{
			if (Screen.fullScreenMode != FullScreenMode.ExclusiveFullScreen)
				Screen.SetResolution(Display.main.systemWidth, Display.main.systemHeight, FullScreenMode.ExclusiveFullScreen);
		}


		// Sets the mixer's Pitch to timeScale, which is 1 after the reset above.
		ResourceManager.main.mixer.audioMixer.SetFloat("Pitch", Time.timeScale); //Reset pitch just in case

		// UpdateCharacter indexes characters with this value, so a stored index must stay below
		// characters.Count.
		charIndex = PlayerPrefs.GetInt("charIndex"); //update char select stuff
		UpdateCharacter();

		// Writes 22000 to the mixer's exposed Cutoff parameter on every menu load.
		ResourceManager.main.mixer.audioMixer.SetFloat("Cutoff", 22000);
		// Counts the set unlock flags for the "unlocked/total species" label, for example 3 of 8
		// gives "3/8 species unlocked".
		int unlockedChars = 0;
		for (int i = 0; i < characters.Count; i++) //check how many chars are unlocked
		{
			if (PlayerPrefs.GetInt("charUnlocked" + i.ToString()) > 0)
			{
				unlockedChars++;
			}
		}

		// The sliders already hold the stored values here, so the indicator and scarf previews
		// match the settings.
		UpdateCrosshairColorIndicator();
		UpdateScarfPreview();

		charUnlocked.text = unlockedChars.ToString() + "/" + characters.Count.ToString() + " species unlocked";
	}

	public void ToLevelEditor()
	{
		SceneLoader.main.LoadScene("LevelEditor");
	}

	/// <summary>
	/// Returns a TextMeshPro rich-text colour tag that is never closed: above 100 gives green,
	/// exactly 100 gives no tag, anything lower gives red. For example, 120 gives green and 85
	/// gives red.
	/// </summary>
	public string ColorNum(float num)
	{
		if (num > 100)
		{
			return "<color=\"green\">";
		}
		else
		{
			if (num == 100)
			{
				return "";
			}
			else
				return "<color=\"red\">";
		}
	}

	/// <summary>
	/// Mirror of ColorNum for stats where lower is better: 80 gives green and 130 gives red.
	/// </summary>
	public string ColorNumInverse(float num)
	{
		if (num < 100)
		{
			return "<color=\"green\">";
		}
		else
		{
			if (num == 100)
			{
				return "";
			}
			else
				return "<color=\"red\">";
		}
	}

	/// <summary>
	/// For an unlocked character, it loads the prefab from Resources on every call, reads the stats
	/// from its BodyScript and saves the selection. For a locked character, it shows placeholders
	/// and saves nothing. The sprite is set in both cases and tinted black when locked.
	/// </summary>
	public void UpdateCharacter() //update char select stuff
	{
		if (PlayerPrefs.GetInt("charUnlocked" + charIndex.ToString()) > 0) //character unlocked
		{
			// prefabPath must name a prefab under a Resources folder with a BodyScript somewhere
			// in its hierarchy, and desiredStartWep must be set.
			BodyScript body = Resources.Load<GameObject>(characters[charIndex].prefabPath).GetComponentInChildren<BodyScript>();
			charImage.color = Color.white;
			charName.text = characters[charIndex].name;
			charDesc1.text = characters[charIndex].loreDescription;
			charDesc2.text = characters[charIndex].gameplayDescription;

			charStartWep.text = body.desiredStartWep.name;

			// Saved only in this branch, so browsing onto a locked character keeps the last
			// unlocked choice as the one used.
			PlayerPrefs.SetInt("charIndex", charIndex);
			PlayerPrefs.SetString("charPrefab", characters[charIndex].prefabPath);

			levelCharName.text = "Species: " + characters[charIndex].name;

			wepImage.color = Color.white;

			// Multipliers become whole percentages. For example, aimSpeedMult 1.15 gives 115,
			// shown green as "115%".
			float percentage = Mathf.Round(body.aimSpeedMult * 100);
			charAim.text = "Aim speed: " + ColorNum(percentage) + percentage + "%";
			percentage = Mathf.Round(body.reloadSpeedMult * 100);
			charReload.text = "Reload speed: " + ColorNum(percentage) + percentage + "%";
			// Speed is compared to a base of 7. For example, maxSpeed 8.4 gives 8.4 / 7 * 100 =
			// 120%.
			percentage = Mathf.Round((body.maxSpeed / 7) * 100);
			charMove.text = "Move speed: " + ColorNum(percentage) + percentage + "%";  //7 is base speed
			// Health is doubled and shown without a percent sign. Health 50 gives 100 with no tag,
			// and 40 gives 80 in red.
			percentage = Mathf.Round(body.health * 2); //2 is base health
			charHealth.text = "Health: " + ColorNum(percentage) + percentage;
			// Uses the inverse because lower oxygen use means more capacity. For example,
			// oxygenUseMult 0.8 gives 125%.
			percentage = Mathf.Round((1 / body.oxygenUseMult) * 100);
			charLung.text = "Lung capacity: " + ColorNum(percentage) + percentage + "%";
			percentage = Mathf.Round(body.susnessMult * 100);
			charNotice.text = "Noticeability: " + ColorNumInverse(percentage) + percentage + "%";
			// Jump force is used raw, so only a force of exactly 100 reads as neutral.
			percentage = Mathf.Round(body.jumpForce);
			charJump.text = "Jump force: " + ColorNum(percentage) + percentage + "%";
			// Run force is divided by 2.5, so a runForce of 250 shows as 100%.
			percentage = Mathf.Round(body.runForce / 2.5f);
			charRun.text = "Run force: " + ColorNum(percentage) + percentage + "%";
			percentage = Mathf.Round(body.kickForce * 100);
			charKick.text = "Kick damage: " + ColorNum(percentage) + percentage + "%";
			percentage = Mathf.Round(body.swimSpeed * 100);
			charSwim.text = "Swim speed: " + ColorNum(percentage) + percentage + "%";
			wepImage.sprite = body.desiredStartWep.sprite;
			wepImage.SetNativeSize();

			// The component checks run on the BodyScript's own GameObject. The text is replaced
			// with a forced green tag, since 101 is above 100.
			if (body.GetComponent<SharkEnemy>()) //toggle gills symbols
			{
				charLung.text = ColorNum(101) + "Has gills";
				charSwim.text = ColorNum(101) + "Fast swimmer";
			}

			if (body.GetComponent<CarverCamo>())
			{
				charNotice.text = ColorNum(101) + "Cloak varies";
			}

		}
		else //locked char
		{
			charImage.color = Color.black;
			charName.text = "???";
			charDesc1.text = "???";
			charDesc2.text = "Swap into this character to unlock them";
			charStartWep.text = "???";
			charAim.text = "???";
			charReload.text = "???";
			charMove.text = "???";
			charHealth.text = "???";
			charLung.text = "???";
			charNotice.text = "???";
			charJump.text = "???";
			charRun.text = "???";
			charKick.text = "???";
			charSwim.text = "???";
			wepImage.color = Color.clear;
		}

		// Runs for both branches, so locked characters still show their sprite as a black
		// silhouette.
		charImage.sprite = characters[charIndex].charSprite;
	}

	/// <summary>
	/// Each frame: Escape back-navigation, A/D browsing, Space actions, panel and colour blending,
	/// the startup fade and the music volume.
	/// </summary>
	void Update()
	{
		// Character select backs out to level select. Every other non-title screen backs out to
		// the title.
		if (Input.GetKeyDown(KeyCode.Escape) && currentScreen != 0) //if escape not in title
		{
			if (currentScreen != 3) //if escape not in charselect
				EnterTitle();
			else //go back to level select from charselect
				EnterLevelSelect();
		}

		if (currentScreen == 1) //if level select
		{
			if (Input.GetKeyDown(KeyCode.D))
			{
				curIndex++;
				// Wraps around. With 10 missions, D on index 9 goes to 0, and A on index 0 goes to
				// 9.
				if (curIndex >= MissionSelect.main.missions.Count)
				{
					curIndex = 0;
				}
				UpdateLevelText();

				Sound.Play(clickSound, Vector2.zero, true, false, null, 1f, 1f); //play sound if changed
			}
			if (Input.GetKeyDown(KeyCode.A))
			{
				curIndex--;
				if (curIndex < 0)
				{
					curIndex = MissionSelect.main.missions.Count - 1;
				}
				UpdateLevelText();

				Sound.Play(clickSound, Vector2.zero, true, false, null, 1f, 1f);
			}
		}
		else if (currentScreen == 3) //char select
		{
			if (Input.GetKeyDown(KeyCode.D))
			{
				charIndex++;
				// Same wraparound over the characters list, with a redraw and a click sound.
				if (charIndex >= characters.Count)
				{
					charIndex = 0;
				}
				UpdateCharacter();

				Sound.Play(clickSound, Vector2.zero, true, false, null, 1f, 1f);
			}
			if (Input.GetKeyDown(KeyCode.A))
			{
				charIndex--;
				if (charIndex < 0)
				{
					charIndex = characters.Count - 1;
				}
				UpdateCharacter();

				Sound.Play(clickSound, Vector2.zero, true, false, null, 1f, 1f);
			}
		}

		// Whether the mission is locked is left to TryLoadMission. This screen only passes the
		// index.
		if (Input.GetKeyDown(KeyCode.Space) && currentScreen == 1) //if level select, start game with currently selected level
		{
			Sound.Play(clickSound, Vector2.zero, true, false, null, 1f, 1f);

			MissionSelect.main.TryLoadMission(curIndex);
		}

		// Shows the advanced info panel. Nothing in this class hides it again.
		if (Input.GetKeyDown(KeyCode.Space) && currentScreen == 3) //if char select, show advanced info
		{
			advInfoPanel.SetActive(true);
			advInfoTip.SetActive(false);
		}

		// The active panel blends to the origin and the others to 1.5 screen heights or widths
		// off-screen. A factor of 8 * deltaTime at 60 fps covers about 13% of the remaining
		// distance each frame. Colours blend at half that rate.
		if (currentScreen == 0) //title screen
		{
			titleRect.anchoredPosition = Vector3.Lerp(titleRect.anchoredPosition, Vector3.zero, 8 * Time.deltaTime);
			levelRect.anchoredPosition = Vector3.Lerp(levelRect.anchoredPosition, Vector3.zero + Vector3.up * Screen.height * 1.5f, 8 * Time.deltaTime);
			characterRect.anchoredPosition = Vector3.Lerp(characterRect.anchoredPosition, Vector3.zero + Vector3.up * Screen.height * 1.5f, 8 * Time.deltaTime);
			settingsRect.anchoredPosition = Vector3.Lerp(settingsRect.anchoredPosition, Vector3.zero - Vector3.up * Screen.height * 1.5f, 8 * Time.deltaTime);
			creditRect.anchoredPosition = Vector3.Lerp(creditRect.anchoredPosition, Vector3.zero + Vector3.right * Screen.width * 1.5f, 8 * Time.deltaTime);
			camBackground.color = Color.Lerp(camBackground.color, titleColor, 4 * Time.deltaTime);
			edgeImage.color = Color.Lerp(edgeImage.color, titleEdgeColor, 4 * Time.deltaTime);
		}
		else if (currentScreen == 1) //level select
		{
			titleRect.anchoredPosition = Vector3.Lerp(titleRect.anchoredPosition, Vector3.zero - Vector3.up * Screen.height * 1.5f, 8 * Time.deltaTime);
			levelRect.anchoredPosition = Vector3.Lerp(levelRect.anchoredPosition, Vector3.zero, 8 * Time.deltaTime);
			characterRect.anchoredPosition = Vector3.Lerp(characterRect.anchoredPosition, Vector3.zero + Vector3.up * Screen.height * 1.5f, 8 * Time.deltaTime);
			settingsRect.anchoredPosition = Vector3.Lerp(settingsRect.anchoredPosition, Vector3.zero - Vector3.up * Screen.height * 1.5f, 8 * Time.deltaTime);
			creditRect.anchoredPosition = Vector3.Lerp(creditRect.anchoredPosition, Vector3.zero + Vector3.right * Screen.width * 1.5f, 8 * Time.deltaTime);
			camBackground.color = Color.Lerp(camBackground.color, levelSelectColor, 4 * Time.deltaTime);
			edgeImage.color = Color.Lerp(edgeImage.color, levelSelectEdgeColor, 4 * Time.deltaTime);
		}
		else if (currentScreen == 2) //settings
		{
			titleRect.anchoredPosition = Vector3.Lerp(titleRect.anchoredPosition, Vector3.zero + Vector3.up * Screen.height * 1.5f, 8 * Time.deltaTime);
			levelRect.anchoredPosition = Vector3.Lerp(levelRect.anchoredPosition, Vector3.zero + Vector3.up * Screen.height * 1.5f, 8 * Time.deltaTime);
			characterRect.anchoredPosition = Vector3.Lerp(characterRect.anchoredPosition, Vector3.zero + Vector3.up * Screen.height * 1.5f, 8 * Time.deltaTime);
			settingsRect.anchoredPosition = Vector3.Lerp(settingsRect.anchoredPosition, Vector3.zero, 8 * Time.deltaTime);
			creditRect.anchoredPosition = Vector3.Lerp(creditRect.anchoredPosition, Vector3.zero + Vector3.right * Screen.width * 1.5f, 8 * Time.deltaTime);
			camBackground.color = Color.Lerp(camBackground.color, settingsColor, 4 * Time.deltaTime);
			edgeImage.color = Color.Lerp(edgeImage.color, settingsEdgeColor, 4 * Time.deltaTime);
		}
		else if (currentScreen == 3) //character select
		{
			titleRect.anchoredPosition = Vector3.Lerp(titleRect.anchoredPosition, Vector3.zero - Vector3.up * Screen.height * 1.5f, 8 * Time.deltaTime);
			levelRect.anchoredPosition = Vector3.Lerp(levelRect.anchoredPosition, Vector3.zero - Vector3.up * Screen.height * 1.5f, 8 * Time.deltaTime);
			characterRect.anchoredPosition = Vector3.Lerp(characterRect.anchoredPosition, Vector3.zero, 8 * Time.deltaTime);
			settingsRect.anchoredPosition = Vector3.Lerp(settingsRect.anchoredPosition, Vector3.zero - Vector3.up * Screen.height * 1.5f, 8 * Time.deltaTime);
			creditRect.anchoredPosition = Vector3.Lerp(creditRect.anchoredPosition, Vector3.zero + Vector3.right * Screen.width * 1.5f, 8 * Time.deltaTime);
			camBackground.color = Color.Lerp(camBackground.color, characterColor, 4 * Time.deltaTime);
			edgeImage.color = Color.Lerp(edgeImage.color, characterEdgeColor, 4 * Time.deltaTime);
		} else if (currentScreen == 4) //credits
		{
			// On the credits screen, the title leaves to the left while credits come in from the
			// right, where they wait on every other screen.
			titleRect.anchoredPosition = Vector3.Lerp(titleRect.anchoredPosition, Vector3.zero - Vector3.right * Screen.width * 1.5f, 8 * Time.deltaTime);
			levelRect.anchoredPosition = Vector3.Lerp(levelRect.anchoredPosition, Vector3.zero + Vector3.up * Screen.height * 1.5f, 8 * Time.deltaTime);
			characterRect.anchoredPosition = Vector3.Lerp(characterRect.anchoredPosition, Vector3.zero + Vector3.up * Screen.height * 1.5f, 8 * Time.deltaTime);
			settingsRect.anchoredPosition = Vector3.Lerp(settingsRect.anchoredPosition, Vector3.zero - Vector3.up * Screen.height * 1.5f, 8 * Time.deltaTime);
			creditRect.anchoredPosition = Vector3.Lerp(creditRect.anchoredPosition, Vector3.zero, 8 * Time.deltaTime);
			camBackground.color = Color.Lerp(camBackground.color, creditColor, 4 * Time.deltaTime);
			edgeImage.color = Color.Lerp(edgeImage.color, creditEdgeColor, 4 * Time.deltaTime);
		}

		// Keeps subtracting every frame, so after the fade ends the alpha keeps falling below
		// zero.
		startupFade.color = new Color(startupFade.color.r, startupFade.color.g, startupFade.color.b, startupFade.color.a - Time.deltaTime * 0.25f); //smooth start
		music.volume = volume;


		// Space is also read above, so on level select the same press also calls TryLoadMission
		// before this runs.
		if (Input.GetKey(KeyCode.RightShift) && Input.GetKeyDown(KeyCode.Space)) //hehe
		{
			Albinify();
			EnterCharacterSelect();
		}
	}

	/// <summary>
	/// In a built player, this clears progress and the first 16 unlock flags and resets the
	/// selection to character 0. In the editor, it sets progress to 999 and unlocks those 16 slots
	/// instead. Either way it then loads the "LevelSelect" scene, whose Start unlocks slot 0 again.
	/// </summary>
	public void ResetProgress()
	{
		if (!Application.isEditor)
		{
			PlayerPrefs.SetInt("progress", 0);
			for (int i = 0; i < 16; i++)
			{
				PlayerPrefs.SetInt("charUnlocked" + i.ToString(), 0);
			}
			PlayerPrefs.SetInt("charIndex", 0);
			PlayerPrefs.SetString("charPrefab", characters[0].prefabPath);
		}
		else
		{
			PlayerPrefs.SetInt("progress", 999);
			for (int i = 0; i < 16; i++)
			{
				PlayerPrefs.SetInt("charUnlocked" + i.ToString(), 1);
			}
		}
		SceneManager.LoadScene("LevelSelect");
	}
	/// <summary>
	/// The Enter methods only change currentScreen. Update's blending then carries out the visible
	/// transition.
	/// </summary>
	public void EnterLevelSelect() //update screens
	{
		currentScreen = 1;
	}

	public void EnterTitle()
	{
		currentScreen = 0;
	}

	public void EnterSettings()
	{
		currentScreen = 2;
	}

	public void EnterCredits()
	{
		currentScreen = 4;
	}

	/// <summary>
	/// Opening character select clears the stored new-character flag and hides the badge.
	/// </summary>
	public void EnterCharacterSelect()
	{
		currentScreen = 3;

		PlayerPrefs.SetInt("newChar", 0);
		newCharImg.SetActive(false);
	}

	public void ExitGame()
	{
		Application.Quit();
	}

	/// <summary>
	/// Stores the value. The music picks it up through the cached field on the next Update.
	/// </summary>
	public void MusicVolumeChanged()
	{
		volume = musicVolSlider.value;
		PlayerPrefs.SetFloat("musicVol", volume);
	}

	/// <summary>
	/// Unlike music volume, this is applied at once through AudioListener.
	/// </summary>
	public void MasterVolumeChanged()
	{
		AudioListener.volume = masterVolSlider.value;
		PlayerPrefs.SetFloat("masterVol", masterVolSlider.value);
	}

	public void TinnitusVolumeChanged()
	{
		PlayerPrefs.SetFloat("tinnitus", tinnitusSlider.value);
	}

	public void LoadDistChanged()
	{
		PlayerPrefs.SetFloat("loadDistance", loadSlider.value);
	}

	/// <summary>
	/// Stored as a whole number, so a slider value of 10.6 is saved as 11.
	/// </summary>
	public void CrossSizeChanged()
	{
		PlayerPrefs.SetInt("crossSize", Mathf.RoundToInt(crossSizeSlider.value));
	}

	public void BloodChanged()
	{
		// Rounded the same way before it is stored as an int.
		PlayerPrefs.SetInt("bloodAmt", Mathf.RoundToInt(bloodSlider.value));
	}

	/// <summary>
	/// Saves the value, then refreshes the indicator, which reads the sliders directly.
	/// </summary>
	public void CrossHueChanged()
	{
		PlayerPrefs.SetFloat("crossHue", crossHueSlider.value);
		UpdateCrosshairColorIndicator();
	}

	public void CrossSatChanged()
	{
		PlayerPrefs.SetFloat("crossSat", crossSatSlider.value);
		UpdateCrosshairColorIndicator();
	}

	/// <summary>
	/// The six scarf callbacks save first because UpdateScarfPreview reads from PlayerPrefs.
	/// </summary>
	public void ScStHueChanged()
	{
		PlayerPrefs.SetFloat("scStHue", scStHue.value);
		UpdateScarfPreview();
	}

	public void ScStSatChanged()
	{
		PlayerPrefs.SetFloat("scStSat", scStSat.value);
		UpdateScarfPreview();
	}

	public void ScStValChanged()
	{
		PlayerPrefs.SetFloat("scStVal", scStVal.value);
		UpdateScarfPreview();
	}

	public void ScEnHueChanged()
	{
		PlayerPrefs.SetFloat("scEnHue", scEnHue.value);
		UpdateScarfPreview();
	}

	public void ScEnSatChanged()
	{
		PlayerPrefs.SetFloat("scEnSat", scEnSat.value);
		UpdateScarfPreview();
	}

	public void ScEnValChanged()
	{
		PlayerPrefs.SetFloat("scEnVal", scEnVal.value);
		UpdateScarfPreview();
	}

	public void UpdateCrosshairColorIndicator()
	{
		crossColorImage.color = Color.HSVToRGB(crossHueSlider.value, crossSatSlider.value, 1);
	}

	/// <summary>
	/// Convert.ToInt32 stores true as 1 and false as 0, which Start reads back with a
	/// greater-than-zero test.
	/// </summary>
	public void WhinesToggled()
	{
		PlayerPrefs.SetInt("whines", Convert.ToInt32(whineToggle.isOn));
	}

	public void BloomToggled()
	{
		PlayerPrefs.SetInt("bloom", Convert.ToInt32(bloomToggle.isOn));
	}

	public void FilmToggled()
	{
		PlayerPrefs.SetInt("filmGrain", Convert.ToInt32(filmToggle.isOn));
	}

	public void ToneToggled()
	{
		PlayerPrefs.SetInt("toneMapping", Convert.ToInt32(toneToggle.isOn));
	}

	public void XCrossToggled()
	{
		PlayerPrefs.SetInt("xCross", Convert.ToInt32(xCrossToggle.isOn));
	}

	public void VSyncToggled()
	{
		PlayerPrefs.SetInt("vSync", Convert.ToInt32(vSyncToggle.isOn));
	}

	public void SlowmoToggled()
	{
		PlayerPrefs.SetInt("slowmo", Convert.ToInt32(slowmoToggle.isOn));
	}

	public void SaturationToggled()
	{
		PlayerPrefs.SetInt("saturation", Convert.ToInt32(saturationToggle.isOn));
	}

	public void UnderBlurToggled()
	{
		PlayerPrefs.SetInt("underBlur", Convert.ToInt32(underwaterBlurToggle.isOn));
	}

	public void SimpleMusicToggled()
	{
		PlayerPrefs.SetInt("simpleMusic", Convert.ToInt32(simpleMusicToggle.isOn));
	}

	public void WeatherToggled()
	{
		PlayerPrefs.SetInt("weather", Convert.ToInt32(weatherToggle.isOn));
	}

	public void LightingToggled()
	{
		PlayerPrefs.SetInt("lighting", Convert.ToInt32(lightingToggle.isOn));
	}

	/// <summary>
	/// This toggle is stored under the key "difficulty", which is the key Start reads it back from.
	/// </summary>
	public void BrutalModeToggled()
	{
		PlayerPrefs.SetInt("difficulty", Convert.ToInt32(brutalToggle.isOn));
	}

	public void AutoReloadToggled()
	{
		PlayerPrefs.SetInt("autoReload", Convert.ToInt32(reloadToggle.isOn));
	}

	public void CameraToggled()
	{
		PlayerPrefs.SetInt("simpleCam", Convert.ToInt32(cameraToggle.isOn));
	}

	public void InterpToggled()
	{
		PlayerPrefs.SetInt("interp", Convert.ToInt32(interpToggle.isOn));
	}

	public void KeyPromptsToggled()
	{
		PlayerPrefs.SetInt("keyPrompts", Convert.ToInt32(keyPromptToggle.isOn));
	}

	public void SeasonalToggled()
	{
		PlayerPrefs.SetInt("seasonalHats", Convert.ToInt32(seasonalToggle.isOn));
	}

	public void ScrollToggled()
	{
		PlayerPrefs.SetInt("scrollSwap", Convert.ToInt32(scrollToggle.isOn));
	}
	/// <summary>
	/// Same mode choice as in Start, except that exclusive mode is applied even when it is already
	/// active.
	/// </summary>
	public void FullscreenToggled()
	{
		PlayerPrefs.SetInt("borderless", Convert.ToInt32(windowedToggle.isOn));
		if (windowedToggle.isOn)
		{
			Screen.SetResolution(Display.main.systemWidth, Display.main.systemHeight, FullScreenMode.FullScreenWindow);
		}
		else
		{
			Screen.SetResolution(Display.main.systemWidth, Display.main.systemHeight, FullScreenMode.ExclusiveFullScreen);
		}
	}

	/// <summary>
	/// Neighbour slots do not wrap, unlike navigation: at the first mission the previous slot is
	/// blank, and at the last the next slot is blank. Numbers are shown from 1, so index 0 shows
	/// "1". A mission counts as locked when progress is below its progressReq. Locked neighbours
	/// are red at half alpha, and a locked current mission hides its description.
	/// </summary>
	public void UpdateLevelText()
	{
		curName.text = MissionSelect.main.missions[curIndex].name;
		curNum.text = (curIndex + 1).ToString();

		if (curIndex > 0)
		{
			prevName.text = MissionSelect.main.missions[curIndex - 1].name;
			prevNum.text = curIndex.ToString();
			if (progress >= MissionSelect.main.missions[curIndex - 1].progressReq)
			{
				prevName.color = new Color(1,1,1,0.5f);
			}
			else
			{
				prevName.color = new Color(1, 0, 0, 0.5f);
			}
		}
		else
		{
			prevName.text = "";
			prevNum.text = "";
		}


		// Count - 1 is the last valid index, so the next slot only fills when another mission
		// follows.
		if (curIndex < MissionSelect.main.missions.Count - 1)
		{
			nextName.text = MissionSelect.main.missions[curIndex + 1].name;
			nextNum.text = (curIndex + 2).ToString();
			if (progress >= MissionSelect.main.missions[curIndex + 1].progressReq)
			{
				nextName.color = new Color(1, 1, 1, 0.5f);
			}
			else
			{
				nextName.color = new Color(1, 0, 0, 0.5f);
			}
		}
		else
		{
			nextName.text = "";
			nextNum.text = "";
		}

		//desc and start text
		if (progress >= MissionSelect.main.missions[curIndex].progressReq)
		{
			// Unlocked current missions show the start prompt and their real description.
			curName.color = Color.white;
			startText.text = "Press SPACE to start";
			description.text = MissionSelect.main.missions[curIndex].description;
		}
		else
		{
			curName.color = Color.red;
			startText.text = "Mission locked\nComplete the previous mission to unlock";
			description.text = "???";
		}

		// Scores are stored as rank + 1, with 0 meaning unranked. A stored 3 shows IntToRank(2) in
		// rankColors[2].
		int score = PlayerPrefs.GetInt(MissionSelect.main.missions[curIndex].sceneName + "score");
		if (score > 0)
		{
			rankText.text = MissionManager.IntToRank(score - 1);
			rankText.color = rankColors[score - 1];
		}
		else
		{
			rankText.text = "--";
			rankText.color = new Color(1,1,1,0.25f);
		}
	}
}

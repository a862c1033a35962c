/*
 * Acts as the loading screen across scene changes, registered in main. LoadScene starts the Load
 * coroutine only when no load is running. Load picks an icon and a tip, waits for Update to fade
 * the overlay fully in, and loads the scene asynchronously while easing the progress bar. It can
 * then swap materials and fonts across the scene, sets a chapter banner from mission progress, and
 * clears isLoading so Update fades the overlay back out. LateUpdate keeps a smoothed FPS readout.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
public class SceneLoader : MonoBehaviour
{
	public static SceneLoader main;

	private float fadeAmount;

	public bool isLoading;

	public Image fadeImage;

	public Image iconImage;

	public Image progressImage;

	private float origIconY;

	public string levelEditString;

	public bool hadEditorWarning;

	public Sprite[] iconSprites;

	public TextMeshProUGUI loadingTip;

	public string[] loadingTips;

	private float tipOpacity;

	public bool didRoza;

	public Sprite rozaWink;

	public Material rozaMaterial;

	public Material rozaUnlit;

	public TMP_FontAsset rozaFontAsset;

	public TextMeshProUGUI chapterText;

	public int lastChapter = -1;

	private float chapterShowTime;

	private float fps;

	public TextMeshProUGUI fpsText;

	private void Awake()
	{
		main = this;
	}

	private void Start()
	{
		Object.DontDestroyOnLoad(this.gameObject);
		origIconY = iconImage.rectTransform.anchoredPosition.y;
	}

	private void Update()
	{
		if (!isLoading)
		{
			float frameTime = Time.unscaledDeltaTime;
			// Each frame removes at most 0.1 of fade, so a long load frame cannot skip the
			// fade-out, which takes at least one second.
			if (frameTime > 0.1f)
			{
				frameTime = 0.1f;
			}
			fadeAmount -= frameTime;
			// After loading, the bar eases up to full while the overlay fades.
			progressImage.fillAmount = Mathf.Lerp(progressImage.fillAmount, 1f, 8f * Time.unscaledDeltaTime);
		}
		else
		{
			// At 2.25 per second, fading in from 0 to 1 takes about 0.44 seconds.
			fadeAmount += Time.unscaledDeltaTime * 2.25f;
		}
		fadeAmount = Mathf.Clamp01(fadeAmount);
		fadeImage.color = new Color(0f, 0f, 0f, fadeAmount);
		iconImage.color = new Color(1f, 1f, 1f, fadeAmount);
		progressImage.color = new Color(1f, 1f, 1f, fadeAmount);
		loadingTip.color = new Color(1f, 1f, 1f, tipOpacity);
		// The tip fades by 0.25 per second of scaled time but never drops below the overlay's
		// opacity, so it can stay visible up to four seconds after the overlay is gone.
		tipOpacity -= Time.deltaTime * 0.25f;
		if (tipOpacity < fadeAmount)
		{
			tipOpacity = fadeAmount;
		}
		chapterShowTime -= Time.unscaledDeltaTime;
		// With chapterShowTime set to 6, alpha stays at 1 or above for four seconds and fades out
		// over the last two.
		chapterText.color = new Color(1f, 1f, 1f, chapterShowTime * 0.5f);
	}

	private void LateUpdate()
	{
		// The FPS value eases toward the current frame rate, giving a steady readout instead of
		// per-frame jitter.
		fps = Mathf.Lerp(fps, 1f / Time.unscaledDeltaTime, Time.unscaledDeltaTime * 6f);
		fpsText.text = Mathf.RoundToInt(fps) + "FPS";
	}

	public void LoadScene(string scene)
	{
		if (!isLoading)
		{
			this.StartCoroutine("Load", scene);
		}
	}

	private IEnumerator Load(string scene)
	{
		isLoading = true;
		if (!didRoza)
		{
			iconImage.sprite = iconSprites[Random.Range(0, iconSprites.Length)];
		}
		else
		{
			iconImage.sprite = rozaWink;
		}
		iconImage.SetNativeSize();
		loadingTip.text = loadingTips[Random.Range(0, loadingTips.Length)];
		progressImage.fillAmount = 0f;
		// Load waits until Update's clamped fade reaches exactly 1, so the screen is fully covered
		// before the scene is swapped.
		while (fadeAmount < 1f)
		{
			yield return null;
		}
		AsyncOperation asyncLoad = SceneManager.LoadSceneAsync(scene);
		while (!asyncLoad.isDone)
		{
			// The bar eases toward the progress that Unity reports, rather than jumping to it.
			progressImage.fillAmount = Mathf.Lerp(progressImage.fillAmount, asyncLoad.progress, 8f * Time.unscaledDeltaTime);
			yield return null;
		}
		if (didRoza)
		{
			// Passing true also finds inactive objects, so disabled renderers, images and texts
			// are changed too.
			SpriteRenderer[] spriteRenderers = Object.FindObjectsOfType<SpriteRenderer>(true);
			foreach (SpriteRenderer spriteRenderer in spriteRenderers)
			{
				spriteRenderer.material = rozaMaterial;
			}
			Image[] images = Object.FindObjectsOfType<Image>(true);
			foreach (Image image in images)
			{
				if (image.name != "Monitor1" && image.name != "Monitor2")
				{
					image.material = rozaUnlit;
				}
			}
			TextMeshProUGUI[] uiTexts = Object.FindObjectsOfType<TextMeshProUGUI>(true);
			foreach (TextMeshProUGUI uiText in uiTexts)
			{
				if (uiText.name != "ErrorText")
				{
					uiText.font = rozaFontAsset;
				}
			}
			TextMeshPro[] worldTexts = Object.FindObjectsOfType<TextMeshPro>(true);
			foreach (TextMeshPro worldText in worldTexts)
			{
				worldText.font = rozaFontAsset;
			}
		}
		// The banner appears only in scenes with a MissionManager and no LevelLoader.
		if (Object.FindObjectOfType<MissionManager>() != null && Object.FindObjectOfType<LevelLoader>() == null)
		{
			MissionManager missionManager = Object.FindObjectOfType<MissionManager>();
			// Progress up to 10 gives chapter 1, and 11 to 20 gives chapter 2; for example, 15
			// shows chapter 2. lastChapter stops the banner repeating when the same chapter is
			// loaded again. The unknown banner shows on every such load, because it leaves
			// lastChapter unchanged.
			if (missionManager.progressToSet <= 10)
			{
				if (lastChapter != 0)
				{
					chapterText.text = "// CHAPTER 1 //\n// BADLANDS //";
					lastChapter = 0;
					chapterShowTime = 6f;
				}
			}
			else if (missionManager.progressToSet <= 20)
			{
				if (lastChapter != 1)
				{
					chapterText.text = "// CHAPTER 2 //\n// FROSTBURN //";
					lastChapter = 1;
					chapterShowTime = 6f;
				}
			}
			else
			{
				chapterText.text = "// CHAPTER ? //\n// UNKNOWN //";
				chapterShowTime = 6f;
			}
		}
		// Clearing the flag lets Update start fading the overlay out.
		isLoading = false;
		yield return null;
	}
}

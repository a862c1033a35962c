/*
 * Holds shared audio, sprites, materials and settings for a scene, exposed through the static main
 * reference. The -100 execution order makes Awake publish main and push the load distance to
 * ObjectUnloader before scripts with the default order. Start reads player preferences, sets
 * gravity and vsync, and loads footstep, splash and breath clips from Resources into keyed tables.
 * FootSound and SplashSound return a random clip from one table entry, and SpeedToWaterEnterType
 * turns an entry speed into the splash key.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Rendering.Universal;
[DefaultExecutionOrder(-100)]
public class ResourceManager : MonoBehaviour
{
	public Dictionary<SType, AudioClip[]> footStepSounds = new Dictionary<SType, AudioClip[]>();

	public Dictionary<int, AudioClip[]> splashSounds = new Dictionary<int, AudioClip[]>();

	public AudioMixerGroup mixer;

	public Sprite[] bloodGroundprites;

	public static ResourceManager main;

	public float bloodCooldown;

	public Material snowMat;

	public Material baseSpriteMaterial;

	public UniversalRenderPipelineAsset highPipeline;

	public UniversalRenderPipelineAsset lowPipeline;

	public List<AudioClip> breathNoises;

	public float lowWaterEnter;

	public float medWaterEnter;

	public float highWaterEnter;

	public bool interpolation;

	public static float maxDistance;

	public Sprite[] characterEyes;

	private void Awake()
	{
		// Assigned in Awake, so other scripts can read main in their Start whatever the order.
		main = this;
		maxDistance = PlayerPrefs.GetFloat("loadDistance");
		// A saved distance of 1000 gives dist 1000 and distTwo 700.
		ObjectUnloader.dist = maxDistance;
		ObjectUnloader.distTwo = maxDistance - 300f;
	}

	private void Start()
	{
		interpolation = PlayerPrefs.GetInt("interp") > 0;
		// A SceneLoader prefab is spawned only when none has registered itself; SceneLoader keeps
		// itself alive across scene loads.
		if (SceneLoader.main == null)
		{
			Object.Instantiate<GameObject>(Resources.Load<GameObject>("Base/SceneLoader"), Vector2.zero, Quaternion.identity);
		}
		baseSpriteMaterial = Resources.Load<Material>("BaseSpriteMaterial");
		// 2D and 3D physics get the same downward gravity of 25.
		Physics2D.gravity = new Vector2(0f, -25f);
		Physics.gravity = new Vector2(0f, -25f);
		bloodGroundprites = Resources.LoadAll<Sprite>("Blood/Ground");
		// bloodAmt works as a percentage: 0 gives a cooldown of 1, 40 gives 0.6, and 100 gives 0.
		bloodCooldown = 1f - (float)PlayerPrefs.GetInt("bloodAmt") * 0.01f;
		QualitySettings.vSyncCount = PlayerPrefs.GetInt("vSync");
		snowMat = Resources.Load<Material>("SnowMat");
		// Dictionary.Add throws if a key is already present, so these tables can be filled only
		// once per instance.
		footStepSounds.Add(SType.Pavement, Resources.LoadAll<AudioClip>("Sounds/Footstep/Concrete"));
		footStepSounds.Add(SType.Gravel, Resources.LoadAll<AudioClip>("Sounds/Footstep/Gravel"));
		footStepSounds.Add(SType.Wood, Resources.LoadAll<AudioClip>("Sounds/Footstep/Wood"));
		footStepSounds.Add(SType.Metal, Resources.LoadAll<AudioClip>("Sounds/Footstep/Metal"));
		footStepSounds.Add(SType.Body, Resources.LoadAll<AudioClip>("Sounds/Footstep/Body"));
		footStepSounds.Add(SType.Snow, Resources.LoadAll<AudioClip>("Sounds/Footstep/Snow"));
		footStepSounds.Add(SType.Chainlink, Resources.LoadAll<AudioClip>("Sounds/Footstep/Chainlink"));
		footStepSounds.Add(SType.Ice, Resources.LoadAll<AudioClip>("Sounds/Footstep/Ice"));
		splashSounds.Add(0, Resources.LoadAll<AudioClip>("Sounds/Splash/Small"));
		splashSounds.Add(1, Resources.LoadAll<AudioClip>("Sounds/Splash/Medium"));
		splashSounds.Add(2, Resources.LoadAll<AudioClip>("Sounds/Splash/Big"));
		List<AudioClip> breathList = new List<AudioClip>();
		breathList.Add(Resources.Load<AudioClip>("Sounds/breath1"));
		breathList.Add(Resources.Load<AudioClip>("Sounds/breath2"));
		breathList.Add(Resources.Load<AudioClip>("Sounds/breath3"));
		breathList.Add(Resources.Load<AudioClip>("Sounds/breath4"));
		breathList.Add(Resources.Load<AudioClip>("Sounds/breath5"));
		breathList.Add(Resources.Load<AudioClip>("Sounds/breath6"));
		breathNoises = breathList;
	}

	public AudioClip FootSound(SType type)
	{
		// Random.Range with int bounds excludes the upper bound, so any clip index can be picked.
		// A type with no table entry throws KeyNotFoundException.
		return footStepSounds[type][Random.Range(0, footStepSounds[type].Length)];
	}

	public AudioClip SplashSound(int type)
	{
		return splashSounds[type][Random.Range(0, splashSounds[type].Length)];
	}

	/// <summary>
	/// Thresholds are checked from highest to lowest. With medium 5 and high 10, a speed of 12
	/// gives 2, 7 gives 1 and 3 gives 0, matching the splash keys.
	/// </summary>
	public int SpeedToWaterEnterType(float speed)
	{
		if (speed >= highWaterEnter)
		{
			return 2;
		}
		if (speed >= medWaterEnter)
		{
			return 1;
		}
		return 0;
	}
}

/*
 * Spins the blade and damages whatever it touches in two ways. While contact lasts, a Damage
 * message is sent each physics step, scaled by the step time. On first contact, DoHit applies a
 * heavier hit, at most once every 0.3 seconds. With doSawSound, Start adds an idle and an active
 * looping audio source. Update then crossfades between them and runs sparks at the last contact
 * point for as long as contact was reported within the last 0.1 seconds.
 */
using UnityEngine;
using UnityEngine.Audio;
public class SawScript : MonoBehaviour
{
	public float damage;

	public float shockTime;

	public float knockBack;

	public float rotSpeed;

	public AudioClip hitSound;

	private float cool;

	public bool dontDealLimbDamage;

	public bool doSawSound;

	public AudioClip idleSound;

	public AudioClip activeSound;

	private AudioSource idleSource;

	private AudioSource activeSource;

	private float sawingtime;

	private ParticleSystem sparks;

	public bool doSplat = true;

	private Vector2 lastPos;

	private void Update()
	{
		this.transform.eulerAngles += new Vector3(0f, 0f, rotSpeed * Time.deltaTime);
		// cool keeps counting down below zero, and a new hit is allowed once it is negative.
		cool -= Time.deltaTime;
		if (doSawSound)
		{
			// OnCollisionStay2D resets this to 0.1, so the active sound and the sparks last about
			// 0.1 seconds after contact ends.
			sawingtime -= Time.deltaTime;
			if (sawingtime > 0f)
			{
				if (!activeSource.isPlaying)
				{
					activeSource.Play();
				}
				// A factor of deltaTime times 15 moves about a quarter of the remaining gap per
				// frame at 60 frames per second.
				activeSource.volume = Mathf.Lerp(activeSource.volume, 0.75f, Time.deltaTime * 15f);
				idleSource.volume = Mathf.Lerp(idleSource.volume, 0f, Time.deltaTime * 15f);
				if (!sparks.isPlaying)
				{
					sparks.Play();
				}
				sparks.transform.position = lastPos;
			}
			else
			{
				activeSource.volume = Mathf.Lerp(activeSource.volume, 0f, Time.deltaTime * 15f);
				idleSource.volume = Mathf.Lerp(idleSource.volume, 0.5f, Time.deltaTime * 15f);
				if (sparks.isPlaying)
				{
					sparks.Stop();
				}
			}
		}
	}

	private void Start()
	{
		if (doSawSound)
		{
			// Both sources fade linearly between 1 and 11 units. The active source starts silent
			// and not playing, and Update starts it on the first contact. Sparks come from the
			// first child.
			idleSource = this.gameObject.AddComponent<AudioSource>();
			idleSource.outputAudioMixerGroup = ResourceManager.main.mixer;
			idleSource.dopplerLevel = 0f;
			idleSource.clip = idleSound;
			idleSource.volume = 0.5f;
			idleSource.spatialBlend = 1f;
			idleSource.minDistance = 1f;
			idleSource.maxDistance = 11f;
			idleSource.rolloffMode = AudioRolloffMode.Linear;
			idleSource.loop = true;
			idleSource.Play();
			activeSource = this.gameObject.AddComponent<AudioSource>();
			activeSource.outputAudioMixerGroup = ResourceManager.main.mixer;
			activeSource.dopplerLevel = 0f;
			activeSource.clip = activeSound;
			activeSource.volume = 0f;
			activeSource.spatialBlend = 1f;
			activeSource.minDistance = 1f;
			activeSource.maxDistance = 11f;
			activeSource.rolloffMode = AudioRolloffMode.Linear;
			activeSource.loop = true;
			sparks = this.transform.GetChild(0).GetComponent<ParticleSystem>();
		}
	}

	private void OnCollisionEnter2D(Collision2D collision)
	{
		if (cool < 0f)
		{
			// The window is taken before the target is checked, so a hit on an object with no body
			// or limb still blocks hits for 0.3 seconds.
			cool = 0.3f;
			BodyScript body = collision.gameObject.GetComponent<BodyScript>();
			if (body != null)
			{
				// A hit on the whole-body collider is passed to the limb nearest the first contact
				// point.
				DoHit(body.GetClosestLimb(collision.GetContact(0).point));
				return;
			}
			LimbScript limb = collision.gameObject.GetComponent<LimbScript>();
			if (limb != null)
			{
				DoHit(limb);
			}
		}
	}

	private void OnCollisionStay2D(Collision2D collision)
	{
		// Inside a physics callback Time.deltaTime returns the fixed step, so damage 20 with a
		// 0.02 step sends 0.4 per step.
		collision.gameObject.SendMessage("Damage", Time.deltaTime * damage, SendMessageOptions.DontRequireReceiver);
		sawingtime = 0.1f;
		lastPos = collision.GetContact(0).point;
	}

	public void DoHit(LimbScript limb)
	{
		// Limbs that are already dismembered take no hit.
		if (limb.dismembered)
		{
			return;
		}
		// A body whose controlState is the zeroth value is first put into half control.
		if ((int)limb.body.controlState == 0)
		{
			limb.body.EnterHalfControl();
		}
		limb.body.shockTime += shockTime;
		// The limb gets an impulse pushing it straight away from the saw's centre.
		limb.rb.AddForce((Vector2)((limb.transform.position - this.transform.position).normalized * knockBack), ForceMode2D.Impulse);
		limb.body.health -= damage;
		limb.body.stamina -= damage;
		if (doSplat)
		{
			limb.DoWallDrop((Vector2)(limb.transform.position - this.transform.position).normalized);
			limb.BloodDrop();
		}
		limb.body.Damaged(isCrit: false);
		limb.body.DropFur();
		Sound.Play(hitSound, (Vector2)this.transform.position);
		if (!dontDealLimbDamage && limb.passer != null)
		{
			// Dismember damage is 1.25 times the hit damage, so 20 damage adds 25.
			limb.passer.relevantDismember.currentDamage += damage * 1.25f;
		}
		GameManager.main.DamageNumber((Vector2)limb.transform.position, damage, limb.body);
	}
}

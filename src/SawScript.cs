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

	private AudioSource s1;

	private AudioSource s2;

	private float sawingtime;

	private ParticleSystem p;

	public bool doSplat = true;

	private Vector2 lastPos;

	private void Update()
	{
		((Component)this).transform.eulerAngles += new Vector3(0f, 0f, rotSpeed * Time.deltaTime);
		// Cooldown keeps counting down without limit, so a first contact always passes.
		cool -= Time.deltaTime;
		if (doSawSound)
		{
			// The collision stay handler refreshes sawing time to 0.1 s, so the active sound and
			// sparks run only while contact continues.
			sawingtime -= Time.deltaTime;
			if (sawingtime > 0f)
			{
				if (!s2.isPlaying)
				{
					s2.Play();
				}
				// Crossfades the idle loop to 0 and the active loop to 0.75 at a rate of 15 per
				// second.
				s2.volume = Mathf.Lerp(s2.volume, 0.75f, Time.deltaTime * 15f);
				s1.volume = Mathf.Lerp(s1.volume, 0f, Time.deltaTime * 15f);
				if (!p.isPlaying)
				{
					p.Play();
				}
				((Component)p).transform.position = (Vector3)lastPos;
			}
			else
			{
				s2.volume = Mathf.Lerp(s2.volume, 0f, Time.deltaTime * 15f);
				s1.volume = Mathf.Lerp(s1.volume, 0.5f, Time.deltaTime * 15f);
				if (p.isPlaying)
				{
					p.Stop();
				}
			}
		}
	}

	private void Start()
	{
		// The audio sources and particle system exist only when sound is on; Update uses them
		// under the same flag.
		if (doSawSound)
		{
			s1 = ((Component)this).gameObject.AddComponent<AudioSource>();
			s1.outputAudioMixerGroup = ResourceManager.main.mixer;
			s1.dopplerLevel = 0f;
			s1.clip = idleSound;
			s1.volume = 0.5f;
			s1.spatialBlend = 1f;
			s1.minDistance = 1f;
			s1.maxDistance = 11f;
			s1.rolloffMode = AudioRolloffMode.Linear;
			s1.loop = true;
			s1.Play();
			s2 = ((Component)this).gameObject.AddComponent<AudioSource>();
			s2.outputAudioMixerGroup = ResourceManager.main.mixer;
			s2.dopplerLevel = 0f;
			s2.clip = activeSound;
			s2.volume = 0f;
			s2.spatialBlend = 1f;
			s2.minDistance = 1f;
			s2.maxDistance = 11f;
			s2.rolloffMode = AudioRolloffMode.Linear;
			s2.loop = true;
			// Expects the spark particle system on the first child.
			p = ((Component)((Component)this).transform.GetChild(0)).GetComponent<ParticleSystem>();
		}
	}

	private void OnCollisionEnter2D(Collision2D collision)
	{
		// A first hit at most every 0.3 s; continuous contact damage is handled separately in the
		// stay handler.
		if (cool < 0f)
		{
			cool = 0.3f;
			BodyScript body = collision.gameObject.GetComponent<BodyScript>();
			if ((Object)(object)body != (Object)null)
			{
				// A hit on the body root is routed to the limb closest to the first contact point.
				DoHit(body.GetClosestLimb(collision.GetContact(0).point));
				return;
			}
			LimbScript limb = collision.gameObject.GetComponent<LimbScript>();
			if ((Object)(object)limb != (Object)null)
			{
				DoHit(limb);
			}
		}
	}

	private void OnCollisionStay2D(Collision2D collision)
	{
		// Damage scales with frame time, so it is dealt per second of contact whether or not any
		// receiver exists.
		collision.gameObject.SendMessage("Damage", Time.deltaTime * damage, SendMessageOptions.DontRequireReceiver);
		sawingtime = 0.1f;
		lastPos = collision.GetContact(0).point;
	}

	public void DoHit(LimbScript limb)
	{
		// Severed limbs take no further hits.
		if (limb.dismembered)
		{
			return;
		}
		// A control state of 0 is switched to half control before the shock is added.
		if ((int)limb.body.controlState == 0)
		{
			limb.body.EnterHalfControl();
		}
		limb.body.shockTime += shockTime;
		Rigidbody2D rb = limb.rb;
		ForceMode2D mode = ForceMode2D.Impulse;
		// The impulse pushes the limb straight away from the saw centre.
		rb.AddForce((Vector2)((((Component)limb).transform.position - ((Component)this).transform.position).normalized * knockBack), mode);
		limb.body.health -= damage;
		limb.body.stamina -= damage;
		if (doSplat)
		{
			limb.DoWallDrop((Vector2)(((Component)limb).transform.position - ((Component)this).transform.position).normalized);
			limb.BloodDrop();
		}
		limb.body.Damaged(isCrit: false);
		limb.body.DropFur();
		Sound.Play(hitSound, (Vector2)((Component)this).transform.position);
		if (!dontDealLimbDamage && (Object)(object)limb.passer != (Object)null)
		{
			// The dismember counter gets 1.25 times the damage, so a 20 damage hit adds 25.
			limb.passer.relevantDismember.currentDamage += damage * 1.25f;
		}
		GameManager.main.DamageNumber((Vector2)((Component)limb).transform.position, damage, limb.body);
	}
}

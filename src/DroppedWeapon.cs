/*
 * Represents a weapon lying in the world. Awake creates a child icon that blinks above the weapon
 * while it holds ammo. PickupWeapon turns this object into the body's previous weapon for the same
 * slot: it is thrown from the hand if that slot was held, or placed against the torso otherwise.
 * AmmoGet moves this weapon's ammo to the body, and turns it into an empty husk if the body
 * already carries this preset. ChangeWeapon updates the preset, sprite, collider and icon, or
 * destroys the object when given null.
 */
using System;
using UnityEngine;

public class DroppedWeapon : MonoBehaviour
{
  public WeaponPreset stats;
  public int ammoAmount;
  public float pickupCool;
  private SpriteRenderer ammoSprite;
  private float soundcool;

  private void Awake()
  {
    // The icon is created at runtime as a child, so it moves with the weapon; Update still resets
    // its offset and rotation.
    GameObject ammoIcon = new GameObject("myAmmo", new Type[1]
    {
      typeof (SpriteRenderer)
    });
    ammoIcon.transform.SetParent(this.transform);
    this.ammoSprite = ammoIcon.GetComponent<SpriteRenderer>();
    this.ammoSprite.sortingLayerName = "Foreground";
    // A very high sorting order on the Foreground layer draws the icon over other sprites.
    this.ammoSprite.sortingOrder = 99999;
    // The icon can only be set here if stats and the player already exist; otherwise ChangeWeapon
    // sets it later.
    if (this.stats && PlayerScript.player)
      this.ammoSprite.sprite = PlayerScript.player.ammoImages[this.stats.ammoType];
    this.ammoSprite.material = Resources.Load<Material>("SpriteUnlitMat");
  }

  private void Start()
  {
    if (!ResourceManager.main.interpolation)
      return;
    this.GetComponent<Rigidbody2D>().interpolation = RigidbodyInterpolation2D.Interpolate;
  }

  private void Update()
  {
    this.pickupCool -= Time.deltaTime;
    this.soundcool -= Time.deltaTime;
    // Keeps the icon 0.6 units above the weapon and upright while the weapon spins.
    this.ammoSprite.transform.position = this.transform.position + Vector3.up * 0.6f;
    this.ammoSprite.transform.rotation = Quaternion.identity;
    // PingPong over 0.3 rises and falls within 0.6 seconds, so the icon is shown for half of each
    // 0.6-second cycle.
    if (this.ammoAmount > 0 && Mathf.PingPong(Time.time, 0.3f) > 0.15f)
    {
      this.ammoSprite.enabled = true;
    }
    else
    {
      this.ammoSprite.enabled = false;
    }
  }

  public void ChangeWeapon(WeaponPreset stat, int ammo)
  {
    // An empty slot means there is nothing to leave behind, so the dropped object is destroyed.
    if (stat != null)
    {
      this.ammoAmount = ammo;
      this.stats = stat;
      SpriteRenderer weaponSprite = this.GetComponent<SpriteRenderer>();
      weaponSprite.sprite = this.stats.sprite;
      // The collider is sized from the texture in world units. For example, a 64×32 texture at 100
      // pixels per unit gives 0.64 × 0.32.
      this.GetComponent<BoxCollider2D>().size = new Vector2((float) weaponSprite.sprite.texture.width / weaponSprite.sprite.pixelsPerUnit, (float) weaponSprite.sprite.texture.height / weaponSprite.sprite.pixelsPerUnit);
      if (PlayerScript.player)
        this.ammoSprite.sprite = PlayerScript.player.ammoImages[this.stats.ammoType];
    }
    else
      UnityEngine.Object.Destroy(this.gameObject);
  }

  public void PickupWeapon(BodyScript body)
  {
    // Unconscious bodies cannot swap weapons.
    if (!body.IsConsc())
      return;
    // Swapping out the equipped weapon cancels its reload first.
    if (body.currentWeapon == this.stats.slot && body.weapon.isReloading)
      body.weapon.CancelReload();
    // The body's old weapon and ammo are read by this weapon's slot before stats is replaced, so
    // this object becomes the previous occupant of the same slot.
    WeaponPreset weapon = body.weapons[this.stats.slot];
    int weaponAmmo = body.weaponAmmos[this.stats.slot];
    // The half-second cooldown stops AmmoGet from taking ammo from the weapon just swapped out.
    this.pickupCool = 0.5f;
    this.ChangeWeapon(weapon, weaponAmmo);
    this.ammoAmount = weaponAmmo;
    // An equipped weapon is thrown out of the hand at 6 units per second in the facing direction,
    // with a random spin. A holstered one is placed 0.3 units behind the torso and turned 90
    // degrees.
    if (body.currentWeapon == this.stats.slot)
    {
      this.transform.position = body.weapon.transform.position;
      this.transform.rotation = body.weapon.transform.rotation;
      Rigidbody2D rb = this.GetComponent<Rigidbody2D>();
      if (body.isRight)
      {
        rb.velocity = body.weapon.transform.right * 6f;
        this.transform.localScale = new Vector2(1f, 1f);
      }
      else
      {
        rb.velocity = -body.weapon.transform.right * 6f;
        this.transform.localScale = new Vector2(-1f, 1f);
      }
      rb.angularVelocity = UnityEngine.Random.Range(-50f, 50f);
    }
    else if (body.isRight)
    {
      this.transform.position = body.mainTorso.transform.position - body.mainTorso.transform.right * 0.3f;
      this.transform.localScale = new Vector2(1f, 1f);
      this.transform.eulerAngles = body.mainTorso.transform.eulerAngles - new Vector3(0.0f, 0.0f, 90f);
    }
    else
    {
      this.transform.position = body.mainTorso.transform.position + body.mainTorso.transform.right * 0.3f;
      this.transform.localScale = new Vector2(-1f, 1f);
      this.transform.eulerAngles = body.mainTorso.transform.eulerAngles + new Vector3(0.0f, 0.0f, 90f);
    }
    // Only the player's HUD is refreshed.
    if (!body.isPlayer)
      return;
    PlayerScript.player.BodyWeaponChanged();
    PlayerScript.player.BodyAmmoChanged();
  }

  private void OnCollisionEnter2D(Collision2D collision)
  {
    // Clatter sounds need an impact above 2 and at least 0.25 seconds between them.
    if (this.soundcool >= 0f || collision.relativeVelocity.magnitude <= 2f)
      return;
    this.soundcool = 0.25f;
    // The integer Random.Range excludes 9, so one of gundrop1 to gundrop8 plays.
    Sound.Play(Resources.Load<AudioClip>("Sounds/gundrop" + UnityEngine.Random.Range(1, 9).ToString()), this.transform.position, false, true);
  }

  public void AmmoGet(BodyScript body)
  {
    if (this.pickupCool >= 0f)
      return;
    // A body that already owns this preset takes all of its ammo and leaves the weapon as a spent
    // husk.
    if (body.weapons.Contains(this.stats))
    {
      this.ammoSprite.enabled = false;
      if (this.ammoAmount > 0)
      {
        body.ammoAmount[this.stats.ammoType] += this.ammoAmount;
        Sound.Play(Resources.Load<AudioClip>("Sounds/SmgReload1"), this.transform.position);
      }
      body.OnAmmoChanged.Invoke();
      // Destroy takes effect at the end of the frame, so the lines below still run and swap this
      // component for WepDestroyer with the empty-magazine sprite.
      UnityEngine.Object.Destroy(this);
      this.gameObject.AddComponent<WepDestroyer>();
      this.GetComponent<SpriteRenderer>().sprite = this.stats.magExtractedSprite;
    }
    else
    {
      // If the body does not own this weapon, only the ammo is taken; the weapon stays in the
      // world, empty, so it can still be picked up.
      if (this.ammoAmount <= 0)
        return;
      body.ammoAmount[this.stats.ammoType] += this.ammoAmount;
      this.ammoAmount = 0;
      Sound.Play(Resources.Load<AudioClip>("Sounds/SmgReload1"), this.transform.position);
      if (body.isPlayer)
      {
        PlayerScript.player.BodyWeaponChanged();
        PlayerScript.player.BodyAmmoChanged();
      }
      // A random impulse of up to 1.5 on each axis, plus a random spin, makes the weapon visibly
      // jolt when emptied.
      this.GetComponent<Rigidbody2D>().AddForce(new Vector2(UnityEngine.Random.Range(-1.5f, 1.5f), UnityEngine.Random.Range(-1.5f, 1.5f)), ForceMode2D.Impulse);
      this.GetComponent<Rigidbody2D>().AddTorque(UnityEngine.Random.Range(-1.5f, 1.5f), ForceMode2D.Impulse);
      this.GetComponent<SpriteRenderer>().sprite = this.stats.magExtractedSprite;
    }
  }
}

/*
 * Severs a limb once accumulated damage is too high. currentDamage decays by damageFall per
 * second, never below zero. Once it exceeds damageReq, one Update applies every effect: leg or arm
 * handling, releasing the listed limbs and joints, swapping sprites, optional death, sounds and
 * gore, camera shake and a change of ragdoll state. After that the component removes itself, so
 * this happens once.
 */
using System;
using UnityEngine;

public class DismemberManager : MonoBehaviour
{
  [Tooltip("Current damage for dismemberment")]
  public float currentDamage;
  [Tooltip("How much damage is lost per second")]
  public float damageFall;
  [Tooltip("When current damage reaches this value, the dismemberment happens.")]
  public float damageReq;
  public LimbScript[] dismemberLimbs;
  public Joint2D[] dismemberJoint;
  public Sprite[] dismemberSprites;
  public SpriteRenderer[] dismemberRender;
  public BodyScript body;
  public bool lethal;
  public bool doDeHead;

  private void Update()
  {
    this.currentDamage -= Time.deltaTime * this.damageFall;
    if (this.currentDamage < 0f)
      this.currentDamage = 0.0f;
    // The limit must be exceeded, not just reached: damage equal to damageReq does nothing.
    if (this.currentDamage <= this.damageReq)
      return;
    if (this.body.headTransform.GetComponent<Chatter>())
      this.body.headTransform.GetComponent<Chatter>().Dismembered();
    // The limb type is read from a LimbScript on this same object, so one must be present.
    if (this.GetComponent<LimbScript>().limbType == (int)LimbScript.LimbType.Leg)
    {
      // A lost leg raises the body's dying threshold to one above its maximum health and marks it
      // as having no legs.
      this.body.dyingStateTreshold = this.body.maxHealth + 1f;
      this.body.noLegs = true;
    }
    else if (this.GetComponent<LimbScript>().limbType == (int)LimbScript.LimbType.Arm)
    {
      this.body.weapon.Dismember();
      this.body.DropWeapon();
      this.body.ChangeToUnarmed();
      // The severed arm limbs are moved under the body's parent, which takes them out of the
      // body's hierarchy.
      foreach (LimbScript dismemberLimb in this.dismemberLimbs)
        dismemberLimb.transform.SetParent(this.body.transform.parent);
    }
    foreach (LimbScript dismemberLimb in this.dismemberLimbs)
      dismemberLimb.dismembered = true;
    foreach (Joint2D joint in this.dismemberJoint)
      UnityEngine.Object.Destroy(joint);
    // Sprites are matched by index, so dismemberSprites needs at least as many entries as
    // dismemberRender.
    for (int index = 0; index < this.dismemberRender.Length; ++index)
      this.dismemberRender[index].sprite = this.dismemberSprites[index];
    if (this.lethal)
      this.body.health = -1000f;
    if (!this.body.isRobot)
    {
      // The integer Random.Range excludes its upper bound, so this picks one of the clips
      // dismember1 to dismember3.
      Sound.Play(Resources.Load<AudioClip>("Sounds/dismember" + UnityEngine.Random.Range(1, 4).ToString()), this.transform.position);
      Sound.Play(Resources.Load<AudioClip>("Sounds/bloodDrip"), this.transform.position, false, false, this.body.transform);
      // The blood splash is parented to this limb and destroyed after 10 seconds.
      UnityEngine.Object.Destroy(UnityEngine.Object.Instantiate<GameObject>(Resources.Load<GameObject>("Spawnables/BloodSplashGoreBleed"), this.transform.position, Quaternion.identity, this.transform), 10f);
      if (this.lethal)
      {
        if (this.doDeHead)
        {
          for (int index = 0; index < UnityEngine.Random.Range(1, 3); ++index)
            ((GameObject) UnityEngine.Object.Instantiate(Resources.Load("Spawnables/EyeGib"), this.transform.position, Quaternion.identity)).GetComponent<ParticleSystem>().textureSheetAnimation.SetSprite(0, ResourceManager.main.characterEyes[this.body.goreId]);
          // A roll of 0.9 or more, about a 10% chance, spawns a brain gib; otherwise the
          // destroyed-brain effect is spawned.
          if (UnityEngine.Random.Range(0.0f, 1f) >= 0.9f)
            UnityEngine.Object.Instantiate(Resources.Load("Spawnables/BrainGib"), this.transform.position, Quaternion.identity);
          else
            UnityEngine.Object.Instantiate(Resources.Load("Spawnables/BrainDestroyGib"), this.transform.position, Quaternion.identity);
        }
        else
          UnityEngine.Object.Instantiate(Resources.Load("Spawnables/GutGib"), this.transform.position, Quaternion.identity);
      }
    }
    else
      Sound.Play(Resources.Load<AudioClip>("Sounds/robotDismember"), this.transform.position);
    this.body.DropFur();
    // The gore chunk is tinted with the body's blood color and removed after 120 seconds.
    GameObject goreChunk = (GameObject) UnityEngine.Object.Instantiate(Resources.Load("Spawnables/GoreChunk"), this.transform.position, Quaternion.identity);
    ParticleSystem.MainModule goreMain = goreChunk.GetComponent<ParticleSystem>().main;
    goreMain.startColor = this.body.bloodColor;
    UnityEngine.Object.Destroy(goreChunk, 120f);
    // Camera shake and a screen blood splat happen only for organic bodies within 4 units of the
    // camera.
    if (!this.GetComponent<LimbScript>().body.isRobot && CameraFollow.cam && CameraFollow.cam.DistanceFromCam(this.transform.position) < 4f)
    {
      CameraFollow.cam.AddRot(UnityEngine.Random.Range(-2.5f, 2.5f));
      CameraFollow.cam.AddOffset(new Vector2(UnityEngine.Random.Range(-0.5f, 0.5f), UnityEngine.Random.Range(-0.5f, 0.5f)));
      CameraFollow.cam.CreateBloodSplat(this.transform.position, this.body.bloodColor);
    }
    if (this.doDeHead)
      this.body.deHeaded = true;
    // A body that is already out of control stays there; any other state drops to half control.
    if (this.body.controlState == BodyScript.RagdollState.NoControl)
      this.body.EnterNoControl();
    else
      this.body.EnterHalfControl();
    // Removing this component stops Update, so the dismemberment cannot fire again.
    UnityEngine.Object.Destroy(this);
  }
}

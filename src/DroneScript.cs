/*
 * Runs a hovering enemy drone. About once a second it scans sightRange for a body of another team.
 * Each physics step it keeps itself upright, chases the target with a swaying offset, or cancels
 * gravity to hover when no target is found. It also sets its hum pitch from its speed. Hard hits
 * knock uncontrolled bodies into half control, or damage the drone. Damage below zero health turns
 * it into an inert wreck.
 */
using System;
using UnityEngine;

public class DroneScript : MonoBehaviour
{
  public string team = "badguys";
  private Rigidbody2D rb;
  public float health;
  public float maxHealth;
  public Sprite deadSprite;
  public GameObject[] deactiveOnDeath;
  public float forceMult;
  private AudioSource source;
  private BodyScript target;
  private float checkTime;
  public float sightRange;
  private float sine;
  public AudioClip impactSound;
  public AudioClip hitSound;
  public AudioClip breakSound;

  private void Start()
  {
    this.rb = this.GetComponent<Rigidbody2D>();
    this.source = this.GetComponent<AudioSource>();
  }

  private void FixedUpdate()
  {
    // The phase advances 4 radians per second and drives the sway of the chase target.
    this.sine += Time.deltaTime * 4f;
    this.checkTime -= Time.deltaTime;
    if (this.checkTime <= 0f)
    {
      this.checkTime = 1f;
      this.target = null;
      // The target is cleared before each scan, so it is lost when out of range. When several
      // colliders match, the last one in the result array wins.
      foreach (Collider2D collider2D in Physics2D.OverlapCircleAll((Vector2) this.transform.position, this.sightRange))
      {
        if (collider2D.GetComponent<BodyScript>() && collider2D.GetComponent<BodyScript>().team != this.team)
          this.target = collider2D.GetComponent<BodyScript>();
        else if (collider2D.GetComponent<LimbScript>() && collider2D.GetComponent<LimbScript>().body.isAlive && collider2D.GetComponent<LimbScript>().body.team != this.team)
          this.target = collider2D.GetComponent<LimbScript>().body;
      }
    }
    // Converts the angle to the range -180 to 180 so it can be compared with a signed tilt.
    float z = this.transform.eulerAngles.z;
    if (z > 180f)
      z -= 360f;
    // The wanted tilt is -2.5 × horizontal speed. At vx = 2, that is -5 degrees, and torque pushes
    // toward it.
    if (-this.rb.velocity.x * 2.5f < z)
      this.rb.AddTorque(-this.forceMult);
    else
      this.rb.AddTorque(this.forceMult);
    this.rb.angularVelocity *= 0.98f;
    Vector2 force;
    if (this.target)
    {
      // The chase point swings ±7 units on each side of the target, so the drone sweeps back and
      // forth above it.
      force = this.transform.position.x <= this.target.transform.position.x + Mathf.Sin(this.sine) * 7f ? Vector2.right * this.forceMult * this.rb.mass : Vector2.left * this.forceMult * this.rb.mass;
      // Lift is added in stages: extra lift below a point 0.9 above the target, more below the
      // target's own height, and more when falling faster than 5 units per second.
      if (this.transform.position.y < this.target.transform.position.y + 0.9f + Mathf.Sin(this.sine))
        force += Vector2.up * this.rb.mass * this.forceMult * 1.7f;
      if (this.transform.position.y < this.target.transform.position.y + Mathf.Sin(this.sine))
        force += Vector2.up * this.rb.mass * this.forceMult * 1f;
      if (this.rb.velocity.y < -5f)
        force += Vector2.up * this.rb.mass * this.forceMult * 1f;
    }
    else
      force = this.rb.mass * -Physics2D.gravity;
    this.rb.AddForce(force);
    // Pitch eases toward 0.6 plus 0.1 per unit of speed, so a speed of 4 gives a pitch of 1.0.
    this.source.pitch = Mathf.Lerp(this.source.pitch, 0.6f + this.rb.velocity.magnitude * 0.1f, 3f * Time.deltaTime);
    this.rb.velocity *= 0.99f;
  }

  private void OnCollisionEnter2D(Collision2D col)
  {
    // Only the part of the impact along the contact normal counts. At 10 units per second and 60
    // degrees from the normal, the strength is 5.
    float impactStrength = Mathf.Abs(col.relativeVelocity.magnitude * Mathf.Abs(Vector3.Dot(col.relativeVelocity.normalized, col.GetContact(0).normal)));
    BodyScript body;
    if (col.gameObject.TryGetComponent<BodyScript>(out body) && body.controlState == BodyScript.RagdollState.NoControl)
    {
      // Impacts of 6 or less do not knock the body.
      if (impactStrength <= 6f)
        return;
      body.lastMoveDir = Vector2.Lerp(body.lastMoveDir, this.rb.velocity, 0.5f);
      body.shockTime = 1f;
      body.EnterHalfControl();
      Sound.Play(this.hitSound, (Vector2) this.transform.position, false, true);
    }
    else
    {
      // Hitting limbs does no harm to the drone. Other impacts above 5 remove 0.8 × strength from
      // health.
      if (!col.gameObject.GetComponent<LimbScript>() && impactStrength > 5f)
      {
        this.health -= impactStrength * 0.8f;
        Sound.Play(this.impactSound, (Vector2) this.transform.position, false, true);
      }
    }
  }

  public void Damage(float dmg)
  {
    this.health -= dmg;
    // Health of exactly zero still survives; only negative health destroys the drone.
    if (this.health >= 0f)
      return;
    this.GetComponent<SpriteRenderer>().sprite = this.deadSprite;
    foreach (GameObject gameObject in this.deactiveOnDeath)
      gameObject.SetActive(false);
    this.source.Stop();
    Sound.Play(this.breakSound, (Vector2) this.transform.position, false, true);
    // The shock effect is parented to the wreck and removed after 20 seconds.
    UnityEngine.Object.Destroy(UnityEngine.Object.Instantiate(Resources.Load("Spawnables/Shock"), this.transform), 20f);
    // Removing this script stops the flight logic but leaves the wrecked sprite and its physics
    // body in the scene.
    UnityEngine.Object.Destroy(this);
  }
}

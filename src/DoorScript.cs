/*
 * Slides a door between point1 and point2 by setting its Rigidbody2D velocity toward the current
 * target. Within speed × 0.05 of the target, the door snaps into place, stops, cuts its moving
 * sound and plays the end sound. If the target later moves away from a stopped door, the door
 * starts again. Activate with a matching id switches which point it follows.
 */
using UnityEngine;

[RequireComponent(typeof (Rigidbody2D), typeof (AudioSource))]
public class DoorScript : MonoBehaviour
{
  public Transform point1;
  public Transform point2;
  public bool followingFirstPoint;
  public float speed;
  private Rigidbody2D rb;
  private AudioSource source;
  public int id;
  private bool hasStopped;
  public AudioClip startSound;
  public AudioClip endSound;

  private void Awake()
  {
    this.rb = this.GetComponent<Rigidbody2D>();
    this.source = this.GetComponent<AudioSource>();
    // The moving loop starts at Awake; if the door already rests on its target, the first physics
    // step stops it.
    this.source.Play();
  }

  private void FixedUpdate()
  {
    if (this.followingFirstPoint)
    {
      // The arrival distance scales with speed: at speed 4, the door snaps once within 0.2 units.
      if ((this.point1.position - this.transform.position).magnitude < this.speed * 0.05f)
      {
        // hasStopped latches, so the snap, sound and zeroed velocity run only once per arrival.
        if (this.hasStopped)
          return;
        this.transform.position = this.point1.position;
        this.hasStopped = true;
        this.source.Stop();
        Sound.Play(this.endSound, (Vector2) this.transform.position, transform: this.transform);
        this.rb.velocity = Vector2.zero;
      }
      else if (!this.hasStopped)
      {
        this.rb.velocity = (Vector2) ((this.point1.position - this.transform.position).normalized * this.speed);
      }
      else
      {
        // The door is stopped but away from its target, for example after DoorPosChanger moved the
        // point, so it plays the start sounds and moves again on the next step.
        this.StartMoving();
        return;
      }
    }
    else if ((this.point2.position - this.transform.position).magnitude < this.speed * 0.05f)
    {
      if (this.hasStopped)
        return;
      this.transform.position = this.point2.position;
      this.hasStopped = true;
      this.source.Stop();
      Sound.Play(this.endSound, (Vector2) this.transform.position, transform: this.transform);
      this.rb.velocity = Vector2.zero;
    }
    else if (!this.hasStopped)
    {
      this.rb.velocity = (Vector2) ((this.point2.position - this.transform.position).normalized * this.speed);
    }
    else
      this.StartMoving();
  }

  public void Activate(int idd)
  {
    if (idd != this.id)
      return;
    // Each activation reverses the target and clears the stop latch, so the door heads back even
    // if it had not finished moving.
    this.followingFirstPoint = !this.followingFirstPoint;
    this.hasStopped = false;
    Sound.Play(this.startSound, (Vector2) this.transform.position, transform: this.transform);
    this.source.Play();
  }

  public void StartMoving()
  {
    this.hasStopped = false;
    Sound.Play(this.startSound, (Vector2) this.transform.position, transform: this.transform);
    this.source.Play();
  }
}

/*
 * Moves a damage label upward at a speed that starts at 5 and eases toward 0, then destroys the
 * label once time, 1.1 seconds by default, drops below zero.
 */
using System;
using UnityEngine;

public class DamageNumber : MonoBehaviour
{
  public float time = 1.1f;
  public float vel;
  public BodyScript body;
  public float value;

  private void Start() => this.vel = 5f;

  private void Update()
  {
    this.transform.position = this.transform.position + Vector3.up * this.vel * Time.deltaTime;
    this.vel = Mathf.Lerp(this.vel, 0.0f, Time.deltaTime * 5f);
    this.time -= Time.deltaTime;
    if (this.time >= 0.0f)
      return;
    UnityEngine.Object.Destroy(this.gameObject);
  }
}

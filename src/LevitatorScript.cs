/*
 * Lets the player pull a physics object with a continuous force. TryGrab casts a line from the
 * body toward the mouse and stores the first suitable non-kinematic Rigidbody2D, with the hit
 * point in that body's local space. FixedUpdate pushes the object at that grab point toward point
 * and applies the opposite force to rb. It drops the hold when line of sight stays blocked, when
 * the body is unconscious in hard mode, or in slow motion, and a looping sound follows the pull
 * strength.
 */
using UnityEngine;
using System;

public class LevitatorScript : MonoBehaviour {
  [HideInInspector]
  public Rigidbody2D currentlyLevitating;
  public Vector2 point;
  public Rigidbody2D rb;
  public LayerMask levitMask;
  public LayerMask grabMask;
  public BodyScript refBody;
  /// <summary>
  /// Counts blocked physics steps within 0..4: a blocked step adds one and a clear step subtracts
  /// one, so from 0 the fourth blocked step in a row releases the hold.
  /// </summary>
  int obstructTime;
  [HideInInspector]
  public Vector2 localGrabPoint;
  AudioSource levitSource;
  void Start(){
    levitSource = gameObject.AddComponent<AudioSource>();
    levitSource.loop = true;
    levitSource.clip = Resources.Load<AudioClip>("Sounds/Energy");
    levitSource.volume = 0;
    levitSource.outputAudioMixerGroup = ResourceManager.main.mixer;
    levitSource.spatialBlend = 0;
    levitSource.Play();
  }
  public void TryGrab(){
    if (!PlayerScript.player.inSlowmo && !refBody.inVehicle && !PlayerScript.player.observed){
      var lastHit = Physics2D.LinecastAll(refBody.transform.position, Camera.main.ScreenToWorldPoint(Input.mousePosition));
      Collider2D target = null;
        foreach (var hit in lastHit){
          if (hit.transform.gameObject != refBody.gameObject && !hit.collider.isTrigger && hit.transform.gameObject.layer != LayerMask.NameToLayer("Cosmetic")){
            // Limbs of this body are skipped so it cannot grab itself.
            if (!hit.transform.GetComponent<LimbScript>() || !refBody.limbs.Contains(hit.transform.GetComponent<LimbScript>())){
              target = hit.collider;
              point = hit.point;
              break;
            }
          }
        }
      if (target){
        if (target.TryGetComponent<Rigidbody2D>(out Rigidbody2D rigbod)){
          if (!rigbod.isKinematic){
            currentlyLevitating = rigbod;
            // Kept in the target's local space so the force acts at the same spot as it moves and
            // rotates.
            localGrabPoint = target.transform.InverseTransformPoint(point);
          }
        }
      }
    }
  }
  void FixedUpdate(){
    if (currentlyLevitating && refBody.isAlive && !PlayerScript.player.inSlowmo){
      bool lineCastClear = true;
      var lastHit = Physics2D.LinecastAll(rb.transform.position, currentlyLevitating.transform.TransformPoint(localGrabPoint), levitMask);
      foreach (var hit in lastHit){
        if (hit.collider != rb.GetComponent<Collider2D>() && hit.collider != currentlyLevitating.GetComponent<Collider2D>()){
          obstructTime++;
          if (obstructTime > 3){
            UnGrab();
          }
          lineCastClear = false;
          break;
        }
      }
      if (lineCastClear){
        Vector2 distance = (point - (Vector2)currentlyLevitating.transform.position);
        if (distance.magnitude > 5){
          // The offset is capped at 5 units, so the force never exceeds 500.
          distance = distance.normalized * 5;
        }
        var dragForce = 100;
        currentlyLevitating.AddForceAtPosition(distance * dragForce, currentlyLevitating.transform.TransformPoint(localGrabPoint));
        currentlyLevitating.angularVelocity *= 0.96f;
        rb.AddForce(-distance * dragForce);
        if (refBody && distance.magnitude > 2 && refBody.controlState == BodyScript.RagdollState.FullControl){
          refBody.EnterHalfControl();
        }
        obstructTime--;
        // At offset 5 the volume is 0.3 and the pitch is 0.6 + 5 * 0.086 = 1.03.
        levitSource.volume = Mathf.Clamp01(distance.magnitude*0.1f) * 0.6f;
        levitSource.pitch = 0.6f + (distance.magnitude * 0.086f);
      }
      obstructTime = Mathf.Clamp(obstructTime,0,4);
      if (GameManager.main.hardMode && !refBody.IsConsc()){
        UnGrab();
      }
    }
    else {
      levitSource.volume = 0;
    }
    if (PlayerScript.player.inSlowmo){
      UnGrab();
    }
  }
  public void UnGrab(){
    currentlyLevitating = null;
  }
}

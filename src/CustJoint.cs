/*
 * Makes this object follow a point fixed relative to transConnect, and lets the joints on its
 * first child hang from it. Start adds a gravity-free, 100-mass Rigidbody2D, records the follow
 * point, attaches the first child's joints to that body and gathers every joint below this object.
 * Start must run before FixedUpdate, because FixedUpdate uses the body, offset, connected body and
 * joint list that Start sets up. Each physics step sets the body's velocity toward the follow
 * point plus the connected body's velocity, and eases rotation toward transConnect's angle, turned
 * 180 degrees when scaleObj is mirrored.
 */
using System.Collections.Generic;
using UnityEngine;

public class CustJoint : MonoBehaviour
{
  private List<Joint2D> joints = new List<Joint2D>();
  private Rigidbody2D rb;
  private float currentX = 1f;
  public Transform transConnect;
  public Transform scaleObj;
  public float updateSpeed;
  public Vector2 origOffset;
  public Vector2 oldPos;
  public Vector2 tdf;
  private Rigidbody2D connectRb;

  private void Start()
  {
    this.rb = this.gameObject.AddComponent<Rigidbody2D>();
    this.rb.gravityScale = 0.0f;
    this.rb.interpolation = RigidbodyInterpolation2D.Interpolate;
    this.rb.mass = 100f;
    // The offset is stored in transConnect's local space, so transforming it back each step gives
    // a target that moves and turns with transConnect.
    this.origOffset = this.transConnect.InverseTransformPoint(this.transform.position);
    this.oldPos = this.transConnect.TransformPoint(this.origOffset);
    Joint2D[] childJoints = this.transform.GetChild(0).GetComponents<Joint2D>();
    for (int index = 0; index < childJoints.Length; ++index)
      childJoints[index].connectedBody = this.rb;
    HingeJoint2D[] childHinges = this.transform.GetChild(0).GetComponents<HingeJoint2D>();
    for (int index = 0; index < childHinges.Length; ++index)
      childHinges[index].connectedAnchor = this.transform.InverseTransformPoint(this.transform.GetChild(0).TransformPoint(childHinges[index].anchor));
    SpringJoint2D[] childSprings = this.transform.GetChild(0).GetComponents<SpringJoint2D>();
    for (int index = 0; index < childSprings.Length; ++index)
      childSprings[index].connectedAnchor = this.transform.InverseTransformPoint(this.transform.GetChild(0).TransformPoint(childSprings[index].anchor));
    foreach (Rigidbody2D childRb in this.transform.GetComponentsInChildren<Rigidbody2D>())
      childRb.interpolation = RigidbodyInterpolation2D.Interpolate;
    this.currentX = 1f;
    // FixedUpdate reads joints[0], so at least one Joint2D must exist under this object.
    this.joints.AddRange(this.transform.GetComponentsInChildren<Joint2D>());
    // transConnect must have a BodyScript in its parents, and that object must have a Rigidbody2D.
    this.connectRb = this.transConnect.GetComponentInParent<BodyScript>().GetComponent<Rigidbody2D>();
  }

  private void FixedUpdate()
  {
    // Measures how far the follow point moved since the last step, before oldPos is overwritten;
    // the value ends up in tdf.
    Vector2 followDelta = (Vector2) this.transConnect.TransformPoint(this.origOffset) - this.oldPos;
    this.oldPos = this.transConnect.TransformPoint(this.origOffset);
    // This is a proportional pull plus the connected body's velocity. For example, with
    // updateSpeed 10 and a gap of 0.1 units, it adds 1.3 units per second toward the target.
    this.rb.velocity = (Vector2) ((this.transConnect.TransformPoint(this.origOffset) - this.transform.position) * (this.updateSpeed * 1.3f)) + this.connectRb.velocity;
    // A zero or negative scaleObj x counts as facing the other way, so the target angle is turned
    // by 180 degrees.
    if (this.scaleObj.localScale.x > 0f)
      this.rb.MoveRotation(Mathf.LerpAngle(this.transform.eulerAngles.z, this.transConnect.transform.eulerAngles.z, 4f * Time.fixedDeltaTime));
    else
      this.rb.MoveRotation(Mathf.LerpAngle(this.transform.eulerAngles.z, this.transConnect.transform.eulerAngles.z - 180f, 4f * Time.fixedDeltaTime));
    // Keeps the stored rotation within about ±360 degrees so it does not keep growing.
    if (this.rb.rotation > 360f)
      this.rb.rotation -= 360f;
    if (this.rb.rotation < -360f)
      this.rb.rotation += 360f;
    // Sets the first joint object's y scale to scaleObj's x scale, so the chain flips with the
    // character.
    this.joints[0].transform.localScale = new Vector2(1f, this.scaleObj.localScale.x);
    this.tdf = followDelta;
  }
}

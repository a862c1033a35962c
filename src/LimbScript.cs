/*
 * Drives one limb of a ragdoll body. Each rendered frame it eases the limb's local position and
 * rotation toward a hidden animation transform; it also turns collisions into fall damage and
 * spawns blood decals on ground and walls. The owning BodyScript supplies the state read on every
 * pass: control state, facing, animation force, weapon follow factor and the limbs array. Limbs at
 * indexes 0, 9 and 12 add extra rotation to their targets, and 9 and 12 also pin, rotate and move
 * the two limbs after them (10, 11 and 13, 14), which then skip their own move. touchingGround is
 * cleared each FixedUpdate and set again by contact callbacks, so it reflects the last physics
 * step.
 */
using System.Collections.Generic;
using UnityEngine;

public class LimbScript : MonoBehaviour
{
    public Transform transformToFollow = null;
    public Transform currentBody = null;
    public Transform animBody = null;
    public BodyScript body = null;
    public bool ignoreRotationFlip = false;
    public bool reverseXPosWhenFlipped = false;
    public bool stopOnHalfControl = false;
    /// <summary>
    /// Read only in Awake, where both hinge limits are shifted down by 360 degrees, so min -30 and
    /// max 60 become -390 and -300.
    /// </summary>
    public bool increaseHingeLimitsBy360 = false;
    [Tooltip("If on, when the limb is shot, and the body reaches the dying state treshold, the body will be disabled. Activate this if this limb is the head.")] public bool isCritical = false;
    public Rigidbody2D rb;
    [HideInInspector] public bool dismembered = false;
    [HideInInspector] public DismemberPasser passer = null;
    [Tooltip("0 is normal, 1 is arm, 2 is leg. Used in damage calculations")] public int limbType = 0;
    [Tooltip("ONLY CHANGE ON THE HEAD!!")] public float bonusRot = 0;
    [HideInInspector] public HingeJoint2D hingeJoint = null;
    /// <summary>
    /// LimbScript on the rigidbody this limb's hinge connects to; it stays null when the limb has
    /// no hinge.
    /// </summary>
    private LimbScript connectLimb;
    /// <summary>
    /// Set by any ongoing contact of a limb that is not dismembered, not only ground contact, and
    /// cleared at the start of each FixedUpdate.
    /// </summary>
    public bool touchingGround;
    public bool animated = true;
    void Awake() {
        rb = GetComponent<Rigidbody2D>();
        // The animation target is only followed, never drawn, so its sprite is turned off and only
        // the physics limb shows.
        if(transformToFollow.TryGetComponent<SpriteRenderer>(out SpriteRenderer followSprite) == true) {
            followSprite.enabled = false;
        }
        if (increaseHingeLimitsBy360 == true && TryGetComponent<HingeJoint2D>(out HingeJoint2D hinge) == true) {
            JointAngleLimits2D limits = hinge.limits;
            limits.max -= 360;
            limits.min -= 360;
            hinge.limits = limits;
        }
        passer = GetComponent<DismemberPasser>();
        // Cached here because OnWillRenderObject reads its anchors every frame; the chained limbs
        // 10, 11, 13 and 14 rely on it.
        hingeJoint = GetComponent<HingeJoint2D>();
        if (hingeJoint != null) {
            connectLimb = hingeJoint.connectedBody.GetComponent<LimbScript>();
        }
    }
    void OnCollisionStay2D(Collision2D collision) {
        if (dismembered == false) {
            touchingGround = true;
        }
    }
    /// <summary>
    /// Runs before the physics step, and OnCollisionStay2D sets the flag again after it, so a limb
    /// that loses contact reads false from the next step on.
    /// </summary>
    void FixedUpdate() {
        touchingGround = false;
    }
	#region AnimationStuff
	public void MoveLimb() {
        if (reverseXPosWhenFlipped == true) {
            if (body.isRight == true) {
                // The blend factor is standAnimForce scaled to a 60 fps frame: at standAnimForce
                // 0.2 and deltaTime 1/60 it is 0.2, closing a fifth of the gap; Lerp clamps it to
                // 1.
                transform.localPosition = Vector2.Lerp(transform.localPosition, transformToFollow.localPosition, body.standAnimForce * 60.0f * Time.deltaTime);
            } else {
                // When facing left, the target's local position is negated on both axes, mirroring
                // it through the parent's origin.
                transform.localPosition = Vector2.Lerp(transform.localPosition, -transformToFollow.localPosition, body.standAnimForce * 60.0f * Time.deltaTime);
            }
        } else {
            transform.localPosition = Vector2.Lerp(transform.localPosition, transformToFollow.localPosition, body.standAnimForce * 60.0f * Time.deltaTime);
        }
        
                            
        // LerpAngle takes the shorter way round, so easing from 350 to 10 degrees passes through 0
        // rather than back through 180.
        transform.localEulerAngles = new Vector3(0, 0, Mathf.LerpAngle(transform.localEulerAngles.z, transformToFollow.localEulerAngles.z, body.standAnimForce * 60.0f * Time.deltaTime));
    }
    void OnWillRenderObject() {
        // OnWillRenderObject runs for each camera that will draw this object, so animation steps
        // in render timing; a near-zero time scale or an unfocused window freezes the pose.
        if (dismembered == false && Time.timeScale > 0.05f && animated == true && Application.isFocused == true) {
            if (body.controlState == BodyScript.RagdollState.FullControl || (body.controlState == BodyScript.RagdollState.HalfControl && stopOnHalfControl == false)) {
                if (limbType != (int)LimbType.Arm) {
                    // Limbs 0, 9 and 12 are roots that get extra rotation, and 9 and 12 also drive
                    // the two limbs after them.
                    if (this == body.limbs[0] || this == body.limbs[9] || this == body.limbs[12]) {
                        float bonusAroundExtraDegree = body.legAirRot;
                        //We use hinge joints since they are good at wrapping around other bodies, such as legs wrapping around a bent torso.
                        if(bonusRot != 0 && hingeJoint != null) {
                            if (this == body.limbs[0]) {
                                // Rotates the target about the world point of its hinge anchor, so
                                // the joint stays in place while the limb swings; limb 0 subtracts
                                // limbRotation, and the others add legAirRot.
                                transformToFollow.RotateAround(transformToFollow.TransformPoint(hingeJoint.anchor), Vector3.forward, bonusRot - body.limbRotation);
                            } else {
                                transformToFollow.RotateAround(transformToFollow.TransformPoint(hingeJoint.anchor), Vector3.forward, bonusRot + bonusAroundExtraDegree);
                            }
                        }
                        if (this == body.limbs[9]) {
                            // Shifts the child's target so its hinge anchor lands on the parent
                            // target's connected-anchor point in world space, joining the two
                            // before the child is rotated about that anchor.
                            body.limbs[10].transformToFollow.position += (transformToFollow.TransformPoint(body.limbs[10].hingeJoint.connectedAnchor) - body.limbs[10].transformToFollow.TransformPoint(body.limbs[10].hingeJoint.anchor));
                            body.limbs[10].transformToFollow.RotateAround(body.limbs[10].transformToFollow.TransformPoint(body.limbs[10].hingeJoint.anchor), Vector3.forward, body.limbs[10].bonusRot + bonusAroundExtraDegree);
                            body.limbs[10].MoveLimb();

                            // The same join for limb 11 is measured against limb 10's target after
                            // limb 10 has moved, so the order 10 then 11 matters.
                            body.limbs[11].transformToFollow.position += (body.limbs[10].transformToFollow.TransformPoint(body.limbs[11].hingeJoint.connectedAnchor) - body.limbs[11].transformToFollow.TransformPoint(body.limbs[11].hingeJoint.anchor));
                            body.limbs[11].transformToFollow.RotateAround(body.limbs[11].transformToFollow.TransformPoint(body.limbs[11].hingeJoint.anchor), Vector3.forward, body.limbs[11].bonusRot + bonusAroundExtraDegree);
                            body.limbs[11].MoveLimb();
                        }
                        if (this == body.limbs[12]) {
                            // Mirrors the limb 9 chain for limbs 13 and 14.
                            body.limbs[13].transformToFollow.position += (transformToFollow.TransformPoint(body.limbs[13].hingeJoint.connectedAnchor) - body.limbs[13].transformToFollow.TransformPoint(body.limbs[13].hingeJoint.anchor));
                            body.limbs[13].transformToFollow.RotateAround(body.limbs[13].transformToFollow.TransformPoint(body.limbs[13].hingeJoint.anchor), Vector3.forward, body.limbs[13].bonusRot + bonusAroundExtraDegree);
                            body.limbs[13].MoveLimb();

                            body.limbs[14].transformToFollow.position += (body.limbs[13].transformToFollow.TransformPoint(body.limbs[14].hingeJoint.connectedAnchor) - body.limbs[14].transformToFollow.TransformPoint(body.limbs[14].hingeJoint.anchor));
                            body.limbs[14].transformToFollow.RotateAround(body.limbs[14].transformToFollow.TransformPoint(body.limbs[14].hingeJoint.anchor), Vector3.forward, body.limbs[14].bonusRot + bonusAroundExtraDegree);
                            body.limbs[14].MoveLimb();
                        }
                    }
                    // Chained limbs were already moved by their root, so moving them again here
                    // would blend them twice in one frame.
                    if (this != body.limbs[10] && this != body.limbs[11] && this != body.limbs[13] && this != body.limbs[14]) {
                        MoveLimb();
                    }
                } else {
                    Vector2 sideArmsOffset = transformToFollow.localPosition;
                    // Arms parented under body.Arms have the shared armsOffset removed from their
                    // target position.
                    if (transform.parent == body.Arms) {
                        sideArmsOffset -= (Vector2)body.armsOffset;
                    }
                    if (reverseXPosWhenFlipped == true) {
                        if (body.isRight == true) {
                            // Arms blend by a fixed weapon factor per render call, not scaled by
                            // deltaTime, so how fast they catch up depends on the frame rate.
                            transform.localPosition = Vector3.Lerp(transform.localPosition, sideArmsOffset, body.weapon.animFollowMult);
                        } else {
                            transform.localPosition = Vector3.Lerp(transform.localPosition, -sideArmsOffset, body.weapon.animFollowMult);
                        }

                    } else {
                        transform.localPosition = Vector3.Lerp(transform.localPosition, sideArmsOffset, body.weapon.animFollowMult);
                    }
                    transform.localEulerAngles = new Vector3(0, 0, Mathf.LerpAngle(transform.localEulerAngles.z, transformToFollow.localEulerAngles.z, body.weapon.animFollowMult));
                }
            }
        }
    }
	#endregion
    void OnCollisionEnter2D(Collision2D col) {
        if (dismembered == false) {
            // Only the speed along the contact normal counts, |v|·|cos θ|: a 10 unit/s hit at 60
            // degrees off the normal gives 10 × 0.5 = 5, which FallDamageVelocity turns into
            // damage.
            float realDamage = body.FallDamageVelocity(Mathf.Abs((col.relativeVelocity.magnitude * Mathf.Abs(Vector3.Dot(col.relativeVelocity.normalized, col.GetContact(0).normal)))));
            body.DoFallDamage(realDamage, this);
        }
    }
    //call this every x ammount of time
    public void BloodDrop() {
        if (body.isInWater == true) return;
        // A drop is a small blood decal on the ground below the limb, made like BleedParticle's.
        // It follows the blood setting: none at a cooldown of 1 or more, and a lower setting lets
        // fewer through (a cooldown of 0.75 skips three drops in four). Robots do not bleed.
        if (ResourceManager.main.bloodCooldown >= 1 || body.isRobot == true) return;
        if (Random.Range(0f, 1f) < ResourceManager.main.bloodCooldown) return;
        Sprite[] bloodSprites = ResourceManager.main.bloodGroundprites;
        if (bloodSprites == null || bloodSprites.Length == 0) return;
        // Looks up to 5 units straight down for Ground-layer colliders; with no hit, no drop is
        // made.
        RaycastHit2D hit = Physics2D.Raycast(transform.position, Vector2.down, 5f, LayerMask.GetMask("Ground"));
        if (!hit) return;
        GameObject drop = new GameObject("BloodDrop", typeof(SpriteRenderer));
        drop.transform.position = hit.point;
        // Lies flat along the surface and moves with whatever it landed on.
        drop.transform.rotation = Quaternion.LookRotation(Vector3.forward, hit.normal);
        drop.transform.SetParent(hit.transform);
        // Keeps only the z rotation, so the sprite stays in the 2D plane after parenting.
        drop.transform.eulerAngles = new Vector3(0, 0, drop.transform.eulerAngles.z);
        // Scale is set after parenting, so it is relative to the hit object's scale; x and y are
        // drawn separately, which gives slightly stretched drops.
        drop.transform.localScale = new Vector2(Random.Range(0.4f, 0.6f), Random.Range(0.4f, 0.6f));
        SpriteRenderer spr = drop.GetComponent<SpriteRenderer>();
        spr.sprite = bloodSprites[Random.Range(0, bloodSprites.Length)];
        spr.sortingLayerName = "Foreground";
        if (hit.collider.TryGetComponent<SpriteRenderer>(out SpriteRenderer ground)) {
            // One order above the ground sprite so the drop draws over it, or 500 when the ground
            // has no SpriteRenderer.
            spr.sortingOrder = ground.sortingOrder + 1;
        } else {
            spr.sortingOrder = 500;
        }
        spr.color = new Color(body.bloodColor.r, body.bloodColor.g, body.bloodColor.b, 0.7f);
        spr.material = ResourceManager.main.baseSpriteMaterial;
    }
    //Assign this to hitscan bullets and to all bodies, by default the game assigns only to the arms.
    public void DoWallDrop(Vector2 dir) {
        // Unlike BloodDrop, a cooldown below 1 does not thin these out at random.
        if (ResourceManager.main.bloodCooldown >= 1) return;
        if (body.isInWater == true || body.isRobot == true) return;
        bool insideWall = false;
        // The limb counts as inside a wall if any non-null wall collider contains its position.
        foreach (BoxCollider2D coll in GameManager.wallColls) {
            if (coll != null && coll.OverlapPoint(transform.position)) {
                insideWall = true;
            }
        }
        if (insideWall == true) {
            List<Sprite> availableBloodSprites = new List<Sprite>();
            // Wall sprites are loaded from Resources on every call.
            availableBloodSprites.AddRange(Resources.LoadAll<Sprite>("Blood/Wall"));
            GameObject blood = new GameObject("BloodOnWall", typeof(SpriteRenderer));
            blood.transform.position = transform.position;
            // The sprite's up axis points along dir; its x and y rotation are then cleared as in
            // BloodDrop.
            blood.transform.rotation = Quaternion.LookRotation(Vector3.forward, dir);
            blood.transform.eulerAngles = new Vector3(0, 0, blood.transform.eulerAngles.z);
            blood.GetComponent<SpriteRenderer>().sprite = availableBloodSprites[Random.Range(0, availableBloodSprites.Count)];
            blood.GetComponent<SpriteRenderer>().sortingLayerName = "Background";
            blood.GetComponent<SpriteRenderer>().sortingOrder = 1000;
            blood.GetComponent<SpriteRenderer>().material = ResourceManager.main.baseSpriteMaterial;
            blood.GetComponent<SpriteRenderer>().color = new Color(body.bloodColor.r, body.bloodColor.g, body.bloodColor.b, 0.7f);
        }
        
    }

    // Names for the values of limbType.
    public enum LimbType {
        Normal,
        Arm,
        Leg,
        /// <summary>
        /// Only Arm is compared in the shown code; Head and Neck are 3 and 4 as ints.
        /// </summary>
        Head,
        Neck
    }
}

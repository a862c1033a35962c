/*
 * Gives a body a tongue grapple. Tongue casts 13 units from the head toward the look target and
 * anchors to the first solid hit that is not part of this body; if nothing is hit, the end is a
 * free point at full range. Update draws the line during the 0.4 seconds tongueProgress takes to
 * reach 1, and FixedUpdate pulls toward an anchored point during that time. The player fires it
 * with the MoveUp binding, and an AI fires it while fighting; both use a stock of four grabs.
 */
using UnityEngine;

public class CrystalTongue : MonoBehaviour
{
    BodyScript body;
    AIScript ai;

    public LineRenderer line;
    public AnimationCurve tongueCurve;
    public AnimationCurve freeCurve;

    /// <summary>
    /// Rises from 0 to 1 at 2.5 per second, so a grab lasts 0.4 seconds; a value of 1 or more means
    /// idle.
    /// </summary>
    public float tongueProgress = 1f;

    /// <summary>
    /// Mouth position in the head's local space, where the line starts.
    /// </summary>
    Vector2 mouthOffset = new Vector2(0.186f, -0.19f);

    int grabsLeft = 4;
    public float cooldown;

    public Transform pullTrans;
    /// <summary>
    /// A local point in pullTrans's space while anchored, or a world point when pullTrans is null;
    /// Update and FixedUpdate read it that way.
    /// </summary>
    public Vector2 pullPos;

    void Start()
    {
        body = GetComponent<BodyScript>();
        ai = GetComponentInParent<AIScript>();
    }

    // Update is called once per frame
    void Update()
    {
        // Grabs are restored only when the body is grounded and its controlState is NoControl.
        if(body.grounded && body.controlState == BodyScript.RagdollState.NoControl)
        {
            grabsLeft = 4;
        }

        cooldown += Time.deltaTime;
        if (tongueProgress < 1f)
        {
            tongueProgress += Time.deltaTime * 2.5f;
            line.SetPosition(0, body.headTransform.TransformPoint(mouthOffset));
            if (pullTrans)
            {
                // The line's end moves from the mouth toward the anchor along tongueCurve, which
                // is re-evaluated each frame so that it follows a moving anchor.
                line.SetPosition(1, Vector2.Lerp(body.headTransform.TransformPoint(mouthOffset), pullTrans.TransformPoint(pullPos), tongueCurve.Evaluate(tongueProgress)));
            }
            else
            {
                line.SetPosition(1, Vector2.Lerp(body.headTransform.TransformPoint(mouthOffset), pullPos, freeCurve.Evaluate(tongueProgress)));
            }

            line.enabled = true;
        }
        else
        {
            line.enabled = false;
        }

        if (body.isPlayer && Input.GetKeyDown(PlayerScript.player.keys["MoveUp"]))
        {
            Tongue();
        }

        if(ai && ai.isFighting && ai.timeSinceLastSeen < 1f && cooldown > 1.2f)
        {
            // When cooldown is above 1.2, a 60 percent roll calls Tongue; otherwise cooldown
            // resets, and the next try waits another 1.2 seconds. If Tongue is refused, cooldown
            // is left alone, so the roll repeats next frame.
            if(Random.Range(0f, 1f) > 0.4f)
            {
                Tongue();
            }
            else
            {
                cooldown = 0f;
            }
        }
    }

    void FixedUpdate()
    {
        if(tongueProgress < 1f && pullTrans)
        {
            // Fixed 650 force toward the anchor, scaled by 0.65 when controlState is not NoControl and
            // by 0.7 for AI; a pulled rigidbody gets the equal opposite force.
            Vector2 pullVec = ((pullTrans.TransformPoint(pullPos) - transform.position).normalized * 650f);
            // With both reductions applied, the force is 650 × 0.65 × 0.7 = 295.75.
            if(body.controlState != BodyScript.RagdollState.NoControl)
            {
                pullVec *= 0.65f;
            }
            if (ai)
            {
                pullVec *= 0.7f;
            }
            body.rb.AddForce(pullVec);
            if (pullTrans.GetComponent<Rigidbody2D>())
            {
                pullTrans.GetComponent<Rigidbody2D>().AddForce(-pullVec);
            }
        }
    }

    public void Tongue()
    {
        // Refused when no grabs are left, when IsConsc is false, when the body is in water, or
        // within 0.75 seconds of the last attempt.
        if(grabsLeft > 0 && body.IsConsc() && cooldown > 0.75f && !body.isInWater)
        {
            grabsLeft--;

            cooldown = 0f;
            tongueProgress = 0f;
            pullTrans = null;
            // A miss ends at full 13-unit reach with pullTrans null, so FixedUpdate applies no
            // pull.
            pullPos = (Vector2)body.headTransform.position + ((body.targetLookPos - (Vector2)body.headTransform.position).normalized * 13);
            Sound.Play(Resources.Load<AudioClip>("Sounds/tongue"), transform.position);
            RaycastHit2D[] rays = Physics2D.RaycastAll(body.headTransform.position, (body.targetLookPos - (Vector2)body.headTransform.position).normalized, 13);
            foreach (RaycastHit2D ray in rays)
            {
                if (ray.transform != transform && !ray.collider.isTrigger)
                {
                    // Skips colliders that are limbs of this same body, so the tongue cannot latch
                    // onto its own limbs.
                    if(!ray.collider.GetComponent<LimbScript>() || !body.limbs.Contains(ray.collider.GetComponent<LimbScript>()))
                    {
                        pullTrans = ray.transform;
                        pullPos = ray.transform.InverseTransformPoint(ray.point);

                        break;
                    }
                }
            }
        }
    }
}

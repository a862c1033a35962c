/*
 * Hides and freezes objects far from the camera. CheckDistance turns the sprite, physics
 * simulation and any CrateScript on within squared distance dist; beyond distTwo the body is
 * frozen completely, and its original constraints return when it comes closer. Each object
 * rechecks every 30 frames, starting at a random offset.
 */
using UnityEngine;

public class ObjectUnloader : MonoBehaviour
{
    private Rigidbody2D rb;
    private SpriteRenderer sprite;
    private CrateScript crate;
    private byte checkTimer;
    private RigidbodyConstraints2D origConstraints;
    /// <summary>
    /// These are compared with squared distance, so they hold squared ranges, for example 400 for
    /// 20 units.
    /// </summary>
    public static float dist;
    public static float distTwo;

    private void Start()
    {
        rb = GetComponent<Rigidbody2D>();
        if (rb)
        {
            origConstraints = rb.constraints;
        }
        sprite = GetComponent<SpriteRenderer>();
        crate = GetComponent<CrateScript>();
        // A start value of 0 wraps the byte to 255 on the first decrement, which delays that
        // object's first recheck.
        checkTimer = (byte)Random.Range(0, 20);
        CheckDistance();
    }

    public void CheckDistance()
    {
        float sqrDist = ((Vector2)transform.position - (Vector2)Camera.main.transform.position).sqrMagnitude;
        bool isNear = sqrDist < dist;

        if (rb)
        {
            rb.simulated = isNear;
            if (sqrDist > distTwo)
            {
                rb.constraints = RigidbodyConstraints2D.FreezeAll;
            }
            else if (rb.constraints == RigidbodyConstraints2D.FreezeAll)
            {
                rb.constraints = origConstraints;
                rb.WakeUp();
            }
        }

        sprite.enabled = isNear;

        if (crate)
        {
            crate.enabled = isNear;
        }
    }

    private void Update()
    {
        checkTimer -= 1;
        if (checkTimer == 0)
        {
            checkTimer = 30;
            CheckDistance();
        }
    }
}

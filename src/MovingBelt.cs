/*
 * Sets the rigidbody's velocity to speed every physics step while snapping the object back to its
 * starting local position, so it reports motion without going anywhere.
 */
using UnityEngine;

public class MovingBelt : MonoBehaviour
{
    private Vector2 origPos;
    public Vector2 speed;
    private Rigidbody2D rb;

    private void Start()
    {
        rb = GetComponent<Rigidbody2D>();
        origPos = transform.localPosition;
    }

    void LateUpdate()
    {
        transform.localPosition = origPos;
    }

    void FixedUpdate()
    {
        rb.velocity = speed;
        transform.localPosition = origPos;
    }
}

/*
 * When created, finds a collider within 0.2 units; if it carries a BodyScript under an AIScript,
 * that AI gets followPlayer set. The object then destroys itself either way.
 */
using UnityEngine;

public class MakeFollower : MonoBehaviour
{

    private void Awake()
    {
        Collider2D col = Physics2D.OverlapCircle(transform.position, 0.2f);
        if (col)
        {
            if (col.TryGetComponent(out BodyScript body))
            {
                if (body.GetComponentInParent<AIScript>())
                {
                    body.GetComponentInParent<AIScript>().followPlayer = true;
                }
            }
        }
        Destroy(gameObject);
    }
}

using UnityEngine;

/// <summary>
/// Velvet's web spit. It flies along transform.right and sticks to the first solid collider it
/// meets, moving with it from then on. A body of another team that it hits is webbed: its
/// temporarySlowdown grows, which slows its running, halves its jumps and makes it pant, as a leg
/// wound does. Bodies of ignoreTeam (the spitter's own) are flown through. The web is gone after
/// ten seconds, like the spit splash.
/// </summary>
public class WebScript : MonoBehaviour
{
    public string ignoreTeam;

    public float speed = 15f;
    public float webSlowdown = 2f;
    public float lifeTime = 10f;
    private bool stuck;

    private void Start()
    {
        Destroy(gameObject, lifeTime);
    }

    private void Update()
    {
        if (stuck)
        {
            return;
        }
        transform.position += transform.right * speed * Time.deltaTime;
        // Found by overlap each frame, as RocketProjectile does.
        foreach (Collider2D hit in Physics2D.OverlapCircleAll(transform.position, 0.15f))
        {
            if (hit.isTrigger)
            {
                continue;
            }
            BodyScript body = hit.GetComponent<BodyScript>();
            LimbScript limb = hit.GetComponent<LimbScript>();
            if (!body && limb)
            {
                body = limb.body;
            }
            if (body)
            {
                if (body.team == ignoreTeam)
                {
                    continue;
                }
                body.temporarySlowdown += webSlowdown;
            }
            stuck = true;
            transform.SetParent(hit.transform, true);
            return;
        }
    }
}

/*
 * Leaves blood decals where this particle system collides. Start removes the component when the
 * shared blood cooldown is 1 s or more. Otherwise each collision, limited by that cooldown, places
 * one sprite at the first collision point, unless that point is within 0.1 units of the previous
 * decal.
 */
using System.Collections.Generic;
using UnityEngine;

public class BleedParticle : MonoBehaviour
{
    private ParticleSystem part;

    private List<ParticleCollisionEvent> collisionEvents;

    public Color color;

    private float cooldown;
    private Vector2 lastPos;

    private void Start()
    {
        part = GetComponent<ParticleSystem>();
        collisionEvents = new List<ParticleCollisionEvent>();
        if (ResourceManager.main.bloodCooldown >= 1f)
        {
            Destroy(this);
        }
    }

    private void Update()
    {
        cooldown -= Time.deltaTime;
    }

    private void OnParticleCollision(GameObject other)
    {
        // Passes only once the timer has gone negative.
        if (!(cooldown >= 0f))
        {
            cooldown = ResourceManager.main.bloodCooldown;
            part.GetCollisionEvents(other, collisionEvents);
            if (Vector2.Distance(collisionEvents[0].intersection, lastPos) > 0.1f)
            {
                Sprite[] bloodGroundprites = ResourceManager.main.bloodGroundprites;
                GameObject decal = new GameObject("BloodDrop", typeof(SpriteRenderer));
                decal.transform.position = collisionEvents[0].intersection;
                lastPos = collisionEvents[0].intersection;
                decal.transform.rotation = Quaternion.LookRotation(Vector3.forward, collisionEvents[0].normal);
                // Parenting to the hit object keeps the decal on it as it moves; the next line
                // keeps only the z rotation from the alignment to the normal.
                decal.transform.SetParent(other.transform);
                decal.transform.eulerAngles = new Vector3(0f, 0f, decal.transform.eulerAngles.z);
                decal.GetComponent<SpriteRenderer>().sprite = bloodGroundprites[Random.Range(0, bloodGroundprites.Length)];
                decal.GetComponent<SpriteRenderer>().sortingLayerName = "Foreground";
                decal.transform.localScale = new Vector2(Random.Range(0.4f, 0.6f), Random.Range(0.4f, 0.6f));
                if (other.TryGetComponent<SpriteRenderer>(out var otherSprite))
                {
                    // Draws just above the hit object's sprite, or at order 500 when that object
                    // has none.
                    decal.GetComponent<SpriteRenderer>().sortingOrder = otherSprite.sortingOrder + 1;
                }
                else
                {
                    decal.GetComponent<SpriteRenderer>().sortingOrder = 500;
                }
                // Alpha is fixed at 0.7 whatever the color field holds.
                decal.GetComponent<SpriteRenderer>().color = new Color(color.r, color.g, color.b, 0.7f);
                decal.GetComponent<SpriteRenderer>().material = ResourceManager.main.baseSpriteMaterial;
            }
        }
    }
}

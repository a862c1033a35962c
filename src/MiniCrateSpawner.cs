/*
 * Spawns spawnPrefab here each time a spawnCool countdown runs out, but skips the spawn if another
 * Ground collider lies within 0.5 units. A spawnCool of 0 never spawns.
 */
using UnityEngine;

public class MiniCrateSpawner : MonoBehaviour
{
    public float spawnCool;
    private float curSpawnCool;
    public GameObject spawnPrefab;

    // Update is called once per frame
    void Update()
    {
        curSpawnCool -= Time.deltaTime;

        if (curSpawnCool < 0)
        {
            if (spawnCool != 0)
            {
                curSpawnCool = spawnCool;
                Collider2D[] HitWalls = Physics2D.OverlapCircleAll(transform.position, 0.5f, LayerMask.GetMask("Ground"));

                bool hitsOther = false;

                foreach (Collider2D hitCol in HitWalls)
                {
                    if (hitCol.gameObject != gameObject)
                    {
                        hitsOther = true;
                    }
                }

                // Spawning also pauses while this object's sprite is disabled, such as when an
                // ObjectUnloader on this object hides it far from the camera.
                if (!hitsOther && GetComponent<SpriteRenderer>().enabled)
                {
                    Instantiate(spawnPrefab, transform.position, transform.rotation);
                }
            }
        }
    }
}

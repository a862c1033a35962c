using UnityEngine;

/// <summary>
/// Gills, for shark species (the character screen shows "Has gills" and "Fast swimmer" for
/// them). In water the body keeps its lungs full and heals twice as fast; out of water its
/// regeneration goes back to origHealthRegen, which a swap into the body resets to the swap
/// regen.
/// </summary>
public class SharkEnemy : MonoBehaviour
{
    public float origHealthRegen;

    private BodyScript body;

    private void Start()
    {
        body = GetComponent<BodyScript>();
        origHealthRegen = body.healthRegen;
    }

    private void Update()
    {
        if (body.isInWater)
        {
            // 30 is BodyScript's oxygen ceiling.
            body.oxygen = 30f;
            body.healthRegen = origHealthRegen * 2f;
        }
        else
        {
            body.healthRegen = origHealthRegen;
        }
    }
}

/*
 * Picks one of five damage sprites from the crate's health in steps of 4 on each LateUpdate:
 * health 10 picks index 2, and 4 or less picks index 4.
 */
using UnityEngine;

public class BarrelDamageShow : MonoBehaviour
{
    private CrateScript crate;

    /// <summary>
    /// Needs at least five entries, indexed from 0 (healthiest) to 4.
    /// </summary>
    public Sprite[] dmgSprites = new Sprite[5];

    private SpriteRenderer spr;

    private void Start()
    {
        crate = GetComponent<CrateScript>();
        spr = GetComponent<SpriteRenderer>();
    }

    private void LateUpdate()
    {
        if (crate.health > 16f)
        {
            spr.sprite = dmgSprites[0];
            return;
        }
        if (crate.health > 12f)
        {
            spr.sprite = dmgSprites[1];
            return;
        }
        if (crate.health > 8f)
        {
            spr.sprite = dmgSprites[2];
            return;
        }
        if (crate.health > 4f)
        {
            spr.sprite = dmgSprites[3];
            return;
        }
        spr.sprite = dmgSprites[4];
    }
}

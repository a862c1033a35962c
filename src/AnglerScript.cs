/*
 * Lets a crouching, conscious body feed on nearby unconscious non-robot bodies. Update adds up
 * crouch time and, past 0.25 s, scans for a LimbScript within radius 1 and starts the Eat
 * coroutine on that limb's body. Eat waits, checks crouch and consciousness again, then sets huge
 * damage on the victim's first DismemberManager and heals the eater. The eating flag blocks new
 * scans during that wait, and the blood overlay follows facial.specialSpriteTime.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AnglerScript : MonoBehaviour
{
    private float crouchingFor;
    private BodyScript body;

    private FacialExpression facial;

    private bool eating;

    public SpriteRenderer bloodSprite;

    public Sprite bloodEatSprite;
    public Sprite bloodNormalSprite;

    private void Start()
    {
        body = GetComponent<BodyScript>();
        facial = GetComponent<FacialExpression>();
    }

    public IEnumerator Eat(BodyScript bod)
    {
        // Stops Update from starting another scan while this wait runs.
        eating = true;
        yield return new WaitForSeconds(0.25f);
        eating = false;
        if (bod.isRobot)
        {
            yield break;
        }
        // Checked again after the wait, so standing up or passing out within 0.25 s cancels the
        // meal.
        if (body.IsConsc() && body.isCrouching)
        {
            DismemberManager[] componentsInChildren = bod.GetComponentsInChildren<DismemberManager>();
            if (componentsInChildren.Length != 0)
            {
                componentsInChildren[0].currentDamage = 1E+12f;
                body.health += 35f;
                body.stamina += 35f;
                // Health ends at most 100: 80 + 35 = 115 clamps to 100.
                body.health = Mathf.Clamp(body.health, 0f, 100f);
                bloodSprite.gameObject.SetActive(true);
            }
        }
    }

    private void Update()
    {
        if (!eating && body.IsConsc() && body.isCrouching)
        {
            crouchingFor += Time.deltaTime;
            if (crouchingFor > 0.25f)
            {
                crouchingFor = 0f;
                foreach (Collider2D collider2D in Physics2D.OverlapCircleAll(body.transform.position, 1f))
                {
                    if (collider2D.TryGetComponent<LimbScript>(out var limb) && !limb.body.IsConsc() && !limb.body.isRobot)
                    {
                        facial.specialSpriteTime = 0.3f;
                        StartCoroutine("Eat", limb.body);
                        break;
                    }
                }
            }
        }
        else
        {
            // When not crouching, or while Eat is waiting, the timer drains back toward zero
            // rather than resetting at once.
            crouchingFor -= Time.deltaTime;
            if (crouchingFor < 0f)
            {
                crouchingFor = 0f;
            }
        }

        if (facial.specialSpriteTime > 0f)
        {
            bloodSprite.sprite = bloodEatSprite;
        }
        else
        {
            bloodSprite.sprite = bloodNormalSprite;
        }
    }
}

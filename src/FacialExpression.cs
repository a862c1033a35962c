/*
 * Chooses the head sprite every frame from the body's state. A timed special sprite wins first.
 * Next come blink frames for a conscious, healthy, breathing body. Otherwise a priority chain of
 * state faces is used. AI-driven bodies add fight and alert faces after the shared checks. Non-AI
 * bodies also treat strong tinnitus as grounds for the closed face. A decapitated body keeps
 * whatever sprite it last had.
 */
using UnityEngine;

public class FacialExpression : MonoBehaviour
{
    private float blinkTime = 2;
    public float specialSpriteTime;
    public Sprite normalFace;
    public Sprite worriedFace;
    public Sprite deadFace;
    public Sprite halfClosedFace;
    public Sprite sadFace;
    public Sprite alertFace;
    public Sprite fightFace;
    public Sprite specialSprite;
    private BodyScript body;
    public SpriteRenderer head;
    public AIScript ai;
    bool dontCloseOnDeath;
    void Start()
    {   
        body = GetComponent<BodyScript>();
        // Decided once per instance: about 10% of bodies show the half-closed face instead of the
        // closed one when unconscious.
        dontCloseOnDeath = Random.Range(0f, 1f) < 0.1f;
    }

    // Update is called once per frame
    void Update()
    {
        // Counts down even while decapitated. Setting this field and specialSprite from elsewhere
        // shows that sprite until it runs out.
        specialSpriteTime -= Time.deltaTime;
        if (!body.deHeaded)
        {
            blinkTime -= Time.deltaTime;
            if (blinkTime < 0)
            {
                // The blink fills the last 0.15 s before each reset, and a new interval of 1.5 to
                // 5 s follows.
                blinkTime = Random.Range(1.5f, 5);
            }
            if (specialSpriteTime > 0)
            {
                head.sprite = specialSprite;
            }
            else if (body.IsConsc() && body.health > body.dyingStateTreshold && blinkTime < 0.15f && body.oxygen > 15f)
            {
                // A player whose tinnitus exceeds 0.2 skips the blink frames, and the previous
                // sprite stays for that frame.
                if (!body.isPlayer || PlayerScript.player.tinnitusAmount <= 0.2f)
                {
                    // The timer counts down, so a blink runs half-closed from 0.15 to 0.12, closed
                    // down to 0.03, then half-closed again. At 0.08 deadFace shows.
                    if (blinkTime < 0.03f)
                    {
                        head.sprite = halfClosedFace;
                    }
                    else if (blinkTime < 0.12f)
                    {
                        head.sprite = deadFace;
                    }
                    else if (blinkTime < 0.15f)
                    {
                        head.sprite = halfClosedFace;
                    }
                }
            }
            else
            {
                if (ai)
                {
                    if (!body.IsConsc() || body.oxygen < 15f)
                    {
                        if (!dontCloseOnDeath)
                        {
                            head.sprite = deadFace;
                        }
                        else
                        {
                            head.sprite = halfClosedFace;
                        }
                    }
                    else if (body.health < body.dyingStateTreshold || body.shockTime > 1.4f)
                    {
                        head.sprite = sadFace;
                    }
                    else if ((body.controlState != BodyScript.RagdollState.FullControl && body.rb.velocity.magnitude > 5f) || body.isInWater || body.temporarySlowdown > 0.1f || body.oxygen < 22f)
                    {
                        head.sprite = halfClosedFace;
                    }
                    else if (body.weapon.isReloading || body.stamina < body.maxHealth * 0.5f)
                    {
                        head.sprite = worriedFace;
                    }
                    else if (ai.timeSinceLastSeen < 5f)
                    {
                        head.sprite = fightFace;
                    }
                    else if (ai.alerted)
                    {
                        head.sprite = alertFace;
                    }
                    else
                    {
                        head.sprite = normalFace;
                    }
                }
                else
                {
                    // For non-AI bodies, tinnitus above 0.15 shows the same closed face as
                    // unconsciousness.
                    if (!body.IsConsc() || body.oxygen < 15f || PlayerScript.player.tinnitusAmount > 0.15f)
                    {
                        if (!dontCloseOnDeath)
                        {
                            head.sprite = deadFace;
                        }
                        else
                        {
                            head.sprite = halfClosedFace;
                        }
                    }
                    else if (body.health < body.dyingStateTreshold || body.shockTime > 1.4f)
                    {
                        head.sprite = sadFace;
                    }
                    else if ((body.controlState != BodyScript.RagdollState.FullControl && body.rb.velocity.magnitude > 5f) || body.isInWater || body.temporarySlowdown > 0.1f || body.oxygen < 22f)
                    {
                        head.sprite = halfClosedFace;
                    }
                    else if (body.weapon.isReloading || body.stamina < body.maxHealth * 0.5f)
                    {
                        head.sprite = worriedFace;
                    }
                    else
                    {
                        head.sprite = normalFace;
                    }
                }
            }
        }
    }
}

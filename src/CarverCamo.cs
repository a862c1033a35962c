/*
 * Fades a body's listed limb sprites and its eye light by a visibility value, clamped to 0..1 each
 * frame. It also sets body.susnessMult from that value, never below 0.25.
 */
using System.Collections.Generic;
using UnityEngine;

public class CarverCamo : MonoBehaviour
{
    public List<SpriteRenderer> limbs = new List<SpriteRenderer>();
    BodyScript body;
    AIScript ai;
    /// <summary>
    /// Starts at 0, so the body begins fully transparent.
    /// </summary>
    float visibility;

    public UnityEngine.Experimental.Rendering.Universal.Light2D eyeLight;
    float origintensity;
    void Start()
    {
        body = GetComponent<BodyScript>();
        ai = GetComponentInParent<AIScript>();
        origintensity = eyeLight.intensity;
    }

    void Update()
    {
        // With an AIScript, an alert live body fades out over 4 s and otherwise reappears within 1
        // s. Without one, combined speed over 6 raises visibility by 0.5 per second and slower
        // motion lowers it; dead bodies fade in.
        if (ai)
        {
            if(ai.alerted && body.isAlive)
            {
                visibility -= Time.deltaTime * 0.25f;
            }
            else
            {
                visibility += Time.deltaTime;
            }
        }
        else if(body.isAlive)
        {
            if (Mathf.Abs(body.actualVelocity()) + Mathf.Abs(body.rb.velocity.y) > 6)
            {
                visibility += Time.deltaTime * 0.5f;
            }
            else
            {
                visibility -= Time.deltaTime * 0.25f;
            }
        }
        else
        {
            visibility += Time.deltaTime;
        }

        foreach(SpriteRenderer renderer in limbs)
        {
            renderer.color = new Color(1, 1, 1, visibility);
        }

        eyeLight.intensity = origintensity * visibility;

        visibility = Mathf.Clamp01(visibility);
        body.susnessMult = Mathf.Clamp(visibility, 0.25f, 1f);
    }
}

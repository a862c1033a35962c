/*
 * Fades the screen blood images in with damage taken and out again over time.
 */
using UnityEngine;
using UnityEngine.UI;

public class BloodBars : MonoBehaviour
{
    public BodyScript body;

    public Image[] bloodImg;

    private float prevHealth;

    private float curOpacity;

    public float constTreshold;

    private void FixedUpdate()
    {
        // Each health point lost since the last step adds 0.05, so 20 lost adds 1.0, up to 5 per
        // step. Opacity then decays by 0.6 per second, stays within 0–3, and holds at least 0.6
        // while health is below constTreshold.
        curOpacity += Mathf.Clamp((prevHealth - body.health) * 0.05f, 0f, 5f);
        prevHealth = body.health;
        curOpacity -= Time.deltaTime * 0.6f;
        if (curOpacity > 3f)
        {
            curOpacity = 3f;
        }
        if (curOpacity < 0f)
        {
            curOpacity = 0f;
        }
        if (body.health < constTreshold && curOpacity < 0.6f)
        {
            curOpacity = 0.6f;
        }
        foreach (Image image in bloodImg)
        {
            image.color = new Color(1f, 1f, 1f, curOpacity);
        }
    }
}

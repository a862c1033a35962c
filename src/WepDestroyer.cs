using UnityEngine;

/// <summary>
/// Takes away an emptied weapon pickup. DroppedWeapon hands the husk over (its own component
/// removed, the mag-extracted sprite shown) once a body has taken its ammo; it lies for a few
/// seconds, fades out and is removed.
/// </summary>
public class WepDestroyer : MonoBehaviour
{
    public float lieTime = 5f;
    public float fadeTime = 1f;
    private float time;
    private SpriteRenderer spr;

    private void Start()
    {
        spr = GetComponent<SpriteRenderer>();
    }

    private void Update()
    {
        time += Time.deltaTime;
        if (time < lieTime)
        {
            return;
        }
        if (!spr || time >= lieTime + fadeTime)
        {
            Destroy(gameObject);
            return;
        }
        spr.color = new Color(spr.color.r, spr.color.g, spr.color.b, 1f - (time - lieTime) / fadeTime);
    }
}

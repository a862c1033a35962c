/*
 * Gives a blood splatter a random sprite, flip, rotation, scale and starting opacity, holds it for
 * one to two seconds, then fades it out and destroys it.
 */
using UnityEngine;
public class ScreenBlood : MonoBehaviour
{
	private float transparency = 1f;

	private float timeUntilStartDissapear;

	public Sprite[] startSprites;

	private SpriteRenderer sprite;

	public bool randomizeTransparency = true;

	private void Start()
	{
		sprite = this.GetComponent<SpriteRenderer>();
		sprite.flipX = Random.Range(0f, 1f) > 0.5f;
		sprite.flipY = Random.Range(0f, 1f) > 0.5f;
		sprite.sprite = startSprites[Random.Range(0, startSprites.Length)];
		this.transform.eulerAngles = new Vector3(0f, 0f, Random.Range(0f, 360f));
		timeUntilStartDissapear = Random.Range(1f, 2f);
		if (randomizeTransparency)
		{
			transparency = Random.Range(0.7f, 1f);
		}
		else
		{
			transparency = 1f;
		}
		this.transform.localScale = new Vector2(Random.Range(0.75f, 1.25f), Random.Range(0.75f, 1.25f));
	}

	private void Update()
	{
		sprite.color = new Color(sprite.color.r, sprite.color.g, sprite.color.b, transparency);
		timeUntilStartDissapear -= Time.deltaTime;
		if (timeUntilStartDissapear < 0f)
		{
			// At 0.25 per second, a starting opacity of 0.8 fades out in 3.2 seconds, so the
			// splatter lasts at most about 6 seconds.
			transparency -= Time.deltaTime * 0.25f;
			if (transparency <= 0f)
			{
				Object.Destroy(this.gameObject);
			}
		}
	}
}

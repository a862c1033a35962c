/*
 * Moves a UI element up from a world point, slowing as it rises, and destroys it once its upward
 * speed falls below zero.
 */
using UnityEngine;
public class Pointtext : MonoBehaviour
{
	public Vector2 realPos;

	private float vel = 1f;

	private void Update()
	{
		realPos += Vector2.up * vel * Time.deltaTime;
		// Speed starts at 1 and drops by 0.5 each second, so the element lives about two seconds.
		vel -= Time.deltaTime * 0.5f;
		if (vel < 0f)
		{
			Object.Destroy(base.gameObject);
		}
		base.GetComponent<RectTransform>().anchoredPosition = (Vector2)Camera.main.WorldToScreenPoint(realPos);
	}
}

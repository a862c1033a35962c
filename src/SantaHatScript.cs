/*
 * Shows the hat only in the configured month when the seasonalHats preference is 1; otherwise the
 * object is destroyed at start. With fallOff on, physics steps spent tipped past upside down are
 * counted. After more than 15 net steps the hat detaches as a simulated body and is removed ten
 * seconds later.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;
public class SantaHatScript : MonoBehaviour
{
	public int month = 12;

	private Rigidbody2D rb;

	public Transform scaleReference;

	private int framesUpsideDown;

	public bool fallOff;

	private void Start()
	{
		rb = this.GetComponent<Rigidbody2D>();
		if (DateTime.Now.Month == month && PlayerPrefs.GetInt("seasonalHats") == 1)
		{
			this.GetComponent<SpriteRenderer>().enabled = true;
			if (this.transform.childCount > 0)
			{
				this.transform.GetChild(0).GetComponent<SpriteRenderer>().enabled = true;
			}
		}
		else
		{
			Object.Destroy(this.gameObject);
		}
	}

	private void FixedUpdate()
	{
		if (!fallOff)
		{
			return;
		}
		if (Vector2.Dot((Vector2)this.transform.up, Vector2.up) < -0.1f)
		{
			framesUpsideDown++;
			if (framesUpsideDown > 15)
			{
				rb.simulated = true;
				this.GetComponent<Collider2D>().enabled = true;
				this.transform.SetParent(null, true);
				Object.Destroy(this);
				Object.Destroy(this.gameObject, 10f);
			}
		}
		else
		{
			// Upright steps count the total back down, stopping at zero, so short tumbles do not
			// add up.
			framesUpsideDown--;
			if (framesUpsideDown < 0)
			{
				framesUpsideDown = 0;
			}
		}
	}
}

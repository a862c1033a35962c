/*
 * Each frame, after other updates, places this object part way between the world origin and the
 * main camera.
 */
using UnityEngine;

public class Parallax : MonoBehaviour
{
	public float OriginToCameraAmount;

	public Vector2 offset;

	public Transform camToFollow;

	private void Start()
	{
		this.camToFollow = Camera.main.transform;
	}

	private void LateUpdate()
	{
		// Lerp clamps the amount to 0..1, so with the camera at (10,4) an amount of 0.5 gives
		// (5,2) plus offset.
		base.transform.position = Vector2.Lerp(Vector2.zero, this.camToFollow.position, this.OriginToCameraAmount) + this.offset;
	}
}

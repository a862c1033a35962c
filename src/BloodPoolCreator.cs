/*
 * Grows a blood pool decal on the ground below this object for 30 s. A downward ray finds where
 * the pool goes. Update starts a new pool at zero width when the old one is gone, or when the
 * object has been more than 0.8 units away sideways for over a second, and leaves the old pool
 * where it was.
 */
using UnityEngine;

public class BloodPoolCreator : MonoBehaviour
{
	private Color color;

	private Transform bloodPool;

	private float timeOutOfView;

	private float timeLeft;

	private float targetScale = 1f;

	private void Start()
	{
		timeLeft = 30f;
		BodyScript body = base.transform.GetComponentInParent<BodyScript>();
		if (body)
		{
			color = body.bloodColor;
		}
		CreateNewPool();
	}

	private void CreateNewPool()
	{
		targetScale = Random.Range(0.8f, 1.2f);
		// Only the first Ground hit within 5 units is used; with no hit, bloodPool keeps its
		// previous value.
		foreach (RaycastHit2D raycastHit2D in Physics2D.RaycastAll(base.transform.position, Vector2.down, 5f, LayerMask.GetMask("Ground")))
		{
			bloodPool = (Instantiate(Resources.Load("Spawnables/BloodPool"), raycastHit2D.point, Quaternion.identity) as GameObject).transform;
			bloodPool.localScale = new Vector3(0f, 1f, 1f);
			bloodPool.GetComponent<SpriteRenderer>().color = new Color(color.r, color.g, color.b, 0.8f);
			bloodPool.GetComponent<SpriteRenderer>().flipX = Random.Range(0f, 1f) > 0.5f;
			bloodPool.transform.SetParent(raycastHit2D.transform);
			bloodPool.rotation = Quaternion.LookRotation(Vector3.forward, raycastHit2D.normal);
			bloodPool.eulerAngles = new Vector3(0f, 0f, bloodPool.eulerAngles.z);
			break;
		}
	}

	private void Update()
	{
		timeLeft -= Time.deltaTime;
		if (timeLeft < 0f)
		{
			Object.Destroy(this);
		}
		if (!bloodPool)
		{
			CreateNewPool();
		}
		else if (Mathf.Abs(base.transform.position.x - bloodPool.position.x) > 0.8f)
		{
			timeOutOfView += Time.deltaTime;
			// timeOutOfView is not cleared when the object comes back, so separate spells away
			// from the pool add up.
			if (timeOutOfView > 1f)
			{
				timeOutOfView = 0f;
				CreateNewPool();
			}
		}
		else
		{
			bloodPool.localScale = new Vector3(Mathf.Lerp(bloodPool.localScale.x, targetScale, Time.deltaTime * 0.1f), 1f, 1f);
		}
	}
}

/*
 * Simulates a chain of points trailing from this transform with fixed steps run inside LateUpdate,
 * and draws the chain through a LineRenderer. In each step every point gets gravity unless the
 * body is in water, and its speed is capped. A point farther than maxDistance from the point
 * before it, scaled by characterScale, is pulled back by a spring and by moving both points. The
 * point is then damped, moved, and bounced off static Ground geometry. A point more than three
 * scaled units from its anchor resets the whole chain onto the transform.
 */
using UnityEngine;
public class ScarfPhysics : MonoBehaviour
{
	public Vector2[] points;

	public Vector2[] velocities;

	public float maxDistance;

	public int pointAmount;

	public float maxVelocity;

	public LineRenderer pointRenderer;

	public float updateRate = 120f;

	public float springStrength;

	public float speedDamp;

	public bool groundCollide = true;

	private float refSize = 1f;

	private float timestep;

	public BodyScript refbody;

	private void Start()
	{
		// Arrays are sized once here, so later changes to pointAmount have no effect.
		points = new Vector2[pointAmount];
		velocities = new Vector2[pointAmount];
		pointRenderer.positionCount = pointAmount;
		for (int i = 0; i < points.Length; i++)
		{
			points[i] = (Vector2)this.transform.position;
		}
	}

	private void Update()
	{
		if (refbody != null)
		{
			refSize = refbody.characterScale;
		}
		else
		{
			refSize = 1f;
		}
	}

	private void LateUpdate()
	{
		timestep += Time.deltaTime;
		// Time carries over between frames. At 120 steps a second, a 1/60 second frame runs about
		// two steps and keeps any remainder for the next frame.
		while (timestep > 1f / updateRate)
		{
			timestep -= 1f / updateRate;
			for (int i = 0; i < points.Length; i++)
			{
				float step = 1f / updateRate;
				Vector2 previousPoint = points[i];
				if (refbody == null || !refbody.isInWater)
				{
					velocities[i] += Physics2D.gravity * step;
				}
				if (velocities[i].magnitude > maxVelocity)
				{
					velocities[i] = Vector2.ClampMagnitude(velocities[i], maxVelocity);
				}
				Vector2 anchor = ((i != 0) ? points[i - 1] : (Vector2)this.transform.position);
				if (Vector2.Distance(points[i], anchor) > maxDistance * refSize)
				{
					velocities[i] += Vector2.ClampMagnitude(anchor - points[i], 10f) * step * springStrength;
					Vector2 target = anchor;
					if (i > 0)
					{
						// The excess distance is split between the two points. With max 1 and a
						// gap of 2, the previous point ends 1.7 from this point's old spot, and
						// this point ends 1.3 from the previous point's old spot.
						points[i - 1] = points[i] + Vector2.Lerp(Vector2.ClampMagnitude(target - points[i], maxDistance * refSize), target - points[i], 0.7f);
						points[i] = target + Vector2.Lerp(Vector2.ClampMagnitude(points[i] - target, maxDistance * refSize), points[i] - target, 0.3f);
					}
					else
					{
						// A lerp factor of 0 keeps only the clamped offset, so the first point is
						// held exactly at the maximum distance from the transform.
						points[i] = target + Vector2.Lerp(Vector2.ClampMagnitude(points[i] - target, maxDistance * refSize), points[i] - target, 0f);
					}
				}
				// Damping divides the velocity. speedDamp 10 at 120 steps a second divides it by
				// about 1.083 per step.
				velocities[i] /= 1f + speedDamp * step;
				points[i] += velocities[i] * step;
				// The first two points skip ground checks. Only hits without a rigidbody count, so
				// moving bodies are passed through.
				if (groundCollide && i > 1)
				{
					RaycastHit2D hit = Physics2D.Linecast(previousPoint, points[i], LayerMask.GetMask("Ground"));
					if (hit && hit.rigidbody == null)
					{
						// The new velocity is the reflected unit direction of travel times 0.7, so
						// after a bounce its speed is always 0.7.
						velocities[i] = (Vector2)(Vector3.Reflect((points[i] - previousPoint).normalized, hit.normal) * 0.7f);
						// The point slides onto the surface plane and is lifted 0.02 along the
						// normal, so the next linecast starts off the surface.
						points[i] = (Vector2)Vector3.ProjectOnPlane(points[i] - hit.point, hit.normal) + hit.point + hit.normal * 0.02f;
					}
				}
				if (Vector2.Distance(points[i], anchor) > 3f * refSize)
				{
					for (int j = 0; j < pointAmount; j++)
					{
						points[j] = (Vector2)this.transform.position;
					}
				}
				pointRenderer.SetPosition(i, points[i]);
			}
		}
	}
}

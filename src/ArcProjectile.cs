/*
 * Flies a projectile from posLine to posToGo along a sine-shaped arc, reaching the target after
 * distance / speed seconds. The arc's peak grows with the distance, and the collider stays off
 * until the last fifth of the flight, so only the landing can hit.
 */
using UnityEngine;

public class ArcProjectile : Projectile
{
	public float force = 0.5f;
	float timeStart;
	float duration;
	float height;
	Collider2D coll;

	protected override void Start()
	{
		base.Start();

		coll = GetComponent<Collider2D>();
		coll.enabled = false;

		float distance = Vector3.Distance(posToGo, posLine);
		// Peak height scales with distance, e.g. distance 4 with force 0.5 gives an arc 2 units
		// high.
		height = distance * force;
		timeStart = Time.time;
		duration = distance / speed;
	}

	protected override void FaceTo(Vector3 lp)
	{
		transform.localScale = Vector3.right * (lp.x >= transform.localPosition.x ? 1f : -1f) + Vector3.up * 1f + Vector3.forward * 1f;
	}

	protected override bool Move()
	{
		float t = (Time.time - timeStart) / duration;
		if (t >= 1f)
		{
			transform.localPosition = posToGo;
			return true;
		}

		Vector3 pos = Vector3.Lerp(posLine, posToGo, t);
		// Depth follows the ground-line y before the arc lift is added, so sorting is not thrown
		// off by the height of the arc.
		pos.z = pos.y;
		pos.y += Mathf.Sin(t * Mathf.PI) * height;
		transform.localPosition = pos;
		coll.enabled = (t >= 0.8f);

		return false;
	}
}

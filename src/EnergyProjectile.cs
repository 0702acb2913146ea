/*
 * Energy shot that plays a "hit" animation on impact instead of vanishing, and is destroyed
 * outright on a miss. isDone turns later Done calls and any further movement into no-ops.
 */
using UnityEngine;

public class EnergyProjectile : Projectile
{
	Animator ani;
	bool isDone;

	protected override void Start()
	{
		ani = GetComponent<Animator>();
		base.Start();
	}

	public override void Done(bool hit)
	{
		if (isDone)
		{
			return;
		}

		isDone = true;

		if (hit)
		{
			ani.SetTrigger("hit");
		}
		else
		{
			Destroy(gameObject);
		}
	}

	protected override bool Move()
	{
		if (isDone)
		{
			return false;
		}

		return base.Move();
	}
}

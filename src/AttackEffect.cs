/*
 * Base for attack effects that other code starts with one Play call.
 */
using UnityEngine;

public abstract class AttackEffect : MonoBehaviour
{
	public abstract void Play();
}

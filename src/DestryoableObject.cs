/*
 * Damage receiver whose TakeDamage does nothing until a subclass overrides it.
 */
using UnityEngine;

public class DestryoableObject : MonoBehaviour
{
	public virtual void TakeDamage(float dmg, bool armorFromDps = false, float dps = 0, bool isLaser = false, bool isExplosive = false)
	{
	}
}

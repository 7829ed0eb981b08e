using System.Collections.Generic;
using ShipBuilding.Projectiles;
using UnityEngine;

/// <summary>
/// Pools projectile instances per prefab. Inactive instances are free for reuse, so callers return
/// one by deactivating it.
/// </summary>
public class ProjectileCache : NonPersistentSingleton<ProjectileCache>
{
	private Dictionary<int, List<Projectile>> m_pool = new Dictionary<int, List<Projectile>>();

	[SerializeField]
	private List<Projectile> m_poolList;

	public Projectile Spawn(Projectile projectile, Transform parent = null)
	{
		// The key is the prefab's index in m_poolList. A prefab missing from the list is appended
		// to it, so each prefab gets its own bucket.
		AssertPool(projectile);
		int index = m_poolList.IndexOf(projectile);
		foreach (Projectile item in m_pool[index])
		{
			if (!item.gameObject.activeSelf)
			{
				item.transform.parent = parent;
				item.gameObject.SetActive(value: true);
				return item;
			}
		}
		// Every pooled instance is in use, so the pool grows by one and never shrinks.
		Projectile newProjectile = Object.Instantiate(projectile);
		newProjectile.transform.parent = parent;
		m_pool[index].Add(newProjectile);
		return newProjectile;
	}

	private void AssertPool(Projectile projectile)
	{
		int index = m_poolList.IndexOf(projectile);
		if (index < 0)
		{
			m_poolList.Add(projectile);
			index = m_poolList.Count - 1;
		}
		if (!m_pool.ContainsKey(index))
		{
			m_pool.Add(index, new List<Projectile>());
		}
	}
}

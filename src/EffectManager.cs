/*
 * Keeps fixed-size pools of effect instances, one per prefab in m_poolList: Awake pre-creates
 * inactive copies, Spawn hands out the first inactive one, and an effect goes back to its pool
 * simply by deactivating itself. The pools never grow, so callers get null when every instance is
 * active.
 */
using System.Collections.Generic;
using UnityEngine;

public class EffectManager : NonPersistentSingleton<EffectManager>
{
    /// <summary>
    /// Keyed by the prefab's first index in m_poolList, which Spawn recomputes with IndexOf.
    /// </summary>
    private readonly Dictionary<int, List<Effect>> _pool = new Dictionary<int, List<Effect>>();

    [SerializeField] private List<Effect> m_poolList;
    [SerializeField] private List<int> m_poolCounts;

    protected override void Awake()
    {
        base.Awake();
        
        for (var i = 0; i < m_poolList.Count; i++)
        {
            SetupPool(m_poolList[i]);
            var key = m_poolList.IndexOf(m_poolList[i]);
            // Adding to the current count lets a prefab listed twice share one list; counts 3 and
            // 2 give five copies. m_poolCounts needs an entry for every m_poolList entry.
            var target = _pool[key].Count + m_poolCounts[i];
            
            while (_pool[key].Count < target)
            {
                var obj = Instantiate(m_poolList[i]);
                obj.transform.parent = transform;
                obj.gameObject.SetActive(false);
                _pool[key].Add(obj);
            }
        }
    }

    public ProjectileEffect SpawnProjectile(ProjectileEffect effect, Vector3 start, Vector3 end)
    {
        var projectile = Spawn(effect, start);

        if (projectile)
        {
            var pe = projectile.GetComponent<ProjectileEffect>();
            SetupProjectile(pe, start, end);
            // Runs after SetPoints so overrides can use the final start and end points.
            pe.Spawned();
            return pe;
        }

        return null;
    }

    private void SetupProjectile(ProjectileEffect pe, Vector3 start, Vector3 end)
    {
        pe.SetPoints(start, end);
    }

    private void SetupPool(Effect effect)
    {
        var index = m_poolList.IndexOf(effect);

        if (!_pool.ContainsKey(index))
        {
            _pool.Add(index, new List<Effect>());
        }
    }
    
    public T Spawn<T>(T effect, Vector3 position) where T : Effect
    {
        // A prefab missing from m_poolList gives index -1, and the dictionary lookup then throws
        // KeyNotFoundException.
        var index = m_poolList.IndexOf(effect);
        var list = _pool[index];
        
        for (var i = 0; i < list.Count; i++)
        {
            var ef = list[i];
            
            if (!ef.gameObject.activeSelf)
            {
                ef.Transform.position = position + new Vector3(0f, 0f, -Effect.ZDepth);
                ef.ResetLifetime();
                ef.gameObject.SetActive(true);
                ef.Spawned();
                return ef as T;
            }
        }

        return null;
    }

    public Effect SpawnExplosion(float explosionRadius, Effect effect, Vector3 position)
    {
        // The event is sent even when the pool is exhausted and null is returned.
        EventManager.Send(new ExplosionOccuredEvent 
        {
            explosionRadius = explosionRadius
        });
        
        return Spawn(effect, position);
    }
}

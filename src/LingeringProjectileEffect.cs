/*
 * Projectile variant that draws the whole line from start to end at once and fades it out,
 * spawning its hit effect from the pool as soon as the end point is set.
 */
using UnityEngine;

public class LingeringProjectileEffect : ProjectileEffect
{
    private Effect _hit;

    public override void Spawned()
    {
        base.Spawned();
        m_lineRenderer.SetPosition(1, StartPosition);
        m_lineRenderer.SetPosition(0, EndPosition);
    }

    protected override void SetEndPoint(Vector3 end)
    {
        base.SetEndPoint(end);
        _hit = EffectManager.Instance.Spawn(m_hitEffectPrefab, end);
    }

    /// <summary>
    /// Replaces the base Update entirely, so there is no moving segment and no hit spawn at expiry.
    /// Alpha is remaining over total lifetime: 0.25 left of 0.5 gives 0.5.
    /// </summary>
    protected override void Update()
    {
        if (Follow != null)
        {
            transform.position = Follow.position;
        }

        CurrentLifetime -= Time.deltaTime;

        if (CurrentLifetime <= 0f)
        {
            gameObject.SetActive(false);
        }

        if (CurrentLifetime < m_lifetime - m_muzzleFlashStayDelay)
        {
            MuzzleFlash.gameObject.SetActive(false);
        }

        var alpha = CurrentLifetime / m_lifetime;
        var color = new Color(1f, 1f, 1f, alpha);
        m_lineRenderer.startColor = color;
        m_lineRenderer.endColor = color;

        if (_hit != null)
        {
            _hit.transform.position = EndPosition;
        }

        m_lineRenderer.enabled = CurrentLifetime > 0f;
    }
}

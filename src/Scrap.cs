/*
 * Debris projectile that deactivates its object once its lifetime expires or its hit points reach
 * zero. Lifetime starts at zero, so SetLifeTime must precede the first Update.
 */
using ShipBuilding.Projectiles;
using UnityEngine;

public class Scrap : Projectile
{
    [SerializeField]
    private SpriteRenderer m_renderer = null;

    [SerializeField]
    private Rigidbody2D m_rigidbody = null;

    private float m_lifetime = 0f;

    private float m_hp = 0f;

    public void SetHp(float hp)
    {
        m_hp = hp;
    }
    
    public void SetLifeTime(float f)
    {
        m_lifetime = f;
    }

    private void Update()
    {
        m_lifetime -= Time.deltaTime;
        if (m_lifetime <= 0f)
        {
            gameObject.SetActive(false);
        }
    }

    public void SetLayer(int layer)
    {
        gameObject.layer = layer;
    }

    public void SetSprite(Sprite s)
    {
        m_renderer.sprite = s;
    }
    
    public void TakeDamage(float dmg)
    {
        // A damage multiplier of 2 turns 10 damage into 20 lost hit points.
        float taken = dmg * BehaviourSingleton<BattleManager>.Instance.DamageMultiplier;
        m_hp -= taken;
        if (m_hp <= 0f)
        {
            gameObject.SetActive(false);
        }
    }

    public void AddForce(Vector2 force)
    {
        // The impulse is applied in the body's local frame, so it turns with the scrap.
        m_rigidbody.AddRelativeForce(force, ForceMode2D.Impulse);
    }
}

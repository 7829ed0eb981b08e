/*
 * Drifting mine. On enable it picks a random spin and velocity. Each frame it rotates, moves,
 * slows down and counts its alive time, exploding when that runs out. Overlapping mines push each
 * other apart.
 */
using UnityEngine;

namespace ShipBuilding.Projectiles
{
    public class Mine : ExplodingProjectile
    {
        private float m_angle;
        private float m_rotationSpeed;
        private Vector2 m_velocity;

        protected override void OnEnableInternal()
        {
            // Spin falls between -25 and 25 degrees per second, and each velocity component
            // between -6 and 6.
            m_rotationSpeed = Random.Range(-25f, 25f);
            m_velocity = new Vector2(Random.Range(-6f, 6f), Random.Range(-6f, 6f));
        }

        private void Update()
        {
            // The rotation is applied before the angle advances, so the shown angle lags one frame
            // behind.
            transform.rotation = Quaternion.Euler(0, 0, m_angle);
            m_angle += Time.deltaTime * m_rotationSpeed;

            // Translate defaults to local space, so the drift turns with the mine's spin.
            transform.Translate(m_velocity * Time.deltaTime);
            // Damping is per frame, so its effect depends on frame rate. After 60 frames, about
            // 0.3 of the starting speed remains (0.98^60 ≈ 0.298).
            m_velocity *= 0.98f;

            m_aliveTime -= Time.deltaTime;

            if (m_aliveTime < 0)
            {
                Explode();
            }
        }

        private void OnTriggerStay2D(Collider2D coll)
        {
            var otherMine = coll.gameObject.GetComponent<Mine>();
            if (otherMine)
            {
                // Each frame of overlap adds a unit vector pointing away from the other mine.
                m_velocity += (Vector2)(transform.position - otherMine.transform.position).normalized;
            }
        }
    }
}

/*
 * Flies a particle from its spawn point to the PowerMeter icon and destroys it on arrival. Start
 * picks the target and a random first push to the right and down. Update then steers each axis
 * toward the target.
 */
using UnityEngine;

public class PowerParticle : MonoBehaviour
{
    private Vector3 m_targetPos;

    [SerializeField] private float m_startVelocity;
    [SerializeField] private float m_acceleration;
    [SerializeField] private float m_velocityDampen;
    private Vector2 m_velocity;

    private float m_scaleMultiplier;

    void Start()
    {
        m_scaleMultiplier = Camera.main.orthographicSize / 5.59f;
        m_targetPos = NonPersistentSingleton<PowerMeter>.Instance.GetIconPosition();
        // The particle keeps its own z so the distance check works in its plane.
        m_targetPos.z = transform.position.z;

        m_velocity = new Vector2(Random.Range(0, m_startVelocity), Random.Range(-m_startVelocity, 0));
    }

    void Update()
    {
        // Damping each frame works against the steering so the speed does not keep growing.
        m_velocity *= m_velocityDampen;
        var currentPosition = transform.position;

        if (currentPosition.x < m_targetPos.x)
            m_velocity.x += m_acceleration * Time.deltaTime;
        else
            m_velocity.x -= m_acceleration * Time.deltaTime;

        if (currentPosition.y < m_targetPos.y)
            m_velocity.y += m_acceleration * Time.deltaTime;
        else
            m_velocity.y -= m_acceleration * Time.deltaTime;

        transform.position = transform.position + (Vector3)m_velocity * Time.deltaTime;

        // Coming within 0.7 units of the target counts as arrival.
        if (Vector3.Distance(transform.position, m_targetPos) < 0.7f)
            Destroy(gameObject);
    }
}

/*
 * Moves a spawned label in a random direction at a random speed, then destroys it one second after
 * Start.
 */
using UnityEngine;

public class DamageCounterText : MonoBehaviour
{
	Vector2 m_direction;
	float m_speed;
	Vector3 m_scale;
	// Use this for initialization
	void Start ()
	{
		m_direction = new Vector2( Random.Range(-1f,1f), Random.Range(-1f,1f));
		m_speed = Random.Range(5f,15f);
		// The lifetime is fixed, so the distance covered is the speed times the direction length,
		// for example 10 units at speed 10 with direction (1,0).
		Destroy(gameObject, 1f);
		m_scale = transform.localScale;
		transform.localScale = new Vector3(0,0,0);
	}
	
	// Update is called once per frame
	void Update ()
	{
		var position = transform.position;
		position.x += m_direction.x * Time.deltaTime * m_speed;
		position.y += m_direction.y * Time.deltaTime * m_speed;
		transform.position = position;
		transform.localScale = m_scale;
	}
}

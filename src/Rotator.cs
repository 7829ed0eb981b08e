/*
 * Spins the object each frame by _rotation degrees per second, scaled by frame time.
 */
using UnityEngine;

public class Rotator : MonoBehaviour
{
	[SerializeField]
	private Vector3 _rotation;

	private Transform _transform;

	private void Awake()
	{
		_transform = GetComponent<Transform>();
	}

	private void Update()
	{
		_transform.Rotate(_rotation * Time.deltaTime);
	}
}

/*
 * Offsets an object locally in one of eight directions by a distance proportional to a camera's
 * orthographic size, so the offset follows zoom. Init sets camera, direction and depth and must
 * run before the first Update.
 */
using UnityEngine;

public class OutlineOrthoOffset : MonoBehaviour
{
	private Camera _camera;
	private Transform _transform;
	private float _xMult;
	private float _yMult;

	private float _z;

	// Use this for initialization
	private void Start ()
	{
		_transform = GetComponent<Transform>();
	}
	
	// Update is called once per frame
	private void Update ()
	{
		float size = _camera.orthographicSize;
		_transform.localPosition = new Vector3(_xMult * size, _yMult * size, _z);
	}

	public void Init(int index, float z, Camera targetCamera)
	{
		_camera = targetCamera;
		// Index wraps modulo 8; cases 4-7 are diagonals of about unit length.
		switch (index % 8)
		{
			case 0:
				_xMult = 0;
				_yMult = 1;
				break;
			case 1:
				_xMult = 1;
				_yMult = 0;
				break;
			case 2:
				_xMult = 0;
				_yMult = -1;
				break;
			case 3:
				_xMult = -1;
				_yMult = 0;
				break;
			case 4:
				_xMult = 0.71f;
				_yMult = 0.71f;
				break;
			case 5:
				_xMult = -0.71f;
				_yMult = 0.71f;
				break;
			case 6:
				_xMult = 0.71f;
				_yMult = -0.71f;
				break;
			case 7:
				_xMult = -0.71f;
				_yMult = -0.71f;
				break;
		}
		
		// Orthographic size 5 at index 0 gives a y offset of 5/180, about 0.028.
		_xMult /= 180f;
		_yMult /= 180f;

		_z = z;
	}
	
}

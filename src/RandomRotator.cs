/*
 * Once at start, gives the object a random whole-degree Z rotation from 0 to 359.
 */
using UnityEngine;

public class RandomRotator : MonoBehaviour
{
	private void Start()
	{
		base.gameObject.transform.eulerAngles = new Vector3(0f, 0f, Random.Range(0, 360));
	}
}

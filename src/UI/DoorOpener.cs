/*
 * Starts opening the doors when its scene starts.
 */
using UnityEngine;

namespace UI
{
	public class DoorOpener : MonoBehaviour
	{
		private void Start()
		{
			Doors.Instance.Open();
		}
	}
}

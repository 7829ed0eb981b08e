/*
 * Forwards door animation events from the animator to the Doors singleton.
 */
using UnityEngine;

namespace UI
{
	public class DoorAnimatorCallback : MonoBehaviour
	{
		public void OnClose()
		{
			Doors.Instance.OnEndClosing();
		}

		public void OnStartOpening()
		{
			Doors.Instance.OnStartOpening();
		}

		public void OnEndOpening()
		{
			Doors.Instance.OnEndOpening();
		}
	}
}

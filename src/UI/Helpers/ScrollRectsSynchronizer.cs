/*
 * Every frame, copies the vertical scroll position of the source scroll rect onto the target, and
 * does nothing while either is unset; SetMainScrollRect replaces the source at runtime.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI.Helpers
{
	public class ScrollRectsSynchronizer : MonoBehaviour
	{
		[SerializeField] private ScrollRect _fromScrollRect;
		[SerializeField] private ScrollRect _toScrollRect;

		private void Update()
		{
			if (_fromScrollRect == null || _toScrollRect == null)
			{
				return;
			}

			_toScrollRect.verticalNormalizedPosition = _fromScrollRect.verticalNormalizedPosition;
		}

		public void SetMainScrollRect(ScrollRect main)
		{
			_fromScrollRect = main;
		}
	}
}

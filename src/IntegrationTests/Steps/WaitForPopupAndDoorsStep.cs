/*
 * Checks each frame whether a loading popup has shown and hidden and whether the doors have closed
 * and reopened, recording the frame of each change. It ends when the doors have done both, and
 * also the popup if the popup is required; a 20-second timeout applies.
 */
using System.Collections;
using IntegrationTests.Finders;
using UI;
using UnityEngine;

namespace IntegrationTests.Steps
{
	public class WaitForPopupAndDoorsStep : TestStep
	{
		private GameObject _popup;
		private readonly bool _popupRequired;

		/// <summary>
		/// -1 means not yet seen; InternalParams shows it as N/A.
		/// </summary>
		private int _popupStart = -1;
		private int _popupEnd = -1;
		private int _doorsStart = -1;
		private int _doorsEnd = -1;

		public WaitForPopupAndDoorsStep(bool popupRequired = false)
		{
			_popupRequired = popupRequired;
			SetTimeout(20);
		}

		protected override IEnumerator InternalExecute()
		{
			var loadingPopup = Finder.GameObject("PopupManager/LoadingPopup", false);
			while (true)
			{
				if (_popupStart < 0)
				{
					_popup = loadingPopup.Find(this);
					if (_popup != null && _popup.activeInHierarchy)
					{
						_popupStart = Time.frameCount;
					}
				}
				else if (_popupEnd < 0)
				{
					if (_popup == null || !_popup.activeInHierarchy)
					{
						_popupEnd = Time.frameCount;
					}
				}
				if (_doorsStart < 0)
				{
					if (!Doors.Instance.IsOpen)
					{
						_doorsStart = Time.frameCount;
					}
				}
				else if (_doorsEnd < 0)
				{
					if (Doors.Instance.IsOpen)
					{
						_doorsEnd = Time.frameCount;
					}
				}
				// && binds tighter than ||, so this reads: the popup is not required, or both
				// popup frames are recorded.
				if (_popupRequired && _popupStart >= 0 && _popupEnd >= 0 || !_popupRequired)
				{
					if (_doorsStart >= 0 && _doorsEnd >= 0)
					{
						break;
					}
				}
				yield return null;
			}
			yield return null;
		}

		protected override string InternalParams => $"popup: [{_popupStart}] -> [{_popupEnd}] / doors [{_doorsStart}] -> [{_doorsEnd}]".Replace("-1", "N/A");
	}
}

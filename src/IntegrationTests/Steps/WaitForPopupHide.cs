/*
 * Waits until PopupManager reports that a popup of type T has closed, optionally only one whose
 * GameObject has a given name, then waits one more frame.
 */
using System.Collections;
using Extensions;
using UI.Popup;
using UnityEngine;

namespace IntegrationTests.Steps
{
	public class WaitForPopupHide<T> : TestStep where T : IPopup
	{
		private readonly bool _useName;
		private readonly string _name;

		public WaitForPopupHide(string popupName)
		{
			_name = popupName;
			_useName = true;
		}

		public WaitForPopupHide()
		{
			_name = string.Empty;
			_useName = false;
		}

		protected override IEnumerator InternalExecute()
		{
			var closed = false;
			PopupManager.PopupClosed += HandlePopupClosed;

			void HandlePopupClosed(IPopup popup)
			{
				if (popup is T)
				{
					// Passes when no name is required or the name matches; the handler then
					// unsubscribes itself, so only the first match counts.
					if (!(_useName && !popup.gameObject.IsSameName(_name)))
					{
						PopupManager.PopupClosed -= HandlePopupClosed;
						closed = true;
					}
				}
			}

			yield return new WaitUntil(() => closed);
			yield return null;
		}
	}
}

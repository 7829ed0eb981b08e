/*
 * Finishes at once if a popup of type T, optionally with a given GameObject name, is already open;
 * otherwise it waits for the first matching PopupShown event, then one more frame.
 */
using System.Collections;
using Extensions;
using UI.Popup;
using UnityEngine;

namespace IntegrationTests.Steps
{
	public class WaitForPopupOpen<T> : TestStep where T : IPopup
	{
		private readonly bool _useName;
		private readonly string _name;

		public WaitForPopupOpen(string popupName)
		{
			_name = popupName;
			_useName = true;
		}

		public WaitForPopupOpen()
		{
			_name = string.Empty;
			_useName = false;
		}

		protected override IEnumerator InternalExecute()
		{
			var opened = false;
			if (_useName)
			{
				opened = PopupManager.IsAnyPopupOpened(x => x is T && x.gameObject.IsSameName(_name));
			}
			else
			{
				opened = PopupManager.IsAnyPopupOpened(x => x is T);
			}
			// The early check covers popups shown before the step started, which the event would
			// not report.
			if (opened)
			{
				yield break;
			}

			PopupManager.PopupShown += HandlePopupShown;

			void HandlePopupShown(IPopup popup)
			{
				if (popup is T && (!_useName || popup.gameObject.IsSameName(_name)))
				{
					PopupManager.PopupShown -= HandlePopupShown;
					opened = true;
				}
			}

			yield return new WaitUntil(() => opened);
			yield return null;
		}
	}
}

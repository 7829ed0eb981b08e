/*
 * On Escape, if the controller is not locked and the doors are open, offers the press to a fixed
 * priority chain of handlers and stops at the first one that consumes it.
 */
using UI.BlackMarket;
using UI.Controls;
using UI.Controls.Base;
using UI.Popup;
using UnityEngine;

namespace UI
{
	public class BackButtonController : BaseUIElement
	{
		private void Update()
		{
			if (Input.GetKeyDown (KeyCode.Escape)) {
				OnEscapeButton ();
			}
		}

		private void OnEscapeButton()
		{
			if (IsLocked)
				return;
			
			if (!Doors.Instance.IsOpen)
				return;
			
			if (IsHandledBy<PopupManager>())
				return;

			if (IsHandledBy<ShipPurchaseCategorySelector>())
				return;
			
			if (IsHandledBy<FFABattle>())
				return;
			
			if (IsHandledBy<BattleManager>())
				return;

			if (IsHandledBy<BattleResultPopup>())
				return;
			
			if (IsHandledBy<AffectedAreasController>())
				return;

			if (IsHandledBy<ShipyardUI>())
				return;
			
			if (IsHandledBy<BlackMarketPanel>())
				return;
			
			IsHandledBy<PlayerMenu>();
		}

		private bool IsHandledBy<T>() where T : MonoBehaviour, IEscapeHandler
		{
			var component = FindObjectOfType<T>();
			// OnEscapePressed is called only on a found component that is active and enabled; if
			// it returns false, the press passes to the next handler.
			return component != null && component.isActiveAndEnabled && component.OnEscapePressed();
		}
	}
}

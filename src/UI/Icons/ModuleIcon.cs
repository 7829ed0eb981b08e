/*
 * Shows a ship module's icon and modification label. When clicked while not locked, it opens the
 * simple module info popup. _showInfoOnClick can turn the click off, and _showUpgradeButton picks
 * the boolean passed to the popup.
 */
using ShipBuilding.Modules;
using UI.Controls.Base;
using UI.Labels;
using UI.Popup;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Zenject;

namespace UI.Icons
{
	public class ModuleIcon : BaseUIElement, IPointerClickHandler
	{
		[SerializeField] private Image _iconImage;
		[SerializeField] private ModuleModificationLabel _modificationName;
		[SerializeField] private bool _showInfoOnClick = true;
		[SerializeField] private bool _showUpgradeButton;

		[Inject] private readonly PopupManager _popupManager;

		private Module _module;

		public void OnPointerClick(PointerEventData eventData)
		{
			if(IsLocked)
			{
				return;
			}
			
			// A null popup manager also makes the click do nothing.
			if (_showInfoOnClick is false || _popupManager == null)
			{
				return;
			}

			if (_showUpgradeButton)
			{
				_popupManager.ShowSimpleModuleInfo(_module, true);
			}
			else
			{
				_popupManager.ShowSimpleModuleInfo(_module, false);
			}
		}

		public void SetModule(Module module)
		{
			_module = module;
			_iconImage.sprite = module.Icon;
			_modificationName.SetModule(_module);
		}

		/// <summary>
		/// Re-reads the label for the module already set, without replacing the module.
		/// </summary>
		public void RefreshModificationText()
		{
			_modificationName.Refresh();
		}
	}
}

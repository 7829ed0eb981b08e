/*
 * Registers ten scene objects assigned in the inspector so that other classes in the player menu
 * context can receive them by injection.
 */
using UI;
using UI.ShipInfo;
using UnityEngine;

namespace Installers
{
	public class PlayerMenuInstaller : ExtendedInstaller
	{
		[SerializeField]
		UI.PlayerMenu _playerMenu;
		[SerializeField]
		ShipyardUI _shipyardUi;
		[SerializeField]
		ShipInfoPanel _shipInfoPanel;
		[SerializeField]
		HelpModuleDrag _helpModuleDrag;
		[SerializeField]
		ModuleUIHandler _moduleUiHandler;
		[SerializeField]
		ModulePicker _modulePicker;
		[SerializeField]
		BuildArea _buildArea;
		[SerializeField]
		BuildCamera _buildCamera;
		[SerializeField]
		BuildCameraController _buildCameraController;
		[SerializeField]
		BuildHelper _buildHelper;

		/// <summary>
		/// BindSelf binds each object under its own concrete type only, so consumers must request
		/// that type. Interfaces these objects implement cannot be injected through these bindings.
		/// </summary>
		public override void InstallBindings()
		{
			BindSelf(_playerMenu);
			BindSelf(_shipyardUi);
			BindSelf(_shipInfoPanel);
			BindSelf(_helpModuleDrag);
			BindSelf(_moduleUiHandler);
			BindSelf(_modulePicker);
			BindSelf(_buildArea);
			BindSelf(_buildCamera);
			BindSelf(_buildCameraController);
			BindSelf(_buildHelper);
		}
	}
}

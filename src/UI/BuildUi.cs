/*
 * Drives the shipyard build tab. On activation it reloads the current slot's ship for editing,
 * lets the user page between the main ship and its support variants, switch among saved build
 * presets, and accept, cancel or undo changes. Accepting checks the main ship and support variants
 * for build faults. If there are any it shows them; otherwise it saves the build to the shipyard,
 * and uploads it when needed, waiting for a ShipUploadCompleteEvent before returning to the yard
 * or starting a practice battle. The edited ship index, initial build index and practice flag are
 * shared between these handlers, while the slot is fetched from ShipyardUI on every access.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Data;
using DG.Tweening;
using UI.Buttons;
using UI.Popup;
using UnityEngine;
using UnityEngine.UI;
using Utils.Localization;
using Zenject;

namespace UI
{
	public class BuildUi : MonoBehaviour, IShipyardTab
	{
		/// <summary>
		/// Localization keys turned into lines of the build-fault message.
		/// </summary>
		private static class Locale
		{
			public const string NoGuns = "%BUILD_ERROR_NO_GUNS%";
			public const string NoPower = "%BUILD_ERROR_NO_POWER%";
			public const string NoEngines = "%BUILD_ERROR_NO_ENGINES%";
			public const string EmptySlots = "%BUILD_ERROR_EMPTY_SLOTS%";
			public const string SupportNotFilled = "%BUILD_ERROR_SUPPORT_NOT_FILLED%";
		}

		/// <summary>
		/// Raised from ShowShip with the ship now centred for editing; the empty default handler
		/// lets it be invoked without a null check.
		/// </summary>
		public event Action<Ship> ShipForEditShown = ship => { };

		[SerializeField]
		private Button _rightButton;
		[SerializeField]
		private Button _leftButton;
		[SerializeField]
		private Button _acceptButton;
		[SerializeField]
		private Button _cancelButton;
		[SerializeField]
		private Button _undoButton;
		[SerializeField]
		private Button _practiceButton;
		[SerializeField]
		private Button _enhancedModeButton;
		[SerializeField]
		private Button _copyVariantsButton;
		[SerializeField]
		private BuildHelper _buildHelper;
		[SerializeField]
		private GameObject _prettyLights;
		[SerializeField]
		private GameObject _buttonsPanel;
		[SerializeField]
		private GameObject _supportNumberObject;
		[SerializeField]
		private Text _supportNumberText;
		[SerializeField]
		private Button _buildPanelButton;
		[SerializeField]
		private RectTransform _buildPanel;
		[SerializeField]
		private CanvasGroup _buildPanelGroup;
		[SerializeField]
		private SimpleToggle[] _buildButtons;
		[SerializeField]
		private Button _buildMenuButton;
		[SerializeField]
		private RectTransform _bounds;

		[Inject]
		private readonly FirstTimeFlow _firstTimeFlow;
		[Inject]
		private readonly BattleManager _battleManager;
		[Inject]
		private readonly PopupManager _popupManager;
		[Inject]
		private readonly ShipyardUI _shipyardUi;
		[Inject]
		private readonly Localizer _localizer;
		[Inject]
		private readonly PlayerData _player;
		[Inject]
		private readonly Settings _settings;
		[Inject]
		private readonly Shipyard _shipyard;

		/// <summary>
		/// Read from ShipyardUI on each access, so it follows whichever slot is current instead of
		/// a cached one.
		/// </summary>
		private Slot CurrentSlot { get { return _shipyardUi.CurrentSlot; } }
		/// <summary>
		/// The preset index is stored on the slot itself; CancelModifications writes through here
		/// to restore the preset chosen on entry.
		/// </summary>
		private int CurrentBuildIndex
		{
			get { return CurrentSlot.BuildIndex; }
			set { CurrentSlot.BuildIndex = value; }
		}

		public ShipyardTabType Type { get { return ShipyardTabType.Build; } }

		/// <summary>
		/// Indexes the list returned by GetAllShips; ShowMainShip uses 0, and RefreshShip clamps it
		/// to 0..VariantsCountInSlot.
		/// </summary>
		private int _editShipIndex;
		/// <summary>
		/// Preset selected when build mode was entered; compared on accept to detect a preset
		/// switch and restored on cancel.
		/// </summary>
		private int _initialBuildIndex;
		/// <summary>
		/// Set by GoToPractice so the accept path starts a battle instead of returning to the yard;
		/// cleared on accept click, on build faults and when the tab is disabled.
		/// </summary>
		private bool _isPractice;
		private float _originalPivot;
		private float _hiddenPivot;

		private void Awake()
		{
			_originalPivot = _buildPanel.pivot.x;
			// The panel is hidden by moving its pivot two units from the shown value, which shifts
			// it two panel widths along x.
			_hiddenPivot = _originalPivot - 2.0f;
			_leftButton.onClick.AddListener(OnLeftButtonClick);
			_rightButton.onClick.AddListener(OnRightButtonClick);
			_acceptButton.onClick.AddListener(OnAcceptClick);
			_cancelButton.onClick.AddListener(CancelModifications);
			_undoButton.onClick.AddListener(Undo);
			_practiceButton.onClick.AddListener(GoToPractice);
			_enhancedModeButton.onClick.AddListener(ToggleEnhancedMode);
			_copyVariantsButton.onClick.AddListener(OnCopyVariantsClick);

			for(var i = 0; i < _buildButtons.Length; i++)
			{
				// Copied per iteration so each lambda captures its own button index instead of the
				// shared loop variable.
				var index = i;
				_buildButtons[i].AddListener(() => OnBuildButtonClick(index));
			}

			_buildPanelButton.onClick.AddListener(ToggleBuildButtons);
			_buildMenuButton.onClick.AddListener(ShowShipBuildPopup);

			// Starts hidden at once with raycasts off, so the first toggle opens it.
			HideBuildButtons(true);
		}

		private void OnDisable()
		{
			// The practice choice does not survive leaving the tab.
			_isPractice = false;
		}

		public void SetActive(bool isActive)
		{
			gameObject.SetActive(isActive);

			if(isActive)
			{
				// Only activation enters build mode; deactivation just hides the object.
				EnterBuildMode();
			}
		}

		private void EnterBuildMode()
		{
			// Presets and their panel are offered only from the configured player level, and the
			// tutorial popup appears once, guarded by a PlayerPrefs flag.
			var haveAccessToBuilds = _player.PlayerLevel >= _settings.ShipBuildsMinLevel;

			if(haveAccessToBuilds && PlayerPrefs.GetInt("ShipBuildsTutorial", 0) == 0)
			{
				PlayerPrefs.SetInt("ShipBuildsTutorial", 1);
				_popupManager.ShowShipBuildsTutorialPopup();
			}

			_buildPanelButton.gameObject.SetActive(haveAccessToBuilds);
			_buildPanel.gameObject.SetActive(haveAccessToBuilds);
			// Remember the starting preset before anything in build mode can change it.
			_initialBuildIndex = CurrentBuildIndex;
			HighlightSelectedBuild(_initialBuildIndex);
			_prettyLights.SetActive(false);
			var data = _firstTimeFlow.data;
			data.OnEnterBuild?.Invoke();

			// The first-time flow can hide accept and disable cancel until ShowBuildAccept
			// restores the panel.
			if(data.hideBuildAccept)
			{
				_buttonsPanel.SetActive(false);
				_cancelButton.interactable = false;
			}

			if(!data.isPracticeButtonVisible)
			{
				_practiceButton.gameObject.SetActive(false);
			}

			BehaviourSingleton<TrackerManager>.Instance.SendBuildShipButton(CurrentSlot.Main.BlueprintId);
			// Reload with all variants so support ships can be paged through, then centre on index
			// 0.
			CurrentSlot.ReloadBuild(ShipLoadState.BuildUi, LoadVariantsMode.AllDataVariants);
			ShowMainShip();
		}

		/// <summary>
		/// Switching presets with unsaved edits first uploads the current build; the new preset
		/// loads only after the upload-complete event arrives.
		/// </summary>
		private void OnBuildButtonClick(int index)
		{
			// Clicking the preset that is already selected does nothing.
			if(index == CurrentBuildIndex)
			{
				return;
			}

			if(CurrentSlot.IsBuildChanged())
			{
				var slot = CurrentSlot;
				var ship = slot.Main;
				var newBuild = slot.GetActualShipBuild();
				// Declared before assignment so the lambda can detach itself, handling only the
				// first completion after attaching.
				Action<ShipUploadCompleteEvent> onUploadComplete = null;
				onUploadComplete = e =>
				{
					EventManager.Detach<ShipUploadCompleteEvent>(onUploadComplete);
					// Slot and build were captured at click time; saving runs before
					// LoadBuild(index) so the edits are stored before the new preset loads.
					_shipyard.SetSlotBuild(newBuild, slot.Index, CurrentBuildIndex);
					_popupManager.HideLoadPopup();
					LoadBuild(index);
				};
				EventManager.Attach<ShipUploadCompleteEvent>(onUploadComplete);

				_shipyard.UploadBuild(slot.Index, CurrentBuildIndex, ship.IsBattleReady(), newBuild);
				_popupManager.ShowLoadPopup();
			}
			else
			{
				LoadBuild(index);
			}
		}

		private void ShowShipBuildPopup()
		{
			_popupManager.ShowShipBuildPopup(CurrentBuildIndex, OnBuildCleared);
		}

		/// <summary>
		/// Callback from the build popup: clears the chosen preset's cells and reloads the ship
		/// only when that preset is the one being edited.
		/// </summary>
		private void OnBuildCleared(int buildIndex)
		{
			CurrentSlot.Data.Builds[buildIndex].ClearCells();

			if(CurrentBuildIndex == buildIndex)
			{
				CurrentSlot.ReloadBuild(ShipLoadState.BuildUiReload, LoadVariantsMode.AllDataVariants);
			}
		}

		private void LoadBuild(int index)
		{
			// Highlight first, then load the preset and recentre on the main ship.
			HighlightSelectedBuild(index);
			CurrentSlot.LoadBuild(index, ShipLoadState.BuildUiReload, LoadVariantsMode.AllDataVariants);
			ShowMainShip();
		}

		private void HighlightSelectedBuild(int index)
		{
			for(var i = 0; i < _buildButtons.Length; i++)
			{
				_buildButtons[i].IsSelected = (i == index);
			}
		}

		/// <summary>
		/// blocksRaycasts doubles as the open flag: it turns true only when the show tween
		/// completes and false as soon as hiding starts, so a click during opening hides again.
		/// </summary>
		private void ToggleBuildButtons()
		{
			if(_buildPanelGroup.blocksRaycasts)
			{
				HideBuildButtons();
			}
			else
			{
				ShowBuildButtons();
			}
		}

		private void ShowBuildButtons()
		{
			// Kill any running tween so show and hide never fight over the pivot.
			_buildPanel.DOKill();
			// Speed based, so 4 means pivot units per second: the 2-unit move takes half a second.
			_buildPanel.
				DOPivotX(_originalPivot, 4).
				SetEase(Ease.OutSine).
				SetSpeedBased(true).
				OnComplete(() => _buildPanelGroup.blocksRaycasts = true);
		}

		private void HideBuildButtons(bool instant = false)
		{
			_buildPanel.DOKill();
			_buildPanelGroup.blocksRaycasts = false;

			if(instant)
			{
				var p = _buildPanel.pivot;
				p.x = _hiddenPivot;
				_buildPanel.pivot = p;
			}
			else
			{
				_buildPanel.
					DOPivotX(_hiddenPivot, 4).
					SetEase(Ease.InSine).
					SetSpeedBased(true);
			}
		}

		private void OnCopyVariantsClick()
		{
			// The method group binds to the slot that is current when the dialog opens; cancelling
			// does nothing.
			_popupManager.ShowConfirmationDialog("%COPY_SUPPORT_VARIANTS_MESSAGE%", CurrentSlot.CopyVariants, null);
		}

		/// <summary>
		/// Removing existing variants needs confirmation, creating them from the player's modules
		/// does not; both refresh at the current index, which RefreshShip clamps to the new variant
		/// count.
		/// </summary>
		private void ToggleEnhancedMode()
		{
			var slot = CurrentSlot;

			if(slot.IsEmpty)
			{
				return;
			}

			if(slot.HasVariantsInSlot)
			{
				_popupManager.ShowConfirmationDialog("%REMOVE_SUPPORT_VARIANTS_MESSAGE%",
					() =>
					{
						slot.DestroyVariants();
						RefreshShip(_editShipIndex);
					}, null);
			}
			else
			{
				slot.CloneVariants(_player.ModulesData);
				RefreshShip(_editShipIndex);
			}
		}

		private void UpdateArrowButtons()
		{
			_leftButton.gameObject.SetActive(_editShipIndex > 0);
			// Indexes run up to VariantsCountInSlot inclusive, so the right arrow hides on the
			// last variant.
			_rightButton.gameObject.SetActive(_editShipIndex < CurrentSlot.VariantsCountInSlot);
		}

		private void RefreshShip(int newIndex)
		{
			// With 2 variants, index 3 clamps to 2 and -1 clamps to 0, keeping paging inside the
			// ship list.
			_editShipIndex = Mathf.Clamp(newIndex, 0, CurrentSlot.VariantsCountInSlot);
			UpdateArrowButtons();
			ShowShip();
		}

		private void ShowMainShip()
		{
			RefreshShip(0);
		}

		private void OnRightButtonClick()
		{
			RefreshShip(_editShipIndex + 1);
		}

		private void OnLeftButtonClick()
		{
			RefreshShip(_editShipIndex - 1);
		}

		private void CheckSupportButtons()
		{
			var hasVariantsInBlueprint = CurrentSlot.HasVariantsInBlueprint;
			// These two buttons appear only while the first support variant, index 1, is shown.
			_enhancedModeButton.gameObject.SetActive(CurrentSlot.HasVariantsInBlueprint && _editShipIndex == 1);
			_copyVariantsButton.gameObject.SetActive(CurrentSlot.HasVariantsInSlot && _editShipIndex == 1);

			// The badge numbers the shown variant, e.g. index 2 shows "#2", and hides on the main
			// ship.
			if(hasVariantsInBlueprint && CurrentSlot.HasVariantsInSlot && _editShipIndex > 0)
			{
				_supportNumberObject.SetActive(true);
				_supportNumberText.text = string.Format("#{0}", _editShipIndex);
			}
			else
			{
				_supportNumberObject.SetActive(false);
			}
		}

		private void ShowShip()
		{
			CheckSupportButtons();
			var ships = CurrentSlot.GetAllShips(false);
			var currentShip = ships[_editShipIndex];
			var currentShipPosition = _shipyardUi.GetCurrentShipPosition();
			// Z is zeroed so every ship lines up in one plane.
			currentShipPosition.z = 0;

			for(var i = 0; i < ships.Count; i++)
			{
				var p = currentShipPosition;
				// Ships sit 40 units apart relative to the edited one, which lands on the anchor;
				// with index 1, the main ship goes to x-40 and variant 2 to x+40.
				p += new Vector3((i - _editShipIndex) * 40, 0, 0);
				var t = ships[i].Transform;
				// Killing first lets rapid paging retarget the 0.6 second move instead of stacking
				// tweens.
				t.DOKill();
				t.DOMove(p, 0.6f);
			}

			// The power meter, module handler and build camera all follow the ship being edited.
			PowerMeter.Instance.Ship = currentShip;
			ModuleUIHandler.Instance.Ship = currentShip;
			ModuleUIHandler.Instance.ResetLastModule();
			BuildCamera.Instance.ShowShip(currentShip, _bounds, false);

			ShipForEditShown(currentShip);
		}

		private void GoToPractice()
		{
			_isPractice = true;
			// Practice uses the same accept path; only the flag differs.
			AcceptModifications();
		}

		private void OnAcceptClick()
		{
			_isPractice = false;
			BehaviourSingleton<TrackerManager>.Instance.SendBuildConfirmationEvent(CurrentSlot.Main.BlueprintId);
			AcceptModifications();
		}

		private void AcceptModifications()
		{
			var slot = CurrentSlot;
			var ship = slot.Main;
			var buildFaults = ship.GetBuildFaults();
			var supportBuildFaults = slot.GetSupportBuildFaults();

			// Faults from the main ship and from support variants go into one message, and nothing
			// is saved.
			if(buildFaults.Count > 0 || supportBuildFaults.Count > 0)
			{
				var message = new StringBuilder();
				BuildFaultsMessage(message, buildFaults);

				if(supportBuildFaults.Count > 0)
				{
					message.AppendLine(_localizer.Convert(Locale.SupportNotFilled));
					BuildFaultsMessage(message, supportBuildFaults);
				}

				// Trim drops the trailing newline from the last AppendLine; faults also cancel a
				// pending practice run.
				_buildHelper.Show(message.ToString().Trim());
				_isPractice = false;
			}
			else
			{
				var newBuild = slot.GetActualShipBuild();
				var result = _shipyard.SetSlotBuild(newBuild, slot.Index, CurrentBuildIndex);
				// Compares against the preset chosen on entry to tell whether the user switched
				// presets.
				var fromAnotherBuild = _initialBuildIndex != CurrentBuildIndex;

				// A true result leads to an upload; on false, the only server work left is a
				// preset switch, otherwise the flow finishes locally at once.
				if(result)
				{
					// OnShipUploadComplete detaches itself, so each attach handles one completion.
					EventManager.Attach<ShipUploadCompleteEvent>(OnShipUploadComplete);
					_shipyard.UploadBuild(slot.Index, CurrentBuildIndex, ship.IsBattleReady(), newBuild);
					_popupManager.ShowLoadPopup();
				}
				else
				{
					if(fromAnotherBuild)
					{
						EventManager.Attach<ShipUploadCompleteEvent>(OnShipUploadComplete);
						_shipyard.ChangeBuildIndexOnServer(slot.Index, CurrentBuildIndex, ship.IsBattleReady());
						_popupManager.ShowLoadPopup();
					}
					else
					{
						_firstTimeFlow.data.OnShipBuilt?.Invoke();

						if(_isPractice)
						{
							_battleManager.GoToBattle(CurrentSlot.Index, true);
						}
						else
						{
							_shipyardUi.ShowYardUi();
						}
					}
				}

				// Runs straight away in every success branch, before any upload completes.
				OnClose(slot);
			}
		}

		internal void CancelModifications()
		{
			// Cancelling is ignored until the first-time flow has completed.
			if(!_firstTimeFlow.IsCompleted())
			{
				return;
			}

			// The preset is restored before OnClose reloads the slot, so the yard shows the build
			// chosen on entry.
			CurrentBuildIndex = _initialBuildIndex;
			var slot = CurrentSlot;
			OnClose(slot);
			_shipyardUi.ShowYardUi();
			BehaviourSingleton<TrackerManager>.Instance.SendEvent(
				TrackEventName.TE_ConstructCancel,
				"Ship",
				slot.Main.BlueprintId
			);
		}

		private void OnClose(Slot slot)
		{
			// Reloads with a single variant for the yard, stops slot tweens, restores build data
			// and relights the lights that EnterBuildMode switched off.
			slot.ReloadBuild(ShipLoadState.Shipyard, LoadVariantsMode.SingleVariant);
			slot.KillTweens();
			ModuleUIHandler.Instance.ResetLastModule();
			slot.RestoreBuildData();
			_prettyLights.SetActive(true);

			if(FirstTimeFlow.Instance.IsBattleState())
			{
				FTFHighlighter.Instance.HighlightBattleButton();
			}
		}

		private void Undo()
		{
			// Undo applies only to the ship currently shown, main or variant.
			var ships = CurrentSlot.GetAllShips(false);
			var currentShip = ships[_editShipIndex];
			currentShip.Undo();
			BehaviourSingleton<TrackerManager>.Instance.SendEvent(
				TrackEventName.TE_ConstructUndo,
				"Ship",
				currentShip.BlueprintId
			);
		}

		/// <summary>
		/// Appends one localized line per fault kind present, in a fixed order; an empty collection
		/// appends nothing.
		/// </summary>
		private void BuildFaultsMessage(StringBuilder builder, ICollection<BuildFaults> buildFaults)
		{
			if(buildFaults.Contains(BuildFaults.NoGuns))
			{
				builder.AppendLine(_localizer.Convert(Locale.NoGuns));
			}

			if(buildFaults.Contains(BuildFaults.NoPower))
			{
				builder.AppendLine(_localizer.Convert(Locale.NoPower));
			}

			if(buildFaults.Contains(BuildFaults.NoEngine))
			{
				builder.AppendLine(_localizer.Convert(Locale.NoEngines));
			}

			if(buildFaults.Contains(BuildFaults.NotFull))
			{
				builder.AppendLine(_localizer.Convert(Locale.EmptySlots));
				// Highlights the main ship's empty cells whichever fault list was passed in.
				CurrentSlot.Main.HighlightEmptyCells();
			}
		}

		/// <summary>
		/// Shared end of the upload paths in AcceptModifications: it detaches itself, hides the
		/// loading popup, then starts a practice battle or returns to the yard depending on
		/// _isPractice.
		/// </summary>
		private void OnShipUploadComplete(ShipUploadCompleteEvent e)
		{
			_firstTimeFlow.data.OnShipBuilt?.Invoke();
			EventManager.Detach<ShipUploadCompleteEvent>(OnShipUploadComplete);
			_popupManager.HideLoadPopup();
			if(_isPractice)
			{
				_battleManager.GoToBattle(CurrentSlot.Index, true);
			}
			else
			{
				_shipyardUi.ShowYardUi();
			}
		}

		internal void ShowBuildAccept()
		{
			// Re-shows the accept panel that the first-time flow may have hidden, and sets module
			// button availability off.
			ModuleButton.Availability = false;
			_buttonsPanel.SetActive(true);
		}

		public void FillShipWithRandomModules()
		{
			// Fills every ship the slot passes to the callback with random modules, variants
			// included where present.
			CurrentSlot.InvokeOnShips(ship => ship.FillShipWithRandomModules());
		}
	}
}

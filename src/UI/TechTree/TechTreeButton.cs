/*
 * A tech tree cell for one module. It shows the icon, lock, background and an action plate that
 * reads buy, upgrade or max, and it opens info or upgrade popups. Assigning Module renames the
 * object and calls Refresh, which also runs again when the player level changes. A module change
 * for the same key only reloads the module data and the upgrade indicator. The display depends on
 * whether the module is in the player's fake tech unlocks (unlocked), whether the player level
 * meets its requirement (available), or neither (locked).
 */
using System.Linq;
using Audio;
using Data;
using Data.Modules;
using JetBrains.Annotations;
using ShipBuilding.Modules;
using UI.Buttons;
using UI.Popup;
using UnityEngine;
using UnityEngine.UI;
using Utils.Localization;
using Zenject;

namespace UI.TechTree
{
	public class TechTreeButton : MonoBehaviour
	{
		[SerializeField] private Color _unlockPlateColor;
		[SerializeField] private Color _upgradePlateColor;
		[SerializeField] private GameObject _upgradeAvailableIndicator;
		[SerializeField] private Image m_lock;
		[SerializeField] private Image m_icon;
		[SerializeField] private Image m_background;
		[SerializeField] private Text m_levelText;
		[SerializeField] private Text _actionText;
		[SerializeField] private Sprite m_techUnlockedBackgroundSprite;
		[SerializeField] private Sprite m_techAvailableBackgroundSprite;
		[SerializeField] private Sprite m_techLockedBackgroundSprite;
		[SerializeField] private Color m_unlockedColor;
		[SerializeField] private Color m_lockedColor;
		[SerializeField] private Color m_availableColor;
		[SerializeField] private GameObject m_ftfHighlight;
		[SerializeField] private GameObject m_unlockedHighlight;
		[SerializeField] private Image _actionPlate;
		[SerializeField] private Animator m_animator;
		[SerializeField] private AudioClip m_unlockClip;
		/// <summary>
		/// These are localization keys passed through the localizer, not the text that is
		/// displayed.
		/// </summary>
		[SerializeField] private string _unlockText = "%BUY%";
		[SerializeField] private string _upgradeText = "%UPGRADE%";
		[SerializeField] private string _fullyUpgraded = "%MAX%";

		#region SerializeFields

		[SerializeField] private LongClickButton _button;

		#endregion

		#region Injects

		[Inject] private FirstTimeFlow _firstTimeFlow;
		[Inject] private PopupManager _popupManager;
		[Inject] private PlayerData _playerData;
		[Inject] private Localizer _localizer;
		[Inject] private Settings _settings;
		[Inject] private ModuleService _moduleService;

		#endregion

		/// <summary>
		/// When this is null, Refresh hides every part of the cell.
		/// </summary>
		private Module _module;

		private void Awake()
		{
			_moduleService.ModuleChanged += OnModuleChanged;
			_playerData.PlayerLevelChanged += OnPlayerLevelChanged;
		}

		private void OnDestroy()
		{
			_moduleService.ModuleChanged -= OnModuleChanged;
			_playerData.PlayerLevelChanged -= OnPlayerLevelChanged;
		}

		public Module Module
		{
			get { return _module; }
			set
			{
				_module = value;
				// The object name carries the module key, or "Null" when the module is cleared.
				name = "TechTreeButton" + (_module == null ? "Null" : _module.ModuleKey);
				Refresh();
			}
		}

		private void OnPlayerLevelChanged()
		{
			Refresh();
		}

		internal void Refresh()
		{
			// Both listeners are removed on every call, and exactly one is added below for a
			// non-null module. Without this, listeners would pile up and one long click would open
			// several popups.
			_button.OnLongClickAction.RemoveListener(ShowModuleInfo);
			_button.OnLongClickAction.RemoveListener(ShowSimpleModuleInfo);
			if (_module == null)
			{
				_actionPlate.gameObject.SetActive(false);
				m_unlockedHighlight.gameObject.SetActive(false);
				m_ftfHighlight.gameObject.SetActive(false);
				m_background.gameObject.SetActive(false);
				m_lock.gameObject.SetActive(false);
				m_icon.gameObject.SetActive(false);
				_upgradeAvailableIndicator.SetActive(false);
				return;
			}

			// Null when the player has no saved data for this module; the null is passed on
			// unchanged.
			var moduleData = _playerData.ModulesData.Modules.FirstOrDefault(x => x.ModuleId == _module.ModuleKey);
			_module.SetModuleData(moduleData);

			m_background.gameObject.SetActive(true);
			m_lock.gameObject.SetActive(true);
			m_icon.gameObject.SetActive(true);
			m_icon.sprite = _module.Icon;

			// Here the unlock check uses the module's object name, not its key.
			if (_playerData.GetFakeTechUnlocks().Contains(_module.name))
			{
				_button.OnLongClickAction.AddListener(ShowSimpleModuleInfo);
				m_unlockedHighlight.gameObject.SetActive(true);
				m_lock.gameObject.SetActive(false);
				m_icon.color = m_unlockedColor;
				m_background.sprite = m_techUnlockedBackgroundSprite;

				// The plate shows for unlocked modules only when upgrades may be shown. For
				// available modules it shows only after the first-time flow is completed.
				_actionPlate.gameObject.SetActive(_moduleService.CanShowModuleUpgrades);
				_actionPlate.color = _upgradePlateColor;
				_actionText.text = _localizer.Convert(_upgradeText);
			}
			else
			{
				m_unlockedHighlight.gameObject.SetActive(false);
				if (_module.RequiredPlayerLevel <= _playerData.PlayerLevel)
				{
					_button.OnLongClickAction.AddListener(ShowModuleInfo);
					m_lock.gameObject.SetActive(false);
					m_background.sprite = m_techAvailableBackgroundSprite;
					m_icon.color = m_availableColor;
					_actionPlate.gameObject.SetActive(_firstTimeFlow.IsCompleted());
					_actionPlate.color = _unlockPlateColor;
					_actionText.text = _localizer.Convert (_unlockText);
				}
				else
				{
					_button.OnLongClickAction.AddListener(ShowSimpleModuleInfo);
					m_lock.gameObject.SetActive(true);
					_actionPlate.gameObject.SetActive(false);
					m_background.sprite = m_techLockedBackgroundSprite;
					m_icon.color = m_lockedColor;
				}
			}

			// The tutorial highlight appears only during the first tech step, and only on the one
			// module with this name.
			m_ftfHighlight.SetActive(_firstTimeFlow.GetCurrentState() == FlowState.Tech1 &&
			                         _module.name == "Ballistic1x2");

			RefreshUpgradeAvailableIndicator(_module);
		}

		private void OnModuleChanged(Module module)
		{
			// ModuleChanged reaches every button, so events for other modules are ignored here.
			if (_module == null
			    || _module.ModuleKey != module.ModuleKey)
			{
				return;
			}

			var moduleData = _playerData.ModulesData.Modules.FirstOrDefault(x => x.ModuleId == _module.ModuleKey);
			_module.SetModuleData(moduleData);

			RefreshUpgradeAvailableIndicator(module);
		}

		private void RefreshUpgradeAvailableIndicator(Module module)
		{
			// If the module passed in differs from the assigned one, the indicator is hidden.
			if (_module == null
			    || _module.ModuleKey != module.ModuleKey)
			{
				_upgradeAvailableIndicator.SetActive(false);
				return;
			}

			if (_playerData.GetFakeTechUnlocks().Contains(_module.name))
			{
				var isUpgradeAvailable = _moduleService.IsModuleUpgradeAvailable(_module);
				var isFullyUpgraded = _moduleService.IsModuleFullyUpgraded(_module);
				// This overwrites the plate text set in Refresh, so a fully upgraded module shows
				// the max label instead of upgrade.
				_upgradeAvailableIndicator.SetActive(isUpgradeAvailable && !isFullyUpgraded);
				_actionText.text = isFullyUpgraded ? _localizer.Convert(_fullyUpgraded) : _localizer.Convert(_upgradeText);
			}
			else
			{
				_upgradeAvailableIndicator.SetActive(false);
			}
		}

		private void ShowModuleInfo()
		{
			_popupManager.ShowModuleInfo(_module);
		}

		private void ShowSimpleModuleInfo()
		{
			_popupManager.ShowSimpleModuleInfo(_module);
		}

		/// <summary>
		/// Marked as used implicitly, so there are no callers in the code. A player below the
		/// required level gets the simple info popup. Modules in the fake unlocks (matched by key)
		/// or fake-unlocked by name get the upgrades popup when upgrades may be shown, and simple
		/// info otherwise. Every other module gets the full info popup.
		/// </summary>
		[UsedImplicitly]
		public void ShowInfo()
		{
			if (_module == null)
			{
				return;
			}

			// The tracking event is sent before any popup, including for locked modules.
			TrackerManager.Instance.SendTutorialTechTreeButtonPressed(_module.name);

			if (_playerData.PlayerLevel < _module.RequiredPlayerLevel)
			{
				_popupManager.ShowSimpleModuleInfo(_module);
				return;
			}

			var isUpgradingShowAvailable = _playerData.GetFakeTechUnlocks().Contains(_module.ModuleKey) ||
			                      _playerData.IsFakeTechUnlocked(_module.name);

			if (isUpgradingShowAvailable && _moduleService.CanShowModuleUpgrades)
			{
				_popupManager.ShowModuleUpgrades(_module);
			}
			else if (isUpgradingShowAvailable)
			{
				_popupManager.ShowSimpleModuleInfo(_module);
			}
			else
			{
				_popupManager.ShowModuleInfo(_module);
			}
		}

		internal void SetLevel(int level)
		{
			// Zero or negative levels hide the label. A positive level writes the text but does
			// not reactivate a label that was hidden earlier.
			if (level > 0)
			{
				m_levelText.text = level.ToString();
			}
			else
			{
				HideLevel();
			}
		}

		internal void HideLevel()
		{
			m_levelText.gameObject.SetActive(false);
		}

		/// <summary>
		/// Plays the unlock sound on the UI channel and the unlock animation without changing the
		/// displayed state.
		/// </summary>
		internal void AnimateUnlock()
		{
			AudioManager.Instance.Play(Channel.UI, m_unlockClip);
			m_animator.Play("TechTreeButtonUnlock");
		}
	}
}

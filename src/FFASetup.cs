/*
 * Runs the free-for-all fleet setup screen, where the player buys ships for the fleet and starts
 * the battle. OnEnable rebuilds the screen from the player's FFA ship list: it fills the nine
 * fleet slots, lists the ships the player can buy, and shows the flagship bonus text. BuyShip
 * charges soft currency through the exchange service and then sends a purchase request to the
 * server, passing OnEnable into the request. GoToBattle may first show a rewarded video before
 * GoToBattleInternal enters the battle. Update keeps the battle button in step with the cooldown
 * timer.
 */
using System.Linq;
using Data;
using JetBrains.Annotations;
using Server;
using Server.Request;
using UI;
using UI.FFA;
using UI.Popup;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using Utils.Localization;
using Zenject;

public class FFASetup : NonPersistentSingleton<FFASetup>
{
	[Inject] private readonly PlayerData _player;
	[Inject] private readonly Settings _settings;
	[Inject] private readonly Localizer _localizer;
	[Inject] private readonly PlayerMenu _playerMenu;
	[Inject] private readonly PopupManager _popupManager;
	[Inject] private readonly ServerManager _serverManager;
	[Inject] private readonly ExchangeService _exchangeService;
	[Inject] private readonly BlueprintDatabase _blueprintDatabase;
	[Inject] private readonly AdvertisingManager _advertisingManager;
	
	/// <summary>
	/// Placeholder {0} is the localized label, {1} the HP percent and {2} the damage percent, in
	/// the order string.Format passes them below.
	/// </summary>
	[SerializeField] private string shipBonusTextStringFormat = "{0} HP: {1}%, DMG: {2}";
	[SerializeField] private FFAFleetView m_fleetView;
	[SerializeField] private FFAShipTemplate _shipTemplate;
	[SerializeField] private GameObject m_ffaLocked;
	[SerializeField] private RectTransform m_shipsContainer;
	[SerializeField] private ScrollRect m_scrollRect;
	[SerializeField] private Sprite m_emptySlotIcon;
	[SerializeField] private Text m_flagShipBonusText;
	[SerializeField] private Text m_slotsText;
	[SerializeField] private Text m_ffaButtonText;
	[SerializeField] private Button m_ffaButton;
	[SerializeField] private GameObject _onAdStartButtonGraphic;
    [SerializeField] private FFASetupLocales locales;

	[System.Serializable]
	private class FFASetupLocales
	{
		public string combatId = "%FFA_COMBAT%";
		public string flagShipBonusId = "%FFA_FLAG_SHIP_BONUS%";
		public string fleetFullId = "%FLEET_FULL%";
		public string fleetFullMessageId = "%FLEET_FULL_MESSAGE%";
		public string fleetEmptyId = "%FLEET_EMPTY%";
		public string fleetEmptyMessageId = "%FLEET_EMPTY_MESSAGE%";
	}

	public Sprite EmptySlotIcon => m_emptySlotIcon;
	private const string FfaPlayed = "ffaPlayed";
	private string _lastPurchaseShipId;
	private const int MaxShips = 9;
	/// <summary>
	/// Static, so the scroll position is kept when this screen is destroyed and created again; 1 is
	/// the top of a vertical ScrollRect.
	/// </summary>
	private static float _lastScrollRectPosition = 1f;
	/// <summary>
	/// Set from PlayerPrefs in Awake and set to true after the first battle; once true, the ad gate
	/// in GoToBattle applies.
	/// </summary>
	private bool _ffaPlayed;

	protected override void Awake()
	{
		 base.Awake();	
		 _ffaPlayed = PlayerPrefs.GetInt(FfaPlayed) > 0;
		 m_ffaButton.interactable = true; 
	}
	private void Update()
	{
		// In ad mode the cooldown text is not shown, and GoToBattle and AfterShowActionCallback
		// control whether the button can be clicked.
		if (_settings.FfaAdvertisement)
		{
			return;
		}
		if (_player.FfaTimer > 0)
		{
			m_ffaButtonText.text = StringUtil.TimeToString(_player.FfaTimer);
			m_ffaButton.interactable = false;
			return;
		}
		m_ffaButtonText.text = _localizer.Convert(locales.combatId);
		m_ffaButton.interactable = true;
	}

	private void OnEnable()
	{
		BehaviourSingleton<TrackerManager>.Instance.SendEvent(TrackEventName.TE_BattleFleetOpen);
		// The ad marker shows only when a battle has been played before, because that is also when
		// GoToBattle asks for a video.
		_onAdStartButtonGraphic.SetActive(_settings.FfaAdvertisement && _ffaPlayed);
		if (_player.PlayerLevel < _settings.ffaLevelRequirement)
        {
            m_ffaLocked.gameObject.SetActive(true);
            return;
        }
        
        m_ffaLocked.gameObject.SetActive(false);

	    // Removes the shop rows built the last time the screen opened, so reopening it or a
	    // purchase callback does not add the same rows again.
	    foreach (Transform child in m_shipsContainer)
		{
			Destroy(child.gameObject);
		}

	    for (var i = 0; i < MaxShips; i++)
	    {
			m_fleetView.SetSlotIcon(i, EmptySlotIcon);
	    }

	    var mainColor = _settings.VisualSettings.Ship.IconMainColor;

		var shipsInFleet = _player.FfaShips.Select(_blueprintDatabase.GetBlueprint).ToList();
	    m_slotsText.text = _player.FfaShips.Count + "/" + MaxShips;

		// HighestLevelFirst returns -1 only when x has the higher level, so the fleet slots fill
		// from the highest required level down.
		shipsInFleet.Sort(HighestLevelFirst);
		for (var i = 0; i < MaxShips; i++)
		{
			if (i < shipsInFleet.Count)
			{
				m_fleetView.SetSlotIcon(i, shipsInFleet[i].Icon, mainColor);
			}
			else
			{
				m_fleetView.SetSlotIcon(i, EmptySlotIcon);
			}
		}

	    // When the fleet is full, every shop row is built with clicking turned off; BuyShip also
	    // checks this again when it runs.
	    var allowClick = _player.FfaShips.Count < MaxShips;
		var allShips = _blueprintDatabase.VisibleForPurchaseBlueprints
			.Where(x => x.requiredLevel <= _player.PlayerLevel).OrderByDescending(x => x.requiredLevel).ToList();

		foreach (var bp in allShips)
		{
			var shipTemplate = Instantiate(_shipTemplate, m_shipsContainer, false);
			// Price is the blueprint cost times the multiplier, rounded up, plus a flat extra. For
			// example, cost 100 × 1.25 = 125, plus an extra of 20, gives 145. BuyShip and
			// GoToBattleInternal use the same formula.
			var price = Mathf.CeilToInt(bp.cost * _settings.ffaPriceMultiplier) + bp.ffaPriceExtra;
			shipTemplate.Setup(
				bp.GetLocalizedFullName(" ")
				, price
				, bp.Icon
				, mainColor
				, () => BuyShip(bp)
				, allowClick
			);
		}

		// The bonus grows in a straight line with fleet size. For example, 4 ships × 0.1 × 100
		// gives 40 percent, and the fraction is dropped.
		var dmgBonusPercentage = Mathf.FloorToInt(_player.FfaShips.Count * _settings.ffaFlagDmgBonus * 100);
		var hpBonusPercentage = Mathf.FloorToInt(_player.FfaShips.Count * _settings.ffaFlagHPBonus * 100);
		m_flagShipBonusText.text = string.Format(shipBonusTextStringFormat
			, _localizer.Convert(locales.flagShipBonusId)
			, hpBonusPercentage
			, dmgBonusPercentage);

		m_scrollRect.verticalNormalizedPosition = _lastScrollRectPosition;
	}

	public void OnScrolled()
	{
		_lastScrollRectPosition = m_scrollRect.verticalNormalizedPosition;
	}

	private void BuyShip(Blueprint blueprint)
	{
		// Checked again at click time because the row's allowClick value was fixed when the row
		// was built.
		if (_player.FfaShips.Count >= MaxShips)
		{
			_popupManager.ShowOkPopup(locales.fleetFullId, locales.fleetFullMessageId);
			return;
		}
		
		_lastPurchaseShipId = blueprint.name;

		var price = Mathf.CeilToInt(blueprint.cost * _settings.ffaPriceMultiplier);
		price += blueprint.ffaPriceExtra;
		_exchangeService.TryBuyForSoft(price, _ =>
		{
			// The slot index sent is the ship count before this purchase. OnEnable is passed to
			// the request so the screen can be rebuilt.
			var request = new PurchaseFFAShipRequest(blueprint.name, _player.FfaShips.Count, OnEnable);
			_serverManager.Send(request);
		});
	}

	[UsedImplicitly]
	public void GoToBattle()
	{
		if (_player.FfaShips.Count > 0)
		{
			// The first battle never needs a video, because _ffaPlayed is false until
			// GoToBattleInternal runs once.
			if (_settings.FfaAdvertisement && _ffaPlayed)
			{
				// Turned off until the video callback, so the player can't start a second video by
				// clicking again.
				m_ffaButton.interactable = false;
				_advertisingManager.ShowRewardedVideo(AfterShowActionCallback);
				return;
			}

			GoToBattleInternal();
		}
		else
		{
			_popupManager.ShowOkPopup(locales.fleetEmptyId, locales.fleetEmptyMessageId);
		}
	}

	private void GoToBattleInternal()
	{
		// Adds up every fleet ship's price with the same formula as the shop, and sends the total
		// as the value of the tracking event.
		var hardSpent = 0;
		foreach (var cur in _player.FfaShips)
		{
			var bp = _blueprintDatabase.GetBlueprint(cur);
			var price = Mathf.CeilToInt(bp.cost * _settings.ffaPriceMultiplier);
			price += bp.ffaPriceExtra;
			hardSpent += price;
		}

		BehaviourSingleton<TrackerManager>.Instance.SendEvent(TrackEventName.TE_BattleFleetStart, "FleetСosts",
			hardSpent);
		_serverManager.EnterFFABattle();
		// Stored in PlayerPrefs so the next Awake, even after a restart, knows a battle has been
		// played.
		PlayerPrefs.SetInt(FfaPlayed, 1);
		_ffaPlayed = true;
		_playerMenu.Switch(UI.PlayerMenuTabType.FfaBattle);
	}

	private void AfterShowActionCallback(bool result)
	{
		// Turned back on whatever the video result was, so a skipped or failed video does not
		// leave the button stuck.
		m_ffaButton.interactable = true;
		
		if (!result)
		{
			return;
		}

		GoToBattleInternal();
	}

	private int HighestLevelFirst(Blueprint x, Blueprint y)
	{
		if (x.requiredLevel > y.requiredLevel)
		{
			return -1;
		}

		return 1;
	}
}

/*
 * Fills the chest offer panel with the chest's currency rewards, free repair and opponent-avoid
 * counts, and a localized duration. The two permanent currency fields are optional and skipped
 * when unassigned, while the other fields must be set. Both the permanent and the regular fields
 * show the same HardCurrency and SoftCurrency values.
 */
using Data.SpecialOffer;
using UnityEngine;
using UnityEngine.UI;
using Utils.Localization;
using Zenject;

namespace UI
{
	public class ChestPanel : MonoBehaviour
	{
		[SerializeField] private Text _permanentHardCurrencyReward;
		[SerializeField] private Text _permanentSoftCurrencyReward;
		[SerializeField] private Text _hardCurrencyReward;
		[SerializeField] private Text _softCurrencyReward;
		[SerializeField] private Text _freeRepairs;
		[SerializeField] private Text _freeRerols;
		[SerializeField] private Text _rewardOptions;

		[Inject] private Localizer _localizer;

		public void SetChest(ChestSettings chestSettings)
		{
			if (_permanentHardCurrencyReward != null) {
				_permanentHardCurrencyReward.text = chestSettings.HardCurrency.ToString();
			}
			
			if (_permanentSoftCurrencyReward != null) {
				_permanentSoftCurrencyReward.text = chestSettings.SoftCurrency.ToString();
			}

			_hardCurrencyReward.text = chestSettings.HardCurrency.ToString();
			_softCurrencyReward.text = chestSettings.SoftCurrency.ToString();
			_freeRepairs.text = chestSettings.FreeRepairsCount.ToString();
			_freeRerols.text = chestSettings.FreeOpponentsAvoidCount.ToString();
			// Duration is converted from seconds to days before being inserted into the localized
			// reward text.
			_rewardOptions.text = _localizer.Convert("%SP_CHEST_REWARD%",
				Utils.StringUtil.SecondsToDays(chestSettings.Duration));
		}
	}
}

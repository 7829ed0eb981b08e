/*
 * Fills a player info panel from a PlayerInfo and sets a separate description text.
 */
using Server;
using Utils.Localization;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace UI
{
	public class PlayerInfoPanel : MonoBehaviour
	{
		[SerializeField]
		private Text _description;

		[SerializeField]
		private Text _nicknameAndLevel;

		[SerializeField]
		private Text _softCurrency;

		[SerializeField]
		private Text _hardCurrency;

		[Inject]
		private Localizer _localizer;

		public void SetPlayerInfo(PlayerInfo playerInfo)
		{
			// Nickname and level fill the localized template as its two arguments, in that order;
			// the currency fields are optional and skipped when unassigned.
			_nicknameAndLevel.text = _localizer.Convert("%NICKNAME_AND_LEVEL_TEMPLATE%", new object[] { playerInfo.Nickname, playerInfo.Level });
			if (_softCurrency != null)
			{
				_softCurrency.text = playerInfo.SoftCurrency.ToString();
			}
			if (_hardCurrency != null)
			{
				_hardCurrency.text = playerInfo.HardCurrency.ToString();
			}
		}

		public void SetDescription(string description)
		{
			_description.text = description;
		}
	}
}

/*
 * Awake fills the tab control from the lazy Elements sequence, and each settings object there
 * picks its prefab by Type. Input and Button wrap a CheatType into settings whose action calls
 * ServerManager.Cheat<T>, with T the request type named at each entry. Two entries call
 * ServerManager methods directly and bypass Cheat<T>. The output entry builds its text from a
 * closure over PlayerData, so it reads the values current when the closure runs.
 */
using System.Collections.Generic;
using Data;
using Server.Request;
using UnityEngine;
using Zenject;

namespace Cheats
{
    /// <summary>
    /// Builds the debug panel once: the tabs, then one element for each cheat the server takes, named
    /// after it and added to its tab. Each cheat asks again for the data it changed.
    /// </summary>
    public class CheatPanel : MonoBehaviour
    {
        [SerializeField] private CheatTabControl _tabControl;
        [SerializeField] private CheatButton _buttonPrefab;
        [SerializeField] private CheatInputButton _inputButtonPrefab;
        [SerializeField] private CheatOutput _outputPrefab;

        [Inject] private ServerManager _serverManager;
        [Inject] private PlayerData _playerData;

        private void Awake()
        {
            // Init runs before any element is added through the tab indexer below.
            _tabControl.Init();
            // Elements is an iterator, so each settings object is built only as the loop reaches
            // it.
            foreach (var settings in Elements())
            {
                CheatElement element;
                switch (settings.Type)
                {
                    case CheatElementType.CheatInputButton:
                        element = Instantiate(_inputButtonPrefab);
                        // The input shows the settings' text; the button reads it at click time.
                        var input = element.GetComponentInChildren<CheatInput>(true);
                        input.ApplySettings(settings);
                        settings.TextFunc = input.GetValue;
                        break;
                    case CheatElementType.CheatOutput:
                        element = Instantiate(_outputPrefab);
                        break;
                    default:
                        element = Instantiate(_buttonPrefab);
                        break;
                }
                // A null Name falls back to the Type's name, for example "CheatOutput".
                element.name = settings.Name ?? settings.Type.ToString();
                element.ApplySettings(settings);
                // The indexer picks the tab by TabType; all entries made by Input go to Common.
                _tabControl[settings.TabType].AddElement(element);
            }
        }

        private IEnumerable<CheatElementSettings> Elements()
        {
            // Yielded first, so it is added to the Common tab before any input.
            yield return CheatElementSettings.OutputSettings(() =>
                $"Level {_playerData.PlayerLevel}, exp {_playerData.PlayerExperience}, soft {_playerData.SoftCurrency}, " +
                $"hard {_playerData.HardCurrency}, chips {_playerData.Chips}, gold chips {_playerData.GoldChips}, rating {_playerData.Rating}",
                CheatTabType.Common);
            // The text is the default shown in the input; "1000" parses as value 1000 with an
            // empty id.
            yield return Input<GetPlayerValuesRequest>(CheatType.Soft, "1000");
            yield return Input<GetPlayerValuesRequest>(CheatType.Hard, "100");
            yield return Input<GetPlayerValuesRequest>(CheatType.Chips, "100");
            yield return Input<GetPlayerValuesRequest>(CheatType.GoldChips, "100");
            yield return Input<GetPlayerValuesRequest>(CheatType.Level, "1");
            yield return Input<GetPlayerValuesRequest>(CheatType.Experience, "100");
            yield return Input<GetPlayerValuesRequest>(CheatType.Rating, "100");
            // "Hawk 10" splits into id "Hawk" and value 10.
            yield return Input<GetSchemeDataRequest>(CheatType.Schemes, "Hawk 10");
            yield return Input<GetBoosterData>(CheatType.AddBooster, "booster_credits 1");
            yield return Input<GetModuleDataRequest>(CheatType.UpgradeModule, "Ballistic1x1 1");
            // The last word "Ballistic1x1" is not a number, so the whole text is the id and the
            // value stays 0.
            yield return Input<GetModuleDataRequest>(CheatType.UpgradeModuleParameters, "Ballistic1x1");
            // The raw input text goes straight to this ServerManager method, without the id and
            // value split.
            yield return CheatElementSettings.InputButtonSettings("AddGalacticCoordinates",
                _serverManager.CheatAddGalacticCoordinates, "coords_common", CheatTabType.Common);

            yield return Button<GetCampaignDataRequest>(CheatType.FreeCampaigns);
            yield return Button<GetCampaignDataRequest>(CheatType.ResetCampaigns);
            yield return Button<GetSchemeDataRequest>(CheatType.ResetSchemeData);
            yield return Button<GetDailyQuestDataRequest>(CheatType.ResetDailyQuest);
            yield return Button<GetFFADataRequest>(CheatType.ResetFFATimer);
            yield return Button<GetExchangeDataRequest>(CheatType.ResetExchange);
            yield return Button<GetShipTrialDataRequest>(CheatType.ResetShipTrials);
            yield return Button<GetClassBattleDataRequest>(CheatType.ResetClassBattles);
            yield return Button<GetTechDataRequest>(CheatType.ResetTech);
            yield return Button<GetModuleDataRequest>(CheatType.ResetModules);
            yield return Button<GetTutorialDataRequest>(CheatType.ResetTutorials);
            yield return Button<GetPlayerValuesRequest>(CheatType.ResetRewarded);
            // Calls ServerManager directly rather than through Cheat<T>.
            yield return CheatElementSettings.ButtonSettings("ResetSpecialOffers", _serverManager.CheatResetSpecialOffers);
        }

        /// <summary>
        /// The input holds "id value", "id" or "value": a last word that is a number is the value.
        /// </summary>
        private CheatElementSettings Input<T>(CheatType type, string inputText) where T : BaseRequest, new()
        {
            return CheatElementSettings.InputButtonSettings(type.ToString(), text =>
            {
                // Null text becomes an empty string, and Split always returns at least one word,
                // so the last-word lookup below always has an element.
                var words = (text ?? "").Trim().Split(' ');
                // When parsing fails, TryParse leaves value at 0.
                var hasValue = int.TryParse(words[words.Length - 1], out var value);
                // "booster_credits 1" gives id "booster_credits" and value 1; "1000" gives id ""
                // and value 1000. Doubled spaces leave empty words, so "a  5" gives id "a ".
                var id = string.Join(" ", words, 0, hasValue ? words.Length - 1 : words.Length);
                _serverManager.Cheat<T>(type, id, value);
            }, inputText, CheatTabType.Common);
        }

        private CheatElementSettings Button<T>(CheatType type) where T : BaseRequest, new()
        {
            // Buttons send only the cheat type, with no id or value.
            return CheatElementSettings.ButtonSettings(type.ToString(), () => _serverManager.Cheat<T>(type));
        }
    }
}

/*
 * Fills a four-column table with one row per ship class, except Hidden and None. The columns are
 * the localized class name, free battles as left/max, how many ships of the class are in the
 * hangar, and whether it is the current slot's class. Each rebuild first destroys the previous
 * rows tracked in _lines, and a rebuild runs at Awake and on every ClassBattleDataChanged. After
 * the rows, the title is shown when the selected class still has free battles. Otherwise a
 * two-line message says whether other classes still have some.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Data;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using UI.Popup;
using Utils.Localization;
using Data.Matchmaking;

namespace UI.BattleSelection
{
    public class ClassBattlesInfoPopup : UI.Popup.Popup
    {
        [SerializeField] private ClassSelectionLine _selectionLine;
        [SerializeField] private ClassInfoLine _classNameLine;
        [SerializeField] private ClassInfoLine _classBattleLine;
        [SerializeField] private ClassInfoLine _inHangarLine;
        [SerializeField] private RectTransform _selectionParent;
        [SerializeField] private RectTransform _classNamesParent;
        [SerializeField] private RectTransform _classPricesParent;
        [SerializeField] private RectTransform _inHangarParent;
        [SerializeField] private Text _mainMessage;
        [SerializeField] private GameObject _mainMessageObject;
        [SerializeField] private Text _subMessage;
        [SerializeField] private GameObject _subMessageObject;

        [SerializeField] private GameObject _titleObject;

        [Inject] private readonly PlayerData _player;
        [Inject] private readonly Utils.Localization.Localizer _localizer;
        [Inject] private readonly BlueprintDatabase _blueprintDatabase;
        [Inject] private readonly MatchmakingService _matchmakingService;

        /// <summary>
        /// Holds every row object created by AddLine, so Clear can destroy them on the next
        /// rebuild.
        /// </summary>
        private readonly List<GameObject> _lines = new List<GameObject>();

        #region Unity methods

        private void Awake()
        {
            UpdateView(_player.ClassBattleData);
            _player.ClassBattleDataChanged += UpdateView;
        }

        private void OnDestroy()
        {
            _player.ClassBattleDataChanged -= UpdateView;
        }

        #endregion

        private void UpdateView(ClassBattleData data)
        {
            var shipyardUI = NonPersistentSingleton<ShipyardUI>.Instance;
            var classes = shipyardUI.GetClassesInHangar();
            Clear();
            // Enum order sets the row order in all four columns.
            List<ShipClass> battleClasses = Enum.GetValues(typeof(ShipClass))
                .Cast<ShipClass>()
                .Where(x => x != ShipClass.Hidden && x != ShipClass.None)
                .ToList();
            ShipClass selectedClass = shipyardUI.CurrentSlot.Class;
            bool classAvailable = false;
            bool othersAvailable = false;

            foreach (var cls in battleClasses)
            {
                var (left, max) = _matchmakingService.GetFreeBattlesLeft(cls);
                // A class missing from the hangar dictionary leaves number at 0, so its cell shows
                // "-".
                classes.TryGetValue(cls, out var number);
                bool isSelected = cls == selectedClass;
                bool noInHangar = number <= 0;
                // othersAvailable also turns true for the selected class. It is read only when the
                // selected class has none left, so there it means another class has some.
                if (left > 0)
                {
                    othersAvailable = true;
                    if (isSelected)
                    {
                        classAvailable = true;
                    }
                }

                AddLine(_classNameLine, _classNamesParent).Init(_blueprintDatabase.LocalizedClassName(cls).ToUpperInvariant());
                // Example: 0 battles left of 3 gives "0/3" in the warning color; 2 of 3 gives
                // "2/3" in the normal color.
                AddLine(_classBattleLine, _classPricesParent).Init($"{left}/{max}", left <= 0);
                AddLine(_inHangarLine, _inHangarParent).Init(noInHangar ? "-" : number.ToString(), noInHangar);
                AddLine(_selectionLine, _selectionParent).Init(isSelected);
            }

            _titleObject.SetActive(classAvailable);
            _mainMessageObject.SetActive(!classAvailable);
            _subMessageObject.SetActive(!classAvailable);
            if (!classAvailable)
            {
                if (othersAvailable)
                {
                    _mainMessage.text = _localizer.Convert("%CBP_NO_BATTLES_CURRENT%");
                    _subMessage.text = _localizer.Convert("%CBP_FREE_OTHER_CLASSES%");
                }
                else
                {
                    // With no free battles for any class, the overall message and the advice text
                    // are shown.
                    _mainMessage.text = _localizer.Convert("%CBP_NO_BATTLES_OVERALL%");
                    _subMessage.text = _localizer.Convert("%CBP_ADVICE%");
                }
            }
        }

        private T AddLine<T>(T line, RectTransform parent) where T : MonoBehaviour
        {
            // Instantiate runs the line's Awake before Init is called on the returned instance.
            T instance = Instantiate(line, parent);
            _lines.Add(instance.gameObject);
            return instance;
        }

        private void Clear()
        {
            foreach (var gameObject in _lines)
            {
                Destroy(gameObject);
            }

            _lines.Clear();
        }
    }
}

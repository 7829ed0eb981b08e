/*
 * Fills one tournament leaderboard row with a 1-based place, nickname, chip count and the change
 * in rank since the previous day. The change is coloured and drawn with an arrow flipped by its
 * direction. The top three places get a coloured place icon. The change and icon widgets are
 * optional and are skipped when unassigned.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI.Tournaments {
    public class TournamentTableRowPanel : MonoBehaviour {
        [SerializeField] private Color _placeIcon1Color;
        [SerializeField] private Color _placeIcon2Color;
        [SerializeField] private Color _placeIcon3Color;

        [SerializeField] private Color _positiveChangesOfPlace;
        [SerializeField] private Color _negativeChangesOfPlace;

        [SerializeField] private Text _place;
        [SerializeField] private Image _placeIcon;
        [SerializeField] private Text _changesOfPlaceFromPrevDay;
        [SerializeField] private Image _indicatorFromPrevDay;
        [SerializeField] private Text _playerName;
        [SerializeField] private Text _chips;

        public void SetTournamentTableRow(Tournament.TournamentTableRow tournamentTableRow, int orderInList = -1) {
            // orderInList is zero-based, so index 0 shows "1", and the default -1 shows "0".
            _place.text = (orderInList + 1).ToString();
            _playerName.text = tournamentTableRow.Nickname;
            _chips.text = tournamentTableRow.Chips.ToString();

            // A positive value means a larger index than PreviousRank, that is, a drop. For
            // example, order 2 with previous rank 5 gives -3, shows "3" in the positive colour,
            // and flips the indicator to y = -1. A zero change counts as positive.
            var changes = orderInList - tournamentTableRow.PreviousRank;
            var changesColor = changes > 0 ? _negativeChangesOfPlace : _positiveChangesOfPlace;

            if (_changesOfPlaceFromPrevDay != null) {
                _changesOfPlaceFromPrevDay.color = changesColor;
                _changesOfPlaceFromPrevDay.text = Mathf.Abs(changes).ToString();
            }

            if (_indicatorFromPrevDay != null) {
                _indicatorFromPrevDay.color = changesColor;
                _indicatorFromPrevDay.transform.localScale = new Vector3(1, changes > 0 ? 1 : -1, 1);
            }

            if (_placeIcon != null) {
                // Any index below 3 activates the icon, including -1. That index matches no case
                // below and keeps whatever colour the icon already had.
                _placeIcon.gameObject.SetActive(orderInList < 3);
                if (_placeIcon.gameObject.activeSelf) {
                    switch (orderInList) {
                        case 0:
                            _placeIcon.color = _placeIcon1Color;
                            break;
                        case 1:
                            _placeIcon.color = _placeIcon2Color;
                            break;
                        case 2:
                            _placeIcon.color = _placeIcon3Color;
                            break;
                    }
                }
            }
        }
    }
}

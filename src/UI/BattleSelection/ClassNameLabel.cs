/*
 * Each time it is enabled, shows the current ship's localized class name, or N/A when there is no
 * current ship.
 */
using Data;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace UI.BattleSelection
{
    public class ClassNameLabel : MonoBehaviour
    {
        [SerializeField] private Text _text;

        [Inject] private readonly ShipyardUI _shipyardUI;

        void OnEnable()
        {
            var ship = _shipyardUI.GetCurrentShip();
            _text.text = ship == null ? "N/A" : ship.Blueprint.GetLocalizedClassName();
        }
    }
}

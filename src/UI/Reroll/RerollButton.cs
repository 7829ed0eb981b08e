/*
 * Paid reroll button. It shows the price RerollManager reports when the enemy ship is ready, and
 * is clickable only if the player's hard currency covers that price. It subscribes in Start and
 * unsubscribes in OnDestroy on the RerollManager singleton.
 */
using UnityEngine;
using UnityEngine.UI;
using Data;
using Zenject;
using Services;
namespace UI.Reroll
{
    [RequireComponent(typeof(Button))]
    public class RerollButton : MonoBehaviour
    {
        [SerializeField]
        private Text _rerollCostText = null;
        [Inject]
        private readonly PlayerData _player = null;
        [Inject]
        private readonly VisualSettings _visualSettings = null;
        private Button _button = null;
        /// <summary>
        /// Stays 0 until the first EnemyShipReadyForBattle event arrives.
        /// </summary>
        private int _rerollPrice = 0;
        private void Awake()
        {
            _button = GetComponent<Button>();
            _button.onClick.AddListener(Reroll);
            _button.targetGraphic.color = _visualSettings.Reroll.RerollHardColor;
        }
        private void Start()
        {
            RerollManager.Instance.EnemyShipReadyForBattle += OnEnemyShipReadyForBattle;
        }
        private void OnDestroy()
        {
            RerollManager.Instance.EnemyShipReadyForBattle -= OnEnemyShipReadyForBattle;
        }
        private void OnEnemyShipReadyForBattle(int rerollPrice)
        {
            _rerollPrice = rerollPrice;
            _rerollCostText.text = rerollPrice.ToString();
            // Example: with a price of 50 and 49 hard currency, the button is disabled.
            _button.interactable = _player.HardCurrency >= _rerollPrice;
        }
        private void Reroll()
        {
            // Stays disabled until the next ready event re-evaluates affordability.
            _button.interactable = false;
            RerollManager.Instance.Reroll(false, false, false);
        }
    }
}

/*
 * Base class for popups shown when a class battle ends. Subclasses supply a list of close-button
 * text keys and an animation coroutine, and call SetupInternal with the battle context.
 * SetupInternal fills both players' names, ship icons and ship names split over two lines. Close
 * asks BattleManager to exit the battle and passes the base Close for it to call.
 */
using System;
using System.Collections;
using Battle;
using Data;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Utils.Localization;
using Zenject;

namespace UI.Popup
{
    public abstract class ClassBattleEndPopup : Popup
    {
        protected const float PartsDuration = .5f;
        protected const Ease Easing = Ease.InOutSine;

        [SerializeField] private Button _closeButton;
        [SerializeField] private Text _closeButtonText;

        [SerializeField] private Text _playerName;
        [SerializeField] private Text _playerShipName;
        [SerializeField] private Image _playerShipImage;
        
        [SerializeField] private Text _enemyName;
        [SerializeField] private Text _enemyShipName;
        [SerializeField] private Image _enemyShipImage;
        
        [Inject] protected readonly Localizer Localizer;
        [Inject] protected readonly PlayerData Player;
        [Inject] protected readonly Settings Settings;
        [Inject] protected readonly IRandom Random;
        [Inject] private readonly BattleManager _battleManager;
        
        protected abstract string[] CloseButtonTexts { get; }
        
        protected abstract IEnumerator Animation();

        private void Awake()
        {
            _closeButton.onClick.AddListener(Close);
        }
        
        public override void Close()
        {
            // Closing is handed to BattleManager, which receives the base Close as its callback
            // instead of the popup closing directly.
            _battleManager.ExitBattle(base.Close);
        }

        protected void SetupInternal(BattleEndContext context)
        {
            _playerName.text = Player.Nickname;
            _enemyName.text = context.EnemyName;

            _playerShipImage.sprite = context.PlayerShip.Icon;
            _enemyShipImage.sprite = context.EnemyShip.Icon;
            
            _playerShipName.text = context.PlayerShip.GetLocalizedFullName(Environment.NewLine);
            _enemyShipName.text = context.EnemyShip.GetLocalizedFullName(Environment.NewLine);

            // Both ship icons get the same alternative tint from the visual settings.
            var color = Settings.VisualSettings.Ship.IconAltColor;
            _playerShipImage.color = color;
            _enemyShipImage.color = color;
            
            // One key is picked at random from the subclass's list on each setup and then
            // localized; the defeat version supplies the defeat texts.
            _closeButtonText.text = Localizer.Convert(CloseButtonTexts.GetRandomItem(Random));
        }
    }
}

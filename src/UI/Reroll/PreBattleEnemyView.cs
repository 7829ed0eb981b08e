/*
 * Shows an opponent before battle: the name, five sliders for each module category's share of the
 * enemy ship, and a preview of the ship framed by the main camera. SetEnemy computes the shares
 * and then calls ShowShip, which destroys any previous preview first, so only one preview ship
 * exists at a time. The camera is cached in Awake, so SetEnemy must run after Awake.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Utils.Localization;
using Zenject;
using Data.Modules;

namespace UI.Reroll
{
    public class PreBattleEnemyView : MonoBehaviour
    {
        [SerializeField]
        private Slider _ballistic = default;
        [SerializeField]
        private Slider _missile = default;
        [SerializeField]
        private Slider _laser = default;
        [SerializeField]
        private Slider _armor = default;
        [SerializeField]
        private Slider _shield = default;
        [SerializeField]
        private Text _nameText = default;
        [SerializeField]
        private Text _shipText = default;
        [Inject]
        private readonly ShipService _shipService;
        [Inject]
        private readonly Localizer _localizer;
        [Inject]
        private readonly Settings _settings;

        private Camera _camera;
        private Ship _ship;

        private void Awake()
        {
            _camera = Camera.main;
        }

        public void SetEnemy(OpponentData enemy, string shipNameText = "")
        {
            _nameText.text = enemy.PlayerName;

            var moduleDistribution = enemy.Ship.GetModuleDistributionData();
            int energyCount = moduleDistribution[ModuleCategories.Energy];
            int missilesCount = moduleDistribution[ModuleCategories.Missile];
            int ballisticCount = moduleDistribution[ModuleCategories.Ballistic];
            int shieldCount = moduleDistribution[ModuleCategories.Shield];
            int armorCount = moduleDistribution[ModuleCategories.Armor];
            // Each slider gets its category's fraction of the five-category total, and the energy
            // count feeds the laser slider. Example: 2 ballistic, 1 energy, 1 missile, 1 shield
            // and 0 armor give sum 5, so ballistic is 0.4 and laser is 0.2.
            var sum = energyCount + missilesCount + ballisticCount + shieldCount + armorCount;
            var ballisticValue = (float) ballisticCount / sum;
            var laserValue = (float) energyCount / sum;
            var missilesValue = (float) missilesCount / sum;
            var armorValue = (float) armorCount / sum;
            // The shield share is multiplied by five. With the example above, 5 × 1 / 5 = 1.0,
            // which fills a 0–1 slider. A Unity Slider clamps values above its maximum.
            var shieldValue = 5f *  shieldCount / sum;

            _ballistic.value = ballisticValue;
            _missile.value = missilesValue;
            _laser.value = laserValue;
            _armor.value = armorValue;
            _shield.value = shieldValue;

            ShowShip(enemy, shipNameText);
        }

        private void ShowShip(OpponentData enemy, string shipNameFormat)
        {
            // Destroys the preview from the previous call so repeated SetEnemy calls do not stack
            // ships.
            if (_ship != null)
            {
                Destroy(_ship.gameObject);
            }

            Ship ship = _shipService.InstantiateShip(ShipKind.Build, false, enemy.ModulesData);
            _ship = ship;
            ship.LoadData(enemy.Ship.Main, ShipLoadState.Reroll);
            ship.Transform.localPosition = new Vector3(0, 0, 0);
            ship.Transform.localRotation = Quaternion.Euler(0, 0, 180);
            var width = ship.GridSize.x;
            var height = ship.GridSize.y;
            // Fits the orthographic size to the larger of the grid height and the width scaled by
            // the screen aspect, with a 20% margin. Example: a 10×6 grid on 1920×1080 gives w =
            // 5.625, so 6 is chosen and the size is 7.2.
            var aspect  = (float) Screen.width / Screen.height;
            var w = width / aspect;
            var size = (w > height ? w : height) * 1.2f;
            
            // Moves the camera down by a third of the grid height and back along z, then tweens
            // the zoom over 0.5 seconds.
            _camera.transform.position = new Vector3(0, -height / 3, -15);
            _camera.DOOrthoSize(size, 0.5f).Play();

            var shipName = ship.Blueprint.GetLocalizedFullName(" ");
            // An empty format shows the plain name. Otherwise the localizer formats the key with
            // the name as its argument.
            _shipText.text = string.IsNullOrEmpty(shipNameFormat)
                ? shipName
                : _localizer.Convert(shipNameFormat, shipName);
        }
    }
}

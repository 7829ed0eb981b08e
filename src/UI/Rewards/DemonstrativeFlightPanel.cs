/*
 * Presents a reward ship. It spawns a demo ship, flies it through two screen waypoints under a
 * dedicated camera, then scans its cells and raises DemonstrativeFlightEnded with that ship. The
 * camera is instantiated once in Awake, detached from the panel and destroyed in OnDestroy. Both
 * disabling and destroying the panel stop the flight and destroy the ship. StartShipFlow hands the
 * Awake-created camera to the flight, so it must run after Awake.
 */
using System;
using DG.Tweening;
using JetBrains.Annotations;
using UI.Tweens;
using UnityEngine;
using Data;
using Data.Modules;
using Zenject;

namespace UI.Rewards
{
    public class DemonstrativeFlightPanel : MonoBehaviour
    {
        /// <summary>
        /// The empty default handler lets the event be raised without a null check when nobody
        /// subscribes.
        /// </summary>
        public event Action<Ship> DemonstrativeFlightEnded = ship => { };

        [SerializeField]
        private float _enginesPowerForShipAsMainReward = 1f;
        [SerializeField]
        private VerticalCellsUpdater _shipCellsUpdater = null;
        [SerializeField]
        private RectTransform _lastPointForShipPreview = null;
        [SerializeField]
        private RectTransform _middlePointForShipPreview = null;
        [SerializeField]
        private DemonstrativeShipCamera _shipRewardCameraPrefab = null;
        [SerializeField]
        private DOTweenAnimation _titleShowAnimation = null;
        [Inject]
        private readonly DiContainer _instantiator = null;
        [Inject]
        private readonly BlueprintDatabase _blueprintDatabase = null;
        [Inject]
        private readonly ShipService _shipService = null;
        private DemonstrativeFlight _demonstrativeFlight = null;
        private DemonstrativeShipCamera _cameraRoot = null;
        private Ship _ship = null;
        private Tween _introTween = null;

        public Ship Ship => _ship;

        private void Awake()
        {
            _cameraRoot = _instantiator.InstantiatePrefabForComponent<DemonstrativeShipCamera>(_shipRewardCameraPrefab.gameObject);
            // The camera is moved to the scene root so the panel's transform does not affect it.
            // OnEnable then moves it to the first root sibling.
            _cameraRoot.transform.SetParent(null);
        }

        private void OnEnable()
        {
            _cameraRoot.transform.SetAsFirstSibling();
        }

        private void OnDisable()
        {
            if (_ship != null)
            {
                // The flight is stopped before its ship is destroyed.
                _demonstrativeFlight.Stop(false);

                Destroy(_ship.gameObject);
            }
        }

        private void OnDestroy()
        {
            if (_ship != null)
            {
                _demonstrativeFlight.Stop(false);

                Destroy(_ship.gameObject);
            }

            if (_cameraRoot != null)
                Destroy(_cameraRoot.gameObject);
        }

        public Ship StartShipFlow(string blueprintId, ModulesData modulesData = null, int modMask = 0)
        {
            Blueprint blueprint = _blueprintDatabase.GetBlueprint(blueprintId);

            _ship = _shipService.InstantiateShip(ShipKind.Demo, false, modulesData);
            _demonstrativeFlight = _ship.GetComponent<DemonstrativeFlight>();
            _demonstrativeFlight.SetCamera(_cameraRoot);

            // The ship data is built from the blueprint's name and the modification mask, such as
            // -1 from RewardPanel for a modified ship.
            ShipData shipData = new ShipData(blueprint.name, modMask, "2-0", null);
            _ship.LoadData(shipData, ShipLoadState.Reward);
            _ship.Transform.localPosition = new Vector3(0, 0, 0);
            _ship.Transform.localRotation = Quaternion.Euler(0, 0, 0);
            // The grid is hidden during the flight and made visible again by the callback passed
            // to the cells updater.
            _ship.SetGridVisibility(false, true);
            _ship.EnableEngineJets(_enginesPowerForShipAsMainReward);

            // Order after the waypoints: the flight plays the title animation, and on completion
            // it initializes the cell scan with this camera and the ship's cells, runs the scan,
            // and only then raises the end event.
            _demonstrativeFlight.AddShipScreenWaypoint(_middlePointForShipPreview, _lastPointForShipPreview)
                .Play(_titleShowAnimation.DOPlay, ()=>
                {
                    _shipCellsUpdater.Init(_cameraRoot.Camera, _ship.GetShipCells(), ()=> _ship.SetGridVisibility(true, true));
                    _shipCellsUpdater.PlayScan(()=>
                    {
                        DemonstrativeFlightEnded(_ship);
                    });
                });

            return _ship;
        }

        public void StopAnimation()
        {
            if (_demonstrativeFlight != null)
            {
                // Does nothing if no flight was ever started; otherwise it shows the title and
                // stops the flight.
                _titleShowAnimation.DOPlay();
                _demonstrativeFlight.Stop(true);
            }
        }

        [UsedImplicitly]
        public void ToggleShipGrid()
        {
            // Guards against clicks before StartShipFlow or after the ship is destroyed.
            if (_ship == null)
                return;

            _ship.SetGridVisibility(!_ship.IsGridVisible, false);
        }
    }
}

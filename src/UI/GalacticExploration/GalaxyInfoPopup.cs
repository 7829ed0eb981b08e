/*
 * Popup listing what a set of galaxy coordinates may yield; SetSettings must store the coordinates
 * settings before Start reads them. Start builds the coordinates panel and then one resource panel
 * per expected resource. Guaranteed resources go under the found section and possible ones under
 * the can-be-found section. Start then scrolls the list to its bottom over the show duration, and
 * Update stops that scroll on the first click or touch.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using GalaxyExploration;
using UI.Popup;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace UI.GalacticExploration
{
    public class GalaxyInfoPopup : Popup.Popup
    {
        [SerializeField] private Transform _foundContent;
        [SerializeField] private Transform _canBeFoundContent;
        [SerializeField] private ExpectedGameResourcePanel _panelPrefab;
        [SerializeField] private GalaxyCoordinatesPanel _iconPrefab;
        [SerializeField] private Transform _iconParent;
        [SerializeField] private ScrollRect _scrollRect;
        [SerializeField] private float _showDuration = 1f;
        [Inject] private readonly IO.IInput _input;
        [Inject] private readonly IInstantiator _instantiator;

        private GalacticCoordinatesSettings _settings;
        private bool _lootScrolling;

        private void Start()
        {
            var resources = _settings.ExpectedGameResources;
            // Created through the injector so the panel's own injected fields are filled.
            var iconPanel = _instantiator.Instantiate<GalaxyCoordinatesPanel>(_iconPrefab, _iconParent);
            iconPanel.SetCoordinatesSettings(_settings);
            var guaranteedResources = resources.Where(r => r.Type == ExpectedType.Guaranteed).ToList();
            if (guaranteedResources.Any())
                CreatePanels(guaranteedResources, _foundContent);
            var possibleResources = resources.Where(r => r.Type == ExpectedType.Possible).ToList();
            if (possibleResources.Any())
                CreatePanels(possibleResources, _canBeFoundContent);
            // A vertical normalized position of 0 is the bottom of the scroll view.
            _scrollRect.DOVerticalNormalizedPos(0f, _showDuration).Play();
            _lootScrolling = true;
        }

        private void Update()
        {
            if (!_lootScrolling)
                return;
            // A press of mouse button 0 or any touch ends the auto-scroll; after that, Update
            // returns at once.
            if (_input.GetMouseButtonDown(0) || _input.touchCount > 0)
            {
                _scrollRect.DOKill();
                _lootScrolling = false;
            }
        }

        private void CreatePanels(List<ExpectedGameResourceSettings> resources, Transform parent)
        {
            foreach (var res in resources)
            {
                var panel = _instantiator.Instantiate<ExpectedGameResourcePanel>(_panelPrefab, parent);
                panel.Add(res);
            }
        }

        public void SetSettings(GalacticCoordinatesSettings settings)
        {
            _settings = settings;
        }
    }
}

/*
 * Lists the server's retention battles as animated elements and clears that list when closed.
 */
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace UI.Popup
{
    public class RetentionDetailPopup : Popup
    {
        [SerializeField] private BattleDetailElement _element;
        [SerializeField] private ScrollRect _scrollRect;
        [SerializeField] private RectTransform _container;
        [SerializeField] private float _animationDelayStep = 0.4f;

        [Inject] private readonly IInstantiator _instantiator;
        [Inject] private readonly ServerManager _serverManager;
        
        private void Start()
        {
            // Start times are staggered: the first element starts after 1 second and each next one
            // _animationDelayStep later. With 0.4, the third element starts at 1.8.
            var delay = 1f;
            foreach (var retentionBattleData in _serverManager.RetentionBattles)
            {
                _instantiator.Instantiate(_element, _container)
                    .Animate(retentionBattleData, delay);
                delay += _animationDelayStep;
            }

            // A normalized position of (0, 1) scrolls the list to the top.
            _scrollRect.normalizedPosition = new Vector2(0f, 1f);
        }

        public override void Close()
        {
            base.Close();
            // Because the list is cleared on close, reopening shows nothing until the server list
            // is filled again.
            _serverManager.RetentionBattles.Clear();
        }
    }
}

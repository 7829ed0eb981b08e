/*
 * Builds and animates the panel that lists ship purchase categories. InitList creates one
 * ShipCategory per purchasable ship class plus an optional special category, then leaves the panel
 * hidden; it runs again whenever the player level changes. Show either slides the panel in or,
 * when at most one category is available, opens that category directly. The panel hides with an
 * animation on Escape and hides instantly when a shipyard tab is activated or a category is
 * opened.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Data;
using UnityEngine;
using Utils;
using Zenject;

namespace UI
{
    public class ShipPurchaseCategorySelector : NonPersistentSingleton<ShipPurchaseCategorySelector>, IEscapeHandler
    {
        [SerializeField] private ShipCategory _categoryTemplate;
        [SerializeField] private ShipSpecialCategory _specialTemplate;
        [SerializeField] private RectTransform _categoryContainer;
        [SerializeField] private Canvas _canvas;

        [Inject] private readonly Settings _settings;
        [Inject] private readonly PlayerData _playerData;
        [Inject] private readonly ShipService _shipService;
        [Inject] private readonly IInstantiator _instantiator;
        [Inject] private readonly BlueprintDatabase _blueprintDatabase;
        
        /// <summary>
        /// The hidden anchors sit one full parent height below the visible ones, so tweening
        /// between the two pairs slides the panel vertically in and out.
        /// </summary>
        private readonly Vector2 _hiddenMin = new Vector2(0f, -1f);
        private readonly Vector2 _hiddenMax = new Vector2(1f, 0f);
        private readonly Vector2 _visibleMin = new Vector2(0f, 0f);
        private readonly Vector2 _visibleMax = new Vector2(1f, 1f);

        private const float AnimationTime = 0.6f;

        private RectTransform _rectTransform;

        private readonly List<IShipCategory> _categories = new List<IShipCategory>();

        private bool _skipSelection;
        private bool _isVisible;

        protected override void Awake()
        {
            base.Awake();

            _rectTransform = GetComponent<RectTransform>();
            // Any level change rebuilds the whole list, because both the lock state and whether
            // the special category appears depend on the level.
            _playerData.PlayerLevelChanged += ReInitCategories;
            EventManager.Attach<ShipyardTabActivated>(OnTabActivated);
        }

        private void OnDestroy()
        {
            _playerData.PlayerLevelChanged -= ReInitCategories;
            EventManager.Detach<ShipyardTabActivated>(OnTabActivated);
            _rectTransform.DOKill();
        }

        private void OnTabActivated(ShipyardTabActivated e)
        {
            if (_isVisible)
            {
                HideInstant();
            }
        }

        public void InitList()
        {
            // Destroy is deferred to the end of the frame, so the old entries still exist
            // alongside the new ones until then.
            foreach (Transform item in _categoryContainer)
                Destroy(item.gameObject);

            // Gives one entry per class that has at least one blueprint visible for purchase,
            // ordered by the ShipClass enum values.
            List<ShipClass> classes = _blueprintDatabase.VisibleForPurchaseBlueprints
                .Select(x => x.Class)
                .Distinct()
                .OrderBy(x => x)
                .ToList();

            _categories.Clear();

            // Settings decide whether the special entry goes before or after the class entries.
            bool showSpecialFirst = _settings.SpecialCategorySettings.ShowFirst;
            if (showSpecialFirst)
                AddSpecialCategory();

            bool buyingWithHardAllowed = _shipService.IsBuyingWithHardAllowed();
            foreach (ShipClass shipClass in classes)
            {
                ShipCategory category = _instantiator.Instantiate<ShipCategory>(_categoryTemplate, _categoryContainer);
                category.Init(shipClass, buyingWithHardAllowed);
                _categories.Add(category);
            }

            if (!showSpecialFirst)
                AddSpecialCategory();

            // When at most one entry is available, Show skips the list.
            _skipSelection = _categories.Count(x => x.IsAvailable) <= 1;
            HideInstant();
        }

        private void AddSpecialCategory()
        {
            // Added only from the configured minimum player level upward.
            if (_playerData.PlayerLevel >= _settings.SpecialCategorySettings.MinLevel)
            {
                ShipSpecialCategory special = _instantiator.Instantiate<ShipSpecialCategory>(_specialTemplate, _categoryContainer);
                special.Init();
                _categories.Add(special);
            }
        }

        private void ReInitCategories()
        {
            InitList();
        }

        public void Show()
        {
            if (_skipSelection)
            {
                // Opens the single available entry directly; with none available the list is shown.
                IShipCategory available = _categories.FirstOrDefault(x => x.IsAvailable);
                if (available != null)
                {
                    available.OnClick();
                    return;
                }
            }

            _canvas.enabled = true;
            _isVisible = true;
            // Kills any running hide tween so that the two directions do not fight over the
            // anchors.
            _rectTransform.DOKill();
            _rectTransform.DOAnchorMin(_visibleMin, AnimationTime).SetEase(Ease.OutSine).Play();
            _rectTransform.DOAnchorMax(_visibleMax, AnimationTime).SetEase(Ease.OutSine).Play();
        }

        public void Hide()
        {
            _isVisible = false;
            _rectTransform.DOKill();
            _rectTransform.DOAnchorMin(_hiddenMin, AnimationTime).SetEase(Ease.InSine).Play();
            // The canvas is turned off only when the anchorMax tween finishes, so the panel stays
            // drawn while it slides out.
            _rectTransform.DOAnchorMax(_hiddenMax, AnimationTime).SetEase(Ease.InSine).OnComplete(() => _canvas.enabled = false).Play();
        }

        public void HideInstant()
        {
            // Sets the hidden state with no animation; used after a category opens and when tabs
            // change.
            _rectTransform.DOKill();
            _canvas.enabled = false;
            _isVisible = false;
            _rectTransform.anchorMin = _hiddenMin;
            _rectTransform.anchorMax = _hiddenMax;
        }

        bool IEscapeHandler.isActiveAndEnabled => isActiveAndEnabled;

        /// <summary>
        /// Returns true when the panel was visible and a hide was started, and false when the panel
        /// was not visible.
        /// </summary>
        public bool OnEscapePressed()
        {
            if (_isVisible)
            {
                Hide();
                return true;
            }

            return false;
        }
    }
}

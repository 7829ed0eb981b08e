/*
 * Horizontal snapping carousel over a ScrollRect whose content is laid out by a GridLayoutGroup.
 * It collects the CarouselItem children once, derives the item spacing and the content centre from
 * the layout, and each frame the content moves it sets every item's ratio by its distance from the
 * centre. On pointer up, fling velocity chooses how many items to skip from the closest one, and
 * MoveTo tweens the content so that item sits at the centre. Selection is cleared during drags and
 * snaps and set once a move finishes, with SelectionChanged raised only when the value changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using IO;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Zenject;

namespace UI.Controls
{
    [RequireComponent(typeof(ScrollRect))]
    public abstract class CarouselView<T> : MonoBehaviour, IBeginDragHandler, IPointerDownHandler,
        IPointerUpHandler where T : CarouselItem
    {
        public event Action<T> SelectionChanged;

        [SerializeField] private GridLayoutGroup _layout = default;
        /// <summary>
        /// Fling speed that counts as one extra item, scaled by the ScrollRect velocity.
        /// </summary>
        [SerializeField] private int _velocityPerItem = 2000;
        /// <summary>
        /// Snap tween speed; the tween is speed-based, so this is distance per second, not a
        /// duration.
        /// </summary>
        [SerializeField] private int _snapSpeed = 800;
        /// <summary>
        /// A velocity magnitude above this adds one item in the fling direction even when the
        /// division gives zero.
        /// </summary>
        [SerializeField] private int _velocityThreshold = 100;

        [Inject] private readonly IInput _input = default;

        private readonly List<T> _carouselItems = new List<T>();

        private T _selectedItem;

        private bool _isInitialized;

        private RectTransform Viewport => _scrollRect.viewport ? _scrollRect.viewport : _transform;
        public T SelectedItem
        {
            get => _selectedItem;
            private set
            {
                if (value == _selectedItem)
                {
                    return;
                }

                _selectedItem = value;
                SelectionChanged?.Invoke(value);
            }
        }

        private RectTransform _content;
        private RectTransform _transform;
        private ScrollRect _scrollRect;
        private Tween _snapper;

        private float _itemDistance;
        private float _totalSize;
        private float _halfContentSize;

        private void Awake()
        {
            SelectionChanged += OnSelectionChanged;
            Initialize();
        }

        private void OnDestroy()
        {
            SelectionChanged -= OnSelectionChanged;
        }

        private void Update()
        {
            var newPos = _content.anchoredPosition.x;
            if (Mathf.Approximately(newPos, _prevPos))
                return;

            _prevPos = newPos;
            for (var i = 0; i < _carouselItems.Count; ++i)
            {
                var item = _carouselItems[i];
                // Distance from the item to the content centre, turned into a ratio: for an item
                // distance of 220, an offset of 110 gives 0.5 and a centred item gives 1.
                var x = item.X + _content.anchoredPosition.x - _halfContentSize;
                x = 1 - Mathf.Clamp01(Mathf.Abs(x / _itemDistance));

                item.UpdateView(x);
            }
        }

        /// <summary>
        /// Starts at -1 so the first Update with the content at any other position recomputes the
        /// views.
        /// </summary>
        private float _prevPos = -1;

        private void Initialize()
        {
            if (_isInitialized)
                return;

            _isInitialized = true;

            _transform = GetComponent<RectTransform>();
            _scrollRect = GetComponent<ScrollRect>();
            _content = _scrollRect.content;

            // The item list is filled once; children added later are not picked up.
            _content.GetComponentsInChildren(_carouselItems);
            foreach (var item in _carouselItems)
                item.Initialize();

            _itemDistance = _layout.cellSize.x + _layout.spacing.x;
            _totalSize = _layout.cellSize.x * _carouselItems.Count;
            // Example: three 200-wide cells with 20 spacing and no padding give 640, so the centre
            // is 320.
            _totalSize += _layout.spacing.x * (_carouselItems.Count - 1);
            _totalSize += _layout.padding.horizontal;
            // Clamped because with no items the spacing term becomes negative.
            _totalSize = Mathf.Max(0, _totalSize);
            _halfContentSize = _totalSize / 2;
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            // Dragging clears the selection and raises SelectionChanged with the default value.
            SelectedItem = default;

            _snapper.SafeKill();
            _snapper = null;
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            _scrollRect.StopMovement();
            _snapper.SafeKill();
            _snapper = null;
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            // Ignores release during multi-touch, so a pinch does not trigger a snap.
            if (_input.touchCount > 1)
                return;

            // Negated so a positive value means moving toward higher indices.
            var velocity = -_scrollRect.velocity.x;
            var closest = GetClosestItem();
            var closestIndex = _carouselItems.FindIndex(x => x == closest);

            var extraSpeed = (int) (Mathf.Abs(velocity) > _velocityThreshold ? Mathf.Sign(velocity) : 0);
            // Example: a ScrollRect velocity of -4500 gives 4500, so 2 whole items plus 1 extra
            // makes 3; a value of 150 gives 0 plus 1; a value of 50 gives 0.
            var itemDelta = (int) (velocity / _velocityPerItem) + extraSpeed;
            itemDelta = Mathf.Clamp(itemDelta, -3, 3);

            var targetIndex = closestIndex + itemDelta;
            // Clamped so a fling past either end snaps to the first or last item.
            targetIndex = Mathf.Clamp(targetIndex, 0, _carouselItems.Count - 1);
            MoveTo(_carouselItems[targetIndex], false);
        }

        public void Select(Func<T, bool> selector, bool instant)
        {
            Initialize();
            // When no item matches, FirstOrDefault returns null and MoveTo does nothing.
            MoveTo(_carouselItems.FirstOrDefault(selector), instant);
        }

        public void Reselect(bool instant)
        {
            // The listed items are never null, so when nothing is selected no item matches and the
            // carousel stays where it is.
            Select(x => x == _selectedItem, instant);
        }

        private void MoveTo(T target, bool instant)
        {
            if (target == null)
                return;

            _scrollRect.StopMovement();
            _snapper.SafeKill();
            // The content position that makes item.X plus content x minus the centre equal zero,
            // which puts the target at the centre.
            var pos = _halfContentSize - target.X;
            if (instant)
            {
                _snapper = null;
                _content.SetAnchoredX(pos);
                SelectedItem = target;
            }
            else
            {
                // An animated move clears the selection first and sets it only when the tween
                // completes, so listeners never see a target that is still moving.
                SelectedItem = default;
                _snapper = _content.DOAnchorPosX(pos, _snapSpeed)
                    .SetSpeedBased()
                    .SetEase(Ease.OutSine)
                    .OnComplete(() => SelectedItem = target)
                    .Play();
            }
        }

        private T GetClosestItem()
        {
            if (_carouselItems.Count == 1)
                return _carouselItems[0];

            var closestDistance = float.MaxValue;
            T closest = default;
            // Content-space x that currently sits at the carousel centre.
            var offset = _halfContentSize - _content.anchoredPosition.x;

            for (var i = 0; i < _carouselItems.Count; ++i)
            {
                var item = _carouselItems[i];
                var dist = Mathf.Abs(item.X - offset);
                // Strict comparison, so on a tie the earlier item wins.
                if (dist < closestDistance)
                {
                    closestDistance = dist;
                    closest = item;
                }
            }

            return closest;
        }

        protected virtual void OnSelectionChanged(T newValue)
        {
        }
    }
}

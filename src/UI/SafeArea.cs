/*
 * Fits a RectTransform to the device safe area while keeping the margins it had inside its parent.
 * Awake records those margins once and applies the safe-area offsets, and each OnEnable applies
 * them again one frame later. Border pieces can be shown and sized around the insets, and the top
 * or bottom inset can be ignored.
 */
namespace UI
{
    using System.Collections;
    using UnityEngine;
    using UnityEngine.Serialization;


    [RequireComponent(typeof(RectTransform))]
    public class SafeArea : MonoBehaviour
    {
        [SerializeField] bool _useBorder;
        [SerializeField] GameObject _border;

        [SerializeField] RectTransform _top;
        [SerializeField] RectTransform _bot;
        [SerializeField] RectTransform _left;
        [SerializeField] RectTransform _right;
        [SerializeField] RectTransform _side;
        
        [Header("Ignore"), SerializeField, FormerlySerializedAs("_ignoreTop")]
        bool _ignoreSafeTop = false;
        [SerializeField, FormerlySerializedAs("_ignoreBot")]
        bool _ignoreSafeBot = false;
        
        /// <summary>
        /// Static, so the safe-area warning is logged only by the first instance that wakes.
        /// </summary>
        private static bool _safeAreaReported;

        private RectTransform _rectTransform;
        private Canvas _canvas;

        private int _tempWidth;
        private int _tempHeight;

        private Vector2 _minOriginalOffset;
        private Vector2 _maxOriginalOffset;
        void Awake()
        {
            _canvas = GetComponentInParent<Canvas>();
            _rectTransform = GetComponent<RectTransform>();
            CalculateOriginalOffsets();
            SetOffsets();
            if (!_safeAreaReported)
            {
                Debug.LogWarning($"SafeArea: {GetSafeArea()} / Screen: {Screen.width}x{Screen.height}");
                _safeAreaReported = true;
            }
        }

        private void CalculateOriginalOffsets()
        {
            // The pivot is centred first so that anchoredPosition can be used as the centre of the
            // rect below.
            _rectTransform.SetPivot(Vector2.one / 2, true);
            var parentRect = ((RectTransform)_rectTransform.parent).rect;
            var oldRect = _rectTransform.rect;
            oldRect.center = _rectTransform.anchoredPosition;
            // Margins from the parent's edges: with a parent 1000 high and a centred child 800
            // high, min y is -400 - (-500) = 100 and max y is 400 - 500 = -100.
            _minOriginalOffset = oldRect.min - parentRect.min;
            _maxOriginalOffset = oldRect.max - parentRect.max;
        }
        void OnEnable()
        {
            StartCoroutine(DelayedSetOffsets());
        }

        /// <summary>
        /// Applies the offsets again one frame after the object is enabled.
        /// </summary>
        IEnumerator DelayedSetOffsets()
        {
            yield return null;
            SetOffsets();
        }

        void SetOffsets()
        {
            // Without a parent Canvas there is no scale factor, so nothing is changed.
            if(_canvas == null)
                return;

            var safeArea = GetSafeArea();
            var area = new Vector2(Screen.width, Screen.height);
            var scaleFactor = _canvas.scaleFactor;
            // Converts screen pixels to canvas units. A safe area from (0,100) to (1080,2200) on a
            // 1080x2300 screen with scale factor 2 gives min (0,50) and max (0,-50), and then the
            // recorded margins are added.
            var minOffset = safeArea.position / scaleFactor;
            var maxOffset = (safeArea.max - area) / scaleFactor;

            minOffset += _minOriginalOffset;
            maxOffset += _maxOriginalOffset;
            _rectTransform.offsetMin = minOffset;
            _rectTransform.offsetMax = maxOffset;
            if (_border != null)
            {
                _border.gameObject.SetActive(_useBorder);
                if(_useBorder)
                    SetBorders(minOffset, maxOffset);
            }
            
        }

        void SetBorders(Vector2 minOffset, Vector2 maxOffset)
        {
            // The bottom and left pieces show only for a positive inset, while top and right show
            // whenever the max offset is zero or negative; _side spans the height between the
            // bottom and top offsets.
            _bot.gameObject.SetActive(minOffset.y > 0);
            _bot.SetOffsetMaxY(minOffset.y);

            _top.gameObject.SetActive(maxOffset.y <= 0);
            _top.SetOffsetMinY(maxOffset.y);
            
            _side.SetOffsetMaxY(maxOffset.y);
            _side.SetOffsetMinY(minOffset.y);
            
            _left.gameObject.SetActive(minOffset.x > 0);
            _left.SetOffsetMaxX(minOffset.x);

            _right.gameObject.SetActive(maxOffset.x <= 0);
            _right.SetOffsetMinX(maxOffset.x);

            
        }

        /// <summary>
        /// Ignoring the top sets yMax to the full screen height, and ignoring the bottom sets yMin
        /// to 0, so that edge gets no safe-area inset.
        /// </summary>
        Rect GetSafeArea()
        {
            var rect = Screen.safeArea;

            if (_ignoreSafeTop)
            {
                rect.yMax = Screen.height;
            }

            if (_ignoreSafeBot)
            {
                rect.yMin = 0;
            }

            return rect;
        }
    }
}

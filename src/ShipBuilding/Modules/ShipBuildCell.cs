/*
 * Draws one cell of the ship-building grid through its back, cell and border sprite renderers,
 * plus highlight and dim objects. UpdateGraphics sets the colors from the cell type and records
 * them as the original colors. Clear, HighlightEmpty and CancelHighlight later return to those
 * recorded colors. While a module is being placed, SelectHighlight tints the cell for can place,
 * occupied or cannot place, and first-time-flow tutorial data overrides these rules. A separate
 * affected-areas mode recolors cells by gun category and blocks UpdateGraphics until it is
 * switched off. Every color change goes through TweenColor or PulseColor, which kill any running
 * DOTween tween on the renderer before starting, so a newer change always replaces an older one.
 */
using System.Linq;
using DG.Tweening;
using Extensions;
using UnityEngine;
using System.Runtime.CompilerServices;
using UnityEngine.Serialization;

namespace ShipBuilding.Modules
{
    public class ShipBuildCell : ShipCell
    {
        [SerializeField] private Color _internalColor;
        [SerializeField] private Color _engineColor;
        [SerializeField] private Color _canPlaceColor;
        [SerializeField] private Color _canPlaceOccupiedColor;
        [SerializeField] private Color _cannotPlaceColor;
        [SerializeField] private Color _occupiedColor;
        [SerializeField] private Color _areasEmptyColor;
        [SerializeField] private Color _areasBallisticColor;
        [SerializeField] private Color _areasLaserColor;
        [SerializeField] private Color _areasMissileColor;
        [SerializeField] private Color _specialColor;
        [SerializeField] private GameObject _modHighlight;
        [SerializeField] private GameObject _modDim;
        [SerializeField] private SpriteRenderer _backRenderer;
        [SerializeField] private SpriteRenderer _cellRenderer;
        [SerializeField] private SpriteRenderer _borderRenderer;
        [SerializeField] private Sprite _fullCell;
        [SerializeField] private Sprite _halfCell;
        [SerializeField] private Collider2D _collider;

        private const float ColorFadeTime = 0.15f;

        /// <summary>
        /// These are written only at the end of UpdateGraphics. They hold the un-highlighted colors
        /// for the current cell type.
        /// </summary>
        private Color _originalBackColor;
        private Color _originalCellColor;
        /// <summary>
        /// While true, UpdateGraphics returns at once, so refreshes triggered by the base class
        /// cannot overwrite the area coloring.
        /// </summary>
        private bool _affectedAreasGraphicEnabled;
        
        public void ToggleRenderers(bool isEnabled)
        {
            _backRenderer.enabled = isEnabled;
            _cellRenderer.enabled = isEnabled;
            _borderRenderer.enabled = isEnabled;
        }

        public void ToggleHighlight(bool isEnabled)
        {
            _modHighlight.SetActive(isEnabled);
        }

        public void ToggleDim(bool isEnabled)
        {
            _modDim.SetActive(isEnabled);
        }

        /// <summary>
        /// Turning the mode off rebuilds the normal colors first. Then, for an occupied cell, it
        /// instantly applies the can-place tint and reactivates the module object, which
        /// RefreshAffectedAreasGraphic may have hidden.
        /// </summary>
        public void SetAffectedAreasGraphicEnabled(bool enable)
        {
            _affectedAreasGraphicEnabled = enable;
            if (enable)
            {
                _borderRenderer.enabled = false;
                _cellRenderer.enabled = false;
                RefreshAffectedAreasGraphic();
            }
            else
            {
                UpdateGraphics();
                if (Module != null)
                {
                    HighlightCanPlace(true);
                    Module.gameObject.SetActive(true);
                }
            }
        }

        /// <summary>
        /// Only the back renderer is recolored. Empty cells, and guns whose affected area is
        /// disabled, keep the empty color. Guns of other categories are hidden, and so is every
        /// module that is not a Gun.
        /// </summary>
        internal void RefreshAffectedAreasGraphic()
        {
            var color = _areasEmptyColor;
            if (Module != null)
            {
                if (Module is Gun gun)
                {
                    if (gun.IsAffectedAreaEnabled())
                    {
                        switch (gun.Category)
                        {
                            case ModuleCategories.Ballistic:
                                color = _areasBallisticColor;
                                break;
                            case ModuleCategories.Energy:
                                color = _areasLaserColor;
                                break;
                            case ModuleCategories.Missile:
                                color = _areasMissileColor;
                                break;
                            default:
                                gun.gameObject.SetActive(false);
                                break;
                        }
                    }
                }
                else
                {
                    Module.gameObject.SetActive(false);
                }
            }

            _backRenderer.color = color;
        }

        public override void SetModule(Module m, bool isRoot, bool instant)
        {
            base.SetModule(m, isRoot, instant);
            // The pulse starts at the occupied color, goes to white and comes back within two yoyo
            // halves of 0.3 s each, ending on the occupied color. With instant set, the occupied
            // color is simply applied.
            PulseColor(_backRenderer, _occupiedColor, Color.white, 1, instant);
            PulseColor(_cellRenderer, _occupiedColor, Color.white, 1, instant);
        }

        public override void Clear()
        {
            base.Clear();
            // Colors snap back instantly to those recorded by the last UpdateGraphics.
            TweenColor(_backRenderer, _originalBackColor, true);
            TweenColor(_cellRenderer, _originalCellColor, true);
        }
        
        protected override void UpdateGraphics()
        {
            if (_affectedAreasGraphicEnabled)
            {
                return;
            }
            
            var targetCellColor = new Color();
            var targetBackColor = new Color();
            // This relies on enum order: any type ordered after CellType.Empty counts as a
            // buildable cell with an active collider and visible renderers. Engine cells use the
            // engine color only on the cell sprite, the special color overrides the internal color
            // otherwise, and dual cells use the half sprite.
            if (Type > CellType.Empty)
            {
                _collider.enabled = true;
                _borderRenderer.enabled = true;
                targetBackColor = IsSpecial ? _specialColor : _internalColor;
                _backRenderer.enabled = true;
                if (IsEngine)
                {
                    targetCellColor = _engineColor;
                }
                else
                {
                    targetCellColor = IsSpecial ? _specialColor : _internalColor;
                }
                _cellRenderer.sprite = IsDualCell ? _halfCell : _fullCell;
                _cellRenderer.enabled = true;
            }
            else
            {
                // Non-buildable cells also lose their collider, and their stored original colors
                // become new Color(), which is transparent black.
                _collider.enabled = false;
                _borderRenderer.enabled = false;
                _backRenderer.enabled = false;
                _cellRenderer.enabled = false;
            }

            _originalBackColor = _backRenderer.color = targetBackColor;
            _originalCellColor = _cellRenderer.color = targetCellColor;
        }
        
        public void SelectHighlight(Module m)
        {
            // Running fades are stopped before choosing a new tint. The tutorial paths below
            // return early, and the first-build flag is checked before the second-build flag.
            DOTween.Kill(_backRenderer);
            DOTween.Kill(_cellRenderer);
            
            var data = BehaviourSingleton<FirstTimeFlow>.Instance.data;
            if (data.isFirstShipBuild)
            {
                TutorialFirstBuildHighlight(data);
                return;
            }
            else if (data.isSecondShipBuild)
            {
                TutorialSecondBuildHighlight(data);
                return;
            }

            if (Type == CellType.Empty)
            {
                return;
            }

            // A cell whose flags accept the module's type shows the occupied tint if a module is
            // already there, and the can-place tint otherwise. A cell that does not accept the
            // type shows the cannot-place tint.
            if (HasModuleFlag(m.ModuleType))
            {
                if (Module != null)
                {
                    HighlightOccupied();
                    return;
                }
                HighlightCanPlace(false);
            }
            else
            {
                HighlightCannotPlace();
            }
        }

        /// <summary>
        /// In the first tutorial, only fixed grid positions tied to each allowed module name can
        /// light up. Any allowed module whose position matches is enough, and occupied or unmatched
        /// cells show cannot place.
        /// </summary>
        private void TutorialFirstBuildHighlight(FlowData data)
        {
            var pos = GridPosition;
            if (IsEmpty)
            {
                foreach (var item in data.canUseModules)
                {
                    bool isPlaceable;
                    switch (item)
                    {
                        case "Ballistic1x1":
                            isPlaceable = pos.x == 1 && (pos.y == 2 || pos.y == 3);
                            break;
                        case "Reactor1x1":
                            isPlaceable = pos.x == 1 && pos.y == 1;
                            break;
                        case "Engine1x1":
                            isPlaceable = pos.x == 1 && pos.y == 0;
                            break;
                        case "Armor1x1":
                            isPlaceable = (pos.x == 1 && pos.y == 4) || (pos.x == 0 && pos.y == 1) || (pos.x == 2 && pos.y == 1);
                            break;
                        default:
                            isPlaceable = false;
                            break;
                    }

                    if (isPlaceable)
                    {
                        HighlightCanPlace();
                        return;
                    }
                }
            }
            HighlightCannotPlace();
        }

        /// <summary>
        /// In the second tutorial, only cells (1,2) and (1,3) get the occupied tint, and only when
        /// "Ballistic1x2" is among the allowed modules. Every other cell shows cannot place.
        /// </summary>
        private void TutorialSecondBuildHighlight(FlowData data)
        {
            var pos = GridPosition;
            if (data.canUseModules.Contains("Ballistic1x2"))
            {
                if (pos.x == 1)
                {
                    if (pos.y == 2 || pos.y == 3)
                    {
                        HighlightOccupied();
                        return;
                    }
                }
            }
            HighlightCannotPlace();
        }

        private void HighlightOccupied()
        {
            TweenColor(_backRenderer, _canPlaceOccupiedColor);
            TweenColor(_cellRenderer, _canPlaceOccupiedColor);
        }

        private void HighlightCannotPlace()
        {
            TweenColor(_backRenderer, _cannotPlaceColor);
            // The cell sprite fades to default(Color), which is transparent, so only the back
            // shows the cannot-place color.
            TweenColor(_cellRenderer, default(Color));
        }

        private void HighlightCanPlace(bool instant = false)
        {
            TweenColor(_backRenderer, _canPlaceColor, instant);
            TweenColor(_cellRenderer, _canPlaceColor, instant);
        }

        /// <summary>
        /// Only empty cells react. They pulse red twice, with each half lasting 0.6 s, and end back
        /// on their original colors.
        /// </summary>
        public void HighlightEmpty()
        {
            if (!IsEmpty)
            {
                return;
            }

            PulseColor(_backRenderer, _originalBackColor, Color.red, 2);
            PulseColor(_cellRenderer, _originalCellColor, Color.red, 2);
        }

        public void CancelHighlight(bool instant)
        {
            // Occupied cells return to the occupied color, and empty cells return to their
            // recorded original colors.
            var isOccupied = Module != null;
            TweenColor(_backRenderer, isOccupied ? _occupiedColor : _originalBackColor, instant);
            TweenColor(_cellRenderer, isOccupied ? _occupiedColor : _originalCellColor, instant);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void TweenColor(SpriteRenderer sRenderer, Color targetColor, bool instant = false)
        {
            DOTween.Kill(sRenderer);
            // The color is set directly, with no tween, when instant is requested, the renderer is
            // hidden, or the Extensions EqualTo check finds the color already matches.
            if (instant || !sRenderer.enabled || sRenderer.color.EqualTo(targetColor))
            {
                sRenderer.color = targetColor;
            }
            else
            {
                sRenderer.DOColor(targetColor, ColorFadeTime).SetEase(Ease.Linear).Play();
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void PulseColor(SpriteRenderer sRenderer, Color sourceColor, Color pulseColor, int loops, bool instant = false)
        {
            DOTween.Kill(sRenderer);
            sRenderer.color = sourceColor;
            if (!instant && sRenderer.enabled)
            {
                // The duration per half is 0.3 s times loops, and loops * 2 yoyo halves always
                // make an even count, so the renderer ends on sourceColor. Example: loops 2 gives
                // four halves of 0.6 s, 2.4 s in all. A hidden renderer or an instant call only
                // gets sourceColor.
                sRenderer.DOColor(pulseColor, 0.3f * loops).SetEase(Ease.Linear).SetLoops(loops * 2, LoopType.Yoyo).Play();
            }
        }
    }
}

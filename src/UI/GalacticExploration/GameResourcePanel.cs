/*
 * Shows one game resource as an icon, name, amount, rarity border and optional rare effect. Three
 * SetSettings overloads cover a fixed resource, a resource with a count range, and an unknown
 * resource with a generic tinted icon. Each one ends by calling OnGameResourceSet so subclasses
 * can add to the filled panel. Name, border and rare effect may be left unassigned, but the amount
 * label is written in every case.
 */
using GalaxyExploration;
using UI.Icons;
using UnityEngine;
using UnityEngine.UI;
using Utils.Localization;
using Zenject;

namespace UI.GalacticExploration
{
    public class GameResourcePanel : MonoBehaviour
    {
        [SerializeField] protected Image _border;
        [SerializeField] protected Text _name;
        [SerializeField] protected Text _amount;
        [SerializeField] protected GameObject _rareEffect;
        [SerializeField] protected Color _normalColor = Color.green;
        [SerializeField] private Color _rareColor = Color.yellow;
        [SerializeField] private IconAdapter _iconAdapter;
        [Inject] private readonly GameResourceService _gameResourceService;
        [Inject] private readonly ImageFactory _imageFactory;
        [Inject] private readonly Localizer _localizer;
        protected IIcon Icon => _iconAdapter;

        /// <summary>
        /// Only Rare gets the rare color; every other rarity uses the normal color.
        /// </summary>
        private Color ColorByRare(RareType rareType)
        {
            return rareType != RareType.Rare ? _normalColor : _rareColor;
        }
        
        public void SetSettings(GameResources.GameResourceRange resource)
        {
            // Only type and item id are copied, so the amount written by the next call is then
            // replaced by the range text.
            var gameResource = new GameResources.GameResource
                {GameResourceType = resource.GameResourceType, ItemId = resource.ItemId};
            SetSettings(gameResource);
            SetCount(resource.Range);
        }
        
        public void SetSettings(GameResources.GameResource gameResource)
        {
            var visualData = _gameResourceService.GetResourceVisualData(gameResource, true);
            _iconAdapter.SetIcon(visualData);
            _amount.text = gameResource.Count.ToString();
            SetName(visualData.Name);
            SetBorderColor(ColorByRare(visualData.RareType));
            EnableRareEffect(visualData.RareType == RareType.Rare);
            OnGameResourceSet();
        }
        
        public void SetSettings(UnknownResourceSettings unknownResource)
        {
            _iconAdapter.SetIcon(_imageFactory.GetSimpleIconHolder());
            // Unknown resources reuse the unknown booster sprite, tinted with the resource's own
            // color.
            _iconAdapter.SetSprite(_imageFactory.GetBoosterIcon("boosterUnknown"));
            _iconAdapter.SetColor(unknownResource.Color);
            SetName(_localizer.Convert(unknownResource.Name));
            SetCount(unknownResource.Range);
            SetBorderColor(ColorByRare(RareType.Common));
            EnableRareEffect(false);
            OnGameResourceSet();
        }

        /// <summary>
        /// Hook called last, after icon, name, amount, border and rare effect are already set.
        /// </summary>
        protected virtual void OnGameResourceSet()
        {
        }
        
        protected void EnableRareEffect(bool enable)
        {
            if (_rareEffect == null)
                return;
            _rareEffect.SetActive(enable);
        }

        private void SetName(string itemName)
        {
            if (_name == null)
                return;
            _name.text = itemName;
        }
        
        protected void SetBorderColor(Color color)
        {
            if (_border == null)
                return;
            _border.color = color;
        }

        private void SetCount(GameResources.CountRange count)
        {
            // A range of 5..5 shows "5"; a range of 3..7 uses the localized amount-range text with
            // 3 and 7.
            if (count.Min == count.Max)
            {
                _amount.text = count.Min.ToString();
                return;
            }
            _amount.text = _localizer.Convert("%AMOUNT_RANGE%", count.Min, count.Max);
        }
    }
}

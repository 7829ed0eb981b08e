/*
 * Drives a hex button on the campaign map that is bound to one settings object of type T and to
 * one action data record. Init sets the campaign and the settings, which loads the icon, and
 * places the hex at the settings' column and row. FetchData then picks the matching action by id,
 * and assigning Data reruns OnStateChanged, which tweens the hex highlight and the content image
 * colour. Subclasses change the look through IsHexHighlighted, IsContentImageFullColored,
 * OverrideHexColor and the icon id properties.
 */
using System.Collections.Generic;
using System.Linq;
using Campaign;
using Campaign.Data;
using Campaign.Settings;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Campaigns.UI
{
    public abstract class AbstractCampaignActionButton<T> : AbstractCampaignActionButton where T : CampaignHexSettings
    {
        [Inject(Optional = true)]
        protected CampaignService _campaignService;

        [SerializeField]
        private Image _hexImage;

        [SerializeField]
        private Image _contentImage;

        [SerializeField]
        private T _settings;
        
        [Inject]
        private ImageFactory _imageFactory;

        protected Image HexImage => _hexImage;
        protected Image ContentImage => _contentImage;
        /// <summary>
        /// Falls back to DefaultIconId when Settings is null or its IconId is null or empty.
        /// </summary>
        protected virtual string IconId => string.IsNullOrEmpty(Settings?.IconId) ? DefaultIconId : Settings.IconId;
        protected virtual string DefaultIconId { get; } = string.Empty;

        public T Settings
        {
            get => _settings;
            private set
            {
                _settings = value;
                OnSettingsChanged();
            }
        }

        private CampaignActionData _data;
        public CampaignActionData Data
        {
            get => _data;
            set
            {
                _data = value;
                OnStateChanged();
            }
        }

        public bool IsAvailable => Data.State == CampaignActionState.Available;

        public override void FetchData(IEnumerable<CampaignActionData> actions)
        {
            // Settings must already be set, since its Id is read here. When no action matches, a
            // placeholder in the Unavailable state is built, so Data is never null after this
            // call.
            var action = actions.FirstOrDefault(x => x.Id == Settings.Id);
            if (action == null)
            {
                Data = new CampaignActionData
                {
                    Id = Settings.Id,
                    State = CampaignActionState.Unavailable
                };
            }
            else
            {
                Data = action;
            }
        }
        
        protected virtual void Awake()
        {
            // GetComponentInChildren also searches this object itself, so the first Image in the
            // hierarchy becomes the hex image and replaces any serialized value.
            _hexImage = GetComponentInChildren<Image>();
            if (_contentImage == null)
            {
                // When no content image was assigned, the last Image in hierarchy order is used.
                _contentImage = GetComponentsInChildren<Image>().Last();
            }
        }

        protected virtual void OnSettingsChanged()
        {
            UpdateContentImage();
        }

        protected override void OnStateChanged(float time = 0.4f)
        {
            // Stops any running colour tween so that a new state does not fight an older
            // animation.
            DOTween.Kill(ContentImage);

            if (IsHexHighlighted())
            {
                if (!OverrideHexColor())
                {
                    Hex.Highlight();
                }
            }
            else
            {
                Hex.Lowlight();
            }
            // The colour fades linearly over time, which defaults to 0.4 seconds.
            ContentImage.DOColor(IsContentImageFullColored() ? Hex.FullColor : Hex.HalfColor, time).SetEase(Ease.Linear).Play();
        }

        protected virtual bool OverrideHexColor()
        {
            return false;
        }

        protected virtual bool IsHexHighlighted()
        {
            // Any state other than Unavailable counts as highlighted, but only while the campaign
            // itself is available.
            return Campaign.IsAvailable && Data.State != CampaignActionState.Unavailable;
        }

        protected virtual bool IsContentImageFullColored()
        {
            return Campaign.IsAvailable && IsAvailable;
        }

        public void Init(Campaign.Campaign campaign, T settings)
        {
            Campaign = campaign;
            // The Settings setter calls OnSettingsChanged, so the icon is refreshed here before
            // the hex coordinates are set.
            Settings = settings;
            Hex.SetCoords(settings.Column, settings.Row);
        }

        public virtual void UpdateContentImage()
        {
            if (Settings == null || ContentImage == null || string.IsNullOrEmpty(IconId))
            {
                return;
            }
            
            var sprite = _imageFactory.GetSprite(IconId);
            if (sprite != null)
            {
                // Writes the resolved id back to the settings, so a fallback icon is stored only
                // when its sprite was found.
                Settings.IconId = IconId;
                ContentImage.sprite = sprite;
            }
        }
    }
}

/*
 * Shows a connector hex that tracks one mission and can show a lock icon. Its rotation is stored
 * in the settings as steps of 60 degrees. It turns the hex image's parent while keeping the lock
 * icon upright. Its colours depend on whether the campaign service reports the mission as
 * completed or available.
 */
using Campaign;
using Campaign.Settings;
using DG.Tweening;
using UnityEngine;

namespace Campaigns.UI
{
    public class CampaignConnectorView : AbstractCampaignActionButton<CampaignConnectorSettings>
    {
        protected override string DefaultIconId { get; } = "lock_small";

        /// <summary>
        /// Hides the base IsAvailable and asks the service about the mission instead of reading
        /// Data.State.
        /// </summary>
        public bool IsAvailable => _campaignService.IsMissionAvailable(Campaign.Settings.Id, Settings.MissionId);

        public int Rotation
        {
            get => Settings?.Rotation ?? 0;
            set
            {
                if (Settings != null && HexImage != null)
                {
                    // Each step is 60 degrees, so a value of 2 turns the parent 120 degrees about
                    // z.
                    HexImage.GetComponent<Transform>().parent.localRotation = Quaternion.Euler(0f, 0f, 60 * value);
                    // Setting the world rotation to identity cancels the parent's turn, so the
                    // lock icon stays upright.
                    ContentImage.GetComponent<Transform>().parent.rotation = Quaternion.identity;
                    Settings.Rotation = value;
                }
            }
        }

        /// <summary>
        /// Lowering the value gives a negative z angle, which turns the connector clockwise by one
        /// step.
        /// </summary>
        public void RotateRight() => Rotation--;

        public void RotateLeft() => Rotation++;

        protected override void OnSettingsChanged()
        {
            base.OnSettingsChanged();
            // Reapplies the stored rotation to the transforms after new settings arrive.
            Rotation = Rotation;
        }
        
        protected override void OnStateChanged(float time = 0.4f)
        {
            if (ContentImage == null)
            {
                return;
            }
            
            if (!Settings.WithLock)
            {
                // Without a lock the icon is hidden, and only the hex image is tinted below.
                ContentImage.enabled = false;
            }

            DOTween.Kill(ContentImage);
            DOTween.Kill(HexImage);
            
            HexImage.DOColor(IsHexHighlighted() ? Hex.FullColor : Hex.HalfColor, time).SetEase(Ease.Linear).Play();
            if (Settings.WithLock)
            {
                ContentImage.DOColor(IsContentImageFullColored() ? Hex.FullColor : Hex.ZeroColor, time).SetEase(Ease.Linear).Play();
            }
        }

        protected override bool IsHexHighlighted()
        {
            var isCompleted = _campaignService.IsMissionCompleted(Campaign.Settings.Id, Settings.MissionId);
            // && binds tighter than ||, so the hex lights when the mission is completed, or when
            // it has a lock and is available.
            return Campaign.IsAvailable && (isCompleted || Settings.WithLock && IsAvailable);
        }

        protected override bool IsContentImageFullColored()
        {
            // Overridden so that IsAvailable here means the mission query, not the base class's
            // Data.State check.
            return Campaign.IsAvailable && IsAvailable;
        }

        public override void UpdateContentImage()
        {
            base.UpdateContentImage();
            if (ContentImage != null)
            {
                // Resizes the icon to the new sprite's native pixel size.
                ContentImage.SetNativeSize();
            }
        }
    }
}

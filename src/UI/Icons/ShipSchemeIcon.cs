/*
 * Icon variant for ship schemes. Setting a sprite also tints it with IconAltColor from the ship
 * visual settings. SetColor is empty, so callers cannot change that tint. SetShipEnabled toggles
 * the image.
 */
using UI.Controls.Base;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace UI.Icons
{
	public class ShipSchemeIcon : AbstractIcon
	{
		[SerializeField] private Image _shipIcon;

		[Inject] private readonly Settings _settings;

		#region AbstractIcon

		public override bool RaycastTarget
		{
			get => _shipIcon.raycastTarget;
			set => _shipIcon.raycastTarget = value;
		}

		public override void SetSprite(Sprite shipSprite)
		{
			_shipIcon.sprite = shipSprite;
			_shipIcon.color = _settings.VisualSettings.Ship.IconAltColor;
		}

		public override void SetColor(Color color)
		{
		}

		#endregion

		public void SetShipEnabled(bool enable)
		{
			_shipIcon.enabled = enable;
		}
	}
}

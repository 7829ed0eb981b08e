/*
 * Shows a rate badge by writing a localized label and a border color, taken from a serialized list
 * that pairs rate types with colors. If no list entry matches the type, the root is hidden;
 * RateType.None also hides it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Data.Purchases;
using UnityEngine;
using UnityEngine.UI;
using Utils.Localization;
using Zenject;

namespace UI.Shop
{
	public class RatePanel : MonoBehaviour
	{
		[SerializeField] private Text _rateType;
		[SerializeField] private Image _borders;
		[SerializeField] private GameObject _root;
		[SerializeField] private List<PurchaseRateGraphics> _rateGraphics;

		[Inject] private Localizer _localizer;

		public void SetRateType(RateType rateType)
		{
			// The first entry with a matching type wins, so a later duplicate entry for the same
			// type is never used.
			var graphics = _rateGraphics.FirstOrDefault(x => x.RateType == rateType);

			if (graphics == null)
			{
				_root.SetActive(false);
				return;
			}

			switch (rateType)
			{
				case RateType.None:
					_root.SetActive(false);
					_borders.color = graphics.BordersColor;
					break;
				case RateType.BestPrice:
					_rateType.text = _localizer.Convert("%BEST_PRICE%");
					_borders.color = graphics.BordersColor;
					break;
				case RateType.Popular:
					_rateType.text = _localizer.Convert("%POPULAR%");
					_borders.color = graphics.BordersColor;
					break;
				case RateType.SpecialProduct:
					_rateType.text = _localizer.Convert("%SPECIAL_PRODUCT%");
					_borders.color = graphics.BordersColor;
					break;
				// Any other type leaves the previous label and border color in place.
				default:
					break;
			}
		}

		/// <summary>
		/// Pairs a rate type with a border color so the pairing can be edited in the inspector.
		/// </summary>
		[Serializable]
		private class PurchaseRateGraphics
		{
			[SerializeField] public RateType RateType;
			[SerializeField] public Color BordersColor;
		}
	}
}

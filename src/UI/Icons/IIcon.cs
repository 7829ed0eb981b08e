/*
 * Contract for an icon exposing its RectTransform and raycast flag, with sprite, colour, show and
 * hide.
 */
using UnityEngine;

namespace UI.Icons
{
	public interface IIcon
	{
		RectTransform Transform { get; }
		bool RaycastTarget { get; set; }

		void SetSprite(Sprite sprite);
		void SetColor(Color color);

		void Show();
		void Hide();
	}
}

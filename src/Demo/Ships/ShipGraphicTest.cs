/*
 * Shows the given sprite on the serialized renderer and puts the normal map into its material's
 * _BumpMap texture slot.
 */
using UnityEngine;

namespace Demo.Ships
{
	public class ShipGraphicTest : MonoBehaviour
	{
		[SerializeField] private SpriteRenderer _spriteRenderer;

		public void LoadGraphics(Sprite sprite, Texture2D normal)
		{
			_spriteRenderer.sprite = sprite;
			_spriteRenderer.material.SetTexture("_BumpMap", normal);
		}
	}
}

/*
 * Caches every child SpriteRenderer, inactive ones included, in Awake; before Awake GetSprites
 * returns an empty array.
 */
using UnityEngine;

namespace ShipBuilding
{
	public class ShipMod : MonoBehaviour
	{
		private SpriteRenderer[] _sprites = new SpriteRenderer[0];

		private void Awake()
		{
			_sprites = GetComponentsInChildren<SpriteRenderer>(true);
		}

		internal SpriteRenderer[] GetSprites()
		{
			return _sprites;
		}
	}
}

/*
 * Maps a coordinates type to its display color and localization key.
 */
using UnityEngine;

namespace GalaxyExploration
{
	[System.Serializable]
	public class GalaxyCoordinatesTypeSettings
	{
		public GalacticCoordinatesType Type;
		public Color Color;
		public string LocalizationKey;
	}
}

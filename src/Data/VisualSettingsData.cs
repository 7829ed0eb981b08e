/*
 * Visual settings grouped per UI area and read from JSON, with default colors that apply when the
 * data omits a key. The defaults are given as byte Color32 values and converted implicitly to
 * Unity's float Color, so each channel becomes value/255. Example: (3, 173, 146, 255) becomes
 * about (0.012, 0.678, 0.573, 1).
 */
using Newtonsoft.Json;
using UnityEngine;

namespace Data
{
	[System.Serializable]
	public class VisualSettings
	{
		[JsonProperty("ship")]
		public ShipVisualSettings Ship = new ShipVisualSettings();
		[JsonProperty("scheme")]
		public SchemeVisualSettings Scheme = new SchemeVisualSettings();
		[JsonProperty("button")]
		public ButtonVisualSettings Button = new ButtonVisualSettings();
		[JsonProperty("reroll")]
		public RerollVisualSettings Reroll = new RerollVisualSettings();
	}

	[System.Serializable]
	public class ShipVisualSettings
	{
		[JsonProperty("nameColor")]
		public Color NameColor = new Color32(255, 255, 255, 255);
		[JsonProperty("classColor")]
		public Color ClassColor = new Color32(3, 173, 146, 255);
		[JsonProperty("specialColor")]
		public Color SpecialColor = new Color32(249, 255, 150, 255);

		[JsonProperty("iconMainColor")]
		public Color IconMainColor = new Color32(40, 242, 207, 255);
		[JsonProperty("iconAltColor")]
		public Color IconAltColor = new Color32(2, 164, 179, 255);

		[JsonProperty("friendGlowColor")]
		public Color FriendGlowColor = new Color32(0, 188, 225, 255);
		[JsonProperty("enemyGlowColor")]
		public Color EnemyGlowColor = new Color32(199, 0, 0, 255);
	}

	[System.Serializable]
	public class SchemeVisualSettings
	{
		[JsonProperty("mainColor")]
		public Color MainColor = new Color32(25, 122, 161, 255);

		/// <summary>
		/// Colors for scheme counts that meet or fall short of what is required, as reported by
		/// SchemeResearchState.IsEnough.
		/// </summary>
		[JsonProperty("enoughColor")]
		public Color EnoughColor = new Color32(42, 230, 73, 255);

		[JsonProperty("notEnoughColor")]
		public Color NotEnoughColor = new Color32(250, 73, 42, 255);
	}
}

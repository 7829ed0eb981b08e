/*
 * Ship grid and stat record with mostly terse field names bound directly by Newtonsoft.Json. Only
 * the last five fields use JsonProperty keys. Width w and height h default to 1, and g holds the
 * grid's module types as an array.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Data
{
	public class ShipGridData
	{
		public string name;
		public int v;
		public int w = 1;
		public int h = 1;
		public ModuleTypes[] g;
		public List<ModData> mData = new List<ModData>();
		public string sname;
		public int ssc;
		public float ms;
		public float ts;
		public int cst;
		public int lr;
		public int rt;
		public int t;
		public int mir;
		public int mxr;
		public int xp;
		public int rm;
		public int rc;
		public int hc;
		public int hrm;
		public int rrc;
		public float hrc;
		public float rpc;
		public int d;
		public int sa;
		public int sd;
		public int ffae;
		
		[JsonProperty("vis")]
		public int ShipVisibility;
		
		[JsonProperty("wsr")]
		public int WinStreakReward;

		[JsonProperty("smm")]
		public float SupportModPriceMultiplier;

		[JsonProperty("c")]
		public int Class;

		[JsonProperty("sch")]
		public long SchemeCost;
	}
}

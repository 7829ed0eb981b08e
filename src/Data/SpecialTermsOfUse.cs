/*
 * Settings for a special category, and the texts of a terms-of-use dialog, both read from JSON.
 * MinLevel defaults to 10 when the key is absent.
 */
using System;
using Newtonsoft.Json;

namespace Data
{
	[Serializable]
	public class SpecialCategorySettings
	{
		[JsonProperty("first")]
		public bool ShowFirst;
		
		[JsonProperty("minLevel")] 
		public int MinLevel = 10;
	}
	
	[Serializable]
	public class TermsOfUse
	{
		[JsonProperty("Title")]
		public string Title;
		[JsonProperty("Message")]
		public string Message;
		[JsonProperty("Confirm")]
		public string ConfirmText;
		[JsonProperty("Show")]
		public string ShowMeText;
	}
}

/*
 * Friend record read from JSON with snake_case keys. Its setters and the two online flags are
 * private, so values come only from deserialization.
 */
using System;
using Newtonsoft.Json;

namespace Data 
{
	[Serializable]
	public class FriendVKData 
	{
		[JsonProperty("id")]
		public string Id { get; private set; }

		[JsonProperty("first_name")] 
		public string FirstName { get; private set; }

		[JsonProperty("last_name")] 
		public string LastName { get; private set; }

		[JsonProperty("nickname")]
		public string Nickname { get; private set; }
		
		[JsonProperty("online")] 
		private bool _online;
		
		[JsonProperty("online_mobile")]
		private bool _onlineMobile;

		public string GetFullName()
		{
			return FirstName + " " + LastName;
		}

		/// <summary>
		/// True if either flag is set.
		/// </summary>
		[JsonIgnore] public bool Online => _online || _onlineMobile;
	}
}

/*
 * Holds the identifiers of a login attempt (device id, game service type and id, social type and
 * token, player id, conflict resolve code) and turns them into the string parameters sent to the
 * server. ToDictionary uses AuthResult.ConflictNotResolved as the "unset" value of the resolve
 * code. Equals and GetHashCode compare the six identity fields, so two instances built from the
 * same account data count as equal whatever their resolve code.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Server
{
	public class AuthParams
	{
		/// <summary>
		/// Dictionary keys written by ToDictionary; renaming one changes the parameter name the
		/// server receives.
		/// </summary>
		private const string DeviceIdParam = "deviceId";
		private const string GameServiceTypeParam = "gameServiceType";
		private const string GameServiceIdParam = "gameServiceId";
		private const string SocialTypeParam = "socialType";
		private const string SocialTokenParam = "socialToken";
		private const string ConflictResolveCodeParam = "conflictResolveCode";
		private const string PlayerIdParam = "playerId";

		public string DeviceId;
		public GameServiceType GameServiceType;
		public string GameServiceId;
		public SocialType SocialType;
		public string SocialToken;
		public string PlayerId;
		public int ConflictResolveCode;

		/// <summary>
		/// Null strings, None enums and a zero resolve code are skipped, so the server never gets
		/// empty or default values.
		/// </summary>
		public Dictionary<string, string> ToDictionary()
		{
			// Only null counts as unset for the string fields, so an empty string is still sent.
			Dictionary<string, string> dictionary = new Dictionary<string, string>();
			if (DeviceId != null)
			{
				dictionary[DeviceIdParam] = DeviceId;
			}

			if (GameServiceType != GameServiceType.None)
			{
				// Enums go out by their member name through ToString, not as numbers.
				dictionary[GameServiceTypeParam] = GameServiceType.ToString();
			}

			if (GameServiceId != null)
			{
				dictionary[GameServiceIdParam] = GameServiceId;
			}

			if (SocialType != SocialType.None)
			{
				dictionary[SocialTypeParam] = SocialType.ToString();
			}

			if (SocialToken != null)
			{
				dictionary[SocialTokenParam] = SocialToken;
			}

			if (PlayerId != null)
			{
				dictionary[PlayerIdParam] = PlayerId;
			}

			// Example: ConflictResolveCode 2 (AuthResult.GameServiceAccountResolveCode) adds
			// "conflictResolveCode" = "2"; the default 0 adds nothing.
			if (ConflictResolveCode != AuthResult.ConflictNotResolved)
			{
				dictionary[ConflictResolveCodeParam] = ConflictResolveCode.ToString();
			}

			return dictionary;
		}

		public override bool Equals(object obj)
		{
			// For null or a non-AuthParams object this falls back to base.Equals, which is
			// reference equality, so null gives false.
			AuthParams other = obj as AuthParams;
			if (other == null)
			{
				return base.Equals(obj);
			}
			return Equals(other);
		}

		private bool Equals(AuthParams other)
		{
			// Logs one true/false per compared field, not the values, on every typed comparison.
			Debug.Log($"DeviceId {string.Equals(DeviceId, other.DeviceId)} " +
			          $"&& GameServiceType {GameServiceType == other.GameServiceType}" +
			          $"&& GameServiceId {string.Equals(GameServiceId, other.GameServiceId)} " +
			          $"&& SocialType {SocialType == other.SocialType}" +
			          $"&& SocialToken {string.Equals(SocialToken, other.SocialToken)} " +
			          $"&& PlayerId {string.Equals(PlayerId, other.PlayerId)}");
			// ConflictResolveCode takes no part here, and GetHashCode leaves it out too, which
			// keeps equal instances on equal hashes.
			return string.Equals(DeviceId, other.DeviceId) &&
				GameServiceType == other.GameServiceType &&
				string.Equals(GameServiceId, other.GameServiceId) &&
				SocialType == other.SocialType &&
				string.Equals(SocialToken, other.SocialToken) &&
				string.Equals(PlayerId, other.PlayerId);
		}

		public override int GetHashCode()
		{
			unchecked
			{
				// unchecked lets the multiply by 397 wrap on overflow instead of throwing; a null
				// string adds 0. All hashed fields are public and mutable, so changing one after
				// the instance is used as a dictionary or set key makes it unfindable.
				int hashCode = DeviceId != null ? DeviceId.GetHashCode() : 0;
				hashCode = (hashCode * 397) ^ (int)GameServiceType;
				hashCode = (hashCode * 397) ^ (GameServiceId != null ? GameServiceId.GetHashCode() : 0);
				hashCode = (hashCode * 397) ^ (int)SocialType;
				hashCode = (hashCode * 397) ^ (SocialToken != null ? SocialToken.GetHashCode() : 0);
				hashCode = (hashCode * 397) ^ (PlayerId != null ? PlayerId.GetHashCode() : 0);
				return hashCode;
			}
		}

		public override string ToString()
		{
			// base.ToString supplies the type name ahead of the field list.
			return base.ToString() +
			       $"(ConflictResolveCode {ConflictResolveCode}, DeviceId {DeviceId}, " +
			       $"GameServiceType {GameServiceType}, GameServiceId {GameServiceId}, " +
			       $"SocialType {SocialType}, SocialToken {SocialToken}, PlayerId {PlayerId})";
		}
	}
}

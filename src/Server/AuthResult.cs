/*
 * Shapes the server's login answer: whether it succeeded or hit a conflict, the players involved,
 * and integer codes for conflict kind and follow-up action. Conflict codes are negative, resolve
 * codes positive, with 0 meaning not resolved; the resolve codes are what AuthParams sends back.
 */
using Newtonsoft.Json;

namespace Server
{
	[System.Serializable]
	public class AuthResult
	{
		public const int DeviceAndGameServiceConflict = -1;
		public const int SocialAndGameServiceConflict = -2;
		public const int PlayerIdAndGameServiceConflict = -3;
		public const int SocialAndPlayerIdConflict = -4;

		public const int ConflictNotResolved = 0;
		public const int DeviceOrSocialResolveCode = 1;
		public const int GameServiceAccountResolveCode = 2;

		/// <summary>
		/// Shares the value 0 with ConflictNotResolved but belongs to ActionOnSuccessCode, a
		/// separate field.
		/// </summary>
		public const int OnSuccessInaction = 0;
		public const int OnSuccessGameServiceLogout = 1;

		public const string AuthResultKey = "authResult";

		public enum State
		{
			/// <summary>
			/// Success is 0 and Conflict is 1 by declaration order.
			/// </summary>
			Success, Conflict
		}

		[JsonProperty("state")]
		public State AuthState;
		[JsonProperty("firstMatchPlayer")]
		public PlayerInfo FirstMatchPlayer;
		[JsonProperty("conflictPlayer")]
		public PlayerInfo ConflictPlayer;
		[JsonProperty("conflictCode")]
		public int ConflictCode;
		[JsonProperty("actionOnSuccessCode")]
		public int ActionOnSuccessCode;
	}
}

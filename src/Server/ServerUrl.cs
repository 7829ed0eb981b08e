/*
 * Base server addresses, built by joining a version prefix to each host. Current is the one
 * BaseRequest.Url prefixes to every request suffix, so changing it redirects every call.
 */
using System.Collections.Generic;

namespace Server
{
	public static class ServerUrl
	{
		private const string ServerVersion = "2-0";

		private const string LocalUrl = "http://localhost:8888";
		private const string DevUrl = "https://" + ServerVersion + "-dot-game-dev.example";
		private const string ProdUrl = "https://" + ServerVersion + "-dot-game-production.example";
		private const string BetaUrl = "https://" + ServerVersion + "-dot-game-beta.example";

		public const string Current = ProdUrl;
		/// <summary>
		/// Unlike the others this one ends with a slash.
		/// </summary>
		public const string Default = "https://game-production.example/";

		private static readonly Dictionary<ServerType, string> ServerPaths = new Dictionary<ServerType, string>
		{
			{ServerType.Local, LocalUrl},
			{ServerType.Development, DevUrl},
			{ServerType.Production, ProdUrl},
			{ServerType.Beta, BetaUrl},
			{ServerType.Default, Default},
		};
	}
}

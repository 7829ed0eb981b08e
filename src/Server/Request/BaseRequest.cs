/*
 * Base for every server call: a subclass supplies the URL suffix and parameters and handles the
 * raw result or error. BaseRequest<T> deserializes the raw text into a typed response before
 * handing it on. Retry count, compression and loading-popup flags are virtual properties a
 * subclass overrides.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Extensions;
using Serializer;

namespace Server.Request
{
	public abstract class BaseRequest
	{
		protected const string SlotParam = "slot";
		protected const string ShipTrialIdParam = "shipTrialId";

		public abstract string UrlExtension { get; }
		public int RetriesLeft { get; set; }

		public abstract void OnComplete(string result);
		public abstract void OnError(string error);

		public virtual bool NeedsLoadingPopup
		{
			get { return false; }
		}

		protected virtual int Retries
		{
			get { return 0; }
		}

		public virtual bool CompressRequest
		{
			get { return false; }
		}

		public virtual bool CompressResponse
		{
			get { return false; }
		}

		/// <summary>
		/// Only a request with zero retries accepts an empty response.
		/// </summary>
		public bool AllowEmptyResponse
		{
			get { return Retries == 0; }
		}

		protected TrackerManager TrackerManager { get { return BehaviourSingleton<TrackerManager>.Instance; } }

		public virtual bool LogResponse { get; protected set; } = true;

		protected Dictionary<string, string> Parameters { get; } = new Dictionary<string, string>();

		/// <summary>
		/// Reset reads the virtual Retries from here, before a derived constructor runs, so an
		/// override must not depend on fields that constructor sets.
		/// </summary>
		protected BaseRequest()
		{
			Reset();
		}

		public virtual string Url
		{
			// Current has no trailing slash, so this yields exactly one separator.
			get { return ServerUrl.Current + "/" + UrlExtension; }
		}

		public IDictionary<string, string> GetParameters()
		{
			// Returns a copy, so callers cannot alter the request's own parameters.
			return new Dictionary<string, string>(Parameters);
		}

		public virtual void AddParameters(IDictionary<string, string> input)
		{
			foreach (KeyValuePair<string, string> kvp in input)
			{
				// Overwrites an existing key rather than throwing.
				Parameters[kvp.Key] = kvp.Value;
			}
		}

		public void Reset()
		{
			RetriesLeft = Retries;
		}

		protected static Dictionary<string, string> DeserializeDictionary(string str)
		{
			return CustomSerializer.Deserialize<Dictionary<string, string>>(str);
		}

		protected static T Deserialize<T>(string str)
		{
			return CustomSerializer.Deserialize<T>(str);
		}

		protected static string Serialize(object obj)
		{
			return CustomSerializer.Serialize(obj);
		}

		protected string this[string key]
		{
			// Throws KeyNotFoundException when the key has not been set.
			get { return Parameters[key]; }
			set { Parameters[key] = value; }
		}
	}

	public abstract class BaseRequest<T> : BaseRequest where T : Response.IResponse
	{
		public sealed override void OnComplete(string result)
		{
			T response;
			try
			{
				// On a parse failure the type name and raw text are logged and the exception
				// rethrown, so the typed OnComplete is not called.
				response = Deserialize<T>(result);
			}
			catch (Exception)
			{
				StringBuilder builder = new StringBuilder();
				builder.AppendLine(GetType().GetRealTypeName() + ": can't parse response!");
				builder.AppendLine("Raw response: " + result);
				UnityEngine.Debug.LogError(builder.ToString());
				throw;
			}
			OnComplete(response);
		}

		/// <summary>
		/// Errors are ignored unless a subclass overrides this.
		/// </summary>
		public override void OnError(string error)
		{
		}

		protected abstract void OnComplete(T response);
	}
}

/*
 * State for starter packs. StarterPackData records one bundle's state, expiry, start time and
 * chest timings. StarterPacksData owns the list of these and offers lookups, bulk replacement and
 * read-only views. Properties are set only in the constructor, through SetState, or by JSON
 * through private setters. FakePackSizeLeft is marked JsonIgnore, so it is neither saved nor
 * loaded.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Server.Response;
using UnityEngine;

namespace Data.SpecialOffer
{
	public class StarterPackData
	{
		[JsonProperty("bundleId")]
		public string BundleId { get; private set; }

		[JsonProperty("state")]
		public StarterPackState State { get; private set; }

		[JsonProperty("expiredTime")] 
		public long ExpiredTime { get; private set; }

		[JsonProperty("timeOfStart")]
		public long TimeOfStart { get; private set; }

		[JsonProperty("chestExpiredTime")]
		public long ChestExpiredTime { get; private set; }

		[JsonProperty("chestRestorationExpiredTime")]
		public long ChestRestorationExpiredTime { get; private set; }

		[JsonProperty("chestOpened")]
		public bool ChestOpened { get; private set; }

		[JsonIgnore]
		public int FakePackSizeLeft;

		public StarterPackData(string bundleId, long expiredTime, StarterPackState state, long chestRestorationExpiredTime, bool chestOpened, long chestExpiredTime, long timeOfStart)
		{
			BundleId = bundleId;

			ExpiredTime = expiredTime;
			State = state;
			ChestRestorationExpiredTime = chestRestorationExpiredTime;

			ChestOpened = chestOpened;
			ChestExpiredTime = chestExpiredTime;
			
			TimeOfStart = timeOfStart;
		}

		/// <summary>
		/// Any target state may be set except Unavailable, which throws.
		/// </summary>
		public void SetState(StarterPackState state)
		{
			if (state == StarterPackState.Unavailable)
			{
				throw new System.Exception($"Starter pack {BundleId} is unavailable. Can't change state to {state}");
			}

			State = state;
		}

		/// <summary>
		/// Equality and the hash use only BundleId, State and ExpiredTime. Two packs that differ
		/// only in chest fields or TimeOfStart compare equal.
		/// </summary>
		private bool Equals(StarterPackData other)
		{
			return string.Equals(BundleId, other.BundleId) && State == other.State && ExpiredTime.Equals(other.ExpiredTime);
		}

		public override bool Equals(object obj)
		{
			if (ReferenceEquals(null, obj)) return false;
			if (ReferenceEquals(this, obj)) return true;
			if (obj.GetType() != GetType()) return false;
			return Equals((StarterPackData) obj);
		}

		public override int GetHashCode()
		{
			unchecked
			{
				int hashCode = (BundleId != null ? BundleId.GetHashCode() : 0);
				hashCode = (hashCode * 397) ^ (int) State;
				hashCode = (hashCode * 397) ^ ExpiredTime.GetHashCode();
				return hashCode;
			}
		}

		public override string ToString()
		{
			return $"{nameof(BundleId)}: {BundleId}, {nameof(State)}: {State}, {nameof(ExpiredTime)}: {ExpiredTime}";
		}
	}

	/// <summary>
	/// JSON fills the private list directly through its JsonProperty.
	/// </summary>
	public class StarterPacksData
	{
		[JsonProperty("starterPacks")]
		private readonly List<StarterPackData> _starterPacks;

		/// <summary>
		/// Returns the live list typed as read-only, so later changes show through it.
		/// </summary>
		public IReadOnlyList<StarterPackData> GetList()
		{
			return _starterPacks;
		}

		/// <summary>
		/// Copies the given sequence into a new list. Null gives an empty list.
		/// </summary>
		public StarterPacksData(IEnumerable<StarterPackData> starterPacks = null)
		{
			_starterPacks = starterPacks?.ToList() ?? new List<StarterPackData>();
		}

		public bool Any(System.Func<StarterPackData, bool> predicate)
		{
			return _starterPacks.Any(predicate);
		}

		/// <summary>
		/// Replaces the contents in place, so the same list instance is kept. Passing a sequence
		/// backed by this list empties it, because Clear runs first. A null argument makes AddRange
		/// throw after the list is already cleared.
		/// </summary>
		public void SetData(IEnumerable<StarterPackData> starterPacksData)
		{
			_starterPacks.Clear();
			_starterPacks.AddRange(starterPacksData);
		}

		public StarterPackData GetData(string id)
		{
			return _starterPacks.FirstOrDefault(x => x.BundleId == id);
		}

		public IEnumerable<StarterPackData> GetReadOnlyData()
		{
			return _starterPacks.AsReadOnly();
		}

		/// <summary>
		/// Compares element by element in order, using a counter advanced inside the lambda. All
		/// stops at the first mismatch, and the count check runs first so the index stays in range.
		/// </summary>
		private bool Equals(StarterPacksData other)
		{
			if (_starterPacks.Count != other._starterPacks.Count) return false;
			int index = 0;
			return _starterPacks.All(x => x.Equals(other._starterPacks[index++]));
		}

		public override bool Equals(object obj)
		{
			if (ReferenceEquals(null, obj)) return false;
			if (ReferenceEquals(this, obj)) return true;
			if (obj.GetType() != GetType()) return false;
			return Equals((StarterPacksData) obj);
		}

		public override int GetHashCode()
		{
			return (_starterPacks != null ? _starterPacks.GetHashCode() : 0);
		}

		public override string ToString()
		{
			return "_starterPacks: " + string.Join(";", _starterPacks.Select(x => x.ToString()).ToArray());
		}
	}
}

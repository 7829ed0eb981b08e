/*
 * Immutable record of an id, settings id and state with value equality: instances holding the same
 * three values compare equal and hash alike.
 */
using System;
using Newtonsoft.Json;

namespace GalaxyExploration
{
	public class GalacticCoordinatesData : IEquatable<GalacticCoordinatesData>
	{
		[JsonProperty("id")]
		public readonly long Id;

		[JsonProperty("sid")]
		public readonly string SettingsId;

		[JsonProperty("s")]
		public readonly GalaxyCoordinatesState State;

		public GalacticCoordinatesData() { }

		public GalacticCoordinatesData(long id, string settingsId, GalaxyCoordinatesState state)
		{
			Id = id;
			SettingsId = settingsId;
			State = state;
		}

		public bool Equals(GalacticCoordinatesData other)
		{
			if (ReferenceEquals(null, other))
			{
				return false;
			}

			if (ReferenceEquals(this, other))
			{
				return true;
			}

			return Id == other.Id && string.Equals(SettingsId, other.SettingsId) && State == other.State;
		}

		public override bool Equals(object obj)
		{
			if (obj is null)
			{
				return false;
			}

			if (ReferenceEquals(this, obj))
			{
				return true;
			}

			// Requires the exact runtime type, so a subclass instance never equals a base instance
			// even when all three fields match.
			return obj.GetType() == GetType() && Equals((GalacticCoordinatesData)obj);
		}

		public override int GetHashCode()
		{
			unchecked
			{
				var hashCode = Id.GetHashCode();
				// The 397 multiplier mixes each field into the hash, and a null SettingsId adds 0,
				// which matches string.Equals treating two nulls as equal.
				hashCode = (hashCode * 397) ^ (SettingsId != null ? SettingsId.GetHashCode() : 0);
				hashCode = (hashCode * 397) ^ (int)State;
				return hashCode;
			}
		}

		/// <summary>
		/// Goes through static object.Equals, which handles null operands before calling the
		/// override, so null == null is true and null == instance is false.
		/// </summary>
		public static bool operator ==(GalacticCoordinatesData left, GalacticCoordinatesData right) => Equals(left, right);

		public static bool operator !=(GalacticCoordinatesData left, GalacticCoordinatesData right) => !Equals(left, right);
	}
}

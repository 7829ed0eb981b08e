/*
 * The player's galaxy exploration state as deserialized from JSON: purchased slot count,
 * coordinates list, scanner energy and next energy reset time. The properties have private
 * setters, so their values come from deserialization. The state views filter the list again on
 * every read. The two Equals methods let a caller tell whether the coordinates part or the energy
 * part differs between two snapshots.
 */
using System.Collections.Generic;
using System.Linq;
using Extensions;
using Newtonsoft.Json;

namespace GalaxyExploration
{
	public class GalaxyExplorationData
	{
		[JsonProperty("ps")]
		public int PurchasedSlotsCount { get; private set; }
		/// <summary>
		/// This field is private but serialized under "c". Outside code reads it through
		/// Coordinates and the state-filtered views.
		/// </summary>
		[JsonProperty("c")]
		private List<GalacticCoordinatesData> _coordinates = new List<GalacticCoordinatesData>();
		[JsonProperty("se")]
		public int ScannerEnergy { get; private set; }
		[JsonProperty("rt")]
		public int NextResetTime { get; private set; }

		[JsonIgnore]
		public IReadOnlyList<GalacticCoordinatesData> Coordinates => _coordinates;

		[JsonIgnore]
		public IReadOnlyList<GalacticCoordinatesData> NormalCoordinates
		{
			// Each read runs the filter again and allocates a new list, so cache the result when
			// it is used more than once.
			get { return _coordinates.Where(coordinates => coordinates.State == GalaxyCoordinatesState.Normal).ToList(); }
		}

		[JsonIgnore]
		public IReadOnlyList<GalacticCoordinatesData> ExcessCoordinates
		{
			get { return _coordinates.Where(coordinates => coordinates.State == GalaxyCoordinatesState.Excess).ToList(); }
		}

		[JsonIgnore]
		public IReadOnlyList<GalacticCoordinatesData> PendingCoordinates
		{
			get { return _coordinates.Where(coordinates => coordinates.State == GalaxyCoordinatesState.Pending).ToList(); }
		}

		public bool CoordinatesEquals(GalaxyExplorationData other)
		{
			// Slot count is part of this check, so a slot purchase on its own also counts as a
			// coordinates difference.
			if (PurchasedSlotsCount != other.PurchasedSlotsCount)
			{
				return false;
			}

			if (ReferenceEquals(_coordinates, other._coordinates))
			{
				return true;
			}

			// Counts are compared first so the indexed lookup into other._coordinates below stays
			// in range.
			var result = _coordinates.Count == other._coordinates.Count;
			if (result == false)
			{
				return false;
			}

			// Items are compared pairwise by position using the type's != operator, so the same
			// items in a different order count as unequal.
			if (_coordinates.Where((coordinatesData, index) => coordinatesData != other._coordinates[index]).Any())
			{
				result = false;
			}

			return result;
		}

		/// <summary>
		/// Energy counts as different when either the amount or the reset time differs.
		/// </summary>
		public bool EnergyEquals(GalaxyExplorationData other)
		{
			return ScannerEnergy == other.ScannerEnergy && NextResetTime == other.NextResetTime;
		}
	}
}

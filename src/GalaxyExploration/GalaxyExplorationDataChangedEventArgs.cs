/*
 * Flags telling subscribers which part of the exploration data changed: coordinates, scanner
 * energy, or both.
 */
namespace GalaxyExploration
{
	public class GalaxyExplorationDataChangedEventArgs
	{
		public bool CoordinatesChanged { get; set; }
		public bool ScannerEnergyChanged { get; set; }
	}
}

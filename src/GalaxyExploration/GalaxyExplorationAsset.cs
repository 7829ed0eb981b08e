/*
 * Lets GalaxyExplorationSettings be created as a Unity asset from the Scriptable Objects menu,
 * through the generic AssetWrapper base.
 */
using Data;
using UnityEngine;

namespace GalaxyExploration
{
	[CreateAssetMenu(fileName = "GalaxyExplorationSettings", menuName = "Scriptable Objects/GalaxyExplorationSettings")]
	public class GalaxyExplorationAsset : AssetWrapper<GalaxyExplorationSettings> {}
}

/*
 * Unity asset that wraps VisualSettings, created from the Scriptable Objects/VisualSettings menu.
 */
using UnityEngine;

namespace Data
{
    [CreateAssetMenu(menuName = "Scriptable Objects/VisualSettings", fileName = "VisualSettings")]
    public class VisualSettingsAsset : AssetWrapper<VisualSettings>
    {
    }
}

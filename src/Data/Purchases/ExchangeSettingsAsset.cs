/*
 * Unity asset that wraps ExchangeSettings and can be created from the Scriptable
 * Objects/ExchangeSettings menu.
 */
using UnityEngine;

namespace Data.Purchases
{
    [CreateAssetMenu(menuName = "Scriptable Objects/ExchangeSettings", fileName = "ExchangeSettings")]
    public class ExchangeSettingsAsset : AssetWrapper<ExchangeSettings>
    {
    }
}

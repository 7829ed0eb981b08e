// Host (the engine's part): the values of the project's ScriptableObject assets, kept as JSON in host/Assets.
using System;
using System.IO;
using UnityEngine;

namespace Host
{
    public static class AssetData
    {
        public static void Apply(params ScriptableObject[] assets)
        {
            foreach (var asset in assets)
            {
                var file = Path.Combine(AppContext.BaseDirectory, "Assets", asset.GetType().Name + ".json");
                if (File.Exists(file))
                {
                    JsonUtility.FromJsonOverwrite(File.ReadAllText(file), asset);
                }
            }
        }
    }
}

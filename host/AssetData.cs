// Host (the engine's part): the values of the project's ScriptableObject assets, kept as JSON in host/Assets.
using System;
using System.IO;
using System.Linq;
using UnityEngine;

namespace Host
{
    public static class AssetData
    {
        public static void Apply(params ScriptableObject[] assets)
        {
            foreach (var asset in assets)
            {
                var folder = Path.Combine(AppContext.BaseDirectory, "Assets");
                if (!Directory.Exists(folder))
                {
                    continue;
                }
                // Type.json, then Type.Area.json for each area that sets some of its values.
                foreach (var file in Directory.GetFiles(folder, asset.GetType().Name + "*.json").OrderBy(f => f.Length).ThenBy(f => f))
                {
                    JsonUtility.FromJsonOverwrite(File.ReadAllText(file), asset);
                }
            }
        }
    }
}

/*
 * Resolves ship names to Resources paths and loads their sprite, normal map and graphic prefab.
 * Names map to atlas files under ShipAtlases/. Shared atlases are listed explicitly, and any other
 * name defaults to its own name plus _atlas. Both name lookups are cached in static dictionaries.
 * Sprites are found by name inside the loaded atlas, and Mk2 variants of some ships reuse the base
 * sprite name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class ShipSpriteCache
{
    private const string ShipAtlasesFolder = "ShipAtlases/";
    private const string ShipGraphicPathFormat = "ShipPrefabs/{0}Graphic";
    /// <summary>
    /// Several ships share one atlas file, e.g. Viper and Wanderer both load Viper+Wanderer_atlas.
    /// </summary>
    private static readonly Dictionary<string, string> AtlasMap = new Dictionary<string, string>
    {
        {"Viper", "Viper+Wanderer_atlas"},
        {"Wanderer", "Viper+Wanderer_atlas"},
        {"Valkyrie", "Valkyrie+Vindicator_atlas"},
        {"Vindicator", "Valkyrie+Vindicator_atlas"},
        {"Phantom", "Phantom+Rapier_atlas"},
        {"PhantomMk2", "Phantom+Rapier_atlas"},
        {"Rapier", "Phantom+Rapier_atlas"},
        {"Hawk", "Hawk+Javelin_atlas"},
        {"Javelin", "Hawk+Javelin_atlas"},
        {"Eidolon", "Eidolon+Heavy_Fighter_atlas"},
        {"EidolonMk2", "Eidolon+Heavy_Fighter_atlas"},
        {"Heavy_Fighter", "Eidolon+Heavy_Fighter_atlas"},
        {"Drone", "Drone+Small_Fighter_atlas"},
        {"Small_Fighter", "Drone+Small_Fighter_atlas"},
        {"Charger", "Charger+Dart_atlas"},
        {"Dart", "Charger+Dart_atlas"},
        {"Captain", "Captain+Crusader_atlas"},
        {"Crusader", "Captain+Crusader_atlas"},
        {"Arrow", "Arrow+Baron_atlas"},
        {"Baron", "Arrow+Baron_atlas"},
        {"ElkMk2", "Elk_atlas"},
        {"MiranMk2", "Miran_atlas"},
        {"SparrowMk2", "Sparrow_atlas"},
        {"MjollnirMk2", "MjollnirMk2_atlas"},

    };
    private static readonly Dictionary<string, string> NormalMap = new Dictionary<string, string>();
    /// <summary>
    /// Maps a ship name to its sprite name inside the atlas, e.g. PhantomMk2 looks up the sprite
    /// named Phantom in Phantom+Rapier_atlas.
    /// </summary>
    private static readonly Dictionary<string, string> NameMap = new Dictionary<string, string>
    {
        {"EidolonMk2", "Eidolon"},
        {"ElkMk2", "Elk"},
        {"MiranMk2", "Miran"},
        {"SparrowMk2", "Sparrow"},
        {"PhantomMk2", "Phantom"}
    };

    private static string GetAtlasName(string shipName)
    {
        string atlasName;
        if (AtlasMap.TryGetValue(shipName, out atlasName) == false)
        {
            // Unlisted names default to name plus _atlas and are stored for later calls, e.g. Elk
            // resolves to Elk_atlas.
            AtlasMap[shipName] = atlasName = shipName + "_atlas";
        }
        return atlasName;
    }

    private static string GetNormalName(string shipName)
    {
        string name;
        if (NormalMap.TryGetValue(shipName, out name) == false)
        {
            // The normal map name is the atlas name plus _n, so Viper and Wanderer share
            // Viper+Wanderer_atlas_n.
            NormalMap[shipName] = name = GetAtlasName(shipName) + "_n"; 
        }
        return name;
    }
    public static Sprite Load(string shipName) 
    {
        var atlasName = GetAtlasName(shipName);
        string spriteName;
        if (NameMap.TryGetValue(shipName, out spriteName) == false)
        {
            spriteName = shipName;
        }
        // LoadAll loads every sprite in the atlas and returns the first one named spriteName, or
        // null if none matches.
        return Resources.LoadAll<Sprite>(ShipAtlasesFolder + atlasName).FirstOrDefault(x => x.name == spriteName);
    }

    public static void LoadToImage(string shipName, Image image)
    {
        // Ensures the image has a PolygonImage before the sprite is set; a null result from Load
        // is assigned as is.
        if (image.GetComponent<PolygonImage>() == null)
        {
            image.gameObject.AddComponent<PolygonImage>();
        }
        var sprite = Load(shipName);
        image.sprite = sprite;
    }

    public static Texture2D LoadNormal(string shipName)
    {
        return Resources.Load<Texture2D>(ShipAtlasesFolder + GetNormalName(shipName));
    }
    
    private static string GetShipGraphicPath(string shipName)
    {
        return string.Format(ShipGraphicPathFormat, shipName);
    }
    
    public static SpriteRenderer InstantiateShipGraphic(string shipName, Transform parent)
    {
        var original = Resources.Load<SpriteRenderer>(GetShipGraphicPath(shipName));
        if (original == null)
        {
            // The message names both the ship and the formatted path, e.g.
            // ShipPrefabs/ViperGraphic.
            throw new ArgumentException("Can't load ship graphic '" + shipName + "' with path '" + GetShipGraphicPath(shipName) + "'");
        }
        return UnityEngine.Object.Instantiate(original, parent);
    }
    
    public static Vector3 GetShipGraphicScale(string shipName)
    {
        // Reads the prefab's local scale without instantiating it.
        return Resources.Load<SpriteRenderer>(GetShipGraphicPath(shipName)).transform.localScale;
    }
    
}

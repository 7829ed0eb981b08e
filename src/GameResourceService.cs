/*
 * Builds the display data for a game resource: localized name, sprite, colors, scale, rarity and
 * an optional wrapped icon. Simple currencies and experience take a localization key and a
 * per-type icon from the image factory. Boosters, galactic coordinates and ship schemes look up
 * their settings or blueprint by the resource's ItemId and override the default white colors and
 * unit scale. Rarity is matched separately against the galaxy-exploration visual settings. All
 * results are returned in an immutable struct.
 */
using System;
using System.Linq;
using Extensions;
using GalaxyExploration;
using GameResources;
using UI.Icons;
using Utils.Localization;
using Zenject;

/// <summary>
/// Immutable bundle of everything a view needs to draw one resource. WrappedIcon is null unless
/// wrapping was requested.
/// </summary>
public struct GameResourceVisualData
{
    public readonly string Name;
    public readonly UnityEngine.Sprite Icon;
    public readonly UnityEngine.Color IconColor;
    public readonly UnityEngine.Color BorderColor;
    public readonly UnityEngine.Color BackColor;
    public readonly RareType RareType;
    public readonly UnityEngine.Vector2 IconScale;
    public readonly IIcon WrappedIcon;

    public GameResourceVisualData(string name, UnityEngine.Sprite icon, UnityEngine.Color iconColor,
        UnityEngine.Color borderColor, UnityEngine.Color backColor, RareType rareType, UnityEngine.Vector2 iconScale,
        IIcon wrappedIcon)
    {
        Name = name;
        Icon = icon;
        IconColor = iconColor;
        BorderColor = borderColor;
        BackColor = backColor;
        RareType = rareType;
        IconScale = iconScale;
        WrappedIcon = wrappedIcon;
    }
}

public class GameResourceService
{
    [Inject] private readonly Settings _settings;
    [Inject] private readonly Localizer _localizer;
    [Inject] private readonly Leagues.LeagueService _leagueService;
    [Inject] private readonly ImageFactory _imageFactory;
    [Inject] private readonly Data.BlueprintDatabase _blueprintDatabase;
    
    /// <summary>
    /// Each switch branch must assign both the name and the icon. Colors and scale start at white
    /// and one, and only some branches change them. Any type without a branch throws, so a new
    /// GameResourceType needs its own case here.
    /// </summary>
    public GameResourceVisualData GetResourceVisualData(GameResource resource, bool wrapIcon = false)
    {
        // Local helper so every branch resolves its key through the same localizer.
        string Localize(string id) => _localizer.Convert(id);
        
        string resourceName;
        UnityEngine.Sprite icon;
        var iconColor = UnityEngine.Color.white;
        var borderColor = UnityEngine.Color.white;
        var backColor = UnityEngine.Color.white;
        var iconScale = UnityEngine.Vector2.one;

        Data.Boosters.BoosterSettings boosterSettings;
        GalaxyCoordinatesTypeSettings galaxyCoordinatesType;
        GalacticCoordinatesSettings galacticCoordinatesSettings;
        
        switch (resource.GameResourceType)
        {
            case GameResourceType.Credit:
                resourceName = Localize("%RESOURCE_CREDITS%");
                icon = _imageFactory.GetSimpleResourceIcon(resource.GameResourceType);
                break;
            case GameResourceType.Celestium:
                resourceName = Localize("%RESOURCE_CELESTIUM%");
                icon = _imageFactory.GetSimpleResourceIcon(resource.GameResourceType);
                break;
            case GameResourceType.Chip:
                resourceName = Localize("%RESOURCE_CHIP%");
                icon = _imageFactory.GetSimpleResourceIcon(resource.GameResourceType);
                break;
            case GameResourceType.GoldChip:
                resourceName = Localize("%RESOURCE_GOLD_CHIP%");
                icon = _imageFactory.GetSimpleResourceIcon(resource.GameResourceType);
                break;
            case GameResourceType.Experience:
                resourceName = Localize("%EXPERIENCE%");
                icon = _imageFactory.GetSimpleResourceIcon(resource.GameResourceType);
                break;
            case GameResourceType.Booster:
                // The booster's settings entry, found by ItemId, supplies the name key, icon id
                // and tint.
                boosterSettings = _settings.Boosters.GetBoosterSettings(resource.ItemId);
                resourceName = Localize(boosterSettings.Name);
                icon = _imageFactory.GetBoosterIcon(boosterSettings.IconId);
                iconColor = boosterSettings.GetColor();
                iconScale = new UnityEngine.Vector2(1.2f, 1.2f);
                break;
            case GameResourceType.GalacticCoordinates:
                var gex = _settings.GalaxyExploration;
                // Coordinates are looked up in two steps: the item's settings give its type, and
                // the type settings give the name key and border color.
                galacticCoordinatesSettings = gex.GetCoordinatesSettings(resource.ItemId);
                galaxyCoordinatesType = gex.GetCoordinatesTypeSettings(galacticCoordinatesSettings.Type);
                resourceName = Localize(galaxyCoordinatesType.LocalizationKey);
                icon = _imageFactory.GetGalaxyCoordinatesIcon(galacticCoordinatesSettings.IconId);
                iconScale = new UnityEngine.Vector2(1.6f, 1.6f);
                borderColor = galaxyCoordinatesType.Color;
                break;
            case GameResourceType.ShipScheme:
                resourceName = Localize("%SHIP_SCHEME%");
                // The icon comes from the blueprint with this ItemId and is null when the database
                // returns no blueprint.
                icon = _blueprintDatabase.GetBlueprint(resource.ItemId)?.Icon;
                iconColor = _settings.VisualSettings.Ship.IconAltColor;
                // Icon, border and background all share the ship alternate color.
                borderColor = backColor = iconColor;
                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(GameResourceType), $"Actual: {resource.GameResourceType}");
        }

        var rareType = GetRareType(resource);

        IIcon wrappedIcon = null;
        // Wrapping asks the factory for a per-type holder and copies in the sprite and tint chosen
        // above, after the switch has set them.
        if (wrapIcon)
        {
            wrappedIcon = _imageFactory.GetResourceIconHolder(resource.GameResourceType);
            wrappedIcon.SetSprite(icon);
            wrappedIcon.SetColor(iconColor);
        }
        
        return new GameResourceVisualData(resourceName, icon, iconColor, borderColor, backColor, rareType, iconScale, wrappedIcon);
    }

    /// <summary>
    /// Defaults to Common when the visual settings list is null or has no match.
    /// </summary>
    private RareType GetRareType(GameResource resource)
    {
        // An empty ItemId falls back to the type name. Settings entries get the same fallback, so
        // a Credit resource with no ItemId matches an entry that has an empty Id and type Credit.
        // The type must also match, so equal ids of different types never collide.
        var resourceId = resource.ItemId.IsNullOrEmpty() ? resource.GameResourceType.ToString() : resource.ItemId; 
        var visualSettings = _settings.GalaxyExploration.ResourcesVisualSettings
            ?.FirstOrDefault(x =>
            {
                var visualId = x.Id.IsNullOrEmpty() ? x.GameResourceType.ToString() : x.Id;
                return visualId == resourceId && x.GameResourceType == resource.GameResourceType;
            });
        
        return visualSettings == null ? RareType.Common : visualSettings.RareType;
    }
}

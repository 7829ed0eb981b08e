/*
 * A project asset that supplies sprites and icon widgets to the UI. Once Initialize has run, the
 * sprite arrays from the Inspector are looked up by asset name in separate dictionaries, and a
 * shared private GetSprite handles fallbacks and logs missing sprites. Resource icons come either
 * as a single sprite per resource type or as a prefab instance created through Zenject.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Server.Response;
using UI.Icons;
using UnityEngine;
using Zenject;

[CreateAssetMenu(fileName = "ImageFactory", menuName = "Scriptable Objects/ImageFactory")]
public class ImageFactory : ScriptableObject, IInitializable
{
	[Inject] private readonly IInstantiator _instantiator;

	[SerializeField] private Sprite[] _sprites;
	[SerializeField] private Sprite[] _parametersIcons;
	[SerializeField] private Sprite[] _boosters;
	[SerializeField] private Sprite[] _galaxyCoordinates;
	[SerializeField] private Sprite _creditsIcon;
	[SerializeField] private Sprite _celestiumIcon;
	[SerializeField] private Sprite _chipIcon;
	[SerializeField] private Sprite _goldChipIcon;
	[SerializeField] private Sprite _experienceIcon;

	[SerializeField] private SimpleIcon _simpleIconPrefab;
	[SerializeField] private ShipSchemeIcon _shipSchemeIconPrefab;

	private IDictionary<string, Sprite> _spriteDictionary;
	private IDictionary<string, Sprite> _parametersIconsDictionary;
	private IDictionary<string, Sprite> _boostersDictionary;
	private IDictionary<string, Sprite> _galaxyCoordinatesDictionary;

	/// <summary>
	/// Must run before any GetSprite lookup, because the dictionaries are null until then. Two
	/// sprites with the same name in one array make ToDictionary throw.
	/// </summary>
	public void Initialize()
	{
		_spriteDictionary = _sprites.ToDictionary(x => x.name, y => y);
		_parametersIconsDictionary = _parametersIcons.ToDictionary(x => x.name, y => y);
		_boostersDictionary = _boosters.ToDictionary(x => x.name, y => y);
		_galaxyCoordinatesDictionary = _galaxyCoordinates.ToDictionary(x => x.name, y => y);
	}

	public Sprite GetSprite(string spriteId, string fallbackId = null)
	{
		return GetSprite(_spriteDictionary, spriteId, fallbackId);
	}

	public Sprite GetParameterIcon(string spriteId)
	{
		return GetSprite(_parametersIconsDictionary, spriteId);
	}

	public Sprite GetBoosterIcon(string iconId)
	{
		return GetSprite(_boostersDictionary, iconId);
	}

	public Sprite GetGalaxyCoordinatesIcon(string iconId)
	{
		return GetSprite(_galaxyCoordinatesDictionary, iconId);
	}
	
	private Sprite GetSprite(IDictionary<string, Sprite> dictionary, string spriteId, string fallbackId = null)
	{
		if (dictionary.TryGetValue(spriteId, out var sprite))
		{
			return sprite;
		}
		
		// The fallback is tried only when it is non-empty. If neither name is found, the method
		// logs a warning and returns null, so callers must handle a null sprite.
		if(!string.IsNullOrEmpty(fallbackId) && dictionary.TryGetValue(fallbackId, out sprite))
		{
			Debug.LogWarning("ImageFactory: " + spriteId +" not found, using fallback " + fallbackId + " sprite");
			return sprite;
		}
		
		Debug.LogWarning("ImageFactory: " + spriteId +" not found");
		return null;
	}
	
	public Sprite GetSimpleResourceIcon(GameResources.GameResourceType type)
	{
		switch (type)
		{
			case GameResources.GameResourceType.Credit:
				return _creditsIcon;
			case GameResources.GameResourceType.Celestium:
				return _celestiumIcon;
			case GameResources.GameResourceType.Chip:
				return _chipIcon;
			case GameResources.GameResourceType.GoldChip:
				return _goldChipIcon;
			case GameResources.GameResourceType.Experience:
				return _experienceIcon;
			// Any type without its own sprite, ShipScheme included, throws here; use
			// GetResourceIconHolder for those.
			default:
				throw new ArgumentOutOfRangeException(nameof(type), type, "GetSimpleResourceIcon");
		}
	}

	public IIcon GetResourceIconHolder(GameResources.GameResourceType type)
	{
		// Ship schemes get their own icon prefab, and every other type gets the simple icon.
		// Creating them through IInstantiator lets Zenject fill in the new icon's injected fields.
		var prefab = type == GameResources.GameResourceType.ShipScheme ? (AbstractIcon)_shipSchemeIconPrefab : _simpleIconPrefab;
		return _instantiator.Instantiate<AbstractIcon>(prefab);
	}

	public IIcon GetSimpleIconHolder()
	{
		return _instantiator.Instantiate<SimpleIcon>(_simpleIconPrefab);
	}
}

/*
 * Builds one button per galaxy coordinate type from settings and, when a button is clicked, shows
 * that galaxy's localized name and asks the renderer to draw its coordinates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalaxyExploration;
using GameResources;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class GalaxyViewer : MonoBehaviour
{
    [SerializeField] private Text _galaxyName;
    [SerializeField] private Button _galaxyButtonPrefab;
    [SerializeField] private RectTransform _buttonContainer;

    [Inject] private readonly Settings _settings;
    [Inject] private readonly Utils.Localization.Localizer _localizer;
    [Inject] private readonly GalaxyRenderer _galaxyRenderer;

    private Dictionary<GalaxyCoordinatesTypeSettings, GalacticCoordinatesSettings> _galaxies;


    private void Awake()
    {
        // Keeps only the first coordinate entry per type, ordered by the numeric type value, and
        // keys it by that type's settings.
        _galaxies = _settings.GalaxyExploration.Coordinates
            .GroupBy(x => x.Type)
            .Select(x => x.First())
            .OrderBy(x => (int) x.Type)
            .ToDictionary(x => _settings.GalaxyExploration.GetCoordinatesTypeSettings(x.Type), y => y);

        foreach (var galaxy in _galaxies)
        {
            var instance = Instantiate(_galaxyButtonPrefab, _buttonContainer);
            instance.GetComponentInChildren<Text>().text = _localizer.Convert(galaxy.Key.LocalizationKey);
            // The foreach variable is fresh on each pass, so every button's listener shows its own
            // galaxy.
            instance.onClick.AddListener(() => ShowGalaxy(galaxy.Key.Type));
            instance.gameObject.SetActive(true);
        }
    }

    private void ShowGalaxy(GalacticCoordinatesType type)
    {
        // First throws if no key has this type; each button passes a type taken from a dictionary
        // key, so its lookup finds a match.
        var galaxy = _galaxies.First(x => x.Key.Type == type);
        _galaxyName.text = _localizer.Convert(galaxy.Key.LocalizationKey);
        _galaxyRenderer.Render(this, galaxy.Value);
    }
}

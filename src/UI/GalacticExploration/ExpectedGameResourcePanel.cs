/*
 * Fills a container with resource panels describing what an exploration may yield. Add shows the
 * "one of" marker according to the settings, then creates one panel under _content for each listed
 * resource range, followed by one for each unknown resource. Earlier panels are not removed, so
 * each call appends.
 */
using UnityEngine;
using Zenject;

namespace UI.GalacticExploration
{
    public class ExpectedGameResourcePanel : MonoBehaviour
    {
        [SerializeField] private Transform _content;
        [SerializeField] private GameResourcePanel _panelPrefab;
        [SerializeField] private GameObject _oneOfPanel;

        [Inject] private IInstantiator _instantiator;

        public void Add(GalaxyExploration.ExpectedGameResourceSettings resourceSettings)
        {
            _oneOfPanel.SetActive(resourceSettings.OneOf);
            
            foreach (var range in resourceSettings.Resources)
            {
                // Created through the injected Zenject instantiator so the new panel receives its
                // own injections.
                GameResourcePanel panel = _instantiator.Instantiate(_panelPrefab, _content);
                panel.SetSettings(range);
            }
            
            foreach (GalaxyExploration.UnknownResourceSettings unknownResource in resourceSettings.UnknownResources)
            {
                GameResourcePanel panel = _instantiator.Instantiate(_panelPrefab, _content);
                panel.SetSettings(unknownResource);
            }
        }
        
        
    }
}

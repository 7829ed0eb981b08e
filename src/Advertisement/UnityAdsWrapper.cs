using System;
using UnityEngine;
using UnityEngine.Advertisements;

namespace Advertisement
{
    /// <summary>
    /// Starts the engine's ads service once the store has answered, and shows promo placements by
    /// id; onComplete gets the show result's name.
    /// </summary>
    public class UnityAdsWrapper
    {
        public void Init()
        {
            if (!UnityEngine.Advertisements.Advertisement.isInitialized)
            {
                UnityEngine.Advertisements.Advertisement.Initialize(Application.identifier);
            }
        }

        public void ShowPlacement(string id, Action<string> onComplete)
        {
            UnityEngine.Advertisements.Advertisement.Show(id,
                new ShowOptions {resultCallback = result => onComplete?.Invoke(result.ToString())});
        }
    }
}

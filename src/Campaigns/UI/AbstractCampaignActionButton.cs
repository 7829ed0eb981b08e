/*
 * Base class for campaign map buttons that sit on a SimpleHex component. Subclasses receive the
 * fetched campaign action data through FetchData and animate changes in OnStateChanged. The nested
 * comparer orders buttons by the hex coordinates of their SimpleHex: rows run from the highest R
 * down, and within one row by ascending Q.
 */
using System.Collections.Generic;
using Campaign;
using Campaign.Data;
using UnityEngine;

namespace Campaigns.UI
{
    public abstract class AbstractCampaignActionButton : MonoBehaviour
    {
        protected Campaign.Campaign Campaign { get; set; }

        protected SimpleHex Hex
        {
            get
            {
                if (_hex == null)
                {
                    _hex = GetComponent<SimpleHex>();
                }
                return _hex;
            }
        }
		
        private SimpleHex _hex;

        private HexCoord Coords => Hex.Coords;

        /// <summary>
        /// 	Call it if the state changed and the UI should be animated
        /// </summary>
        protected abstract void OnStateChanged(float time = 0.4f);

        /// <summary>
        /// 	Call it when all actions are fetched
        /// </summary>
        public abstract void FetchData(IEnumerable<CampaignActionData> actions);

        public class CampaignActionButtonComparer : IComparer<AbstractCampaignActionButton>
        {
            public int Compare(AbstractCampaignActionButton x, AbstractCampaignActionButton y)
            {
                HexCoord a = x.Coords;
                HexCoord b = y.Coords;
                if (a.R == b.R)
                {
                    return a.Q.CompareTo(b.Q);
                }
                // The R comparison is negated. Example: a button at R=2 sorts before one at R=1.
                // At equal R, Q=0 comes before Q=3.
                return a.R.CompareTo(b.R) * -1;
            }
        }
    }
}

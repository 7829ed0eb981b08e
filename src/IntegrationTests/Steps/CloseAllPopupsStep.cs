/*
 * Closes every active Popup in the scene within one frame, optionally sparing those whose
 * GameObject name equals the given name.
 */
using System.Collections;
using System.Linq;
using UI.Popup;

namespace IntegrationTests.Steps
{
    public class CloseAllPopupsStep : TestStep
    {
        private readonly string _exclusionName;

        public CloseAllPopupsStep(string exclusionName = null)
        {
            _exclusionName = exclusionName;
        }

        protected override IEnumerator InternalExecute()
        {
            var popups = UnityEngine.Object.FindObjectsOfType<Popup>().AsEnumerable();
            // A null or empty name means no popup is excluded; names must match exactly, for
            // example "TryShipPopup(Clone)".
            if (!string.IsNullOrEmpty(_exclusionName))
            {
                popups = popups.Where(p => p.name != _exclusionName);
            }

            foreach (var popup in popups)
            {
                popup.Close();
            }
            
            yield break;
        }
    }
}

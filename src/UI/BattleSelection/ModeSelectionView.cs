/*
 * Base for selection views: IsActive reads activeSelf and toggles the GameObject, and
 * OnEnterSelection is an empty hook to override.
 */
using UnityEngine;

namespace UI.BattleSelection
{
    public class ModeSelectionView : MonoBehaviour
    {
        public bool IsActive
        {
            get { return gameObject.activeSelf; }
            set { gameObject.SetActive(value); }
        }

        public virtual void OnEnterSelection()
        {}
    }
}

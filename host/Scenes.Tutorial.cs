// Host (the engine's part): the player menu's tutorial parts as the scene sets them.
using UI;
using UnityEngine.UI;

namespace Host
{
    public static partial class Scenes
    {
        /// <summary>
        /// The guided-drag hand (HelpModuleDrag) is drawn over the module button it points at; like any
        /// pointer graphic it takes no touches, so the player's finger reaches the button beneath it.
        /// </summary>
        static partial void AddTutorialParts(PlayerMenu menu)
        {
            Placeholders.Get<Image>(Find<HelpModuleDrag>(menu), "_image").raycastTarget = false;
        }
    }
}

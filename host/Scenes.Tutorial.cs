// Host (the engine's part): the player menu's tutorial parts as the scene sets them.
using System.Linq;
using UI;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static partial class Scenes
    {
        /// <summary>
        /// The guided-drag hand (HelpModuleDrag) is drawn over the module button it points at; like any
        /// pointer graphic it takes no touches, so the player's finger reaches the button beneath it.
        /// The first-time flow's highlighter points at the scene's own buttons: the hand goes to the
        /// button of each step, and the pulsar ("Pulsar") glows over the target its key names.
        /// </summary>
        static partial void AddTutorialParts(PlayerMenu menu)
        {
            Placeholders.Get<Image>(Find<HelpModuleDrag>(menu), "_image").raycastTarget = false;

            var shipyard = Find<ShipyardUI>(menu);
            var buildUi = Placeholders.Get<BuildUi>(shipyard, "_buildUi");
            var battle = menu.GetComponentsInChildren<Button>(true).FirstOrDefault(b => b.name == "BattleButton");
            var targets = new (string key, string field, Component target)[]
            {
                ("buyship", "m_addShipButton", Placeholders.Get<Component>(shipyard, "_buyShipButton")),
                ("buybutton", "m_buyButton", Placeholders.Get<Button>(Placeholders.Get<BuyUI>(shipyard, "_buyUI"), "_buyButton")),
                ("buildbutton", "m_buildButton", Placeholders.Get<Button>(shipyard, "m_editButton")),
                ("battlebutton", "m_fithButton", battle),
                ("techtree", "m_techtreeButton", Placeholders.Get<Button>(menu, "m_techTreeButton")),
                ("shipyard", "m_goToShipYardButton", Placeholders.Get<Button>(menu, "m_shipyardButton")),
                ("buildAccept", "m_costPanelAcceptButton", Placeholders.Get<Button>(buildUi, "_acceptButton")),
                ("buySlot", null, Placeholders.Get<Button>(shipyard, "m_unlockSlotButton")),
                ("rightArrow", null, Placeholders.Get<Button>(shipyard, "m_yardRightButton")),
                ("ffa", null, Placeholders.Get<Button>(menu, "m_ffaButton")),
            };
            var highlighter = Find<FTFHighlighter>(menu);
            foreach (var (_, field, target) in targets.Where(t => t.field != null && t.target != null))
            {
                var blank = Placeholders.Get<GameObject>(highlighter, field);
                if (blank != null && blank != target.gameObject)
                {
                    Object.DestroyImmediate(blank);
                }
                Placeholders.Set(highlighter, field, target.gameObject);
            }
            Placeholders.Set(highlighter, "_settings", targets.Where(t => t.target != null).Select(t => new TutorialPulsarSettings
            {
                Key = t.key, Target = (RectTransform)t.target.transform, Color = Color.white, Size = new Vector2(160f, 160f),
            }).ToArray());
            Placeholders.Get<TutorialPulsar>(highlighter, "_pulsar").name = "Pulsar";
        }
    }
}

// Host (the engine's part): the first-time flow's tutorial popups and the TutorialManager's pointer and highlight prefabs.
using System;
using System.Linq;
using Installers;
using Tutorial;
using UI.Popup;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static partial class Assets
    {
        /// <summary>
        /// FirstTimeFlow's popups: each prefab is named as the game's tests look for it; its
        /// animator opens with "Show", whose end event types the text (AnimateText), and a tap
        /// anywhere on it (a button; over the whole screen where the flow waits on the dialog) closes it.
        /// </summary>
        static partial void ConfigureTutorial(ProjectInstaller installer)
        {
            var flow = Placeholders.Get<FirstTimeFlow>(installer, "_firstTimeFlow");
            // The top, bottom and middle hints don't block; a dialog that the flow waits on covers the screen.
            foreach (var (field, name, blocking) in new[]
                     {
                         ("m_popupPrefab", "TutorialPopup", true), ("m_topPopupPrefab", "TutorialTopPopup", false),
                         ("m_bottomPopupPrefab", "TutorialBottomPopup", false), ("m_middlePopupPrefab", "TutorialMiddlePopup", false),
                         ("m_cigarPopupPrefab", "TutorialCigarPopup", true), ("m_cigar2PopupPrefab", "TutorialCigar2Popup", true),
                     })
            {
                Placeholders.Set(flow, field, TutorialPopupPrefab(name, blocking));
            }

            var manager = Placeholders.Get<TutorialManager>(installer, "_tutorialManager");
            Placeholders.Set(manager, "_tutorialPointers", Enum.GetValues(typeof(TutorialPointerType)).Cast<TutorialPointerType>()
                .Select(type => Placeholders.Prefab<TutorialPointer>(name: "Pointer" + type, setup: p =>
                {
                    p.gameObject.AddComponent<CanvasGroup>();
                    Placeholders.Set(p, "_type", type);
                })).ToArray());
            Placeholders.Set(manager, "_tutorialHighlights", Enum.GetValues(typeof(TutorialHighlightType)).Cast<TutorialHighlightType>()
                .Select(type => Placeholders.Prefab<TutorialHighlight>(name: "Highlight" + type, setup: h =>
                {
                    h.gameObject.AddComponent<CanvasGroup>();
                    Placeholders.Set(h, "_type", type);
                })).ToArray());
        }

        private static TutorialPopup TutorialPopupPrefab(string name, bool blocking) =>
            Placeholders.Prefab<TutorialPopup>(name: name, setup: popup =>
            {
                var animator = popup.gameObject.AddComponent<Animator>();
                animator.AddState("Show", 0.3f, nameof(TutorialPopup.AnimateText));
                animator.AddState("Hide", 0.4f);
                Placeholders.Set(popup, "m_animator", animator);
                popup.gameObject.AddComponent<Image>();
                if (blocking)
                {
                    Scenes.Place(popup, Screen.width / 2f, Screen.height / 2f, Screen.width, Screen.height);
                }
                popup.gameObject.AddComponent<Button>().onClick.AddPersistentListener(popup, nameof(TutorialPopup.Close));
            });
    }
}

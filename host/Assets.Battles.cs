// Host (the engine's part): the battle area's settings of the project prefabs, built in code.
using System.Collections.Generic;
using Installers;
using UI.Popup;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static partial class Assets
    {
        /// <summary>
        /// BattleManager keeps its serialized start distances (grid height x 10, sideways up to 25).
        /// The battle, victory and defeat music each have a clip (the manager plays one of a list).
        /// The campaign and fleet battle guides are plain message popups with an OK button.
        /// The ship unlocked at a new level is shown with an OK button.
        /// </summary>
        static partial void ConfigureBattles(ProjectInstaller installer)
        {
            var audio = Placeholders.Get<Audio.AudioManager>(installer, "_audioManager");
            foreach (var music in new[] { "_musicBattle", "_musicVictory", "_musicDefeat" })
            {
                Placeholders.Set(audio, music, new List<AudioClip> { AudioClip.Create(music.TrimStart('_'), 44100, 2, 44100, false) });
            }
            var popups = Placeholders.Get<PopupManager>(installer, "_popupManager");
            Placeholders.Set(popups, "_campaignGuideB", CampaignGuide("CampaignGuideB"));
            Placeholders.Set(popups, "_campaignGuideC", CampaignGuide("CampaignGuideC"));
            Placeholders.Set(popups, "_ffaGuide", CampaignGuide("FfaGuide"));
            // A ship unlocked at a new level is shown with its OK button on the background (BG/OkButton).
            var unlock = PopupPrefab<BlueprintUnlockPopup>(installer);
            Scenes.Place(Scenes.Button(Scenes.Child(unlock.transform, "BG"), "OkButton", unlock, nameof(Popup.Close)), 640f, 150f);
        }

        private static GenericPopup CampaignGuide(string name)
        {
            return Placeholders.Prefab<GenericPopup>(name: name, setup: popup =>
            {
                var button = Placeholders.Create<Button>(popup.transform, name: "Ok");
                button.targetGraphic = button.gameObject.AddComponent<Image>();
                button.onClick.AddPersistentListener(popup, nameof(GenericPopup.OnButton));
                Placeholders.Set(popup, "m_buttonText", Placeholders.Create<Text>(button.transform, name: "OkText", setup: t => t.text = "OK"));
            });
        }
    }
}

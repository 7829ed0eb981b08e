/*
 * Lets the player copy the shown ship build into another of three build slots or clear one, each
 * after a confirmation dialog. SetBuildIndex must run first: it fixes which build is the copy
 * source and fills the button labels. A confirmed action shows the load popup and attaches a
 * one-shot EventManager handler, then starts the server or shipyard request. That handler hides
 * the load popup, detaches itself and updates the slot's cached build list, or for a clear passes
 * the cleared index to the callback from SetClearCallback.
 */
using UnityEngine.UI;
using UnityEngine;
using Zenject;
using System.Collections.Generic;
using System;


namespace UI.Popup
{
    public class ShipBuildPopup : Popup
    {
        const string CopyTextId = "%BUILD_COPY%";
        const string CopyMessageId = "%BUILD_COPY_CONFIRMATION%";
        const string ClearTextId = "%BUILD_CLEAR%";
        const string ClearMessageId = "%BUILD_CLEAR_CONFIRMATION%";

        [SerializeField] Text _copyText;
        [SerializeField] Text _clearText;

        [SerializeField] List<Button> _copyButtons;
        [SerializeField] List<Button> _clearButtons;

        [Inject] PopupManager _popupManager;
        [Inject] Shipyard _shipyard;
        [Inject] ServerManager _serverManager;
        [Inject] Utils.Localization.Localizer _localizer;

        /// <summary>
        /// Set through SetClearCallback. It stays null until then, and OnBuildCleared then skips
        /// the invoke.
        /// </summary>
        Action<int> _onBuildCleared;

        /// <summary>
        /// Zero-based index of the build this popup acts on. It stays 0 until SetBuildIndex is
        /// called.
        /// </summary>
        int BuildIndex { get; set; }

        public override bool CloseOnEscapePressed => true;

        void Awake()
        {
            // Wires exactly three button pairs, so both lists need at least three entries or this
            // throws.
            for (int i = 0; i < 3; ++i)
            {
                // Copies the loop variable so each lambda keeps its own index. Without it, every
                // button would see the final value 3.
                int index = i;
                _copyButtons[i].onClick.AddListener(() => { OnCopyButtonClick(index); });
                _clearButtons[i].onClick.AddListener(() => { OnClearButtonClick(index); });
            }
        }

        /// <summary>
        /// Two early returns avoid a no-op request: copying a build onto itself, or onto a build
        /// that already equals the current one.
        /// </summary>
        void OnCopyButtonClick(int destinationIndex)
        {
            if (BuildIndex == destinationIndex)
            {
                return;
            }

            // The slot and source build are read at click time, and the confirm lambda works on
            // these captured values.
            var slot = ShipyardUI.Instance.CurrentSlot;
            var sourceBuild = slot.GetActualShipBuild();
            var destinationBuild = slot.Data.Builds[destinationIndex];

            if (sourceBuild.Equals(destinationBuild))
            {
                return;
            }


            // The dialog shows one-based numbers. BuildIndex 0 and destinationIndex 2 appear as
            // "1" and "3".
            var message = _localizer.Convert(CopyMessageId, BuildIndex + 1, destinationIndex + 1);
            _popupManager.ShowConfirmationDialog(message, () =>
            {
                _popupManager.ShowLoadPopup();

                // If the live build matches the saved current build, the server can copy it
                // directly. Otherwise the live build is uploaded into the destination slot.
                if (sourceBuild.Equals(slot.CurrentBuild))  // copy build
                {
                    EventManager.Attach<ShipBuildCopyEvent>(OnBuildCopied);
                    _serverManager.CopyBuild(slot.Index, BuildIndex, destinationIndex);
                }
                else // copy resources and upload ship
                {
                    EventManager.Attach<ShipUploadCompleteEvent>(OnShipUploaded);
                    _shipyard.UploadBuild(slot.Index, destinationIndex, slot.Main.IsBattleReady(), sourceBuild);
                }
            }, null);
        }

        void OnBuildCopied(ShipBuildCopyEvent e)
        {
            _popupManager.HideLoadPopup();
            // Detaching on the first event lets each confirmed request handle exactly one
            // response.
            EventManager.Detach<ShipBuildCopyEvent>(OnBuildCopied);

            var slot = ShipyardUI.Instance.GetSlot(e.Slot);
            // The cache is updated from the event's slot and index, not from the popup's current
            // state.
            slot.Data.Builds[e.DestinationBuildIndex] = slot.GetActualShipBuild();
        }

        void OnShipUploaded(ShipUploadCompleteEvent e)
        {
            _popupManager.HideLoadPopup();
            EventManager.Detach<ShipUploadCompleteEvent>(OnShipUploaded);

            var slot = ShipyardUI.Instance.GetSlot(e.Slot);
            slot.Data.Builds[e.BuildIndex] = slot.GetActualShipBuild();
        }

        /// <summary>
        /// Unlike copy, clearing does not depend on BuildIndex. The clicked button's index is the
        /// target.
        /// </summary>
        void OnClearButtonClick(int index)
        {
            var slot = ShipyardUI.Instance.CurrentSlot;

            var message = _localizer.Convert(ClearMessageId, index + 1);
            _popupManager.ShowConfirmationDialog(message, () =>
            {
                _popupManager.ShowLoadPopup();

                EventManager.Attach<ShipBuildClearEvent>(OnBuildCleared);
                _serverManager.ClearBuild(slot.Index, index);
            }, null);
        }


        void OnBuildCleared(ShipBuildClearEvent e)
        {
            // Detached first, so a repeated event cannot reach the callback twice.
            EventManager.Detach<ShipBuildClearEvent>(OnBuildCleared);
            _popupManager.HideLoadPopup();

            _onBuildCleared?.Invoke(e.BuildIndex);
        }


        public void SetBuildIndex(int index)
        {
            // Button text gets the one-based number, so index 1 shows as 2.
            _copyText.text = _localizer.Convert(CopyTextId, index + 1);
            _clearText.text = _localizer.Convert(ClearTextId);

            BuildIndex = index;
        }

        public void SetClearCallback(Action<int> onBuildCleared)
        {
            _onBuildCleared = onBuildCleared;
        }
    }
}

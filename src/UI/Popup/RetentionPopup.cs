/*
 * Sums up retention results: wins, losses and soft currency gained. It can also open a detailed
 * list. A normal close clears the server's retention battles, but going to the details skips that
 * so the detail popup can still read them.
 */
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using Zenject;

namespace UI.Popup
{
    public class RetentionPopup : Popup
    {
        [SerializeField] private Text _softGainText;
        [SerializeField] private Text _summaryWins;
        [SerializeField] private Text _summaryLosses;

        [Inject] private readonly ServerManager _serverManager;
        [Inject] private readonly PopupManager _popupManager;

        private bool _clear = true;

        public void ShowDetails()
        {
            // This is set before Close, so the overridden Close keeps the list for
            // RetentionDetailPopup, which clears it when it closes.
            _clear = false;
            Close();
            _popupManager.CreatePopup<RetentionDetailPopup>();
        }

        internal void Init(long wins, long losses, long soft)
        {
            _summaryWins.text = wins.ToString();
            _summaryLosses.text = losses.ToString();
            _softGainText.text = StringUtil.DotFormat(soft);
        }

        public override void Close()
        {
            base.Close();
            if (_clear)
            {
                _serverManager.RetentionBattles.Clear();
            }
        }
    }
}

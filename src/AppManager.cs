/*
 * Asks the player to confirm quitting through a yes/no popup, doing nothing while another popup is
 * open; Yes calls Application.Quit.
 */
using UI.Popup;
using UnityEngine;

public class AppManager
{
    public static void Quit()
    {
        // Ignore if any popup is showing
        if (PopupManager.Instance.IsAnyPopupOpened())
            return;

        PopupManager.Instance.ShowYesNoPopup(
            "%QUIT_GAME%",
            "%QUIT_GAME_REALLY%",
            "%YES%", "%NO%",
            Application.Quit);
    }
}

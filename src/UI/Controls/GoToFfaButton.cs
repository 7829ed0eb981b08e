/*
 * On click, sends a PlayerMenuTabRequested event for the Ffa tab through EventManager rather than
 * switching the menu itself.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI.Controls
{
    [RequireComponent(typeof(Button))]
    public class GoToFfaButton : MonoBehaviour
    {
        private void Awake()
        {
            GetComponent<Button>().onClick.AddListener(GoToFfaBattle);
        }

        private void GoToFfaBattle()
        {
            EventManager.Send(new PlayerMenuTabRequested(PlayerMenuTabType.Ffa));
        }
    }
}

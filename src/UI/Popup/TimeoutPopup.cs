/*
 * Closes the popup once its serialized timer, counted down in scaled time each frame, drops below
 * zero.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI.Popup
{
    public class TimeoutPopup : Popup
    {
        [SerializeField] float _timer = 1f;

        protected float Timer => _timer;

        void Update()
        {
            _timer -= Time.deltaTime;
            if (_timer < 0f)
            {
                Close();
            }
        }
    }
}

using System;
using UnityEngine;
using UnityEngine.UI;

namespace UI {
    /// <summary>
    /// Pins this label's world y to a value set from outside each frame, keeping x and z. Until
    /// SetPos is called, the target is 0.
    /// </summary>
    public class WorldPosLabel : MonoBehaviour {
        [SerializeField] private Text _label;
        
        private float _posY;
        private Transform _transform;

        private void Awake() {
            _transform = GetComponent<Transform>();
        }

        private void Update() {
            Vector3 position = _transform.position;

            // The write is skipped when y already equals the target to within float.Epsilon.
            if (Math.Abs(position.y - _posY) < float.Epsilon) {
                return;
            }
            
            _transform.position = new Vector3(position.x, _posY, position.z);
        }

        public void SetPos(float posY) {
            _posY = posY;
        }

        public void SetLabel(string text) {
            _label.text = text;
        }
    }
}

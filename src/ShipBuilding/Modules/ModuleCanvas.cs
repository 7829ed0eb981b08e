/*
 * Holds a module's text label at a local position and mirrors it on Flip. Flipping the text scale
 * with multi keeps the label readable, while its x offset follows the flipped module. Init must
 * run after Awake, which caches the transform.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ShipBuilding.Modules
{
    public class ModuleCanvas : MonoBehaviour
    {
        [SerializeField] Text _text;
        Transform _transform;
        Vector3 _originalPosition;

        void Awake()
        {
            this._transform = GetComponent<Transform>();
        }

        internal void Init(Vector3 position, string text)
        {
            // The position is stored so that Flip always mirrors from the original offset and not
            // from an earlier flip.
            this._originalPosition = this._transform.localPosition = position;
            this._text.text = text;
        }

        internal void Flip(int multi)
        {
            this._text.transform.localScale = new Vector3(multi, 1f, 1f);
            var newPosition = this._originalPosition;
            newPosition.x *= multi;
            this._transform.localPosition = newPosition;
        }
    }
}

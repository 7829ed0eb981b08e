/*
 * Builds a vertical scale of labelled markers under a root transform, one marker per step from the
 * stored offset across a given height, and can destroy them again.
 */
using System.Collections.Generic;
using UnityEngine;

namespace UI
{
    public class ScalePanel : MonoBehaviour
    {
        [SerializeField] private float _stepSize = 5;
        [SerializeField] private Transform _root = default;
        [SerializeField] private WorldPosLabel _partOfScalePrefab = default;

        private float _offsetY;
        private readonly List<WorldPosLabel> _parts = new List<WorldPosLabel>();

        public void SetOffset(float offset)
        {
            _offsetY = offset;
        }

        public void ScaleSpace(float spaceHeight)
        {
            float i = 0;
            // Labels count from 0 whatever the offset: offset 10, height 12 and step 5 place
            // markers at y 10, 15 and 20, labelled 0, 5 and 10. The step must be positive or the
            // loop never ends.
            for (var y = _offsetY; y < _offsetY + spaceHeight; y += _stepSize)
            {
                AddPositionLabel(y, $"{i}");
                i += _stepSize;
            }
        }

        public void ClearSpace()
        {
            // Destroys every child of _root, including any that AddPositionLabel did not create.
            foreach (Transform trans in _root)
            {
                Destroy(trans.gameObject);
            }
        }
        
        void AddPositionLabel(float positionY, string label)
        {
            var part = Instantiate(_partOfScalePrefab);
            part.SetPos(positionY);
            part.SetLabel(label);
            // Parented without keeping its world position, and then placed at local y equal to the
            // marker position.
            part.transform.SetParent(_root, false);
            part.transform.localPosition = new Vector3(0, positionY, 0);
            _parts.Add(part);
        }
    }
}

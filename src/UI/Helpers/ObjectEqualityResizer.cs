/*
 * Keeps this RectTransform's sizeDelta equal to a target's, clamped per axis to a limits rect,
 * recomputed on enable and every frame.
 */
using UnityEngine;
using UnityEngine.Assertions;

namespace UI.Helpers
{
	[RequireComponent(typeof(RectTransform))]
	public class ObjectEqualityResizer : MonoBehaviour
	{
		[SerializeField] private RectTransform _targetForEquality;
		[SerializeField] private RectTransform _limits;

		private RectTransform _thisTransform;

		private void Awake()
		{
			_thisTransform = GetComponent<RectTransform>();
		}

		private void OnEnable()
		{
			UpdateSize();
		}

		private void Update()
		{
			UpdateSize();
		}

		private void UpdateSize()
		{
			// Each axis is clamped separately: a target of 300×50 with limits of 200×100 gives
			// 200×50.
			float sizeX = Mathf.Min(_targetForEquality.sizeDelta.x, _limits.sizeDelta.x);
			float sizeY = Mathf.Min(_targetForEquality.sizeDelta.y, _limits.sizeDelta.y);
			_thisTransform.sizeDelta = new Vector2(sizeX,sizeY);
		}
	}
}

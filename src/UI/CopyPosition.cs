/*
 * Keeps a UI element over the screen-space centre of a target transform, re-positioning it every
 * 0.15 seconds while enabled. Disabling clears the target, so the follower stays idle until
 * SetTarget is called again.
 */
using System.Collections;
using UnityEngine;
using Utils;

namespace UI
{
	[RequireComponent(typeof(RectTransform))]
	public class CopyPosition : MonoBehaviour
	{
		[SerializeField] private Transform _target;

		private RectTransform _transform;

		private void Awake()
		{
			_transform = GetComponent<RectTransform>();
		}

		private void OnEnable()
		{
			if (_target != null)
				StartCoroutine(CopyCoroutine());
		}

		private void OnDisable()
		{
			_target = null;
		}

		/// <summary>
		/// Polling rather than per-frame updates keeps the follower at most 0.15 seconds behind a
		/// moving target.
		/// </summary>
		private IEnumerator CopyCoroutine()
		{
			while (true)
			{
				if (_target != null)
				{
					var position = PointerHelper.GetScreenCoordinatesOfCenter(_target);
					PointerHelper.SetScreenCoordinates(_transform, position);
				}
				yield return new WaitForSeconds(0.15f);
			}
		}

		public void SetTarget(Transform target)
		{
			_target = target;
			OnEnable();
		}

		/// <summary>
		/// Reuses an existing CopyPosition on the follower or adds one, so repeated calls retarget
		/// instead of stacking components.
		/// </summary>
		public static void Apply(Transform target, GameObject follower)
		{
			var component = follower.GetComponent<CopyPosition>();
			if (component != null)
				component.SetTarget(target);
			else
				follower.AddComponent<CopyPosition>().SetTarget(target);
		}
	}
}

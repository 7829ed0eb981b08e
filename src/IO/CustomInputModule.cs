/*
 * Replaces Unity's standard drag handling with one whose start threshold is a fixed pixel distance
 * set in the inspector. For a drag target that holds a ScrollRect, the threshold is measured only
 * along the axes that ScrollRect scrolls. ProcessDrag uses ShouldStartDrag to decide whether a
 * pending drag begins, then forwards drag events. Both threshold properties are filled only in
 * Start, so they read zero until it runs.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace IO
{
	public class CustomInputModule : StandaloneInputModule
	{
		[SerializeField]
		private float _baseDragThreshold = 160f;
		
		public float DragThreshold { get; private set; }
		public float DragThresholdSqr { get; private set; }

		#region Life cycle
		protected override void Start()
		{
			base.Start();

			DragThreshold = _baseDragThreshold;
			// The squared value lets the fallback check compare sqrMagnitude without a square
			// root: 160 gives 25600.
			DragThresholdSqr = DragThreshold * DragThreshold;
		}
		#endregion

		protected override void ProcessDrag(PointerEventData pointerEvent)
		{
			if (!pointerEvent.IsPointerMoving()
			    || Cursor.lockState == CursorLockMode.Locked
			    || pointerEvent.pointerDrag == null)
			{
				return;
			}

			// A drag begins only once. After dragging is set, later moves skip the threshold test
			// and go straight to drag events.
			if (!pointerEvent.dragging && ShouldStartDrag(pointerEvent))
			{
				ExecuteEvents.Execute(pointerEvent.pointerDrag, pointerEvent, ExecuteEvents.beginDragHandler);
				pointerEvent.dragging = true;
			}

			if (pointerEvent.dragging)
			{
				// If we moved from our initial press object, process an up for that object
				if (pointerEvent.pointerPress != pointerEvent.pointerDrag)
				{
					ExecuteEvents.Execute(pointerEvent.pointerPress, pointerEvent, ExecuteEvents.pointerUpHandler);

					// Clearing these keeps the eventual release from also counting as a click on
					// the originally pressed object.
					pointerEvent.eligibleForClick = false;
					pointerEvent.pointerPress = null;
					pointerEvent.rawPointerPress = null;
				}
				ExecuteEvents.Execute(pointerEvent.pointerDrag, pointerEvent, ExecuteEvents.dragHandler);
			}
		}

		protected virtual bool ShouldStartDrag(PointerEventData eventData)
		{
			if (!eventData.useDragThreshold)
				return true;

			var totalDelta = eventData.pressPosition - eventData.position;

			// Each enabled ScrollRect axis is tested on its own. With threshold 160, a move of
			// (170, 10) starts a drag on a horizontal ScrollRect but not on a vertical-only one.
			var scrollRect = eventData.pointerDrag.GetComponent<ScrollRect>();
			if (scrollRect != null)
			{
				if (scrollRect.horizontal || scrollRect.vertical)
				{
					var startDrag = false;
					if (scrollRect.horizontal)
					{
						startDrag = Mathf.Abs(totalDelta.x) >= DragThreshold;
					}
					if (!startDrag && scrollRect.vertical)
					{
						startDrag = Mathf.Abs(totalDelta.y) >= DragThreshold;
					}

					return startDrag;
				}
			}

			// Targets without a ScrollRect, or with both axes off, use straight-line distance: a
			// move of (120, 120) gives 28800, which is at least 25600, so the drag starts.
			return totalDelta.sqrMagnitude >= DragThresholdSqr;
		}
	}
}

/*
 * Drives module placement on the ship in the build screen each frame. A module dragged from a
 * picker button follows the pointer, tinted green, yellow or red by whether it fits; on release it
 * is placed, placed over the modules it displaces, or destroyed. Holding on a placed module for
 * more than 0.3 seconds lifts it off the ship into the same drag, with a fill circle showing the
 * hold. A tap on a real ship cell places a new copy of the last dragged prefab. Disabling through
 * Lock drops any drag in progress.
 */
using System.Collections.Generic;
using System.Linq;
using Audio;
using ShipBuilding.Modules;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Utils;
using Zenject;
using Input = UnityEngine.Input;

namespace UI
{
	public class ModuleUIHandler : NonPersistentSingleton<ModuleUIHandler>
	{
		/// <summary>
		/// The hold circle starts filling 0.1 seconds into a hold and is full 0.2 seconds later, at
		/// 0.3, when HandleDelayedMouse lifts the module: at 0.2 seconds the fill is 0.5.
		/// </summary>
		private const float HoldDownTime = 0.2f;

		private const float HoldDownThreshold = 0.1f;

		private const float HoldDownTotal = 0.3f;

		public bool IsDraggingModule { get; private set; }

		public Ship Ship { get; set; }

		private FlowData FlowData => _firstTimeFlow.data;

		private Camera Camera => _cellRaycaster.Camera;

		private EventSystem EventSystem => _cellRaycaster.EventSystem;

		/// <summary>
		/// Cleared after the first release that reaches a ship cell, which sends the
		/// construct-start tracking event; OnDisable sets it back to true.
		/// </summary>
		private bool _firstPlacement = true;

		[SerializeField]
		private Image _holdCircleImage;

		[SerializeField]
		private RectTransform _holdCircleTransform;

		[SerializeField]
		private CellRaycaster _cellRaycaster;

		[Inject]
		private readonly FirstTimeFlow _firstTimeFlow;

		[Inject]
		private readonly BuildCamera _buildCamera;

		[Inject]
		private readonly BuildArea _buildArea;

		[Inject]
		private readonly IO.IInput _input;

		private float _mouseDownTimer;

		/// <summary>
		/// Prefab of the last module dragged from a button; a later tap on a real cell places a new
		/// copy of it.
		/// </summary>
		private Module _lastModulePrefab;

		private Module _draggedModule;

		/// <summary>
		/// Module under the pointer when the press began; the hold timer only runs while the
		/// pointer stays on this same module.
		/// </summary>
		private Module _tappedModule;

		internal bool IsTouchStartedOnUi { get; private set; }

		/// <summary>
		/// A drag in progress is ended and its module destroyed; otherwise the reference is only
		/// dropped.
		/// </summary>
		private void OnDisable()
		{
			_firstPlacement = true;
			if (IsDraggingModule)
			{
				EndModuleDrag();
				DestroyDraggedModule();
			}
			else
			{
				_draggedModule = null;
			}
			_tappedModule = null;
			_mouseDownTimer = 0f;
			_holdCircleImage.fillAmount = 0f;
		}

		private void Update()
		{
			if (Ship == null)
			{
				return;
			}
			HandleCircle();
			if (!_input.GetMouseButton(0))
			{
				_mouseDownTimer = 0f;
			}
			if (_input.GetMouseButtonUp(0))
			{
				_tappedModule = null;
			}
			if (_input.GetMouseButtonDown(0))
			{
				PointerEventData data = (_input.touchCount > 0) ? PointerHelper.GenerateClickData(_input.GetTouch(0)) : PointerHelper.GenerateClickData(_input.mousePosition);
				List<RaycastResult> results = new List<RaycastResult>();
				EventSystem.RaycastAll(data, results);
				// The press counts as on UI when any raycast hit is an object not named BuildArea.
				IsTouchStartedOnUi = results.Any(x => x.gameObject.name != "BuildArea");
			}
			if (IsDraggingModule)
			{
				if (_input.GetMouseButtonUp(0))
				{
					IsTouchStartedOnUi = false;
					Ship.CancelHighlight();
					HandleMouseUp();
					// Returning here keeps HandleDelayedMouse from also treating this release as a
					// tap, which would place another copy of the last prefab.
					return;
				}
				else
				{
					HandleDragging();
				}
			}
			else if (_input.GetMouseButtonDown(0))
			{
				HandleMouseDown();
			}
			// Runs after the press handling, so a press in this frame has already set the tapped
			// module.
			HandleDelayedMouse();
			if (!_input.GetMouseButton(0))
			{
				_buildCamera.IsZooming = false;
				_buildCamera.IsPanning = false;
			}
			if (_input.GetMouseButtonUp(0))
			{
				IsTouchStartedOnUi = false;
			}
		}

		private void DestroyDraggedModule()
		{
			if (_draggedModule != null)
			{
				Destroy(_draggedModule.gameObject);
				_draggedModule = null;
			}
		}

		public void Lock()
		{
			enabled = false;
		}

		public void Unlock()
		{
			enabled = true;
		}

		public bool IsLastModulePrefab(Module module)
		{
			return module == _lastModulePrefab;
		}

		public void ResetLastModule()
		{
			_lastModulePrefab = null;
		}

		private void HandleCircle()
		{
			if (!IsDraggingModule && _input.GetMouseButton(0) && !_buildCamera.IsPanningOrZooming && FlowData.canDragModulesOut)
			{
				Vector3 viewportPoint = Camera.ScreenToViewportPoint(_input.mousePosition);
				_holdCircleTransform.anchorMin = viewportPoint;
				_holdCircleTransform.anchorMax = viewportPoint;
				// Uses the timer from the previous frame, since HandleDelayedMouse advances it
				// later in Update.
				_holdCircleImage.fillAmount = (_mouseDownTimer - HoldDownThreshold) / HoldDownTime;
			}
			else
			{
				_holdCircleImage.fillAmount = 0f;
			}
		}

		private void HandleDelayedMouse()
		{
			if (IsDraggingModule)
			{
				return;
			}
			if (_input.GetMouseButton(0))
			{
				Module module = null;
				// Only a non-empty cell under the pointer inside the build area counts, and only
				// while the camera is neither panning nor zooming and the first-time flow allows
				// dragging modules out.
				if (_buildArea.IsOver && !_buildCamera.IsPanningOrZooming && FlowData.canDragModulesOut)
				{
					module = _cellRaycaster.GetNonEmptyFromMouse();
				}
				if (module == null || module != _tappedModule)
				{
					_tappedModule = null;
					_mouseDownTimer = 0f;
					return;
				}
				_mouseDownTimer += Time.deltaTime;
				// Lifting saves an undo step, removes the module from the ship and carries that
				// same object into the drag.
				if (_mouseDownTimer > HoldDownTotal)
				{
					_draggedModule = module;
					Ship.AddCurrentToUndo();
					Ship.RemoveModule(module, false);
					Ship.HighlightCells(_draggedModule);
					StartModuleDrag();
					BehaviourSingleton<AudioManager>.Instance.PlayModuleDragSound();
					return;
				}
				return;
			}
			// A release that was not a drag places a new copy of the last prefab at the real cell
			// under the pointer, going through the same drop path as a drag.
			if (_input.GetMouseButtonUp(0) && _lastModulePrefab != null && !_buildCamera.IsPanningOrZooming && _buildArea.WasOver)
			{
				ShipCell cellFromMouse = _cellRaycaster.GetCellFromMouse();
				if (cellFromMouse != null && cellFromMouse.IsReal)
				{
					_draggedModule = Instantiate(_lastModulePrefab);
					_draggedModule.Init();
					StartModuleDrag();
					HandleMouseUp();
				}
			}
		}

		private void HandleMouseUp()
		{
			if (IsDraggingModule)
			{
				EndModuleDrag();
			}
			Vector3 position = Camera.ScreenToWorldPoint(_input.mousePosition);
			Vector2 sizeVector = _draggedModule.GetSizeVector();
			// The ray starts half the module's extra cells back from the pointer, so it hits the
			// cell under the module's corner: a 3 by 2 module shifts by 1 and 0.5.
			sizeVector.x = (sizeVector.x - 1f) / 2f;
			sizeVector.y = (sizeVector.y - 1f) / 2f;
			Ray ray = new Ray(position - (Vector3) sizeVector, Vector3.forward * 1000f);
			ShipCell shipCell = _cellRaycaster.RaycastCell(ray);
			// Releasing off the grid discards the module and skips the tracking event.
			if (shipCell == null)
			{
				DestroyDraggedModule();
				return;
			}
			IntVector2 pos = shipCell.GridPosition;
			IntVector2 size = _draggedModule.GetSize();

			// Each placement saves an undo step first; clear removes any modules in the target
			// rectangle before placing.
			void Place(bool clear)
			{
				Ship.AddCurrentToUndo();
				if (clear)
				{
					Ship.DestroyModulesInRect(pos.x, pos.y, size.x, size.y);
				}
				Ship.PlaceModuleManual(pos.x, pos.y, _draggedModule);
				_draggedModule = null;
			}

			switch (Ship.CanPlace(pos.x, pos.y, size.x, size.y, _draggedModule))
			{
				case ModulePlacement.Valid:
					Place(false);
					break;
				case ModulePlacement.BlockedByOthers:
					Place(true);
					break;
				case ModulePlacement.Invalid:
					DestroyDraggedModule();
					break;
				default:
					throw new System.ArgumentOutOfRangeException();
			}
			// Runs after any release that reached a cell, including Invalid ones.
			if (_firstPlacement)
			{
				_firstPlacement = false;
				BehaviourSingleton<TrackerManager>.Instance.SendEvent(TrackEventName.TE_ConstructStart, "Ship", Ship.BlueprintId);
			}
		}

		private void HandleDragging()
		{
			Vector3 modulePosition = Camera.ScreenToWorldPoint(_input.mousePosition);
			// Same corner offset as HandleMouseUp, so the tint matches where a release would place
			// the module.
			Vector3 cellOffset = _draggedModule.GetSizeVector() - Vector2.one;
			cellOffset /= 2f;
			Ray ray = new Ray(modulePosition - cellOffset, Vector3.forward * 1000f);
			ShipCell shipCell = _cellRaycaster.RaycastCell(ray);
			if (shipCell != null)
			{
				if (shipCell.IsReal)
				{
					// Snaps to the real cell under the corner; over non-real cells the module
					// follows the pointer.
					modulePosition = shipCell.Transform.position + cellOffset;
				}
				IntVector2 pos = shipCell.GridPosition;
				IntVector2 size = _draggedModule.GetSize();
				switch (Ship.CanPlace(pos.x, pos.y, size.x, size.y, _draggedModule))
				{
					case ModulePlacement.Valid:
						_draggedModule.SetColor(Color.green);
						break;
					case ModulePlacement.BlockedByOthers:
						_draggedModule.SetColor(Color.yellow);
						break;
					case ModulePlacement.Invalid:
						_draggedModule.SetColor(Color.red);
						break;
					default:
						throw new System.ArgumentOutOfRangeException();
				}
			}
			// Puts the dragged module at a fixed depth of -1, whatever depth the screen-to-world
			// conversion gave.
			modulePosition.z = -1f;
			_draggedModule.Transform.position = modulePosition;
			_buildCamera.OnModuleDrag();
		}

		private void HandleMouseDown()
		{
			_mouseDownTimer = 0f;
			ShipCell cellFromMouse = _cellRaycaster.GetCellFromMouse();
			if (cellFromMouse != null)
			{
				_tappedModule = cellFromMouse.Module;
			}
		}

		/// <summary>
		/// newModule is true for drags from a picker button, and the camera receives its negation.
		/// </summary>
		private void StartModuleDrag(bool newModule = false)
		{
			IsDraggingModule = true;
			_buildCamera.OnModuleDragStart(!newModule);
		}

		private void EndModuleDrag()
		{
			IsDraggingModule = false;
			_buildCamera.OnModuleDragEnd();
		}

		/// <summary>
		/// Ignored while the first-time flow forces a tap. While the flow forces a category,
		/// prefabs not named in its allowed list are also ignored.
		/// </summary>
		public void ButtonDrag(ModuleButton button)
		{
			if (_firstTimeFlow.ForcedTap)
			{
				return;
			}
			if (FlowData.isModuleCategoryForced && !FlowData.canUseModules.Contains(button.GetModulePrefab().name))
			{
				return;
			}
			BehaviourSingleton<AudioManager>.Instance.PlayModuleDragSound();
			// Remembered so that later taps on the ship place more copies of this prefab.
			_lastModulePrefab = button.GetModulePrefab();
			_draggedModule = button.GetModuleInstance();
			_draggedModule.Init();
			Ship.HighlightCells(_draggedModule);
			StartModuleDrag(true);
		}
	}
}

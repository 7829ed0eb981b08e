using IO;
using ShipBuilding.Modules;
using UnityEngine;
using UnityEngine.EventSystems;
using Zenject;

/// <summary>
/// This class is used for handling raycast queries on the 2D layer of our ship Cells.
/// </summary>
public class CellRaycaster : MonoBehaviour
{
    [Inject]
    private readonly IInput _input;
    
    public EventSystem EventSystem { get; private set; }

    public Camera Camera { get; private set; }

    /// <summary>
    /// The hit buffer is reused so raycasts do not allocate. It holds at most 30 hits, and any
    /// beyond that are dropped.
    /// </summary>
    private readonly RaycastHit2D[] _raycastHits = new RaycastHit2D[30];
    private int _raycastCount;
    protected void Awake()
    {
        Camera = Camera.main;
        EventSystem = EventSystem.current;
        
    }

    ///<summary> returns the first ShipCell component found on the colliders hit by the last raycast</summary>
    private ShipCell GetFirstCell()
    {
        // Only the first _raycastCount entries come from the latest cast, and entries past that
        // may be stale.
        for (int i = 0; i < _raycastCount; i++)
        {
            var hit2D = _raycastHits[i];
            if (hit2D.collider != null)
            {
                var cell = hit2D.collider.GetComponent<ShipCell>();
                if(cell != null){
                    return cell;
                }
            }
        }
        return null;
    }

    public ShipCell RaycastCell(Ray ray)
    {
        _raycastCount = Physics2D.GetRayIntersectionNonAlloc(ray, _raycastHits);
        return GetFirstCell();
    }

    public ShipCell GetCellFromMouse()
    {
        var mousePosition = Camera.ScreenToWorldPoint(_input.mousePosition);
        // A zero direction turns this into a point test at the pointer's world position.
        _raycastCount = Physics2D.RaycastNonAlloc(mousePosition, Vector2.zero, _raycastHits);

        return GetFirstCell();
    }

    public Module GetNonEmptyFromMouse()
    {
        var shipCell = GetCellFromMouse();
        // A cell that is not real yields null, the same as hitting no cell at all.
        return shipCell != null && shipCell.IsReal ? shipCell.Module : null;
    }
}

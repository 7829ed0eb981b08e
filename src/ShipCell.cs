/*
 * Unity component for one grid cell of a ship, holding the placed module, the cell's allowed
 * module-type flags and its grid position. A module spanning several cells is set on each, but
 * only its root cell becomes the module's owner and writes save data.
 */
using Newtonsoft.Json;
using ShipBuilding;
using ShipBuilding.Modules;
using UnityEngine;

public class ShipCell : MonoBehaviour, IShipCell
{
    
    bool _isRoot;
    
    public Module Module { get; private set; }
    protected ModuleTypes Type { get; private set; }
    public Transform Transform { get; private set; }
    public IntVector2 GridPosition { get; set; }
    public Ship Ship { get; set; }
    
    public bool IsEmpty => Module == null;
    public bool IsReal => Type > 0;
    /// <summary>
    /// A cell is dual when its flags hold both a normal-cell bit and the engine bit.
    /// </summary>
    protected bool IsDualCell => IsNormal && IsEngine;
    protected bool IsEngine => Type.HasFlag(ModuleTypes.Engine);
    bool IsNormal => (Type & ModuleTypes.NormalCell) > 0;
    protected bool IsSpecial { get; private set; }
    
    void Awake()
    {
        Transform = GetComponent<Transform>();
    }
    
    /// <summary>
    /// Parents the module under this cell and sets its scale to the inverse of the cell's local
    /// scale, so a cell scaled 0.5 gives the module 2 and it keeps its own size.
    /// </summary>
    public virtual void SetModule(Module m, bool isRoot, bool instant)
    {
        Module = m;
        if (isRoot)
            Module.Cell = this;
        _isRoot = isRoot;
        
        Module.Ship = Ship;
        Module.Transform.parent = Transform;

        var scaleX = 1f / Transform.localScale.x;
        var scaleY = 1f / Transform.localScale.y;
        Module.SetScale(new Vector3(scaleX, scaleY, 1));
    }

    public virtual void Clear()
    {
        Module = null;
    }
    
    public void ClearAndDestroyModule()
    {
        if (Module != null)
            Destroy(Module.gameObject);
        Clear();
    }

    public bool HasModuleFlag(ModuleTypes type)
    {
        // True when any bit of the given flags is set, not only when all are.
        return ( Type & type) > 0;
    }

    public void SetModuleFlags(ModuleTypes type, bool isSpecial = false)
    {
        Type = type;
        IsSpecial = isSpecial;
        UpdateGraphics();
    }
    
    protected virtual void UpdateGraphics() {}
    
    public CellData GetSaveData()
    {
        // Null for empty or non-root cells, so a multi-cell module is saved once.
        return IsEmpty || !_isRoot ? null : new CellData(GridPosition.x, GridPosition.y, Module.ModuleKey);
    }

    public override string ToString()
    {
        return $"{GridPosition.x}:{GridPosition.y} {Module.ModuleKey}";
    }
    
    public Vector3 CalculateScale()
    {
        var spriteSize = GetComponent<SpriteRenderer>().bounds.size;
        // Scales so the sprite's larger side becomes one unit; a 2x4 sprite gets 0.25.
        var scaleSize = 1f / Mathf.Max(spriteSize.x, spriteSize.y);
        return new Vector3(scaleSize, scaleSize, 1f);
    }
}

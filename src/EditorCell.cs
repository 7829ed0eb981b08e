/*
 * Shows one blueprint cell. It stores the module flags, a mod number mirrored into its text, and
 * the flat grid index. In Start it spawns a ShipBuildCell child preview, and later flag changes
 * are forwarded to that preview.
 */
using ShipBuilding.Modules;
using UnityEngine;

public class EditorCell : MonoBehaviour
{
	[SerializeField] TextMesh _modNumberText;
	[SerializeField] ShipBuildCell _shipCellPrefab;

	ModuleTypes _cellType;
	int _modNumber;
	ShipCell _shipCell;

	public ModuleTypes Cell
	{
		get => _cellType;
		set {
			_cellType = value;
			if(_shipCell)
				_shipCell.SetModuleFlags(value);
		}
	}
	
	public int ModNumber
	{
		get => _modNumber;
		set {
			_modNumber = value;
			_modNumberText.text = value.ToString();
		}
	}

	public int Pos { get; set; }

    void Start()
    {
	    var cell = Instantiate(_shipCellPrefab, transform);
	    cell.GetComponent<Transform>().localPosition = new Vector3(0, 0, -1);
	    // Disabled so the preview's collider is not what the editor's point raycasts hit.
	    cell.GetComponent<Collider2D>().enabled = false;
	    cell.SetModuleFlags(_cellType, false);
	    cell.ToggleRenderers(true);
	    _shipCell = cell;
    }
}

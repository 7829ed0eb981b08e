/*
 * Shows the time left on the current ship's repair and a cost that shrinks with it, refreshed
 * every frame. The popup closes itself once no repair time remains. Repair repairs the current
 * ship and closes the popup.
 */
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using Zenject;

namespace UI.Popup
{

  public class NeedToRepairPopup : Popup
  {

    [SerializeField]
    private Text _repairTimer = null;
    [SerializeField]
    private Text _repairCostText = null;

    [Inject]
    private Shipyard _shipyard = null;
    [Inject]
    private Data.BlueprintDatabase _blueprintDatabase = null;

    private void Start()
    {
      Update();
    }

    private void Update()
    {
      var repairRemainTime = _shipyard.GetTimeToRepairCurrent();
      // Closes as soon as the remaining time reaches zero or below, before any slot or blueprint
      // data is read.
      if (repairRemainTime <= 0)
      {
        Close();
        return;
      }
      _repairTimer.text = StringUtil.TimeToString(repairRemainTime);

      var lockedShipData = _shipyard.GetSlotData(_shipyard.CurrentActiveSlot).CurrentBuildData;
      var blueprint = _blueprintDatabase.GetMainBlueprint(lockedShipData);
      // The blueprint repairTime is multiplied by 60 before dividing. For example, with repairTime
      // 10, repairCost 50 and 300 remaining, 300 / 600 = 0.5 and the cost is 25. Ceiling means any
      // fraction left rounds up.
      var repairTimeRelative = repairRemainTime / (blueprint.repairTime * 60f);
      var repairCost = Mathf.CeilToInt(blueprint.repairCost * repairTimeRelative);
      _repairCostText.text = repairCost.ToString();
    }

    [UsedImplicitly]
    public void Repair()
    {
      _shipyard.RepairCurrentShip();
      Close();
    }
  }
}

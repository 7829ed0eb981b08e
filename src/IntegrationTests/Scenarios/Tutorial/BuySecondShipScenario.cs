/*
 * Tutorial scenario that buys a second ship, enters edit mode and fills the grid by dragging 1x1
 * modules onto cells given as (x, y). Six ballistic modules go to x 1 and 2 at y 2 to 4. Reactors
 * go to (1, 1) and (2, 1), engines to (1, 0) and (2, 0), and armor to (0, 1) and (3, 1). The
 * scenario then accepts the layout and waits for the loading popup.
 */
using IntegrationTests.Finders;
using IntegrationTests.Steps;
using UI;
using YieldInstructions;


namespace IntegrationTests.Scenarios.Tutorial
{
    public class BuySecondShipScenario : Scenario
    {
        public BuySecondShipScenario(string name = null) : base(name)
        {
            // Shared by all twelve DragDropModule steps so that every drag runs at the same pace.
            const float duration = 0.25f;

            // Each drag builds its own pair of finders. Cells are matched by local position, so
            // ShipCell(1, 2) means x 1, y 2 in the grid's local space.
            Append(
                new ClickButtonStep(@"BottomNav/SellShipButton"),
                new WaitForDoorsStep(),
                new ClickButtonStep(@"BuyUI/NormalState/BuyButton"),
                new WaitForPopupAndDoorsStep(),
                ScenarioCollection.ShipEditMode(),
                new ClickMonoStep<ModuleButton>(Finder.ModuleButton("Ballistic1x1")),
                new ClickButtonStep(@"StructuralFrame/ControlPanel/CloseButton"),
                new DragDropModule(Finder.ModuleButton("Ballistic1x1"), Finder.ShipCell(1, 2), duration),
                new DragDropModule(Finder.ModuleButton("Ballistic1x1"), Finder.ShipCell(1, 3), duration),
                new DragDropModule(Finder.ModuleButton("Ballistic1x1"), Finder.ShipCell(1, 4), duration),
                new DragDropModule(Finder.ModuleButton("Ballistic1x1"), Finder.ShipCell(2, 2), duration),
                new DragDropModule(Finder.ModuleButton("Ballistic1x1"), Finder.ShipCell(2, 3), duration),
                new DragDropModule(Finder.ModuleButton("Ballistic1x1"), Finder.ShipCell(2, 4), duration),
                new DragDropModule(Finder.ModuleButton("Reactor1x1"),   Finder.ShipCell(1, 1), duration),
                new DragDropModule(Finder.ModuleButton("Reactor1x1"),   Finder.ShipCell(2, 1), duration),
                new DragDropModule(Finder.ModuleButton("Engine1x1"),    Finder.ShipCell(1, 0), duration),
                new DragDropModule(Finder.ModuleButton("Engine1x1"),    Finder.ShipCell(2, 0), duration),
                new DragDropModule(Finder.ModuleButton("Armor1x1"),     Finder.ShipCell(0, 1), duration),
                new DragDropModule(Finder.ModuleButton("Armor1x1"),     Finder.ShipCell(3, 1), duration),
                new WaitFrames(3),
                new ClickButtonStep(@"BuildUI/EditButtonsPanel/Accept"),
                new WaitForLoadingPopupStep(),
                new WaitFrames(3)
            );
        }
    }
}

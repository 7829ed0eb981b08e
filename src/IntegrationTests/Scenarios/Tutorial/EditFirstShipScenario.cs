/*
 * Tutorial scenario that enters edit mode and drags five 1x1 modules onto the first ship's cells.
 * It then clicks cells (1, 4) and (2, 1), accepts the layout and waits for the loading popup.
 */
using IntegrationTests.Finders;
using IntegrationTests.Steps;
using YieldInstructions;


namespace IntegrationTests.Scenarios.Tutorial
{
    public class EditFirstShipScenario : Scenario
    {
        public EditFirstShipScenario(string name = null) : base(name)
        {
            // Shared by the five drags so they all run at the same pace.
            const float duration = 0.25f;

            Append(
                ScenarioCollection.ShipEditMode(),
                new DragDropModule(Finder.ModuleButton("Ballistic1x1"), Finder.ShipCell(1, 2), duration),
                new DragDropModule(Finder.ModuleButton("Ballistic1x1"), Finder.ShipCell(1, 3), duration),
                new DragDropModule(Finder.ModuleButton("Reactor1x1"),   Finder.ShipCell(1, 1), duration),
                new DragDropModule(Finder.ModuleButton("Engine1x1"),    Finder.ShipCell(1, 0), duration),
                new DragDropModule(Finder.ModuleButton("Armor1x1"),     Finder.ShipCell(0, 1), duration),
                new SimpleClickStep<ShipCell>(Finder.ShipCell(1, 4)),
                new SimpleClickStep<ShipCell>(Finder.ShipCell(2, 1)),
                new WaitFrames(3),
                new ClickButtonStep(@"BuildUI/EditButtonsPanel/Accept"),
                new WaitForLoadingPopupStep(),
                new WaitFrames(3)
            );
        }
    }
}

/*
 * Clicks the sell-ship button to open the shop and waits two frames. It then clicks the category
 * button matching the given ship class and waits for the door transition.
 */
using Data;
using IntegrationTests.Finders;
using IntegrationTests.Steps;
using UI;
using YieldInstructions;
using Condition = IntegrationTests.Finders.Condition<UI.ShipCategory>;


namespace IntegrationTests.Scenarios
{
    public class OpenShipCategoryScenario : Scenario
    {
        public OpenShipCategoryScenario(ShipClass shipCategory)
        {
            Append(
                new ClickButtonStep(@"BottomNav/SellShipButton"),
                new WaitFrames(2),
                new ClickMonoWithButtonStep<ShipCategory>(Finder.ShipCategory(shipCategory)),
                new WaitForDoorsStep()
            );
        }
    }
}

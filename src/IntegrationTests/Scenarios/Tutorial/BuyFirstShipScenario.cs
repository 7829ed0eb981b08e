/*
 * Tutorial scenario that dismisses the tutorial popup, opens the shop, buys a ship and then waits
 * for the resulting popup and the door transition.
 */
using IntegrationTests.Steps;


namespace IntegrationTests.Scenarios.Tutorial
{
    public class BuyFirstShipScenario : Scenario
    {
        public BuyFirstShipScenario(string name = null) : base(name)
        {
            Append(
                new ClickTutorialPopup(),
                new ClickButtonStep(@"BottomNav/SellShipButton"),
                new WaitForDoorsStep(),
                new ClickButtonStep(@"BuyUI/NormalState/BuyButton"),
                new WaitForPopupAndDoorsStep()
            );
        }
    }
}

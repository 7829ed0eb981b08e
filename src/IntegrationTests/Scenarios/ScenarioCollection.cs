/*
 * Prebuilt scenarios for the main menu flows. They cover a tutorial battle started straight from
 * the battle button, a normal battle that first passes through the reroll scene, a repeated battle
 * loop and entering ship edit mode.
 */
using IntegrationTests.Steps;
using YieldInstructions;


namespace IntegrationTests.Scenarios
{
    static public class ScenarioCollection
    {
        public static Scenario RunTutorialBattle(bool waitForTutorialPopup = false)
        {
            return new Scenario(nameof(RunTutorialBattle))
                .Append(new ClickButtonStep(@"BottomNav/BattleButton"))
                .Append(new WaitSceneTestStep(SceneName.BattleScene))
                .Append(new BattleStep(waitForTutorialPopup))
                .Append(3);
        }

        public static Scenario RunSingleBattle()
        {
            return new Scenario(nameof(RunSingleBattle))
                .Append(new ClickButtonStep(@"BottomNav/BattleButton"))
                .Append(new WaitSceneTestStep(SceneName.RerollScene))
                .Append(new ClickButtonStep(@"Buttons/Fight"))
                .Append(new WaitSceneTestStep(SceneName.BattleScene))
                .Append(new BattleStep())
                .Append(3);
        }

        public static Scenario RunBattles(int count)
        {
            // The count goes into the name, so RunBattles(3) is named 'RunBattles(3)' and holds
            // three separate RunSingleBattle scenarios; a count of zero or less gives an empty
            // scenario.
            var result = new Scenario(nameof(RunBattles) + $"({count})");

            for (var i = 0; i < count; i++)
            {
                result.Append(RunSingleBattle());
            }

            return result;
        }

        public static Scenario ShipEditMode()
        {
            // The trailing 0.5f goes through Append(float) and becomes a half-second wait in
            // scaled time after the click.
            return new Scenario("ShipEditMode")
                .Append(new ClickButtonStep("BottomNav/EditShipButton"))
                .Append(0.5f);
        }
    }
}

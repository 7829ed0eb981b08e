/*
 * Tutorial scenario that waits for the name prompt scene, clicks the 'Man' portrait button, writes
 * a player name into the input field and confirms.
 */
using IntegrationTests.Finders;
using IntegrationTests.Steps;
using UI;
using UnityEngine;
using UnityEngine.UI;


namespace IntegrationTests.Scenarios.Tutorial
{
    public class NamePromptScenario : Scenario
    {
        public NamePromptScenario(string name = null) : base(name)
        {
            // Mono asserts both that the path exists and that it carries an InputField, once the
            // finder runs.
            var inputFinder = Finder.Mono<InputField>(@"Group/Panel/NamePrompt");

            Append(
                new WaitSceneTestStep(SceneName.NamePrompt, false),
                new ClickButtonStep(@"Group/PortraitMask/Man"),
                new WriteInputStep(inputFinder, GetPlayerName),
                new ClickButtonStep(@"Group/Panel/Confirm")
            );
        }

        private string GetPlayerName()
        {
            // The stored device name is reused as the player name; a bot name is generated only
            // when no name is stored.
            var name = PlayerPrefs.GetString(@"device");

            if (string.IsNullOrEmpty(name))
            {
                name = BaseBotTest.GenerateBotName();
            }

            return name;
        }
    }
}

/*
 * Clicks a Unity UI Button found by path, through ClickMonoStep.
 */
using UnityEngine.UI;

namespace IntegrationTests.Steps
{
    public class ClickButtonStep : ClickMonoStep<Button>
    {
        public ClickButtonStep(string path, bool checkAvailability = true) : base(path, checkAvailability)
        {
        }
    }
}

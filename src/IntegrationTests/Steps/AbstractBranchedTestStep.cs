/*
 * Empty abstract subclass of TestStep that BranchedTestStep derives from.
 */
namespace IntegrationTests.Steps
{
    public abstract class AbstractBranchedTestStep : TestStep
    {
    }
}

namespace IntegrationTests
{
    /// <summary>
    /// An assert checked once, before or after a step, with no event subscription.
    /// </summary>
    public interface ISimpleAssert : IAssert
    {
    }
}

/*
 * Server targets; Local is 0, and Default is the last member.
 */
namespace Server
{
    public enum ServerType
    {
        Local,
        Development,
        Production,
        Beta,
        Default,
    }
}

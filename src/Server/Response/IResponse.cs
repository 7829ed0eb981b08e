/*
 * Empty marker interface for server responses.
 */
namespace Server.Response
{
    public interface IResponse
    {
    }
}

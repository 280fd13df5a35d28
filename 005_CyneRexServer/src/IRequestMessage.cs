/*
 * Contract for request messages, each exposing a method name as a string.
 */
namespace CyneRex.Server
{
    public interface IRequestMessage
    {
        string MethodName { get; }
    }
}

/*
 * Punch kinds with fixed values; Entrance and Exit are aliases equal to Entering and Leaving.
 */
namespace ServiceDefinitions.Server
{
    public enum PunchOperation
    {
        Entering = 1,
        Leaving = 2,
        Punching = 3,
        Relieving = 4,
        Entrance = Entering,
        Exit = Leaving
    }
}

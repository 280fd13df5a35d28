/*
 * Presence states reported through ICurrentUserState: unknown, entered or left.
 */
namespace CyneRex.Security.Identity
{
    public enum UserStateValues
    {
        Unknown,
        Entered,
        Left
    }
}

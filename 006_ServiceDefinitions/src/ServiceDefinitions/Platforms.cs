/*
 * Client platforms with fixed numbers, where zero is Unknown; these values key the auto-update
 * settings.
 */
namespace ServiceDefinitions
{
    public enum Platforms
    {
        Unknown = 0, Android = 1, iOS = 2
    }
}

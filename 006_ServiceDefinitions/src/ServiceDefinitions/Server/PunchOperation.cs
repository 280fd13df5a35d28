namespace ServiceDefinitions.Server
{
    /// <summary>
    /// Values start at 1 so that 0 is not a valid operation.
    /// </summary>
    public enum PunchOperation
    {
        Start = 1,
        Pause = 2,
        Resume = 3,
        End = 4
    }
}

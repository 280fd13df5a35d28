namespace CyneRex.Server
{
    /// <summary>
    /// Error codes the server sends in Error_code, by name.
    /// </summary>
    public enum ObbezoErrors
    {
        WRONG_DATASET
    }
}

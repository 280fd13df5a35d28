namespace SolviTro.Core.Infraestructure
{
    public enum LockMode
    {
        /// <summary>
        /// Each caller runs its own refresh.
        /// </summary>
        None,
        /// <summary>
        /// A caller arriving while a refresh runs waits for that refresh and gets its result.
        /// </summary>
        Wait
    }
}

namespace CyneRex.Security.Identity
{
    /// <summary>
    /// Values of IUserIdentity.Role; each selects the user interface and the user type.
    /// </summary>
    public static class Role
    {
        public const int Role0 = 0;
        public const int Role1 = 1;
        public const int Role2 = 2;

        /// <summary>
        /// Employees check in and out on the site screens, as an IRole1User.
        /// </summary>
        public const int EMPLOYEE = Role1;
    }
}

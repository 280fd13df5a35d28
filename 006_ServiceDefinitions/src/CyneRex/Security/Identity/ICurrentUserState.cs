/*
 * Read-only snapshot of a user's presence state, with a display caption and the time it began.
 */
using System;

namespace CyneRex.Security.Identity
{
    public interface ICurrentUserState
    {
        UserStateValues State { get; }
        string Caption { get; }
        DateTime Since { get; }
    }
}

using System;

namespace Obbezo.Infraestructure.Power
{
    /// <summary>
    /// Keeps the screen on while held; disposing releases it. Handed in by the platform.
    /// </summary>
    public interface ISleepLock : IDisposable
    {
    }
}

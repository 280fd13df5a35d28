using System;

namespace Obbezo.UI.Services
{
    /// <summary>
    /// Full screen lasts until the returned handle is disposed. Handed in by the platform.
    /// </summary>
    public interface IFullScreenActivator
    {
        IDisposable EnterFullScreen();
    }
}

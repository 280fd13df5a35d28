using System;

namespace Obbezo.Services
{
    /// <summary>
    /// The terms the user must accept; a higher version asks again.
    /// </summary>
    public interface ILicenseAgreement
    {
        int Version { get; }
        Uri LicenseAgreementSource { get; }
    }
}

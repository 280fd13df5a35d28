/*
 * Supplies the app's license agreement, with a fixed version of 1 and the web address of its
 * terms.
 */
using System;
using Obbezo.Services;
using Xamarin.Forms.Internals;

namespace MiriNex.Services
{
    [Preserve(AllMembers = true)]
    class LicenseAgreement : ILicenseAgreement
    {
        public int Version { get; } = 1;
        public Uri LicenseAgreementSource { get; } = new Uri("https://www.vendor-docs.example/terms/TermsAndConditions_App.htm");
    }
}

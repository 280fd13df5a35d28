// Stands in for the phone's speaker (MiriNex.Android's AndroidToneGenerator): each beep is reported,
// as the store reports its updates.
using Obbezo.Infraestructure.Audio;

namespace Stubs.Host
{
    public class HostToneGenerator : IToneGenerator
    {
        public void Beep() => HostPlatform.OnPhoneActed("beeps");
    }
}

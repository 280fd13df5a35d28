using Android.Media;
using Obbezo.Infraestructure.Audio;

namespace MiriNex.Droid
{
    /// <summary>
    /// A short beep on the notification stream at full volume.
    /// </summary>
    public class AndroidToneGenerator : IToneGenerator
    {
        private readonly ToneGenerator Generator = new ToneGenerator(Stream.Notification, ToneGenerator.MaxVolume);

        public void Beep() => Generator.StartTone(Tone.PropBeep, 150);
    }
}

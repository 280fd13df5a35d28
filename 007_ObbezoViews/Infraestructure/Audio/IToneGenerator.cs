namespace Obbezo.Infraestructure.Audio
{
    /// <summary>
    /// Handed in by the platform.
    /// </summary>
    public interface IToneGenerator
    {
        void Beep();
    }
}

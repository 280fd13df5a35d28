/*
 * Maps a flag to an opacity through BoolToValueConverter. Both values start at 1, so nothing fades
 * until a page sets one.
 */
namespace Obbezo.Infraestructure.Converters
{
    public class BoolToOpacityConverter : BoolToValueConverter<double>
    {
        public double OpacityIfTrue { get => ValueIfTrue; set => ValueIfTrue = value; }
        public double OpacityIfFalse { get => ValueIfFalse; set => ValueIfFalse = value; }

        public BoolToOpacityConverter()
        {
            ValueIfTrue = 1;
            ValueIfFalse = 1;
        }
    }
}

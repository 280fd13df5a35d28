using Obbezo.Infraestructure.ViewModels;

namespace Obbezo.UI.Forms
{
    /// <summary>
    /// The orientation of the last page laid out; pages report their size from OnSizeAllocated.
    /// </summary>
    public class DisplayOrientation : NotifyPropertyChangedImpl
    {
        public static DisplayOrientation Current { get; } = new DisplayOrientation();

        private bool _isPortrait = true;
        public bool IsPortrait
        {
            get => _isPortrait;
            private set
            {
                if (_isPortrait == value)
                    return;

                _isPortrait = value;
                OnPropertyChanged();
            }
        }

        public static void NotifyPageSize(double width, double height)
        {
            // Forms allocates -1 x -1 before the first real layout; that size tells nothing.
            if (width > 0 && height > 0)
                Current.IsPortrait = height >= width;
        }
    }
}

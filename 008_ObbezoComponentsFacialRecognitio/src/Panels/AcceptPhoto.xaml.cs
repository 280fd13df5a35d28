/*
 * Shows a picture with accept and reject commands, each passing true or false respectively to the
 * caller's result callback.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Obbezo.Components.FacialRecognition.Panels
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AcceptPhoto
    {
        public ImageSource UserPicture { get; set; }

        public ICommand Accept { get; private set; }

        public ICommand Reject { get; private set; }

        public AcceptPhoto(ImageSource image, Action<bool> resultHandler)
        {
            UserPicture = image;
            Accept = new Command(() => resultHandler(true));
            Reject = new Command(() => resultHandler(false));
            // The view binds to its own properties, so the XAML can reach UserPicture, Accept and
            // Reject directly.
            BindingContext = this;
            InitializeComponent();
        }
    }
}

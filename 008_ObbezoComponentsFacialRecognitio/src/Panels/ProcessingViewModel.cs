/*
 * View model for a waiting panel that starts busy with a wait caption; setting an error message
 * ends the busy state and signals HasFailed.
 */
using SolviTro.Core.Extensions;
using Obbezo.Infraestructure.ViewModels;
using Xamarin.Forms;

namespace Obbezo.Components.FacialRecognition.Panels
{
    public class ProcessingViewModel : BaseViewModel
    {
        string _errorMessage;
        string _caption = Views.Resources.AddUser.captionWait;

        public ProcessingViewModel() => IsBusy = true;

        public ImageSource UserPicture { get; set; }

        public string Caption { get => _caption; set => SetProperty(ref _caption, value); }

        public string ErrorMessage
        {
            get => _errorMessage;
            set
            {
                // Blank text is stored as null, so clearing the error restores IsBusy and clears
                // HasFailed, and IsBusy is set only when the stored value changes.
                if (SetProperty(ref _errorMessage, value.NullIfEmptyOrWhitespace()))
                {
                    IsBusy = _errorMessage.IsNullOrWhitespace();
                    OnPropertyChanged(nameof(HasFailed));
                }
            }
        }

        /// <summary>
        /// A null message makes the lifted comparison false.
        /// </summary>
        public bool HasFailed => _errorMessage?.Length > 0;
    }


}

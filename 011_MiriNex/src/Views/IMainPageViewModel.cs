/*
 * Declares what the main page needs from its view model: lifecycle and back-button hooks, plus
 * busy, online, user, caption, logout and content state, with change notification through
 * INotifyPropertyChanged.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace MiriNex.Views
{
    public interface IMainPageViewModel: System.ComponentModel.INotifyPropertyChanged
    {
        void OnAppearing();
        void OnDisappearing();
        bool OnBackButtonPressed();
        bool IsBusy { get; }
        public ICommand Logout { get; }
        bool Online { get; }
        string UserName { get; }
        string SiteSelectionCaption { get; }
        View MainContents { get; }
    }
}

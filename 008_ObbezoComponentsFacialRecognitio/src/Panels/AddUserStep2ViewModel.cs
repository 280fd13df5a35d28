/*
 * Holds a user name, user id and a command; nothing here reads or runs them.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace Obbezo.Components.FacialRecognition.Panels {
    public class AddUserStep2ViewModel {

        public string UserName { get; set; }
        public string UserId { get; set; }
        /// <summary>
        /// Stays null until a caller assigns it.
        /// </summary>
        public ICommand Continue { get; set; }

        public AddUserStep2ViewModel() { }
    }
}

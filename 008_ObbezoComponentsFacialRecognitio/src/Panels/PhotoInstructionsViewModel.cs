/*
 * Holds an IRMode flag and two settable commands, exposing whether AddUser is available.
 */
using System.Windows.Input;

namespace Obbezo.Components.FacialRecognition.Panels
{
    public class PhotoInstructionsViewModel
    {
        public bool IRMode { get; set; }
        public ICommand Continue { get; set; }
        public ICommand AddUser { get; set; }
        /// <summary>
        /// Recomputed on each read, so it is false whenever AddUser is null.
        /// </summary>
        public bool AddUserEnabled => AddUser != null;

    }
}

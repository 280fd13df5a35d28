/*
 * Lists worker profiles built from each user-data dictionary and returns the chosen dictionary to
 * the caller. Show pushes the page and awaits a completion source. Choosing a profile through
 * Selected marks it and pops the page, and leaving the page completes the source.
 */
using Obbezo.Infraestructure.Converters;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using SolviTro.Core.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Obbezo.Components.QRScanner.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WorkerProfileSelector : ContentPage
    {
        /// <summary>
        /// Completed once by OnDisappearing; Show awaits its task.
        /// </summary>
        readonly TaskCompletionSource<Dictionary<string, string>> Completion = new TaskCompletionSource<Dictionary<string, string>>();

        public static async Task<Dictionary<string, string>> Show(INavigation navigation, Dictionary<string, string>[] userData)
        {
            var dialog = new WorkerProfileSelector(userData);
            await navigation.PushAsync(dialog);
            // Resumes only after the page has disappeared, not when the push finishes.
            return await dialog.Completion.Task;
        }

        public ObservableCollection<WorkerProfile> Profiles { get; } = new ObservableCollection<WorkerProfile>();

        private WorkerProfile _selected;

        public WorkerProfile Selected
        {
            get { return _selected; }
            set
            {
                _selected = value;

                OnPropertyChanged();
                // Each profile's IsSelected is recomputed with Matches against the new value.
                Profiles.ForEach(p => p.IsSelected = p.Matches(_selected));

                // Any assignment, even null, pops the page, and the resulting disappearance hands
                // the selection's UserData to Show.
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    Navigation.PopAsync();
                });
            }
        }

        public WorkerProfileSelector(Dictionary<string, string>[] userData)
        {
            // The page binds to its own Profiles and Selected.
            BindingContext = this;
            userData.ForEach(u => Profiles.Add(new WorkerProfile(u)));
            InitializeComponent();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // The first time the page is left, in any way including back navigation, completes
            // Show; the result is null when nothing was picked.
            Completion.TrySetResult(Selected?.UserData);
        }
    }
}

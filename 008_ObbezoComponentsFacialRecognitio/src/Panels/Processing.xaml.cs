/*
 * Content view for a processing panel whose XAML bindings resolve against the ProcessingViewModel
 * given to its constructor.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Obbezo.Components.FacialRecognition.Panels
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Processing : ContentView
    {
        public Processing() : this(default(ProcessingViewModel)) { }
        public Processing(ProcessingViewModel model)
        {
            InitializeComponent();
            // InitializeComponent runs first, so a null model throws only after the XAML has
            // loaded.
            BindingContext = model ?? throw new ArgumentNullException(nameof(model));
        }
    }
}

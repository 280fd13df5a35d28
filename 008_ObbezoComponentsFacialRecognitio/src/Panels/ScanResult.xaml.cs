/*
 * Shows the result of a face scan: the constructor keeps the reading details, and the view binds
 * to itself so its XAML reads the derived properties, which fall back to false or null when
 * details are missing.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using SolviTro.Core.Extensions;

using Obbezo.Components.FacialRecognition.Models;

#nullable enable
namespace Obbezo.Components.FacialRecognition.Panels
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ScanResult : ContentView
    {
        #region Properties
        private readonly CurrentReadingDetails? Model;

        /// <summary>
        /// True only when direccion_lectura is 1; null details or response give false.
        /// </summary>
        public bool IsEntering { get => Model?.serverResponse?.direccion_lectura == 1; }

        public string? WorkerName { get => Model?.userData?.TryGetValue("suj"); }

        public byte[]? UserImage { get => Model?.userPicture; }

        /// <summary>
        /// Set once at construction, so it shows when the view was made.
        /// </summary>
        public DateTime CurrentDate { get; } = DateTime.Now;
        #endregion Properties

        #region Constructor
        public ScanResult(CurrentReadingDetails? details)
        {
            Model = details;

            // XAML bindings resolve against this view's own properties.
            BindingContext = this;

            this.InitializeComponent();
        }
        #endregion Constructor
    }
}

/*
 * A Xamarin.Forms grid panel that takes one JPEG from its camera view when the Shutter command
 * runs, beeps when a tone generator was resolved, and passes the bytes to a caller-supplied
 * command. Shutter runs OnShutter, which uses the photoTaken flag to admit a single capture.
 */
using SolviTro.Core.Infraestructure.PicoIoC;
using Obbezo.Infraestructure.Audio;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Obbezo.Components.FacialRecognition.Panels
{
    [XamlCompilation( XamlCompilationOptions.Compile )]
    public partial class PhotoBooth : Grid
    {
        readonly IToneGenerator toneGenerator;
        readonly ICommand ImageCaptured;
        int photoTaken;

        public ICommand Shutter { get; }
        public bool UseBackCamera { get; }

        /// <summary>
        /// With no command, OnShutter returns at once, so the shutter does nothing.
        /// </summary>
        public PhotoBooth() : this( null )
        {
        }
        public PhotoBooth( ICommand imageCapturedCommand, bool useBackCamera = false) : base()
        {
            this.ImageCaptured = imageCapturedCommand;
            // Bindings then resolve against the panel's own properties, such as Shutter.
            this.BindingContext = this;
            this.toneGenerator = DependencyProvider.Current.TryResolve<IToneGenerator>();

            this.Shutter = new Command( async () => await this.OnShutter() );
            this.UseBackCamera = useBackCamera;

            // Shutter and UseBackCamera are set before this call, so they already hold values
            // while the layout loads.
            this.InitializeComponent();

            if( !DesignMode.IsDesignModeEnabled )
            {
                // Takes the first listed size of at least 840000 pixels: 1280x720 (921600)
                // qualifies, 1024x768 (786432) does not; with no match the result is null.
                this.CameraView.ResolutionChooserDelegate = sizes => sizes.FirstOrDefault( s => s.Width * s.Height >= 840000 );
            }
        }

        async Task OnShutter()
        {
            if( this.ImageCaptured == null )
                return;

            // The flag is set to 1 and reset only when the capture fails, so only the first
            // successful shutter press in this panel's lifetime captures; later presses, including
            // ones during an ongoing capture, do nothing.
            if( Interlocked.Exchange( ref this.photoTaken, 1 ) == 0 )
            {
                try
                {
                    var bytes = await this.CameraView.CaptureJpeg();
                    this.toneGenerator?.Beep();

                    if( this.ImageCaptured.CanExecute( bytes ) )
                        this.ImageCaptured.Execute( bytes );
                }
                catch( Exception )
                {
                    // Clearing the flag lets a later press try the capture again.
                    Interlocked.Exchange( ref this.photoTaken, 0 );
                }
            }
        }
    }
}

/*
 * Starts the app by initializing Xamarin.Essentials and Xamarin.Forms, registering the shared and
 * Android dependencies, and then loading App. It also passes permission results on to the camera
 * component and to Essentials.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using SolviTro.Components.CameraStream.Droid;
using SolviTro.Core.Infraestructure.PicoIoC;
using Xamarin.Forms.Platform.Android;

namespace MiriNex.Droid
{
    /// <summary>
    /// Listing screen size and orientation here keeps Android from recreating the activity on
    /// rotation, so OnCreate does not run again.
    /// </summary>
    [Activity(Label = "MiriNex", Theme = "@style/Theme.MaterialComponents.Light.NoActionBar", MainLauncher = true,
        ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
    public class MainActivity : FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            // Loads the renderer's assembly, so Forms.Init finds its ExportRenderer.
            _ = typeof(CameraStreamRenderer);
            Xamarin.Forms.Forms.Init(this, savedInstanceState);
            // Dependencies are registered before LoadApplication, so they exist before App is
            // built. The activity is handed to the Android initializer for the services that need
            // its window or context.
            DependencyProvider.Initialize(new AppDependencyConfigurator(), new AndroidDependencyInitializer(this));
            LoadApplication(new App());
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            // The camera request of CameraStreamRenderer waits for this result.
            CameraPermissions.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }
    }
}

using System.Linq;
using System.Threading.Tasks;
using Android;
using Android.Content;
using Android.Content.PM;
using Android.Runtime;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using Xamarin.Forms.Platform.Android;

namespace SolviTro.Components.CameraStream.Droid
{
  /// <summary>
  /// Keeps one handler per process, so the camera permission is checked or requested only on the
  /// first call.
  /// </summary>
  public static class CameraPermissions
  {
    private static CameraPermissionsHandler handler;

    /// <returns>A bool of if we have access to the device's camera.</returns>
    public static Task<bool> CanAccessCameraAsync(Context context)
    {
      // Later calls reuse the first handler and ignore their own context, so they get the same
      // task even after the user answers.
      handler = handler ?? new CameraPermissionsHandler(context);
      return handler.CanAccessCameraAsync;
    }

    public static void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResult)
    {
      handler?.UpdateCameraPermissions(requestCode, permissions, grantResult);
    }

    /// <summary>
    /// Interal handler to have logic separated from public interface.
    /// </summary>
    class CameraPermissionsHandler
    {
      /// <summary>
      /// The permission result must come back with this request code or the pending task never
      /// completes.
      /// </summary>
      private const int _requestCode = 51950;
      private readonly TaskCompletionSource<bool> _canAccessCameraPending;

      public readonly Task<bool> CanAccessCameraAsync;

      public CameraPermissionsHandler(Context context)
      {
        // If the permission is already granted, the task completes at once and no request is made,
        // so the pending source stays null.
        if (ContextCompat.CheckSelfPermission(context, Manifest.Permission.Camera) == Permission.Granted)
        {
          CanAccessCameraAsync = Task.FromResult(true);
          return;
        }

        var activity = context.GetActivity();
        if (activity == null)
        {
          // A permission request needs an Activity, so a non-Activity context fails here instead
          // of waiting forever.
          throw new System.InvalidOperationException("Provided Context was not from an Activity.");
        }
        
        _canAccessCameraPending = new TaskCompletionSource<bool>();
        CanAccessCameraAsync = _canAccessCameraPending.Task;
        // The task stays pending until the hosting Activity passes its result to
        // CameraPermissions.OnRequestPermissionsResult.
        ActivityCompat.RequestPermissions(activity, new[] { Manifest.Permission.Camera }, _requestCode);
      }

      public void UpdateCameraPermissions(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
      {
        // This should be for sure our handler but unsure
        if (requestCode == _requestCode && _canAccessCameraPending != null)
        {
          // TrySetResult ignores repeated results. An empty grantResults array, which Android
          // sends when the request is cancelled, counts as refused.
          _canAccessCameraPending?.TrySetResult(grantResults.Length > 0 && grantResults.All(r => r == Permission.Granted));
        }
      }
    }
  }
}

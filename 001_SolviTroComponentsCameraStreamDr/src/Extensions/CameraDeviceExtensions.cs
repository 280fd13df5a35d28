/*
 * Wraps the Android camera's callback-based capture in a Task and exposes a direct JNI call to the
 * Java addCallbackBuffer method. CaptureFrame builds a CaptureJob, which starts the capture in its
 * constructor and registers itself as the callback. When the camera calls back, the job completes
 * its task with the delivered bytes.
 */
using System;
using System.Threading.Tasks;
using Android.Hardware;

namespace SolviTro.Components.CameraStream.Droid.Extensions
{
    internal static class CameraDeviceExtensions
    {
        public static Task<byte[]> CaptureFrame(this Camera camera, bool compressed)
        {
            // The capture is already requested when this returns, so awaiting the task only waits
            // for the callback.
            return new CaptureJob(camera, compressed).Task;
        }

        public static void AddCallbackBuffer(this Camera self, IntPtr callbackBuffer)
        {
            // The JNI method ID is looked up on first use and kept in a static field, so later
            // calls skip the lookup.
            if (id_addCallbackBuffer_arrayB == IntPtr.Zero)
            {
                id_addCallbackBuffer_arrayB = Android.Runtime.JNIEnv.GetMethodID(Java.Lang.Object.GetObject<Java.Lang.Class>(self.Class.Handle, Android.Runtime.JniHandleOwnership.DoNotTransfer).Handle, "addCallbackBuffer", "([B)V");
            }
            // The handle is passed as the Java byte[] argument that "([B)V" expects, so callers
            // must supply a JNI array reference.
            Android.Runtime.JNIEnv.CallVoidMethod(Java.Lang.Object.GetObject<Android.Hardware.Camera>(self.Handle, Android.Runtime.JniHandleOwnership.DoNotTransfer).Handle, SolviTro.Components.CameraStream.Droid.Extensions.CameraDeviceExtensions.id_addCallbackBuffer_arrayB, new Android.Runtime.JValue(callbackBuffer));
        }

        static IntPtr id_addCallbackBuffer_arrayB;
        internal class CaptureJob : Java.Lang.Object, Android.Hardware.Camera.IPictureCallback, Android.Runtime.IJavaObject, System.IDisposable, Java.Interop.IJavaPeerable, Android.Hardware.Camera.IPreviewCallback
        {
            /// <summary>
            /// Both callbacks call SetResult, and a second SetResult on this source throws
            /// InvalidOperationException.
            /// </summary>
            private readonly TaskCompletionSource<byte[]> captureCompletionSource = new TaskCompletionSource<byte[]>();
            public Task<byte[]> Task => captureCompletionSource.Task;

            internal CaptureJob(Camera camera, bool compressed)
            {
                if (camera == null)
                {
                    throw new ArgumentNullException(nameof(camera));
                }

                if (compressed)
                {
                    // The third TakePicture argument is the JPEG callback, so the compressed
                    // result arrives through OnPictureTaken.
                    camera.TakePicture(null, null, this);
                    return;
                }

                // The one-shot callback delivers a single preview frame to OnPreviewFrame and is
                // then removed.
                camera.SetOneShotPreviewCallback(this);
            }

            public void OnPreviewFrame(byte[] data, Camera camera)
            {
                captureCompletionSource.SetResult(data);
            }

            public void OnPictureTaken(byte[] data, Camera camera)
            {
                captureCompletionSource.SetResult(data);
            }
        }
    }
}

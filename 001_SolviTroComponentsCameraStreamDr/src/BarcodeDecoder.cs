using System;
using System.Diagnostics;
using System.Threading;
using Android.Content;
using Android.Graphics;
using Android.Gms.Vision;
using Android.Gms.Vision.Barcodes;
using Android.Hardware;
using Android.Runtime;
using ApxLabs.FastAndroidCamera;
using SolviTro.Components.CameraStream.Controls;
using SolviTro.Components.CameraStream.Droid.Extensions;

namespace SolviTro.Components.CameraStream.Droid
{
  /// <summary>
  /// Receives raw preview frames from the camera and decodes them on one worker thread. At most one
  /// frame is held at a time; frames that arrive while one is being decoded go straight back to the
  /// camera's buffer queue.
  /// </summary>
  internal class BarcodeDecoder : Java.Lang.Object, INonMarshalingPreviewCallback
  {
    readonly Camera camera;
    readonly Camera.Parameters parameters;
    readonly Action<IQRReading> readingHandler;
    BarcodeDetector barcodeDetector;
    AutoResetEvent frameEvent;
    Thread workerThread;

    Java.Interop.JniObjectReference frameData;
    int disposed;
    int processing;

    /// <summary>
    /// Returns null instead of a decoder when the Vision barcode detector is not operational, so
    /// callers must check the result.
    /// </summary>
    public static BarcodeDecoder Create(Context context, Camera camera, Action<IQRReading> readingCallback)
    {
      var barcodeDetector = new BarcodeDetector.Builder(context)
        .SetBarcodeFormats(BarcodeFormat.QrCode)
        .Build();

      if (!barcodeDetector.IsOperational)
      {
        return null;
      }
      return new BarcodeDecoder(barcodeDetector, camera, readingCallback);
    }

    BarcodeDecoder(BarcodeDetector detector, Camera camera, Action<IQRReading> readingCallback)
    {
      barcodeDetector = detector ?? throw new ArgumentNullException(nameof(detector));
      this.camera = camera ?? throw new ArgumentNullException(nameof(camera));
      this.readingHandler = readingCallback ?? throw new ArgumentNullException(nameof(readingCallback));
      // Parameters are read once here, so later changes to preview size or format are not seen by
      // the frame size or by the detector.
      this.parameters = camera.GetParameters();

      frameEvent =  new AutoResetEvent(false);
      workerThread = new Thread(FrameProcessorThread);
      workerThread.Start();
    }

    public void Release()
    {
      // The exchange makes teardown run at most once, even if Release is called from several
      // threads.
      if (Interlocked.Exchange(ref disposed, 1) == 0)
      {
        try
        {
          // Because of lifecycle callback issues (where we may Release() this BarcodeDecoder instance after the Camera is already disposed)
          // other methods can be called after Camera.Release() and can throw a "java.lang.RuntimeException"
          camera?.SetPreviewCallbackWithBuffer(null);
        }
        catch (System.Exception ex)
        {
          Trace.TraceWarning("Unable to cancel SetPreviewCallbackWithBuffer() - maybe camera was disposed prematurely? - " + ex.Message);
        }

        // The event is set after disposed is 1, so the worker wakes up, sees the flag and leaves
        // its loop before Join waits up to one second. The detector and the kept frame are freed
        // only then, so a frame being decoded keeps them.
        Interlocked.Exchange(ref frameEvent, null)?.Set();
        Interlocked.Exchange(ref workerThread, null)?.Join(1000);

        Interlocked.Exchange(ref barcodeDetector, null)?.Release();
        if (frameData.IsValid)
          Java.Interop.JniObjectReference.Dispose(ref frameData);
      }
    }

    void INonMarshalingPreviewCallback.OnPreviewFrame(IntPtr data, Camera camera)
    {
      // Once Release has cleared the detector, frames are dropped and their buffer is not handed
      // back.
      if (barcodeDetector == null)
        return;

      // Only the first frame since the last reset is kept; processing goes back to 0 in the
      // worker's finally block.
      if (Interlocked.Exchange(ref processing, 1) == 0)
      {
        // This will prevent GC from moving the buffer around while we're doing processing
        frameData = new Java.Interop.JniObjectReference(data).NewGlobalRef();
        frameEvent.Set();
        return;
      }

      // The frame is skipped but its buffer is returned, so the camera always has somewhere to
      // write.
      camera.AddCallbackBuffer(data);
    }

    void FrameProcessorThread()
    {
      // The worker sets up buffers and registers the callback, so nothing arrives before this
      // thread starts.
      if (camera == null || frameEvent == null || parameters == null)
        return;

      // Fast Android Camera library automatically handles multiple buffers for us. However its preview callback works differently,
      // and lets us manage our own pool of buffers. To utilize this potentially faster plumbing, we need to set up our own buffers.
      int bitsPerPixel = Android.Graphics.ImageFormat.GetBitsPerPixel(parameters.PreviewFormat);
      // For example, 640x480 at 12 bits per pixel gives 640*480*12/8 = 460800 bytes per buffer.
      int frameSize = (parameters.PreviewSize.Width * parameters.PreviewSize.Height * bitsPerPixel) / 8; // WARN: assumes NV21
      const  int numberOfBuffers = 4;
      for (int i = 0; i < numberOfBuffers; ++i)
      {
        // This will be GC'd at the end of this for loop, however pinning this memory keeps a native pointer alive.
        // We pass the pointer down to native code via Camera.setPreviewCallback(); it uses it directory and then adds it back
        // in a queue for us to use later. Thus we manually manage this memory.
        // Android.Hardware will throw a runtime exception (and stop any inbound frames from being set to our OnPreviewFrame event)
        // if it doesn't have at least one buffer to deposit into.
        using (var frameBuffer = new FastJavaByteArray(frameSize))
        {
          camera.AddCallbackBuffer(frameBuffer);
        }
      }
      camera.SetNonMarshalingPreviewCallback(this);

      while (true)
      {
        try
        {
          if (frameEvent == null)
            break;

          // This blocks until a frame is kept or Release signals the event.
          frameEvent.WaitOne();

          if (disposed > 0)
            break;

          if (frameData.IsValid)
          {
            try
            {
              using (var imageBytes = WrapAsByteBuffer(frameData.Handle))
              {
                var frame = new Frame.Builder()
                                .SetImageData(imageBytes, parameters.PreviewSize.Width, parameters.PreviewSize.Height, (int)parameters.PreviewFormat)
                                .Build();
                // Only the first detected barcode is reported; any others in the same frame are
                // ignored.
                var barcodes = barcodeDetector.Detect(frame);

                if (barcodes.Size() > 0)
                {
                  if (barcodes.ValueAt(0) is Barcode code)
                  {
                    readingHandler?.Invoke(new QRReading(code.DisplayValue));
                  }
                }
              }
            }
            catch (System.Exception ex)
            {
              // The buffer below still goes back to the camera, so the next frame is decoded.
              Trace.TraceWarning("Unable to decode the frame - " + ex.Message);
            }

            // This releases our handle on the native memory we got in INonMarshalingPreviewCallback.OnPreviewFrame; we need to
            // release it so it doesn't leak and we can re-use the buffer for the next camera frame.
            // Because this pinned native memory was allocated within a native package and given to us via JNI, there isn't an equivalent
            // JniObjectReference.Dispose() call that tells Mono's .NET GC that this memory can now be moved
            // (https://developer.xamarin.com/api/type/Java.Interop.JniObjectReference/).
            // To address this, we do both:
            //  - Call JniObjectReference.Dispose() which will close the handle if this JniObjectReference has sole ownership over it
            //  - Call JNIEnv.DeleteGlobalRef which will explicitly release the JNI ref we acquired from Camera. JNI is effectively
            //    part of Mono's VM; we need to call DeleteGlobalRef so the GC can recognize that this memory is now safe to move around.
            //
            // This part is important! If this memory isn't released, the GC will bump into it and throw
            // "System.ExecutionEngineException: Attempting to JIT compile method ..."
            camera.AddCallbackBuffer(frameData.Handle);

            Java.Interop.JniObjectReference.Dispose(ref frameData);
            JNIEnv.DeleteGlobalRef(frameData.Handle);
          }
        }
        finally
        {
          // This runs after every wake-up, so the next frame can be kept.
          processing = 0; // reset flag to allow for a new frame to be processed
        }
      }
    }

    static unsafe Java.Nio.ByteBuffer WrapAsByteBuffer(IntPtr data)
    {
      Java.Interop.JniArgumentValue* jniArgs = stackalloc Java.Interop.JniArgumentValue[1];
      jniArgs[0] = new Java.Interop.JniArgumentValue(data);
      // This calls the static ByteBuffer.wrap(byte[]) on the pinned preview array without copying
      // it into managed memory.
      var value = _members.StaticMethods.InvokeObjectMethod("wrap.([B)Ljava/nio/ByteBuffer;", jniArgs);
      return Java.Lang.Object.GetObject<Java.Nio.ByteBuffer>(value.Handle, Android.Runtime.JniHandleOwnership.TransferLocalRef);
    }


    static readonly Java.Interop.JniPeerMembers _members = new Android.Runtime.XAPeerMembers("java/nio/ByteBuffer", typeof(Java.Nio.ByteBuffer));


    private class QRReading : IQRReading
    {
      public string DisplayText { get; }
      /// <summary>
      /// The timestamp is UTC and taken when the reading is built, after decoding, not when the
      /// frame was captured.
      /// </summary>
      public DateTime Timestamp { get; } = DateTime.UtcNow;

      public QRReading(string displayText)
      {
        DisplayText = displayText;
      }
    }
  }
}

// Device side (the phone's camera and photo gallery, driven by the device runner or a test):
//   talrarelCameraProvider.IsWaiting            : true while TakePicture or ShowGallery waits for the person.
//   talrarelCameraProvider.Supply(string path)  : the picture taken / chosen is the image file at path; null = cancelled.
using System;
using System.IO;
using System.Threading.Tasks;
using TALRAREL.Mobile.Interfaces;
using Xamarin.Essentials;
using Xamarin.Forms;

[assembly: Dependency(typeof(TALRAREL.Mobile.Droid.Services.talrarelCameraProvider))]
namespace TALRAREL.Mobile.Droid.Services
{
    /// <summary>
    /// Takes a picture with the camera, or picks one from the gallery, and keeps a copy in the app's files folder.
    /// </summary>
    public class talrarelCameraProvider : ICameraProvider
    {
        /// <summary>
        /// One wait at a time. A new request or Close ends the earlier one with null.
        /// </summary>
        static TaskCompletionSource<string> pending;

        public static bool IsWaiting => pending != null && !pending.Task.IsCompleted;

        public static void Supply(string imagePath)
        {
            pending?.TrySetResult(imagePath);
        }

        public Task<CameraResult> TakePicture()
        {
            return GetPicture(true);
        }

        public Task<CameraResult> ShowGallery()
        {
            return GetPicture(false);
        }

        public void Close()
        {
            pending?.TrySetResult(null);
        }

        async Task<CameraResult> GetPicture(bool camera)
        {
            // The camera needs camera permission and the gallery needs storage read. A refusal
            // returns null without waiting.
            PermissionStatus status = camera ? await Permissions.RequestAsync<Permissions.Camera>() : await Permissions.RequestAsync<Permissions.StorageRead>();
            if (status != PermissionStatus.Granted)
                return null;

            // Ends any earlier wait as cancelled before it is replaced.
            pending?.TrySetResult(null);
            // RunContinuationsAsynchronously keeps Supply from running the rest of GetPicture
            // inline on the caller's thread.
            pending = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
            string source = await pending.Task;
            // A null, empty or missing path counts as cancelled.
            if (string.IsNullOrEmpty(source) || !File.Exists(source))
                return null;

            string path = Path.Combine(Android.App.Application.Context.FilesDir.AbsolutePath, "IMG_" + DateTime.Now.ToString("yyyyMMdd_HHmmssfff") + Path.GetExtension(source));
            // The copy keeps the source extension and replaces a file of the same name.
            File.Copy(source, path, true);
            return new CameraResult { FilePath = path, Picture = ImageSource.FromFile(path) };
        }
    }
}

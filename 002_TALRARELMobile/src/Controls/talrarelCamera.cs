/*
 * Wraps the camera provider registered with DependencyService so the UI can take a photo or pick
 * one from the gallery. Each call awaits the provider and copies the image and its file path into
 * properties that raise PropertyChanged.
 */
using System.ComponentModel;
using System.Threading.Tasks;
using Xamarin.Forms;
using TALRAREL.Mobile.Interfaces;

namespace TALRAREL.Mobile.Controls
{
    public class talrarelCamera: INotifyPropertyChanged
    {
        /// <summary>
        /// Resolved once in the constructor and shared by ShowGallery, TakePicture and Close.
        /// </summary>
        ICameraProvider cameraProvider;

        private ImageSource picture;
        public ImageSource Picture {
            get { return picture; }
            set {
                // The equality check skips the event when the same value is assigned again.
                if (picture == value)
                    return;

                picture = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Picture)));
            }
        }

        private string filePath;
        public string FilePath {
            get { return filePath; }
            set {
                if (filePath == value)
                    return;

                filePath = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(FilePath)));
            }
        }

        public talrarelCamera()
        {
            cameraProvider = DependencyService.Get<ICameraProvider>();
        }

        public async Task ShowGallery()
        {
            var result = await cameraProvider.ShowGallery();
            if (result != null)
            {
                // Picture is assigned before FilePath, so a handler for the Picture event still
                // sees the previous FilePath.
                Picture = result.Picture;
                FilePath = result.FilePath;
            }
        }

        public async Task TakePicture()
        {
            // A null result leaves both properties as they were.
            var result = await cameraProvider.TakePicture();
            if (result != null)
            {
                Picture = result.Picture;
                FilePath = result.FilePath;
            }
        }

        public void Close()
        {
            if (cameraProvider != null)
            {
                cameraProvider.Close();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}

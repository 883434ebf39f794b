/*
 * Gets an image from the gallery or the camera as an awaited CameraResult.
 */
namespace TALRAREL.Mobile.Interfaces;

using System.Threading.Tasks;
using Xamarin.Forms;

public interface ICameraProvider
{
    Task<CameraResult> ShowGallery();

    Task<CameraResult> TakePicture();

    void Close();
}

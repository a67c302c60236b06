using ChatPointX.Services;
using Stormlion.ImageCropper;

namespace ChatPointX.Droid.Services
{
    /// <summary>Shows the crop screen over the app's current page.</summary>
    public class ImageCropperWrapper : IImageCropperWrapper
    {
        public void ShowFromFile(ImageCropper imageCropper, string imageFile)
        {
            imageCropper.Show(Xamarin.Forms.Application.Current.MainPage, imageFile);
        }
    }
}

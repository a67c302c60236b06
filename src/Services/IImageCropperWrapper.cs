using Stormlion.ImageCropper;

namespace ChatPointX.Services
{
    /// <summary>
    /// Opens the platform's crop screen for a picture already on the device; the cropper's Success
    /// gets the cropped file.
    /// </summary>
    public interface IImageCropperWrapper
    {
        void ShowFromFile(ImageCropper imageCropper, string imageFile);
    }
}

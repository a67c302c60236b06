// Stand-in for Stormlion.ImageCropper: the crop screen. Headless, the user takes the crop frame as
// it opens (the whole picture): the cropped image is written to a new file in the temp folder and
// handed to Success; a picture that can't be read goes to Failure.
using System;
using System.IO;
using Xamarin.Forms;

namespace Stormlion.ImageCropper
{
    public class ImageCropper
    {
        public enum CropShapeType { Rectangle, Oval }

        public static ImageCropper Current { get; set; }

        public CropShapeType CropShape { get; set; } = CropShapeType.Rectangle;
        public int AspectRatioX { get; set; }
        public int AspectRatioY { get; set; }
        public string PageTitle { get; set; }
        public string SelectSourceTitle { get; set; }
        public string TakePhotoTitle { get; set; }
        public string PhotoLibraryTitle { get; set; }
        public Action<string> Success { get; set; }
        public Action Failure { get; set; }

        public ImageCropper()
        {
            Current = this;
        }

        public void Show(Page page, string imageFile = null)
        {
            if (string.IsNullOrEmpty(imageFile) || !File.Exists(imageFile))
            {
                Failure?.Invoke();
                return;
            }
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "cropped")).FullName;
            var cropped = Path.Combine(folder, $"cropped_{DateTime.Now:yyyyMMddHHmmssfff}{Path.GetExtension(imageFile)}");
            File.Copy(imageFile, cropped, true);
            Console.WriteLine($"[crop] {Path.GetFileName(imageFile)} -> {cropped}");
            Success?.Invoke(cropped);
        }
    }
}

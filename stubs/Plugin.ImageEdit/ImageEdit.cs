// Stand-in for Plugin.ImageEdit: CrossImageEdit.Current makes an editable image from encoded bytes;
// it crops and encodes to JPEG through SkiaSharp, as the plug-in does on the phone.
using System;
using System.Threading.Tasks;
using Plugin.ImageEdit.Abstractions;
using SkiaSharp;

namespace Plugin.ImageEdit.Abstractions
{
    public interface IEditableImage : IDisposable
    {
        int Width { get; }
        int Height { get; }
        IEditableImage Crop(int x, int y, int width, int height);
        byte[] ToJpeg(float quality = 80);
    }

    public interface IImageEdit
    {
        Task<IEditableImage> CreateImageAsync(byte[] imageArray);
    }
}

namespace Plugin.ImageEdit
{
    public static class CrossImageEdit
    {
        public static IImageEdit Current { get; } = new ImageEditImplementation();
    }

    class ImageEditImplementation : IImageEdit
    {
        public Task<IEditableImage> CreateImageAsync(byte[] imageArray) =>
            Task.Run(() => (IEditableImage)new EditableImage(SKBitmap.Decode(imageArray) ?? throw new ArgumentException("Not an image.")));
    }

    class EditableImage : IEditableImage
    {
        SKBitmap bitmap;

        public EditableImage(SKBitmap bitmap) { this.bitmap = bitmap; }

        public int Width => bitmap.Width;
        public int Height => bitmap.Height;

        /// <summary>Keeps the part of the image inside the rectangle (clipped to the image).</summary>
        public IEditableImage Crop(int x, int y, int width, int height)
        {
            var rect = SKRectI.Intersect(new SKRectI(x, y, x + width, y + height), new SKRectI(0, 0, bitmap.Width, bitmap.Height));
            var cropped = new SKBitmap(rect.Width, rect.Height);
            bitmap.ExtractSubset(cropped, rect);
            var copy = cropped.Copy();
            cropped.Dispose();
            bitmap.Dispose();
            bitmap = copy;
            return this;
        }

        public byte[] ToJpeg(float quality = 80)
        {
            using var image = SKImage.FromBitmap(bitmap);
            using var data = image.Encode(SKEncodedImageFormat.Jpeg, (int)quality);
            return data.ToArray();
        }

        public void Dispose() => bitmap?.Dispose();
    }
}

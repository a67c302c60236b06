// Stand-in for FFImageLoading.Forms (CachedImage as an Image with the loading settings; a local picture file reports its size through Success; events, ImageSourceConverter).
using System;
using System.Collections.Generic;
using System.IO;
using FFImageLoading.Cache;
using FFImageLoading.Work;
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    public class CachedImage : Image
    {
        /// <summary>
        /// The transformations, placeholders, downsampling, retry, delay and cache settings are
        /// only stored in this stub and nothing reads them, unlike FFImageLoading, where the
        /// control applies them when it loads an image.
        /// </summary>
        public static readonly BindableProperty TransformationsProperty = BindableProperty.Create(nameof(Transformations),
            typeof(List<ITransformation>), typeof(CachedImage), defaultValueCreator: _ => new List<ITransformation>());
        public static readonly BindableProperty ErrorPlaceholderProperty = BindableProperty.Create(nameof(ErrorPlaceholder), typeof(ImageSource), typeof(CachedImage));
        public static readonly BindableProperty LoadingPlaceholderProperty = BindableProperty.Create(nameof(LoadingPlaceholder), typeof(ImageSource), typeof(CachedImage));
        public static readonly BindableProperty DownsampleToViewSizeProperty = BindableProperty.Create(nameof(DownsampleToViewSize), typeof(bool), typeof(CachedImage), false);
        public static readonly BindableProperty CacheDurationProperty = BindableProperty.Create(nameof(CacheDuration), typeof(TimeSpan?), typeof(CachedImage));
        public static readonly BindableProperty RetryCountProperty = BindableProperty.Create(nameof(RetryCount), typeof(int), typeof(CachedImage), 3);
        public static readonly BindableProperty RetryDelayProperty = BindableProperty.Create(nameof(RetryDelay), typeof(int), typeof(CachedImage), 250);
        public static readonly BindableProperty LoadingDelayProperty = BindableProperty.Create(nameof(LoadingDelay), typeof(int?), typeof(CachedImage));
        public static readonly BindableProperty CacheTypeProperty = BindableProperty.Create(nameof(CacheType), typeof(CacheType?), typeof(CachedImage));
        public static readonly BindableProperty TransformPlaceholdersProperty = BindableProperty.Create(nameof(TransformPlaceholders), typeof(bool), typeof(CachedImage), true);

        public List<ITransformation> Transformations { get => (List<ITransformation>)GetValue(TransformationsProperty); set => SetValue(TransformationsProperty, value); }
        public ImageSource ErrorPlaceholder { get => (ImageSource)GetValue(ErrorPlaceholderProperty); set => SetValue(ErrorPlaceholderProperty, value); }
        public ImageSource LoadingPlaceholder { get => (ImageSource)GetValue(LoadingPlaceholderProperty); set => SetValue(LoadingPlaceholderProperty, value); }
        public bool DownsampleToViewSize { get => (bool)GetValue(DownsampleToViewSizeProperty); set => SetValue(DownsampleToViewSizeProperty, value); }
        public TimeSpan? CacheDuration { get => (TimeSpan?)GetValue(CacheDurationProperty); set => SetValue(CacheDurationProperty, value); }
        public int RetryCount { get => (int)GetValue(RetryCountProperty); set => SetValue(RetryCountProperty, value); }
        public int RetryDelay { get => (int)GetValue(RetryDelayProperty); set => SetValue(RetryDelayProperty, value); }
        public int? LoadingDelay { get => (int?)GetValue(LoadingDelayProperty); set => SetValue(LoadingDelayProperty, value); }
        public CacheType? CacheType { get => (CacheType?)GetValue(CacheTypeProperty); set => SetValue(CacheTypeProperty, value); }
        public bool TransformPlaceholders { get => (bool)GetValue(TransformPlaceholdersProperty); set => SetValue(TransformPlaceholdersProperty, value); }

#pragma warning disable CS0067 // nothing is downloaded or decoded here, so no load fails
        public event EventHandler<CachedImageEvents.ErrorEventArgs> Error;
#pragma warning restore CS0067
        public event EventHandler<CachedImageEvents.SuccessEventArgs> Success;

        /// <summary>
        /// Success is raised here only when Source becomes a file source whose header gives a size,
        /// and its ImageInformation holds just the width and height read from that header.
        /// FFImageLoading instead raises Success after any successful load, including one from a
        /// URL.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName != SourceProperty.PropertyName || Source is not FileImageSource { File: string path } source) return;
            // Loading finishes after the change, as on a phone (handlers added right after a binding still hear it).
            Device.BeginInvokeOnMainThread(() =>
            {
                if (Source == source && PictureSize.Read(path) is ImageInformation information)
                    Success?.Invoke(this, new CachedImageEvents.SuccessEventArgs(information));
            });
        }
    }

    public static class CachedImageEvents
    {
        public class ErrorEventArgs : EventArgs { }

        public class SuccessEventArgs : EventArgs
        {
            public SuccessEventArgs(ImageInformation imageInformation) { ImageInformation = imageInformation; }
            public ImageInformation ImageInformation { get; }
        }
    }

    /// <summary>A string in XAML or code as an image source: a web address or a file.</summary>
    public class ImageSourceConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value) => value == null ? null : (ImageSource)value;
    }

    /// <summary>The pixel size from a PNG, GIF, BMP or JPEG file's header; null if unreadable.</summary>
    static class PictureSize
    {
        public static ImageInformation Read(string path)
        {
            try
            {
                using var file = File.OpenRead(path);
                var head = new byte[30];
                int n = file.Read(head, 0, head.Length);
                (int W, int H)? size =
                    n >= 24 && head[0] == 0x89 && head[1] == 'P' && head[2] == 'N' && head[3] == 'G' ? (Big(head, 16, 4), Big(head, 20, 4))
                    : n >= 10 && head[0] == 'G' && head[1] == 'I' && head[2] == 'F' ? (head[6] | head[7] << 8, head[8] | head[9] << 8)
                    : n >= 26 && head[0] == 'B' && head[1] == 'M' ? (BitConverter.ToInt32(head, 18), Math.Abs(BitConverter.ToInt32(head, 22)))
                    : n >= 2 && head[0] == 0xFF && head[1] == 0xD8 ? Jpeg(file)
                    : null;
                return size is (int w, int h) && w > 0 && h > 0 ? new ImageInformation { OriginalWidth = w, OriginalHeight = h } : null;
            }
            catch (Exception) { return null; }
        }

        static int Big(byte[] b, int at, int count) { int v = 0; for (int i = 0; i < count; i++) v = v << 8 | b[at + i]; return v; }

        /// <summary>Walks the JPEG segments up to the frame header (SOF0..SOF15 but DHT, JPG, DAC).</summary>
        static (int, int)? Jpeg(Stream file)
        {
            var seg = new byte[9];
            file.Position = 2;
            while (file.Read(seg, 0, 4) == 4 && seg[0] == 0xFF)
            {
                int marker = seg[1], length = Big(seg, 2, 2);
                if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                    return file.Read(seg, 0, 5) == 5 ? (Big(seg, 3, 2), Big(seg, 1, 2)) : null;
                file.Position += length - 2;
            }
            return null;
        }
    }
}

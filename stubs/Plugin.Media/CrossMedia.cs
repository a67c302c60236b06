// Stand-in for Xam.Plugin.Media: TakePhotoAsync is the phone's camera; the photo it takes is the
// file given with `file PATH` on the console screen, copied as the camera would store it (null, as
// a cancelled capture, when none was given).
using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media.Abstractions
{
    public enum PhotoSize { Small, Medium, Large, Full, Custom, MaxWidthHeight }

    public class StoreCameraMediaOptions
    {
        public string Directory { get; set; }
        public string Name { get; set; }
        public int CompressionQuality { get; set; } = 100;
        public bool AllowCropping { get; set; }
        public bool SaveToAlbum { get; set; }
        public bool RotateImage { get; set; } = true;
        public PhotoSize PhotoSize { get; set; } = PhotoSize.Full;
    }

    public class MediaFile : IDisposable
    {
        public string Path { get; }
        public string AlbumPath { get; }

        public MediaFile(string path, string albumPath = null)
        {
            Path = path;
            AlbumPath = albumPath;
        }

        public Stream GetStream() => File.OpenRead(Path);

        public void Dispose() { }
    }

    public interface IMedia
    {
        bool IsCameraAvailable { get; }
        bool IsTakePhotoSupported { get; }
        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);
    }
}

namespace Plugin.Media
{
    public static class CrossMedia
    {
        public static IMedia Current { get; } = new ConsoleCamera();

        class ConsoleCamera : IMedia
        {
            public bool IsCameraAvailable => true;
            public bool IsTakePhotoSupported => true;

            /// <summary>
            /// Only Directory and Name of the options are used; unlike the plug-in, the photo is
            /// copied unchanged, so PhotoSize, CompressionQuality, RotateImage and SaveToAlbum have
            /// no effect and AlbumPath stays null.
            /// </summary>
            public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
            {
                var source = ConsoleScreen.Screen.TakeNextFile();
                if (source == null || !File.Exists(source)) return Task.FromResult<MediaFile>(null);
                var folder = System.IO.Directory.CreateDirectory(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "camera", options?.Directory ?? "")).FullName;
                var name = options?.Name ?? $"IMG_{DateTime.Now:yyyyMMdd_HHmmssfff}{System.IO.Path.GetExtension(source)}";
                var path = System.IO.Path.Combine(folder, name);
                File.Copy(source, path, true);
                return Task.FromResult(new MediaFile(path));
            }
        }
    }
}
